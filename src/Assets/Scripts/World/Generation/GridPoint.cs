 /*
  * Represents one grid cell: X and Z are fixed at construction, while the height Y and the
  * focus-point flag can change afterwards.
  */
 namespace JalleNor.PixCraft.World.Generation
{
    public class GridPoint 
    {
        private readonly int _x;
        private int _y;
        private readonly int _z;
        private bool _isFocusPoint;

        public GridPoint(int x, int y, int z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public int X
        {
            get
            {
                return _x;
            }
        }

        public int Y
        {
            get
            {
                return _y;
            }
        }

        public int Z
        {
            get
            {
                return _z;
            }
        }

        public bool IsFocusPoint
        {
            get
            {
                return _isFocusPoint;
            }
            set
            {
                _isFocusPoint = value;
            }
        }

        /// <summary>
        /// Y has no setter, so HeightMap's fill and merge steps raise or lower a cell only through
        /// this method.
        /// </summary>
        public void SetY(int y)
        {
            _y = y;
        }
    }
}
