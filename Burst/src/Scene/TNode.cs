/*
 * Forms a tree of nodes, each with a local position, rotation and scale, and lazily works out
 * derived world values by combining them with its parent's. Changing position, rotation or parent
 * marks the node dirty through RequireUpdate, and derived getters recompute on demand. Update()
 * walks the tree top-down, recomputing each child that is dirty or whose parent just changed.
 * UpdateFromParent reads the parent's derived getters, so a dirty chain resolves upward first.
 * Update(float dt) is a separate recursive per-frame hook.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Burst.Scene
{
	public class TNode
	{
		#region Fields (16) 
		protected string mName;
		protected List<TNode> mChildren = new List<TNode>();

		protected TNode mParent;

        protected Vector3 mPosition = Vector3.Zero;
        protected Matrix mRotation = Matrix.Identity;
        protected Vector3 mScale = Vector3.One;

        protected Vector3 mDerivedPosition = Vector3.Zero;
        protected Matrix mDerivedRotation = Matrix.Identity;
        protected Vector3 mDerivedScale = Vector3.One;

		/// <summary>
		/// Set by RequireUpdate when this node's local values or parent change; cleared once
		/// derived values are rebuilt.
		/// </summary>
		protected bool mNeedUpdateFromParent;
		protected bool mInheritOrientation = true;
		protected bool mInheritScale = true;

        protected Matrix mCachedTransform = Matrix.Identity;

        /// <summary>
        /// When true, Update() recomputes every child whether or not it is dirty itself.
        /// </summary>
        protected bool mNeedUpdateAllChildren = true;
		protected bool mNeedRebuildTransform = true;

        protected List<TNode> mChildrenToUpdate = new List<TNode>();
		#endregion Fields 

		#region Constructors (1) 

		public TNode(string name)
		{
			mName = name;
		}
		#endregion Constructors 


		#region Methods (5) 

		// Public Methods (3) 

		public void AddChild(TNode node)
		{
			mChildren.Add(node);
			// Setting Parent marks the child dirty, so its derived values are rebuilt against this
			// node.
			node.Parent = this;
		}

		public void RemoveChild(TNode node)
		{
			mChildren.Remove(node);
		}

		public void Update()
		{
			for (int i = 0; i < mChildren.Count; ++i)
			{
                // Each child is recomputed before its own subtree is visited, so grandchildren see
                // fresh parent values. The flag is cleared only after all children are done.
                if (mChildren[i].mNeedUpdateFromParent || mNeedUpdateAllChildren)
					mChildren[i].UpdateFromParent();
				mChildren[i].Update();
			}
			mNeedUpdateAllChildren = false;
		}

        public virtual void Update(float dt)
        {
            for (int i = 0; i < mChildren.Count; ++i)
            {
                mChildren[i].Update(dt);
            }
        }

		// Protected Methods (2) 

		protected void UpdateFromParent()
		{
			if (mParent == null)
			{
                mDerivedPosition = mPosition;
                mDerivedRotation = mRotation;
                mDerivedScale = mScale;

            }
			else
			{
				if (mInheritOrientation)
				{
					mDerivedRotation = mParent.DerivedRotation * mRotation;
				}
				else
				{
					mDerivedRotation = mRotation;
				}

				if (mInheritScale)
				{
					mDerivedScale = mParent.DerivedScale * mScale;
				}
				else
				{
					mDerivedScale = mScale;
				}

                // Example: parent at (10,0,0) with a 90° rotation about Y and scale 2, child at
                // local (1,0,0). The offset turns to (0,0,-1) and the derived position is
                // (10,0,-1), while the derived scale is twice the child's.
                Vector3 displacement;
                Matrix parentRotation = mParent.DerivedRotation;
                // The offset is rotated by the parent's derived rotation but not scaled by the
                // parent's scale.
                Vector3.Transform(ref mPosition, ref parentRotation, out displacement);

				mDerivedPosition = mParent.DerivedPosition + displacement;
			}
			// UpdateTransform is a subclass hook, run after the derived values are set.
			UpdateTransform();
			mNeedUpdateFromParent = false;
			// The children's derived values depend on the ones just worked out.
			mNeedUpdateAllChildren = true;
			mNeedRebuildTransform = true;
		}

		protected void RequireUpdate()
		{
			mNeedUpdateFromParent = true;
			mNeedUpdateAllChildren = true;
			mNeedRebuildTransform = true;
		}

		protected virtual void UpdateTransform()
		{

		}
		#endregion Methods 

		#region Properties (10) 


		public TNode Parent
		{
			get { return mParent; }
            set 
			{ 
				mParent = value;
				RequireUpdate();
			}
		}

        /// <summary>
        /// Returns the live list; adding through it skips setting the child's Parent.
        /// </summary>
        public List<TNode> Children
        {
            get { return mChildren; }
        }

		public string Name
		{
			get { return mName; }
			set 
			{
                mName = value;
			}
		}

        public Vector3 Position
		{
			get { return mPosition; }
			set 
			{
				// Assigning an equal position does not mark the node dirty.
				if (mPosition != value)
				{
					mPosition = value;
					RequireUpdate();
				}
			}
		}

        public Vector3 Scale
        {
            get { return mScale; }
        }

        public Matrix Rotation
        {
            get { return mRotation; }
            set
            {
                if (mRotation != value)
                {
                    mRotation = value;
                    RequireUpdate();
                }
            }
        }

        public Vector3 DerivedPosition
		{
			get 
            {
                // A dirty node recomputes on read, which may in turn recompute its ancestors
                // through their getters.
                if (mNeedUpdateFromParent)
                {
                    UpdateFromParent();
                }
                return mDerivedPosition; 
            }
		}

        public Matrix DerivedRotation
        {
            get
            {
                if (mNeedUpdateFromParent)
                {
                    UpdateFromParent();
                }

                return mDerivedRotation;
            }
        }

        public Vector3 DerivedScale
        {
            get 
            {
                if (mNeedUpdateFromParent)
                {
                    UpdateFromParent();
                }

                return mDerivedScale; 
            }
        }

        public Matrix WorldTransform
        {
            get 
            {
                if (mNeedRebuildTransform)
                {
                    mNeedRebuildTransform = false;
                    // Scale is applied first, then rotation, and the derived position is written
                    // into the translation row.
                    mCachedTransform = Matrix.CreateScale(mDerivedScale) * mDerivedRotation;
                    mCachedTransform.Translation = mDerivedPosition;
                }

                return mCachedTransform; 
            }
        }

		public bool InheritOrientation
		{
			get { return mInheritOrientation; }
			set { mInheritOrientation = value; }
		}

		public bool InheritScale
		{
			get { return mInheritScale; }
			set { mInheritScale = value; }
		}
	} 
}
#endregion Properties 
