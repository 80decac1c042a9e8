/*
 * Provides a float constant equal to MathHelper.PiOver4, a quarter of pi.
 */
using Microsoft.Xna.Framework;

namespace Burst.System
{
    public static class TMathHelper
    {
        public const float PiDiv4 = MathHelper.PiOver4;
    }
}
