/*
 * Lists the stages of a logo scene, the last being Done.
 */
using Weltadex;

namespace Logo
{
    enum ScenePhase
    {
        MovingLogo,
        PlayingSound,
        FadeToBlack,
        Done
    }
}
