/*
 * Two alignment modes; ModeCount follows them, so its integer value is 2, the number of modes.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Burst.Game;
using Burst.Graphics;

namespace Burst.Graphics
{
    public enum TAlignMode
    {
        ViewAilgn,
        NormalAlign,
        ModeCount
    }
}
