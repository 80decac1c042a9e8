/*
 * Axis a button group lays out along; TBarButtonGroup treats anything but Horizontal as vertical.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Burst.Game;

namespace Burst.GUI
{
    public enum TButtonDirection
    {
        Vertical,
        Horizontal
    }
}
