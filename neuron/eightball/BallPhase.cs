/*
 * Lists ball motion states; none is zero, so it is the default value.
 */
using Weltadex;
using Microsoft.Xna.Framework;

namespace eightball
{
    enum BallPhase
    {
        none = 0,
        shaking,
        rollOver,
        rollBack
    }
}
