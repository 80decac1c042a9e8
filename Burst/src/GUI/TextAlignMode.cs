/*
 * Names three text alignments; Center, being first, is the default value.
 */
namespace Burst.GUI
{
    public enum TextAlignMode
    {
        Center,
        Left,
        Right
    }
}
