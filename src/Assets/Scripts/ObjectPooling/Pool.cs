/*
 * Generic pool of objects built with a parameterless constructor. GetObject takes the front spare
 * and passes it through the OnGetObject hook; when no spare is left, it creates a new object and
 * increments MaxPoolSize instead. RemoveFromPool appends a returned object to the spare list.
 * GetObject, RemoveFromPool and RebuildPool each hold the same private lock, so no two of them run
 * at once on one pool.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class Pool<T> where T : new()
    {
        private int _maxPoolSize;
        private LinkedList<T> _inactiveObjects = new LinkedList<T>();

        private object PoolLock = new object();

        public Pool(int poolSize = -1)
        {
            // Passing -1 creates 10 instances up front.
            MaxPoolSize = poolSize == -1 ? 10 : poolSize;
            RebuildPool(MaxPoolSize);
        }

        public LinkedList<T> InactiveObjects
        {
            get { return _inactiveObjects; }
            private set { _inactiveObjects = value; }
        }

        public int MaxPoolSize
        {
            get { return _maxPoolSize; }
            set { _maxPoolSize = value; }
        }

        public T GetObject()
        {
            lock (PoolLock)
            {
                if (InactiveObjects.Count > 0)
                {
                    var returnObject = InactiveObjects.FirstOrDefault();
                    try
                    {
                        InactiveObjects.RemoveFirst();
                    }
                    catch(Exception e)
                    {
                        Debug.LogErrorFormat("Value: {0}", InactiveObjects.First.Value);
                        Debug.LogErrorFormat("{0}", returnObject);
                        Debug.LogException(e);
                    }

                    // The hook runs only for reused objects, not for ones created further down.
                    OnGetObject(returnObject);
                    return returnObject;
                }

                // New objects are not tracked; they enter the spare list only when passed to
                // RemoveFromPool.
                var value = new T();
                MaxPoolSize++;

                return value;
            }
        }

        public void RemoveFromPool(T obj)
        {
            lock (PoolLock)
            {
                // Null returns are ignored, so they never become spares.
                if (obj != null)
                    InactiveObjects.AddLast(obj);
            }
        }

        public void RebuildPool(int size)
        {
            lock (PoolLock)
            {
                // Rebuilding discards the current spares, and objects still handed out can later
                // be returned into the new set.
                InactiveObjects.Clear();

                MaxPoolSize = size;

                for (var i = 0; i < MaxPoolSize; i++)
                {
                    var obj = new T();
                    InactiveObjects.AddLast(obj);
                }
            }
        }

        protected virtual void OnGetObject(T o)
        { }
    }
}
