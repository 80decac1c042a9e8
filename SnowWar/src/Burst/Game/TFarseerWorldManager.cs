/*
 * Manages a Farseer PhysicsSimulator with zero gravity and a list of world objects, each pairing a
 * scene node with a physics body and, for most factory methods, a collision geom. The factory
 * methods make an unnamed scene node, sometimes load a model and size the shape from its bounding
 * box on the X and Z axes, and build the body and geom through the Farseer factories with this
 * simulator. They then give the object the next ID and append it to the list. Update steps the
 * simulator first and then lets each object copy its body state back, so the scene follows the
 * physics. RemoveWorldObject detaches the node, removes geom and body from the simulator and drops
 * the list entry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

using Burst;
using Burst.Scene;
using Burst.Graphics;

namespace Burst.Game
{
    /// <summary>
    /// Registers itself as the game's WorldManager during construction, so building one replaces
    /// whatever manager mBaseGame held before.
    /// </summary>
    public sealed class TFarseerWorldManager : TWorldManager
    {
        #region Initialisation

        /// <summary>
        /// Built in Init with Y gravity at 0, so bodies move only under applied forces and
        /// collisions; the mesh methods size shapes from the X and Z extents, so the simulator's
        /// plane stands for the ground plane.
        /// </summary>
        PhysicsSimulator mPhysicsSimulator;

        /// <summary>
        /// Every object made by the Create methods, in creation order; Update walks it each frame
        /// and GetWorldObject indexes it, so indices of later objects shift down after a removal.
        /// </summary>
        List<TFarseerWorldObject> mWorldObjects = new List<TFarseerWorldObject>();

        public TFarseerWorldManager(TBaseGame baseGame)
            : base(baseGame)
        {
            // Init runs before the game is pointed at this manager, so the simulator already
            // exists when anything reaches it through mBaseGame.WorldManager.
            Init();

            mBaseGame.WorldManager = this;
        }

        private void Init()
        {
            mPhysicsSimulator = new PhysicsSimulator();
            mPhysicsSimulator.Gravity.Y = 0;

            // Forces a full collection at setup time, so its cost falls here rather than during a
            // later frame.
            GC.Collect();
        }
        #endregion

        #region Update functions

        public override void Update(float dt)
        {
            // Physics step comes before the sync loop, so each object reads body state produced in
            // this same frame.
            mPhysicsSimulator.Update(dt);

            for (int i = 0; i < mWorldObjects.Count; i++)
            {
                mWorldObjects[i].UpdateFromBody(dt);
            }
        }
        #endregion

        #region Method for creating world objects

        public TFarseerWorldObject CreateWorldObject()
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            // A bare Body with no geom, built without the simulator, using the world object
            // constructor that takes no geom.
            Body body = new Body();

            // The post-increment hands out the current ID and then advances it, so IDs rise by one
            // per object across every Create method and are not reused after removal.
            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body);
            mWorldObjects.Add(worldObject);

            return worldObject;
        }

        public TFarseerWorldObject CreateCircleWorldObject(float radius, float mass)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            // The factory gets a mass of at least 1, so a mass of 0 still yields a valid body,
            // which is then made static.
            Body body = BodyFactory.Instance.CreateCircleBody(mPhysicsSimulator, radius, Math.Max(mass, 1.0f));

            // The collision circle is a polygon with sDefaultCircleNumberOfEdge sides, eight here.
            Geom geom = GeomFactory.Instance.CreateCircleGeom(mPhysicsSimulator, body, radius, sDefaultCircleNumberOfEdge);

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            // Tests the requested mass, not the clamped one: 0 gives a static body with factory
            // mass 1, while 0.5 or -3 give a dynamic body of mass 1.
            if (mass == 0)
            {
                body.IsStatic = true;
            }

            return worldObject;
        }

        public TFarseerWorldObject CreateCircleWorldObject(string meshFileID, float mass)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            Model model = mBaseGame.ContentManager.Load<Model>(meshFileID);

            TMeshEntity meshEntity = new TMeshEntity(model);

            sceneNode.AddEntity(meshEntity);

            BoundingBox boundingBox = meshEntity.AABB;
            // Radius is half the wider horizontal extent: a box spanning 2 on X and 3 on Z gives
            // radius 1.5, so the circle covers the wider side; the model's Y height plays no part.
            float radius = Math.Max(boundingBox.Max.X - boundingBox.Min.X, boundingBox.Max.Z - boundingBox.Min.Z) * 0.5f;

            Body body = BodyFactory.Instance.CreateCircleBody(mPhysicsSimulator, radius, Math.Max(mass, 1.0f));

            Geom geom = GeomFactory.Instance.CreateCircleGeom(mPhysicsSimulator, body, radius, sDefaultCircleNumberOfEdge);

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            if (mass == 0)
            {
                body.IsStatic = true;
            }

            return worldObject;
        }

        public TFarseerWorldObject CreateCircleWorldObject(string meshFileID, float mass, float restitution, float friction)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            Model model = mBaseGame.ContentManager.Load<Model>(meshFileID);

            TMeshEntity meshEntity = new TMeshEntity(model);

            sceneNode.AddEntity(meshEntity);

            BoundingBox boundingBox = meshEntity.AABB;
            float radius = Math.Max(boundingBox.Max.X - boundingBox.Min.X, boundingBox.Max.Z - boundingBox.Min.Z) * 0.5f;

            Body body = BodyFactory.Instance.CreateCircleBody(mPhysicsSimulator, radius, Math.Max(mass, 1.0f));

            Geom geom = GeomFactory.Instance.CreateCircleGeom(mPhysicsSimulator, body, radius, sDefaultCircleNumberOfEdge);
            // Restitution and friction are set on the geom after creation; the other circle
            // methods keep the factory's values.
            geom.RestitutionCoefficient = restitution;
            geom.FrictionCoefficient = friction;

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            if (mass == 0)
            {
                body.IsStatic = true;
            }

            return worldObject;
        }

        public TFarseerWorldObject CreateRectangleWorldObject(float mass, float width, float height)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            Body body = BodyFactory.Instance.CreateRectangleBody(mPhysicsSimulator, width, height, Math.Max(mass, 1.0f));

            Geom geom = GeomFactory.Instance.CreateRectangleGeom(mPhysicsSimulator, body, width, height);

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            if (mass == 0)
            {
                body.IsStatic = true;
            }

            return worldObject;
        }

        public TFarseerWorldObject CreateRectangleWorldObject(string meshFileID, float mass)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            Model model = mBaseGame.ContentManager.Load<Model>(meshFileID);

            TMeshEntity meshEntity = new TMeshEntity(model);

            sceneNode.AddEntity(meshEntity);

            BoundingBox boundingBox = meshEntity.AABB;
            // Width comes from the X extent and height from the Z extent; a box from X -1..1 and Z
            // -0.5..0.5 gives a 2 by 1 rectangle.
            float rectangleWidth = boundingBox.Max.X - boundingBox.Min.X;
            float rectangleHeight = boundingBox.Max.Z - boundingBox.Min.Z;

            Body body = BodyFactory.Instance.CreateRectangleBody(mPhysicsSimulator, rectangleWidth, rectangleHeight, Math.Max(mass, 1.0f));

            Geom geom = GeomFactory.Instance.CreateRectangleGeom(mPhysicsSimulator, body, rectangleWidth, rectangleHeight);

            // Here the static flag is set before the world object is built, while the other
            // methods set it afterwards; either way it lands on the same body.
            if (mass == 0)
            {
                body.IsStatic = true;
            }

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            return worldObject;
        }

        public TFarseerWorldObject CreateRectangleWorldObject(string meshFileID, float mass, float width, float height)
        {
            TSceneNode sceneNode = mSceneManager.CreateSceneNode("");

            Model model = mBaseGame.ContentManager.Load<Model>(meshFileID);

            TMeshEntity meshEntity = new TMeshEntity(model);

            sceneNode.AddEntity(meshEntity);

            // The explicit width and height size the physics shape regardless of the loaded model,
            // which only supplies the visuals.
            Body body = BodyFactory.Instance.CreateRectangleBody(mPhysicsSimulator, width, height, Math.Max(mass, 1.0f));

            Geom geom = GeomFactory.Instance.CreateRectangleGeom(mPhysicsSimulator, body, width, height);

            TFarseerWorldObject worldObject = new TFarseerWorldObject(mCurrentObjectID++, sceneNode, body, geom);
            mWorldObjects.Add(worldObject);

            if (mass == 0)
            {
                body.IsStatic = true;
            }

            return worldObject;
        }
        #endregion

        #region Remove function

        public void RemoveWorldObject(TFarseerWorldObject worldObject)
        {
            // Parent is dereferenced, so the scene node must still be attached to a parent when
            // this is called.
            worldObject.SceneNode.Parent.RemoveChild(worldObject.SceneNode);

            // Geom goes first, then the body it is attached to.
            mPhysicsSimulator.Remove(worldObject.Geom);
            mPhysicsSimulator.Remove(worldObject.Body);

            // Objects after this one move down one index, so indices held from GetWorldObject are
            // stale after a removal.
            mWorldObjects.Remove(worldObject);
        }
        #endregion

        #region Debug

        /// <summary>
        /// Empty: this manager draws no debug shapes.
        /// </summary>
        public override void DrawAllBoxBodies()
        {

        }
        #endregion

        #region Access methods

        /// <summary>
        /// Throws outside 0 to WorldObjectCount - 1, as List indexing does.
        /// </summary>
        public TFarseerWorldObject GetWorldObject(int index)
        {
            return mWorldObjects[index];
        }
        #endregion

        #region Properties

        public PhysicsSimulator PhysicsSimulator
        {
            get { return mPhysicsSimulator; }
        }

        public int WorldObjectCount
        {
            get { return mWorldObjects.Count; }
        }
        #endregion

        /// <summary>
        /// Shared edge count for all three circle methods.
        /// </summary>
        static int sDefaultCircleNumberOfEdge = 8;
    }
}
