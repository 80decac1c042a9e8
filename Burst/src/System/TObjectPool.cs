/*
 * Recycles objects of a type with a parameterless constructor. CreateObject takes one from the
 * free stack or constructs a new one, and RemoveObject moves it back.
 */
using System;
using System.Collections.Generic;

namespace Burst.System
{
    public class TObjectPool<T> where T : new()
    {
        #region Fields (2)
        private List<T> mObjects = new List<T>();
        private Stack<T> mFreeObjects = new Stack<T>();

        #endregion Fields

        #region Constructors (1)

        public TObjectPool()
        {

        }
        #endregion Constructors

        #region Methods (3)
        public T CreateObject()
        {
            // Reused objects come back with whatever state they had when removed.
            T newObject = mFreeObjects.Count > 0 ? mFreeObjects.Pop() : new T();
            mObjects.Add(newObject);

            return newObject;
        }

        // Removes the Object, and add it to free object list
        public void RemoveObject(T obj)
        {
            // Removal searches the active list by equality and drops the first match.
            mObjects.Remove(obj);
            mFreeObjects.Push(obj);
        }

        public int ActiveObjectCount
        {
            get { return mObjects.Count; }
        }

        public int FreeObjectCount
        {
            get { return mFreeObjects.Count; }
        }
        #endregion Methods
    } 
}
