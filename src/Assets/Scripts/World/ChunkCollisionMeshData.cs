/*
 * Holds the vertex and index lists for a chunk's collision mesh. Each list is borrowed from a
 * shared pool only the first time it is read, so unused data holds no pooled list. Cleanup empties
 * both lists, passes them to RemoveFromPool and nulls the fields, so a later read borrows fresh
 * lists.
 */
using JalleNor.PixCraft.ObjectPooling;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    public class ChunkCollisionMeshData
    {
        private ReusableList<Vector3> _verts;
        private ReusableList<int> _indexes;

        public ReusableList<Vector3> Verts
        {
            get
            {
                if (_verts == null)
                {
                    _verts = ListPoolerController.Current.Vector3Pool.GetObject();
                }
                return _verts;
            }
            set => _verts = value;
        }

        public ReusableList<int> Indexes
        {
            get
            {
                if (_indexes == null)
                {
                    _indexes = ListPoolerController.Current.IntPool.GetObject();
                }
                return _indexes;
            }
            set => _indexes = value;
        }

        /// <summary>
        /// A list that was never used is fetched through its getter here, only to be cleared and
        /// released.
        /// </summary>
        public void Cleanup()
        {
            Verts.Clear();
            Indexes.Clear();
            
            ListPoolerController.Current.Vector3Pool.RemoveFromPool(Verts);
            Verts = null;
            
            ListPoolerController.Current.IntPool.RemoveFromPool(Indexes);
            Indexes = null;
        }
    }
}
