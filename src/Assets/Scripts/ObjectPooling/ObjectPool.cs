/*
 * Keeps instances of one prefab so GameObjects are reused instead of being instantiated and
 * destroyed. Instances wait disabled in InactiveObjects until GetObject moves the first one to
 * ActiveObjects. RemoveFromPool disables an instance and moves it back. The owning
 * ObjectPoolerController supplies the default size and decides whether an empty pool may grow.
 * GetObject returns an instance without activating or moving it, so it is still inactive and
 * wherever it was left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class ObjectPool
    {
        private GameObject _prefab;
        private int _maxPoolSize;

        private ObjectPoolerController _controller;

        private string _name = string.Empty;
        private LinkedList<GameObject> _inactiveObjects = new LinkedList<GameObject>();
        private LinkedList<GameObject> _activeObjects = new LinkedList<GameObject>();

        public ObjectPool(string name, GameObject prefab, ObjectPoolerController controller, int poolSize = -1)
        {
            Name = name;
            Prefab = prefab;
            Controller = controller;
            // With -1 the size comes from the controller's DefaultPoolSize, which starts at 10.
            MaxPoolSize = poolSize == -1 ? Controller.DefaultPoolSize : poolSize;
            RebuildPool(MaxPoolSize);
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public GameObject Prefab
        {
            get { return _prefab; }
            private set { _prefab = value; }
        }

        public LinkedList<GameObject> InactiveObjects
        {
            get { return _inactiveObjects; }
            private set { _inactiveObjects = value; }
        }

        public LinkedList<GameObject> ActiveObjects
        {
            get { return _activeObjects; }
            set { _activeObjects = value; }
        }

        public int MaxPoolSize
        {
            get { return _maxPoolSize; }
            set { _maxPoolSize = value; }
        }

        private ObjectPoolerController Controller
        {
            get { return _controller; }
            set { _controller = value; }
        }

        public GameObject GetObject()
        {
            if (InactiveObjects.Count > 0)
            {
                var value = InactiveObjects.First.Value;
                InactiveObjects.RemoveFirst();
                ActiveObjects.AddLast(value);
                return value;
            }

            if (Controller.DefaultGrowPools)
            {
                // A grown instance comes straight from Instantiate at the origin, so it is not
                // disabled the way prebuilt instances are.
                var obj = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
                ActiveObjects.AddLast(obj);
                // MaxPoolSize rises with every extra instance, so it tracks how many instances
                // exist.
                MaxPoolSize++;

                return obj;
            }

            // When growth is off, an exhausted pool yields null, which callers must handle.
            return null;
        }

        public void RemoveFromPool(GameObject obj)
        {
            // The object is disabled before the move, so a returned instance stops rendering and
            // updating at once.
            obj.SetActive(false);
            ActiveObjects.Remove(obj);
            InactiveObjects.AddLast(obj);
        }

        /// <summary>
        /// Every instance is destroyed, including ones currently handed out, so references that
        /// callers hold point to destroyed objects afterwards.
        /// </summary>
        public void RebuildPool(int size)
        {
            if (ActiveObjects.Count > 0)
            {
                foreach (var obj in ActiveObjects)
                {
                    GameObject.Destroy(obj);
                }
            }
            ActiveObjects.Clear();

            if (InactiveObjects.Count > 0)
            {
                foreach (var obj in InactiveObjects)
                {
                    GameObject.Destroy(obj);
                }
            }
            InactiveObjects.Clear();

            MaxPoolSize = size;

            for (var i = 0; i < MaxPoolSize; i++)
            {
                var obj = GameObject.Instantiate(Prefab, Vector3.zero, Quaternion.identity);
                // Prebuilt instances are disabled immediately, so they stay hidden until a caller
                // enables them.
                obj.SetActive(false);
                InactiveObjects.AddLast(obj);
            }
        }
    }
}
