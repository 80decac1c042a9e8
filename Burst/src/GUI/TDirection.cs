/*
 * Lists four screen directions, up, down, left and right, as named values for GUI code.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Burst.Game;
using Burst.Graphics;

namespace Burst.GUI
{
    public enum TDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
