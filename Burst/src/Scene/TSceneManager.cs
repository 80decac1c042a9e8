using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.Game;

namespace Burst.Scene
{
    /// <summary>
    /// Holds the scene nodes under one root, updates their entities and draws the visible ones.
    /// </summary>
    public class TSceneManager
    {
        #region Fields

        private TBaseGame mBaseGame;
        private TSceneNode mRootNode = new TSceneNode("Root");

        #endregion

        #region Constructors

        public TSceneManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The new node is already in the scene.
        /// </summary>
        public TSceneNode CreateSceneNode(string name)
        {
            TSceneNode node = new TSceneNode(name);
            mRootNode.AddChild(node);
            return node;
        }

        /// <summary>
        /// A node that is already in the scene moves to the end instead of being added twice.
        /// </summary>
        public void AddSceneNode(TSceneNode node)
        {
            if (node.Parent != null)
            {
                node.Parent.RemoveChild(node);
            }
            mRootNode.AddChild(node);
        }

        /// <summary>
        /// As with TNode.RemoveChild the node keeps its Parent, so removing it twice is harmless.
        /// </summary>
        public void RemoveSceneNode(TSceneNode node)
        {
            if (node.Parent != null)
            {
                node.Parent.RemoveChild(node);
            }
        }

        public void Update(float dt)
        {
            mRootNode.Update(dt);
        }

        public void Draw(TCamera camera)
        {
            GraphicsDevice device = mBaseGame.GraphicsDevice;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;

            // Brings the derived transforms of moved nodes up to date.
            mRootNode.Update();

            Matrix view = camera.View;
            Matrix projection = camera.Projection;
            mRootNode.Draw(ref view, ref projection);
        }

        public void Clear()
        {
            mRootNode.Children.Clear();
        }

        #endregion
    }
}
