/*
 * Keeps world-space line vertices in a list, read two at a time as line ends, and draws them
 * through a vertex-coloured BasicEffect with the caller's view and projection; the list persists
 * across frames until Clear empties it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// A list of coloured debug lines in world space, drawn over the scene until cleared.
    /// </summary>
    public class TLineManager
    {
        private GraphicsDevice mGraphicsDevice;
        private BasicEffect mEffect;
        private List<VertexPositionColor> mVertices = new List<VertexPositionColor>();

        public TLineManager(GraphicsDevice graphicsDevice)
        {
            mGraphicsDevice = graphicsDevice;
            mEffect = new BasicEffect(graphicsDevice);
            mEffect.VertexColorEnabled = true;
        }

        public void Draw(ref Matrix view, ref Matrix projection)
        {
            // Fewer than two vertices make no line, and with an odd count the last vertex is left
            // out because Count / 2 rounds down, e.g. 5 vertices draw 2 lines.
            if (mVertices.Count < 2)
            {
                return;
            }

            mEffect.View = view;
            mEffect.Projection = projection;
            mEffect.CurrentTechnique.Passes[0].Apply();
            mGraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, mVertices.ToArray(), 0, mVertices.Count / 2);
        }

        public void Clear()
        {
            mVertices.Clear();
        }
    }
}
