using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Burst.Graphics;
using Burst.Game;
using Microsoft.Xna.Framework;

namespace Burst.Graphics
{
    /// <summary>
    /// Shapes particles can be emitted from, from a single point up to a spreading ring.
    /// </summary>
    public enum TEmitMode
    {
        PointMode,
        SphereMode,
        DiskMode,
        RingMode,
        RingSpreadMode,
        // A burst from the point, each particle flying outward as far as its radius.
        Explode

    }
}
