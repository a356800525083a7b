/*
 * Moves a cursor sprite with the Mickey globals on each tick. On the first call it sets the first
 * instance to black, then brightens it to full tint. It hides the cursor while Mickey's Y is
 * negative. It shows frame 1 over certain screen regions and frame 0 elsewhere. Think needs the
 * same SpriteData on every call, because the fade progress is kept in the Brains fields.
 */
namespace cursors
{
    public class Brains
    {
        private int nDarknessLevel;
        private bool bFirstTime = true;
        private bool bFadedOn = false;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                data.instances[0].SetAlphaTint(0, 0, 0, 255);
                bFirstTime = false;
            }
            if (!bFadedOn)
            {
                FadeOn(ref data);
            }

            if (Weltadex.WeltadexGlobals.Mickey.Y < 0)
            {
                data.instances[0].bVisible = false;
            }
            else
            {
                data.instances[0].bVisible = true;
            }

            // Frame 1 is shown only inside four boxes: Y in one of two bands crossed with X in one
            // of two columns. Every bound is strict, so Y 48 or 177 counts as outside. For
            // example, (100, 100) gives frame 1, while (400, 100) and (100, 300) give frame 0.
            if ((Weltadex.WeltadexGlobals.Mickey.Y > 48 && 
                Weltadex.WeltadexGlobals.Mickey.Y < 177) ||
                (Weltadex.WeltadexGlobals.Mickey.Y > 411 &&
                Weltadex.WeltadexGlobals.Mickey.Y < 560))
            {
                if ((Weltadex.WeltadexGlobals.Mickey.X > 20 &&
                    Weltadex.WeltadexGlobals.Mickey.X < 125) ||
                    (Weltadex.WeltadexGlobals.Mickey.X > 675 &&
                    Weltadex.WeltadexGlobals.Mickey.X < 780))
                {
                    data.instances[0].nFrame = 1;
                }
                else
                {
                    data.instances[0].nFrame = 0;
                }    
            }
            else
            {
                data.instances[0].nFrame = 0;
            }

            // The sprite follows Mickey even while hidden, so it is already in place when Y turns
            // non-negative again.
            data.instances[0].position.X = Weltadex.WeltadexGlobals.Mickey.X;
            data.instances[0].position.Y = Weltadex.WeltadexGlobals.Mickey.Y;

        }
        /// <summary>
        /// Raises the tint by 4 each time the accumulated time passes fTimePerFrame, and keeps the
        /// remainder for the next call. The sequence runs 0, 4, … 252; the 64th step gives 256,
        /// which is clamped to 255 and ends the fade.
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
    }
}
