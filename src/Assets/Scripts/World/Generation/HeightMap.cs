 /*
  * Builds a random terrain height grid out of raised or sunken square pyramids. GenerateHeightMap
  * makes a flat map and picks random peak positions and heights, kept away from the edges. For
  * each peak it draws a pyramid into a blank map of its own, then merges all of these into the
  * result. Within a pyramid map a cell still at 0 counts as unwritten, so the first value written
  * to a cell wins. The merge also reads 0 as no data.
  */
 using System;
using System.Collections.Generic;
using System.Linq;

namespace JalleNor.PixCraft.World.Generation
{
    public class HeightMap
    {
        private int _height;
        private int _width;
        private int _worldCenterX;
        private int _worldCenterZ;
        /// <summary>
        /// Indexed [x][z]: the outer array runs along Width and the inner along Height, so Height
        /// is the Z extent and not a vertical size; each cell's Y is its terrain height.
        /// </summary>
        private GridPoint[][] _gridPoints;
        
        /// <summary>
        /// Order matters: CreateCenterLinesOnSides casts its loop index 0 to 3 to this enum, giving
        /// N as -Z, S as +Z, E as +X and W as -X.
        /// </summary>
        private enum Directions
        {
            N, S, E, W
        }

        public HeightMap(int width, int height)
        {
            Width = width;
            Height = height;
            GridPoints = new GridPoint[Width][];
          
            for (int w = 0; w < Width; w++)
            {
                GridPoints[w] = new GridPoint[Height];
                for (int h = 0; h < Height; h++)
                {
                    GridPoints[w][h] = new GridPoint(w, 0, h);
                }
            }
       }

        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public int WorldCenterX
        {
            get
            {
                return _worldCenterX;
            }
            set
            {
                _worldCenterX = value;
            }
        }

        public int WorldCenterZ
        {
            get
            {
                return _worldCenterZ;
            }
            set
            {
                _worldCenterZ = value;
            }
        }

        public GridPoint[][] GridPoints
        {
            get
            {
                return _gridPoints;
            }
            set
            {
                _gridPoints = value;
            }
        }
        
        /// <summary>
        /// The System.Random is unseeded and made anew on each call, so the same arguments give a
        /// different map each time.
        /// </summary>
        public static HeightMap GenerateHeightMap(int width, int height, int maxY, int minY, int numberOfFocusPoints, int maxSteepness, int minSteepness)
        {
            HeightMap newHeightMap = new HeightMap(width, height);
            System.Random r = new System.Random();
            List<GridPoint> focusPoints = GenerateFocusPoints(newHeightMap, numberOfFocusPoints, maxY, minY, maxSteepness, r);
            FillOutFocusPoints(newHeightMap, focusPoints, maxSteepness, minSteepness, r);
            return newHeightMap;
        }

        /// <summary>
        /// The margin kept from every edge is the horizontal run of a maxSteepness slope rising to
        /// maxY. For example, 60 degrees and maxY 10 give tan 60 x 10 = 17.3, truncated to 17, so
        /// on a 64-wide map x is drawn from 17 to 45.
        /// </summary>
        private static List<GridPoint> GenerateFocusPoints(HeightMap heightMap, int numberOfFocusPoints, int maxY, int minY, int maxSteepness, System.Random rand)
        {
            int steepness = maxSteepness;
            var slopeTangent = steepness * Math.PI / 180;
            var distFromFocusPoint = (int)(Math.Tan(slopeTangent) * maxY);
            distFromFocusPoint = Math.Abs(distFromFocusPoint);

            List<GridPoint> retPoints = new List<GridPoint>();

            // If the margins on both sides would cover the whole width or height, no peaks are
            // made and the map stays flat.
            if (distFromFocusPoint * 2 >= heightMap.Width || distFromFocusPoint * 2 >= heightMap.Height)
            {
                return retPoints;
            }

            for (int i = 0; i < numberOfFocusPoints; ++i)
            {
                //pick x, z
                int x = rand.Next(distFromFocusPoint, heightMap.Width-(distFromFocusPoint + 1));
                int z = rand.Next(distFromFocusPoint, heightMap.Height - (distFromFocusPoint + 1));


                // Random.Next excludes its upper bound, so peak heights run from minY to maxY - 1,
                // and Next throws if minY is greater than maxY.
                int focusY = rand.Next(minY, maxY);

                retPoints.Add(new GridPoint(x, focusY, z));
            }

            return retPoints;
        }

        /// <summary>
        /// Each peak has its own blank map, so one pyramid's writes never block another's
        /// unwritten-cell checks; overlaps are settled only in MergeHeightMaps.
        /// </summary>
        private static void FillOutFocusPoints(HeightMap heightMap, List<GridPoint> focusPoints, int maxSteepness, int minSteepness, System.Random rand)
        {
         
            if (maxSteepness >= 90) { maxSteepness = 90; } else if (maxSteepness <= 0) { maxSteepness = 1; }
            if (minSteepness >= 90) { minSteepness = 90; } else if (minSteepness <= 0) { minSteepness = 1; }
            // After both are clamped to 1 to 90, max is forced above min; for example, min 30 and
            // max 20 become 30 and 31.
            if (maxSteepness <= minSteepness) { maxSteepness = minSteepness + 1; }

            List<HeightMap> focusPointsInHeightMaps = new List<HeightMap>();

            foreach (var fp in focusPoints)
            {
                //try to pick something from the min to max steepness range
                int distFromFocusPoint = ComputeDistanceFromFocusPoint (fp, heightMap, minSteepness, maxSteepness, rand);

                HeightMap fpHeightMap = new HeightMap(heightMap.Width, heightMap.Height);
                FillOutFocusPoint(fp, fpHeightMap, distFromFocusPoint);

                focusPointsInHeightMaps.Add(fpHeightMap);
            }

            MergeHeightMaps(heightMap, focusPointsInHeightMaps);
        }

        /// <summary>
        /// A 0 in a peak map is skipped. Positive values keep the highest; negative values apply
        /// only where the result is 0 or below and keep the lowest. As a result a hill beats a pit
        /// in any order: a cell at -3 given 5 becomes 5, but a cell at 5 given -3 stays 5.
        /// </summary>
        private static void MergeHeightMaps(HeightMap heightMap, List<HeightMap> focusPointsInHeightMaps)
        {
            foreach (var fpHeightMap in focusPointsInHeightMaps)
            {
                for (int w = 0; w < fpHeightMap.Width; w++)
                {
                    for (int h = 0; h < fpHeightMap.Height; h++)
                    {
                        int fpY = fpHeightMap.GridPoints[w][h].Y;
                        if (fpY > 0)
                        {
                            if (fpY > heightMap.GridPoints[w][h].Y)
                            {
                                heightMap.GridPoints[w][h].SetY(fpY);
                            }
                        }
                        else if (fpY < 0)
                        {
                            if (heightMap.GridPoints[w][h].Y <= 0)
                            {
                                 if (fpY < heightMap.GridPoints[w][h].Y)
                                 {
                                     heightMap.GridPoints[w][h].SetY(fpY);
                                 }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The half-width is tan(steepness) x |peak Y|, truncated, with the steepness drawn from
        /// minSteepness up to maxSteepness - 1. For example, 60 degrees and Y 10 give 17.
        /// </summary>
        private static int ComputeDistanceFromFocusPoint(GridPoint point, HeightMap heightMap, int minSteepness, int maxSteepness, System.Random rand)
        {
            int steepness = rand.Next(minSteepness, maxSteepness);
            var slopeTangent = steepness * Math.PI / 180;
            var distFromFocusPoint = (int)(Math.Tan(slopeTangent) * point.Y);
            distFromFocusPoint = Math.Abs(distFromFocusPoint);

            //make sure it doesn't go beyond the flat plane
            if ((point.X + distFromFocusPoint) >= heightMap.Width) { distFromFocusPoint = heightMap.Width - point.X - 1;}
            if ((point.Z + distFromFocusPoint) >= heightMap.Height) { distFromFocusPoint = heightMap.Height - point.Z - 1; }
            // The low-side checks keep the pyramid off index 0; for example, a peak at X 5 with
            // half-width 17 is cut to 3. A later check overwrites an earlier one, so the last one
            // that fires decides.
            if ((point.X - distFromFocusPoint) < 1) { distFromFocusPoint = point.X - 2; }
            if ((point.Z - distFromFocusPoint) < 1) { distFromFocusPoint = point.Z - 2; }

            // This floor also keeps the division by distance in CreateCenterLinesOnSides away from
            // zero.
            if (distFromFocusPoint < 2) { distFromFocusPoint = 2; }

            return distFromFocusPoint;

        }

        private static void FillOutFocusPoint(GridPoint point, HeightMap heightMap, int distance)
        {
            // The angle is atan(half-width / peak Y) in degrees. Below 46, that is a half-width
            // under about 1.04 x |Y|, the peak is dropped and its map stays all 0, adding nothing
            // in the merge. For example, half-width 17 and Y 10 give about 59.5 degrees, so that
            // peak is drawn.
            double angleInDegrees = Math.Atan(distance / (float)point.Y) / (Math.PI / 180);
            if (Math.Abs(angleInDegrees) < 46) //tan 46 is about 1. make it lower, to make it more noticable
            {
                heightMap.GridPoints[point.X][point.Z].IsFocusPoint = false;
                heightMap.GridPoints[point.X][point.Z].SetY(0);
                return;
            }

            heightMap.GridPoints[point.X][point.Z].IsFocusPoint = true;
            heightMap.GridPoints[point.X][point.Z].SetY(point.Y);

            //make sloped center Line on "each" side of the 4 focus triangles
            Dictionary<Directions, List<int>> slopePoints = CreateCenterLinesOnSides(point, heightMap, distance);

            int fpX = point.X;
            // Holds the peak's Z, the map's second index.
            int fpY = point.Z;

            int offset = 1;
            // Offset steps outward ring by ring from 1 to distance - 1, while i walks along the
            // center lines. A cell a columns and b rows from the peak is first reached when offset
            // is min(a, b), with i equal to max(a, b). Since only cells still at 0 are written, it
            // gets the line height at max(a, b), which gives a square pyramid.
            for (int d = 0; d < distance - 1; ++d)
            {
                for (int i = 0; i < distance; i++)
                {
                    int slopeIndex = i;
                    FillFocusSidePointY(heightMap, distance, fpX, fpY, offset, fpY - i, slopePoints, slopeIndex, Directions.N);
                    FillFocusSidePointY(heightMap, distance, fpX, fpY, offset, fpY + i, slopePoints, slopeIndex, Directions.S);

                    FillFocusSidePointX(heightMap, distance, fpX, fpY, offset, fpX - i, slopePoints, slopeIndex, Directions.W);
                    FillFocusSidePointX(heightMap, distance, fpX, fpY, offset, fpX + i, slopePoints, slopeIndex, Directions.E);
                }

                offset++;
            }
        }

        /// <summary>
        /// Writes the N or S line height at directionIndex into the cells offset columns to either
        /// side of the peak in row currentY; rows outside the map are skipped.
        /// </summary>
        private static void FillFocusSidePointY(HeightMap heightMap, int distance, int px, int py, 
            int offset, int currentY, 
            Dictionary<Directions, List<int>> slopePoints, int directionIndex, Directions direction)
        {
            if (currentY < 0) { return; }
            if (currentY >= heightMap.Height) { return; }

            int height = slopePoints[direction][directionIndex];
            if (CanUpdateGridPoint(offset, distance, px + offset, currentY, height, px, py, heightMap))
            {
                heightMap.GridPoints[px + offset][currentY].SetY(height);
            }

            if (CanUpdateGridPoint(offset, distance, px - offset, currentY, height, px, py, heightMap))
            {
                heightMap.GridPoints[px - offset][currentY].SetY(height);
            }
        }

        /// <summary>
        /// Counterpart of FillFocusSidePointY for the E and W faces: column currentX, with rows
        /// offset to either side of the peak's Z.
        /// </summary>
        private static void FillFocusSidePointX(HeightMap heightMap, int distance, int px, int py,
            int offset, int currentX,
            Dictionary<Directions, List<int>> slopePoints, int directionIndex, Directions direction)
        {
            if (currentX < 0) { return; }
            if (currentX >= heightMap.Width) { return; }

            int height = slopePoints[direction][directionIndex];
            if (CanUpdateGridPoint(offset, distance, currentX, py - offset, height, px, py, heightMap))
            {
                heightMap.GridPoints[currentX][py - offset].SetY(height);
            }

            if (CanUpdateGridPoint(offset, distance, currentX, py + offset, height, px, py, heightMap))
            {
                heightMap.GridPoints[currentX][py + offset].SetY(height);
            }
        }

        /// <summary>
        /// Writes the four center lines from the peak along -Z, +Z, +X and -X and returns, for each
        /// direction, the heights indexed by step from the peak. Steps past the edge are clamped
        /// onto the edge cell, which only the first write sets.
        /// </summary>
        private static Dictionary<Directions, List<int>> CreateCenterLinesOnSides(GridPoint point, HeightMap heightMap, int distance)
        {
            Dictionary<Directions, List<int>> slopePoints = new Dictionary<Directions, List<int>>();

            for (int s = 0; s < 4; s++)
            {
                // (Abs of point.Y - distance) = (Abs of slopePoint - 0)/(distance)
                var slopePointWithoutDistance = (float)point.Y / (float)distance;

                for (int d = 0; d < distance; d++)
                {
                    // Linear fall-off: Y 10 and distance 4 give 2.5 x (4, 3, 2, 1), truncated to
                    // 10, 7, 5, 2. At step 0 the cell is the peak, which is already non-zero and
                    // so left alone.
                    var slopePoint = (int)(slopePointWithoutDistance * (distance - d));

                    int sx = point.X;
                    int sy = point.Z;

                    if (s == 0)
                    {
                        sy = sy - d;
                        if (sy < 0) { sy = 0; }
                    }
                    else if (s == 1)
                    {
                        sy = sy + d;
                        if (sy >= heightMap.Height) { sy = heightMap.Height - 1; }
                    }
                    else if (s == 2)
                    {
                        sx = sx + d;
                        if (sx >= heightMap.Width) { sx = heightMap.Width - 1; }
                    }
                    else if (s == 3)
                    {
                        sx = sx - d;
                        if (sx < 0) { sx = 0; }
                    }

                    //make sure the slope point is never zero
                    if (slopePoint == 0)
                    {
                        // A value of 1 or -1 keeps 0 meaning unwritten for CanUpdateGridPoint and
                        // the merge, and its sign follows the peak so pits stay negative.
                        slopePoint = (point.Y < 0) ? -1 : 1;
                    }

                    if (!slopePoints.ContainsKey((Directions)s))
                    {
                        slopePoints.Add((Directions)s, new List<int>());
                    }
                    slopePoints[(Directions)s].Add(slopePoint);

                    if (CanUpdateGridPoint(0, distance, sx, sy, slopePoint, point.X, point.Z, heightMap))
                    {
                        heightMap.GridPoints[sx][sy].SetY(slopePoint);
                    }
                }
            }
            return slopePoints;
        }

        /// <summary>
        /// A write is allowed only while offset is inside the half-width and the cell is still 0,
        /// so the first writer wins.
        /// </summary>
        private static bool CanUpdateGridPoint(int offset, int distance, int x, int y, int height, int focusPointX, int focusPointY, HeightMap heightMap)
        {
            if (offset >= distance) { return false; }
            if (heightMap.GridPoints[x][y].Y != 0) { return false; }

            return true;
        }

        private static int ClampToHeightMapBoundaryV(int p, HeightMap heightMap)
        {
            if (p < 0)
            {
                p = 0;
            }
            else if (p >= heightMap.Height)
            {
                p = heightMap.Height - 1;
            }

            return p;
        }

        private static int ClampToHeightMapBoundaryH(int p, HeightMap heightMap)
        {
            if (p < 0)
            {
                p = 0;
            }
            else if (p >= heightMap.Width)
            {
                p = heightMap.Width - 1;
            }

            return p;
        }

        private GridPoint GetGridPointForCoord(int x, int y)
        {
            return new GridPoint(x, 0, y);
        }


    }
}
