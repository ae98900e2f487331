/*
 * Unity component that publishes four shared ReusableList pools, for int, Vector2, Vector3 and
 * Color elements, through the static Current. Awake assigns Current, and code that reads it
 * earlier sees null.
 */
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class ListPoolerController : MonoBehaviour
    {
        public static ListPoolerController Current;

        public int DefaultPoolSize = 50;
        public bool DefaultGrowPools = true;

        /// <summary>
        /// Each initializer fills a pool with 200 lists of 500 slots, so all four pools are
        /// allocated when the component is created.
        /// </summary>
        private ListPool<int> _intPool = new ListPool<int>();
        private ListPool<Vector2> _vector2Pool = new ListPool<Vector2>();
        private ListPool<Vector3> _vector3Pool = new ListPool<Vector3>();
        private ListPool<Color> _colorPool = new ListPool<Color>();

        public ListPool<int> IntPool
        {
            get { return _intPool; }
            private set { _intPool = value; }
        }

        public ListPool<Vector2> Vector2Pool
        {
            get { return _vector2Pool; }
            private set { _vector2Pool = value; }
        }

        public ListPool<Vector3> Vector3Pool
        {
            get { return _vector3Pool; }
            private set { _vector3Pool = value; }
        }

        public ListPool<Color> ColorPool
        {
            get { return _colorPool; }
            private set { _colorPool = value; }
        }

        public void Awake()
        {
            Current = this;
        }
    }
}
