/*
 * Fades the sprite's instance 0 in from black, then reads its mailbox for commands. A "shake"
 * message swings instance 0 horizontally up to 140 pixels either side of its starting X. The swing
 * speeds up, knocks at each edge and slows back to the start. While swinging it posts instance 0's
 * offset from the start as a "move" command on every call, and once the swing ends it posts one
 * "rollover" command. Timing compares instance 0's timer with the sprite-wide fTimePerFrame, and
 * the sound banks come from the sprite's sounds, which WeltadexSprite.Load must have created.
 */
using Microsoft.Xna.Framework.Audio;

namespace Carriage
{
    public class Brains
    {
        /// <summary>
        /// Half-width of the swing: instance 0 stays between 140 pixels left and right of where it
        /// stood on the first call.
        /// </summary>
        private int nDeltaMax = 140;
        /// <summary>
        /// Pixels per speed step: the per-tick move changes by one each time the pixel counter
        /// passes another 17.
        /// </summary>
        private int nVelPixels = 17;
        private int nMailbox;

        private int nDarknessLevel;
        private int nStartingX;
        private int nMaxX;
        private int nMinX;
        private int nVelStep;
        private int nPixelCounter;
        private int nDeltaMove;
        private int nKnockCount;

        /// <summary>
        /// bShook outlives bShaking by one call, so exactly one rollover message follows each
        /// finished shake.
        /// </summary>
        private bool bFadedOn = false;
        private bool bShaking = false;
        private bool bShook = false;
        private bool bMovingRight = false;
        private bool bVelReached= false;
        private bool bFirstTime = true;

        private SoundBank knockSound;
        private SoundBank creekingSound;
      
        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                // Bounds are fixed from the first call's position, e.g. a start X of 300 gives
                // nMinX 160 and nMaxX 440.
                nStartingX = (int)data.instances[0].position.X;
                nMaxX = (int)(data.instances[0].position.X + nDeltaMax);
                nMinX = (int)(data.instances[0].position.X - nDeltaMax);
                nMailbox = Weltadex.WeltadexPostOffice.RegisterMailbox(data.sID);
                // A sound missing from the list leaves its bank field null.
                for (int m = 0; m < data.sounds.Count; m++)
                {
                    if (data.sounds[m].sID == "knock")
                    {
                        knockSound = data.sounds[m].spriteSoundBank;
                    }
                    if (data.sounds[m].sID == "creeking")
                    {
                        creekingSound = data.sounds[m].spriteSoundBank;
                    }
                }
                for (int n = 0; n < data.instances.Count; n++)
                {
                    data.instances[n].SetAlphaTint(0, 0, 0, 255);
                    bFirstTime = false;
                }
            }
            // Mail is neither read nor emptied until the fade finishes, so messages sent during
            // the fade wait in the mailbox.
            if (!bFadedOn)
            {
                FadeOn(ref data);
            }
            else
            {
                // iterate through messages to see if there is anything that we need to do.
                for (int m = 0; m < Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages.Count; m++)
                {
                    Weltadex.WeltadexMessage msg = Weltadex.WeltadexPostOffice.MailBoxes[nMailbox].Messages[m];
                    // A shake message restarts the swing from its first phase even if one is
                    // already running.
                    if (msg.sParamA == "shake")
                    {
                        bShaking = true;
                        bShook = true;
                        bMovingRight = true;
                        nVelStep = 0;
                        nPixelCounter = 0;
                        nKnockCount = 0;
                        bVelReached = false;
                        creekingSound.PlayCue("creeking");
                    }
                }
                Weltadex.WeltadexPostOffice.EmptyMailbox(nMailbox);

                if (bShaking)
                {
                    Shake(ref data);
                }
                else
                {
                    if (bShook)
                    {
                        Weltadex.WeltadexPostOffice.SendMail("eightball", data.sID, (int)Weltadex.MessageType.Command, 0, "rollover");
                        bShook = false;
                    }
                }
            }

        }

        /// <summary>
        /// Brightens instance 0 by 4 per elapsed frame time, reaching 255 after 64 steps, then sets
        /// bFadedOn instead of clearing bAI, so Think keeps being called.
        /// </summary>
        private void FadeOn(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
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

        private void Shake(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
                data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                if (bMovingRight)
                {
                    if (!bVelReached)
                    {
                        // Acceleration happens only while moving right: the move starts at 2
                        // pixels and grows by 1 for every 17 counted pixels, e.g. a counter of 18
                        // gives a move of 3. A move of 9 ends acceleration and resets the counter.
                        nVelStep = nPixelCounter / nVelPixels;
                        nDeltaMove = nVelStep + 2;
                        nPixelCounter += nDeltaMove;
                        if (nDeltaMove == 9)
                        {
                            bVelReached = true;
                            nPixelCounter = 0;
                        }
                    }
                    else
                    {
                        // Knocks alternate between the right and left edges, so the sixth falls on
                        // the left. On the next rightward pass the counter restarts at 0, the move
                        // drops to 7, and it then loses 1 per 17 pixels until it stays at 2.
                        if (nKnockCount == 6)
                        {
                            nVelStep = nPixelCounter / nVelPixels;
                            if (nDeltaMove > 2)
                            {
                                nDeltaMove = (9 - (nVelStep + 2));
                                nPixelCounter += nDeltaMove;
                            }
                            // Once instance 0 is at or right of its start it is snapped there, and
                            // the zero move ends the swing.
                            if (data.instances[0].position.X >= nStartingX)
                            {
                                data.instances[0].position.X = nStartingX;
                                bShaking = false;
                                nDeltaMove = 0;
                            }
                        }
                    }

                    data.instances[0].position.X += nDeltaMove;

                    // Either bound clamps the position and reverses direction, and plays a knock
                    // cue while fewer than eight knocks have sounded.
                    if (data.instances[0].position.X > nMaxX)
                    {
                        data.instances[0].position.X = nMaxX;
                        bMovingRight = false;
                        if (nKnockCount < 8)
                        {
                            knockSound.PlayCue("knock");
                            nKnockCount++;
                        }
                    }
                }
                else
                {
                    data.instances[0].position.X -= nDeltaMove;
                    if (data.instances[0].position.X < nMinX)
                    {
                        data.instances[0].position.X = nMinX;
                        bMovingRight = true;
                        if (nKnockCount < 8)
                        {
                            knockSound.PlayCue("knock");
                            nKnockCount++;
                        }
                    }
                }

                data.instances[0].fTotalElapsedTime -=
                data.fTimePerFrame;
            }
            // Sent on every call while shaking, not only on timer ticks, including the call that
            // ends the swing, which reports an offset of 0.
            int nDeltaX = (int)data.instances[0].position.X - nStartingX;
            Weltadex.WeltadexPostOffice.SendMail("eightball", data.sID, (int)Weltadex.MessageType.Command, 0, "move", null, nDeltaX);


        }
    }
}
