/*
 * Lists a phrase's visibility states; invisible is zero, so it is the default.
 */
using Weltadex;
using Microsoft.Xna.Framework;

namespace Phrases
{
    enum PhrasePhase
    {
        invisible = 0,
        appearing,
        visible,
        disappearing
    }
}
