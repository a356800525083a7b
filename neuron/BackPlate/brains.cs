/*
 * Fades the sprite in from black: the first call tints every instance black, then each time
 * instance 0's timer passes the sprite's fTimePerFrame its grey level rises by 4.
 */
namespace BackPlate
{
    public class Brains
    {
        private int nDarknessLevel;

        private bool bFirstTime = true;

        public void Think(ref Weltadex.SpriteData data)
        {
            if (bFirstTime)
            {
                for (int n = 0; n < data.instances.Count; n++)
                {
                    data.instances[n].SetAlphaTint(0, 0, 0, 255);
                    bFirstTime = false;
                }
            }

            data.instances[0].fTotalElapsedTime += (float)
                data.gameTime.ElapsedGameTime.TotalSeconds;
            if (data.instances[0].fTotalElapsedTime > data.fTimePerFrame)
            {
                nDarknessLevel += 4;
                // After 64 steps the level reaches 256 and is held at 255; clearing bAI then makes
                // WeltadexSprite.Update stop invoking Think.
                if (nDarknessLevel > 255)
                {
                    nDarknessLevel = 255;
                    data.bAI = false;
                }
                byte nTintLevel = (byte)nDarknessLevel;
                data.instances[0].SetAlphaTint(nTintLevel, nTintLevel, nTintLevel, 255);

                data.instances[0].fTotalElapsedTime -=
                    data.fTimePerFrame;
            }
        }
    }
}
