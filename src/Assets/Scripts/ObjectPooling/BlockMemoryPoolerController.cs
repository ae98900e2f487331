/*
 * Unity component that exposes one shared BlockMemoryPool through the static Current, which Awake
 * assigns. The pool is built by its field initializer, so its 25 default arrays exist as soon as
 * the component is created.
 */
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class BlockMemoryPoolerController : MonoBehaviour
    {
        public static BlockMemoryPoolerController Current;

        public int DefaultPoolSize = 50;

        public bool DefaultGrowPools = true;

        private BlockMemoryPool _pool = new BlockMemoryPool();

        public BlockMemoryPool Pool
        {
            get { return _pool; }
            private set { _pool = value; }
        }

        public void Awake()
        {
            Current = this;
        }
    }
}
