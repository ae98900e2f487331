/*
 * Carries the render data for one chunk mesh: its GameObject plus vertex, index, UV and color
 * lists. Each list property borrows from its own type-specific pool on first read and caches the
 * result, so callers can read and append without setup. Cleanup releases all four lists through
 * RemoveFromPool and nulls the fields; the Mesh reference is left as it is.
 */
using JalleNor.PixCraft.ObjectPooling;
using UnityEngine;

namespace JalleNor.PixCraft.World
{
    public class ChunkMeshData
    {
        private GameObject _mesh;
        
        private ReusableList<Vector3> _verts;
        private ReusableList<int> _indexes;
        private ReusableList<Vector2> _uvs;
        private ReusableList<Color> _colors;

        public GameObject Mesh
        {
            get => _mesh;
            set => _mesh = value;
        }

        /// <summary>
        /// Lazy getter: the pool is used only while the field is null, and after Cleanup sets it
        /// back to null the next read borrows a new list.
        /// </summary>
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

        public ReusableList<Vector2> UVs
        {
            get
            {
                if (_uvs == null)
                {
                    _uvs = ListPoolerController.Current.Vector2Pool.GetObject();
                }
                
                return _uvs;
            }
            
            set => _uvs = value;
        }
        
        public ReusableList<Color> Colors
        {
            get
            {
                if (_colors == null)
                {
                    _colors = ListPoolerController.Current.ColorPool.GetObject();
                }
                
                return _colors;
            }
            
            set => _colors = value;
        }

        /// <summary>
        /// Each list is emptied before it is passed on, then nulled through its setter. On a fresh
        /// instance, Cleanup still borrows all four lists through the getters and releases them
        /// again.
        /// </summary>
        public void Cleanup()
        {
            Verts.Clear();
            Indexes.Clear();
            Colors.Clear();
            UVs.Clear();
            
            ListPoolerController.Current.Vector3Pool.RemoveFromPool(Verts);
            Verts = null;
            
            ListPoolerController.Current.IntPool.RemoveFromPool(Indexes);
            Indexes = null;
            
            ListPoolerController.Current.ColorPool.RemoveFromPool(Colors);
            Colors = null;
            
            ListPoolerController.Current.Vector2Pool.RemoveFromPool(UVs);
            UVs = null;
        }
    }
}
