using Microsoft.Xna.Framework;
using Burst.Scene;

namespace Burst.Game
{
    /// <summary>
    /// An object of the game world: an id and the scene node that shows it. Subclasses tie it to
    /// a physics body.
    /// </summary>
    public abstract class TWorldObject
    {
        protected uint mID;
        protected TSceneNode mSceneNode;

        protected TWorldObject(uint id, TSceneNode sceneNode)
        {
            mID = id;
            mSceneNode = sceneNode;
        }

        /// <summary>
        /// Copies the physics state to the scene node after the physics step.
        /// </summary>
        public abstract void UpdateFromBody(float dt);

        public abstract void AddForce(Vector3 force);

        public abstract void AddImpulse(Vector3 impulse);

        public abstract void Turn(Vector3 force);

        public abstract void Reset();

        public uint ID
        {
            get { return mID; }
        }

        public TSceneNode SceneNode
        {
            get { return mSceneNode; }
        }

        public Vector3 Position
        {
            get { return mSceneNode.Position; }
        }
    }
}
