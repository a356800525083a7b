/*
 * Runs the title screen sprite. It fades instance 0 in from black and holds it for a fixed number
 * of timed steps or until the left button is pressed. It then fades it back to black and mails the
 * weltadex box a PlayArea command for "magic8". Fade-in, hold and fade-out all advance on the
 * instance's fTotalElapsedTime, stepping once it passes fTimePerFrame and keeping the remainder.
 * The bool fields only ever move forward, from first-time through faded-on and exit to faded-off.
 */
namespace title
{
    public class brains
    {
        private int nDarknessLevel;
        private int nFrameCounter;

        private bool bFirstTime = true;
        private bool bFadedOn =false;
        private bool bFadedOff = false;
        private bool bExit = false;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                data.instances[0].SetAlphaTint(0, 0, 0, 255);
                bFirstTime = false;
            }
            // Input is ignored until the fade-in is complete, so a click during it does not start
            // the exit.
            if (!bFadedOn)
            {
                FadeOn(ref data);
            }
            else
            {
                // Once bExit is set, CheckForFrame returns early, so only FadeOff advances the
                // shared timer after that.
                CheckForFrame(ref data);

                if (Weltadex.WeltadexGlobals.Mickey.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                {
                    bExit = true;
                }
                if (bExit)
                {
                    FadeOff(ref data);
                }
                // From this point the PlayArea mail is sent again on every later Think call while
                // this sprite is still being updated.
                if (bFadedOff)
                {
                    Weltadex.WeltadexPostOffice.SendMail("weltadex", data.sID, (int)Weltadex.MessageType.Command, (int)Weltadex.CommandFunc.PlayArea, "magic8");
                }
            }
        }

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

        private void CheckForFrame(ref Weltadex.SpriteData data)
        {
            if (bExit)
            {
                return;
            }
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                nFrameCounter += 1;
                // The exit comes on the 181st step, since the counter must go past 180.
                if (nFrameCounter > 180)
                {
                    bExit = true;
                }
                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }

        private void FadeOff(ref Weltadex.SpriteData data)
        {
            data.instances[0].fTotalElapsedTime += (float)
            data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                // Counts down by 4 from 255: 251, … 3, then -1 is clamped to 0 on the 64th step,
                // which sets bFadedOff. The clamp keeps the byte cast inside 0..255.
                nDarknessLevel -= 4;
                if (nDarknessLevel < 0)
                {
                    nDarknessLevel = 0;
                    bFadedOff = true;
                }
                byte nTintLevel = (byte)nDarknessLevel;
                data.instances[0].SetAlphaTint(nTintLevel, nTintLevel, nTintLevel, 255);

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }

        }
    }
}
