/*
 * Pool of ReusableList instances, 200 by default, that empties each reused list before handing it
 * out, so callers never see old items.
 */
using UnityEngine;

namespace JalleNor.PixCraft.ObjectPooling
{
    public class ListPool<T> : Pool<ReusableList<T>>
    {
        public ListPool(int poolSize = -1) : base(poolSize == -1 ? 200 : poolSize)
        { }

        protected override void OnGetObject(ReusableList<T> o)
        {
            o.Clear();
        }
    }
}
