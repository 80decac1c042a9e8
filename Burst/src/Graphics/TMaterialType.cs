/*
 * Six material kinds; TypeCount comes last, so its integer value, 6, equals the number of kinds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Burst.Graphics
{
    public enum TMaterialType
    {
        Opaque,
        Alpha,
        Emissive,
        Normal,
        Specular,
        Tinted,
        TypeCount
    }
}
