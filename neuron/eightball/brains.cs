/*
 * Runs the eight-ball sprite as a small state machine driven by post-office mail. On the first
 * call it registers a mailbox under the sprite's sID, stores the starting X and the sound bank of
 * the "ball_stops" sound, and tints every instance black. It then fades instance 0 in before it
 * reads any mail. After the fade, each call handles the messages queued for this tick, empties the
 * box and advances nBallPhase. When the answer animation holds on frame 8, the ball hides and
 * mails "phrases" to appear.
 */
using Microsoft.Xna.Framework.Audio;

namespace eightball
{
    public class Brains
    {
        /// <summary>
        /// Index returned by RegisterMailbox; it only becomes meaningful after the first Think
        /// call.
        /// </summary>
        private int nMailbox;
        private int nDarknessLevel;
        /// <summary>
        /// Position the "move" offsets are measured from.
        /// </summary>
        private int nStartingX;
        private int nBallPhase;
        private int nLastFrame;

        private bool bFirstTime = true;
        private bool bFadedOn = false;

        SoundBank ballRollSound;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                nBallPhase = (int)BallPhase.none;
                nStartingX = (int)data.instances[0].position.X;
                nMailbox = Weltadex.WeltadexPostOffice.RegisterMailbox(data.sID);
                for (int m = 0; m < data.sounds.Count; m++)
                {
                    if (data.sounds[m].sID == "ball_stops")
                    {
                        ballRollSound = data.sounds[m].spriteSoundBank;
                    }
                }
                for (int n = 0; n < data.instances.Count; n++)
                {
                    data.instances[n].SetAlphaTint(0, 0, 0, 255);
                    bFirstTime = false;
                }
            }
            // Returning here skips both the message loop and EmptyMailbox. Mail that arrives
            // during the fade therefore stays queued and is handled on the first tick after it.
            if (!bFadedOn)
            {
                FadeBallOn(ref data);
                return;
            }
            // iterate through messages to see if there is anything that we need to do.
            for (int m = 0; m < Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages.Count; m++)
            {
                Weltadex.WeltadexMessage msg = Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages[m];
                // Messages are handled in arrival order and each case overwrites nBallPhase, so
                // when several arrive in one tick the last one decides the phase.
                switch (msg.sParamA)
                {
                    case "move":
                        nBallPhase = (int)BallPhase.shaking;
                        // The offset is added to the remembered start, not to the current X, so
                        // moves never pile up. With a start of 300, "move" 5 and then "move" -5
                        // leaves X at 295, not 300.
                        data.instances[0].position.X = nStartingX + msg.nParamA;
                        break;
                    case "rollover":
                        nBallPhase = (int)BallPhase.rollOver;
                        // SetAnimaSeqTo restarts the sequence timing, so the answer animation
                        // begins at its first frame whatever was showing before.
                        data.SetAnimaSeqTo("answer_anima", 0);
                        ballRollSound.PlayCue("ball_stops");
                        break;
                    case "appear":
                        nBallPhase = (int)BallPhase.rollBack;
                        data.SetAnimaSeqTo("reset_anima", 0);
                        data.instances[0].bVisible = true;
                        break;
                }
            }
            Weltadex.WeltadexPostOffice.EmptyMailbox(nMailbox);

            switch (nBallPhase)
            {
                case (int)BallPhase.none:
                    break;
                case (int)BallPhase.shaking:
                    break;
                case (int)BallPhase.rollOver:
                    // The frame is recorded before Animate so the check below can tell whether
                    // this tick moved it.
                    nLastFrame = data.instances[0].nFrame;
                    data.instances[0].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds);
                    // The answer animation counts as finished when the frame is 8 and this tick's
                    // Animate left it unchanged. The ball then hides, goes back to the default
                    // sequence and hands over to the phrases sprite with an "appear" command.
                    if (nLastFrame == data.instances[0].nFrame && nLastFrame == 8)
                    {
                        nBallPhase = (int)BallPhase.none;
                        data.instances[0].bVisible = false;
                        data.SetAnimaSeqTo("default", 0);
                        Weltadex.WeltadexPostOffice.SendMail("phrases", data.sID, (int)Weltadex.MessageType.Command, 0, "appear");
                    }
                    break;
                case (int)BallPhase.rollBack:
                    data.instances[0].Animate((float)data.gameTime.ElapsedGameTime.TotalSeconds);
                    break;
            }
        }
        /// <summary>
        /// The same ramp as the other fades: +4 per fTimePerFrame elapsed, clamped to 255 on the
        /// 64th step, which sets bFadedOn.
        /// </summary>
        private void FadeBallOn(ref Weltadex.SpriteData data)
        {
			data.instances[0].fTotalElapsedTime += (float)data.gameTime.ElapsedGameTime.TotalSeconds;
            if ( data.instances[0].fTotalElapsedTime > data.fTimePerFrame )
            {
                nDarknessLevel += 4;
                if (nDarknessLevel > 255)
                {
                    nDarknessLevel = 255;
                    bFadedOn = true;
                }
                byte nTintLevel = (byte)nDarknessLevel;
                data.instances[0].SetAlphaTint(nTintLevel, nTintLevel, nTintLevel, 255);

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }
    }
}
