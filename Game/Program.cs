/*
 * Sets the engine's data file name, then runs the engine and disposes it once Run returns.
 */
namespace Weltadex
{
    public static class Program
    {
        static void Main()
        {
            WeltadexGlobals.sManaFile = "weltadex.xml";
            using (WeltadexEngine game = new WeltadexEngine())
            {
                game.Run();
            }
        }
    }
}
