/*
 * Abstract base for a game world. It holds the game and the scene manager taken from it at
 * construction, and builds scene nodes from meshes loaded through the game's mesh manager.
 * Subclasses supply the per-frame Update and DrawAllBoxBodies.
 */
using Burst.Scene;
using Burst.Graphics;

namespace Burst.Game
{
    public abstract class TWorldManager
    {
        #region Fields (3)

        protected TBaseGame mBaseGame;

        protected uint mCurrentObjectID;

        protected TSceneManager mSceneManager;
        #endregion Fields


        #region Constructors (1)

        protected TWorldManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            mSceneManager = baseGame.SceneManager;

            mCurrentObjectID = 0;
        }
        #endregion Constructors

        #region Methods (3)

        public TSceneNode CreateSceneNodeByMesh(string name, string fileID)
        {
            // The returned node carries one mesh entity and has no parent; the caller must attach
            // it to the scene.
            TMeshEntity mesh = new TMeshEntity(mBaseGame.MeshManager.GetModel(fileID));
            TSceneNode node = new TSceneNode(name);
            node.AddEntity(mesh);

            return node;
        }

        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
        }


        public TSceneManager SceneManager
        {
            get { return mSceneManager; }
        }

        public abstract void Update(float dt);
        public abstract void DrawAllBoxBodies();
        #endregion Methods
    } 
}
