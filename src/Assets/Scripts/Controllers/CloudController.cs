/*
 * Generates a drifting layer of blocky clouds over the biome. A seeded hash noise is sampled on a
 * grid, smoothed with a 3x3 weighted average and thresholded into a bool map, and each cloud cell
 * becomes a unit box in one mesh. Start centers the object on the biome, scales the mesh so the
 * grid spans it, allocates the map and builds once; Map must exist before any build. Update slides
 * the object along -x and advances the noise offset, then every Speed seconds rebuilds at the
 * advanced offset and snaps back to Origin. Rain and the sunlight period pick the threshold and
 * the material colours.
 */
using UnityEngine;
using JalleNor.PixCraft.World;

namespace JalleNor.PixCraft.Controllers
{
	/// <summary>
	/// Cloud controller.
	/// </summary>
	public class CloudController : MonoBehaviour
	{
		public ChunkMeshData MeshData { get { return _meshData; } set { _meshData = value; } }
		private ChunkMeshData _meshData = new ChunkMeshData();

		public GameObject CloudMesh;

		public Color CurrentCloudColor { get { return _currentCloudColor; } set { _currentCloudColor = value; } }
		public Color CurrentCloudBottomColor { get { return _currentCloudBottomColor; } set { _currentCloudBottomColor = value; } }

		public Color DayTimeColor;
		public Color SunDownColor;
		public Color NightTimeColor;
		public Color SunRiseColor;

		public Color DayTimeRainingColor;
		public Color SunDownRainingColor;
		public Color NightTimeRainingColor;
		public Color SunRiseRainingColor;


		/// <summary>
		/// Indexed [x][z]: Width arrays of Height entries each. True marks a cell that gets cloud
		/// geometry.
		/// </summary>
		private bool[][] _map;
		private Color _currentCloudColor = new Color ();
		private Color _currentCloudBottomColor = new Color ();

		public bool[][] Map { get { return _map; } set { _map = value; } }
	
		public int Width = 50;
		public int Height = 50;

		/// <summary>
		/// Noise sampling offset in grid cells. Update grows x by one cell per Speed seconds, and
		/// this class never changes y.
		/// </summary>
		private Vector2 _pos = new Vector2 ();
		public int Seed;

		/// <summary>
		/// Seconds per one-cell step. It divides both the offset rate and the movement rate, and it
		/// is the rebuild interval.
		/// </summary>
		public float Speed = 20f;
		private float _cloudPositionTimer = 0f;

		public Vector2 Pos { get { return _pos; } set { _pos = value; } }
		public Vector3 Origin { get { return _origin; } set { _origin = value; } }

		public float CloudPositionTimer { get { return _cloudPositionTimer; } set { _cloudPositionTimer = value; } }


		private Vector3 _origin = new Vector3 ();

		private bool _isRaining;
		public bool IsRaining { get { return _isRaining; } private set { _isRaining = value; } }

		/// <summary>
		/// Cloud cells counted by the last BuildCloudStructure. BuildMesh sizes its buffers from
		/// it, so both must run against the same Map.
		/// </summary>
		private int _pointCount;
		private int PointCount { get { return _pointCount; } set { _pointCount = value; } }


		/// <summary>
		/// Rebuilds the map with the new threshold but not the mesh, so the colours change at once
		/// while the shape changes at the next periodic rebuild. A repeated value returns early.
		/// </summary>
		public void SetIsRaining(bool isRaining)
		{
			if (isRaining == IsRaining)
			{
				return;
			}

			IsRaining = isRaining;
			BuildCloudStructure (false);
			SetTimePeriod (SunlightController.Current.Period);
		}

		private void Start()
		{
			// Removing before adding keeps at most one registration of this handler on the
			// sunlight controller.
			SunlightController.Current.OnPeriodChange -= OnPeriodChange;
			SunlightController.Current.OnPeriodChange += OnPeriodChange;

			// A zero Seed counts as unset, so a random one is drawn.
			if (Seed == 0)
			{
				Seed = WorldController.RandomNext();
			}

			Vector3 pos = transform.position;
			// Shifting back by half the biome's extent in blocks centers the cloud grid on this
			// object's starting position.
			pos.x -= WorldController.Current.BiomeWidth * Chunk.ChunkSizeX / 2f;
			pos.z -= WorldController.Current.BiomeHeight * Chunk.ChunkSizeZ / 2f;

			if (pos.x < 0)
			{
				pos.x -= 1;
			}

			if (pos.z < 0)
			{
				pos.z -= 1;
			}

			Origin = pos;

			// Stretches the grid so Width cells span the biome's width in blocks, and likewise for
			// depth. For example, a biome 200 blocks wide with Width 50 gives cells 4 units wide.
			CloudMesh.transform.localScale = new Vector3 ((float)(WorldController.Current.BiomeWidth * Chunk.ChunkSizeX) / (float)Width, 1, (float)(WorldController.Current.BiomeHeight * Chunk.ChunkSizeZ) / (float)Height);

			SetCloudPositionToOrigin ();
			
			// The map must be allocated before the first BuildCloudStructure, which writes every
			// cell.
			Map = new bool[Width][];

			for (int x = 0; x < Width; x++)
			{
				Map[x] = new bool[Height];
			}

			SetTimePeriod (SunlightController.Current.Period);
			BuildCloudStructure ();
		}

		private void SetCloudPositionToOrigin()
		{
			transform.position = Origin;
		}
	
		private void Update()
		{
			// Pos advances by deltaTime/Speed, so after Speed seconds it has moved about one cell.
			Vector2 pos = Pos;
			pos.x += Time.deltaTime / Speed;

			CloudPositionTimer += Time.deltaTime;

			Vector3 position = transform.position;
			// The object moves in -x by one cell width (the mesh's x scale) per Speed seconds.
			// This matches the one-cell shift of the sampled noise at the next rebuild.
			position.x -= Time.deltaTime * (CloudMesh.transform.localScale.x / Speed);
			transform.position = position;

			Pos = pos;

			// The new map is sampled at the advanced offset before the object returns to Origin.
			if (CloudPositionTimer > Speed)
			{
				CloudPositionTimer = 0;
				BuildCloudStructure ();
				SetCloudPositionToOrigin ();
			}

		}

		private void BuildCloudStructure(bool buildMesh = true)
		{
			PointCount = 0;

			// Two extra rows and columns give every map cell a full ring of eight neighbours in
			// data.
			int x1 = Width + 2;
			int z1 = Height + 2;
		
			float[,] data = new float[x1, z1];

			for (int x = 0 ; x < x1 ; ++x)
			{
				for (int z = 0 ; z < z1 ; z++)
				{
					// Noise returns values in (-1, 1], so data lies in (0, 256]. The truncated Pos
					// offsets the sampled window so it slides between rebuilds.
					data[x,z] = 128 + Noise(x + (int)Pos.x, z + (int)Pos.y) * 128;
				}
			}
		
			// Here x walks the depth axis and z the width axis, so data[z, x] and Map[z - 1][x -
			// 1] still index width first. Data index i+1 maps to map index i.
			for (int x = 1 ; x < z1 - 1 ; ++x)
			{
				for (int z = 1 ; z < x1 - 1 ;z++)
				{
					// The weights are 1/4 for the center, 1/8 for each side neighbour and 1/16 for
					// each diagonal, and they sum to 1. The result is therefore a smoothed average
					// in the same range as data.
					float center = data[z, x] / 4;
				
					float adjacency = ( data[z + 1, x]
					                   + data[z - 1, x]
					                   + data[z, x + 1]
					                   + data[z, x - 1]) / 8;
				
					float diagAdjacency	= ( data[z + 1, x + 1] 
					                       + data[z + 1, x - 1] 
					                       + data[z - 1, x + 1] 
					                       + data[z - 1, x - 1]) / 16;

					// Rain lowers the threshold from 150 to 70, giving more cloud. For example, a
					// flat region where every sample is 128 averages 128, which counts as cloud
					// only when raining.
					bool isCloudPart = center + adjacency + diagAdjacency > (IsRaining ? 70f : 150f);
					Map[z - 1][x - 1] = isCloudPart;

					if (isCloudPart)
					{
						PointCount++;
					}
				}
			}
		
			if (buildMesh)
			{
				BuildMesh ();
			}

		}

		private void BuildMesh()
		{
			// Without a mesh object nothing is filled, though the map and count stay computed.
			if (CloudMesh == null)
			{
				return;
			}

			// Buffers are sized for the worst case: a full cube per cloud cell, 6 faces of 4
			// vertices and 6 indices. Interior cells use less and leave zeroed trailing entries,
			// whose index triples are all 0 and draw nothing.
			Vector3[] verticies = new Vector3[PointCount * 4 * 6];
			int[] indices = new int[PointCount * 6 * 6];

			int vertCount = 0;
			int indexCount = 0;

			for (int x = 0 ; x < Width ; ++x)
			{
				for (int z = 0 ; z < Height ; ++z)
				{
					if (Map[x][z])
					{
						// A cell with cloud on all four sides gets only top and bottom faces,
						// since neighbours cover its sides. The bounds tests come first so
						// short-circuiting keeps neighbour lookups in range, which means edge
						// cells always get full cubes.
						if (x > 0 && Map [x-1][z] 
						    && x < Width - 1 && Map [x+1][z] 
						    && z > 0 && Map [x][z-1] 
						    && z < Height - 1 && Map [x][z+1]) 
						{
							AddCubeTopVerticies(verticies, x, 0, z, vertCount);
							AddIndexes(indices, vertCount, indexCount);

							vertCount += 4;
							indexCount += 6;

							AddCubeBottomVerticies(verticies, x, 0, z, vertCount);
							AddIndexes(indices, vertCount, indexCount);

							vertCount += 4;
							indexCount += 6;
						}
						else
						{
							AddCubeVerticies (verticies, indices, x, 0, z, vertCount, indexCount);

							vertCount += 6 * 4;
							indexCount += 6 * 6;
						}
					}
				}
			}

			// In Unity, reading MeshFilter.mesh gives this object its own mesh instance, which
			// each rebuild clears and refills.
			Mesh mesh = CloudMesh.GetComponent<MeshFilter>().mesh;

			if (mesh == null)
			{
				return;
			}

			mesh.Clear();
			mesh.vertices = verticies;
			mesh.triangles = indices;
			// Faces share no vertices, so the recalculated normals are flat per face.
			mesh.RecalculateNormals();
		}


		private float Noise(int x, int y)
		{
			// Integer hash of the cell and the seed. The mixing relies on int arithmetic wrapping
			// on overflow, which is C#'s default unchecked behaviour.
			int n = x + y * 57 + Seed * 131;
			n = (n << 13) ^ n;
			// Masking keeps the hash in 0..2^31-1, and scaling by 2^-30 gives 0 to just under 2.
			// Subtracting from 1 then yields a value in (-1, 1].
			return (1.0f - ((n * (n * n * 15731 + 789221) + 1376312589) & 0x7fffffff) * 0.000000000931322574615478515625f);
		}


		/// <summary>
		/// Emits six quads in the order top, bottom, left, right, near, far, each 4 vertices and 6
		/// indices further on. The index parameters are local copies, so the caller advances its
		/// own counters by 24 and 36 afterwards.
		/// </summary>
		private void AddCubeVerticies(Vector3[] verts, int[] indexes, int x, int y, int z, int vertIndex, int triangleIndex)
		{
			AddCubeTopVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
			vertIndex += 4;
			triangleIndex += 6;

			AddCubeBottomVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
			vertIndex += 4;
			triangleIndex += 6;

			AddCubeLeftVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
			vertIndex += 4;
			triangleIndex += 6;

			AddCubeRightVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
			vertIndex += 4;
			triangleIndex += 6;

			AddCubeNearVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
			vertIndex += 4;
			triangleIndex += 6;

			AddCubeFarVerticies (verts, x, y, z, vertIndex);
			AddIndexes (indexes, vertIndex, triangleIndex);
		}

		/// <summary>
		/// Each face helper writes four corners of one face of the unit cube at (x, y, z), starting
		/// at index, in loop order. That order sets the triangle winding and so which side is
		/// front-facing.
		/// </summary>
		private void AddCubeTopVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x,     y + 1, z);
			verts[index++] = new Vector3(x,     y + 1, z + 1);
			verts[index++] = new Vector3(x + 1, y + 1, z + 1);
			verts[index++] = new Vector3(x + 1, y + 1, z);
		}

		private void AddCubeBottomVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x,     y, z + 1);
			verts[index++] = new Vector3(x,     y, z);
			verts[index++] = new Vector3(x + 1, y, z);
			verts[index]   = new Vector3(x + 1, y, z + 1);
		}

		private void AddCubeLeftVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x,     y,     z + 1);
			verts[index++] = new Vector3(x,     y + 1, z + 1);
			verts[index++] = new Vector3(x,     y + 1, z);
			verts[index  ] = new Vector3(x,     y,     z);
		}

		private void AddCubeRightVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x + 1, y + 1, z + 1);
			verts[index++] = new Vector3(x + 1, y,     z + 1);
			verts[index++] = new Vector3(x + 1, y,     z);
			verts[index]   = new Vector3(x + 1, y + 1, z);
		}

		private void AddCubeNearVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x,     y,     z);
			verts[index++] = new Vector3(x,     y + 1, z);
			verts[index++] = new Vector3(x + 1, y + 1, z);
			verts[index]   = new Vector3(x + 1, y,     z);
		}

		private void AddCubeFarVerticies(Vector3[] verts, int x, int y, int z, int index)
		{
			verts[index++] = new Vector3(x,     y + 1, z + 1);
			verts[index++] = new Vector3(x,     y,     z + 1);
			verts[index++] = new Vector3(x + 1, y,     z + 1);
			verts[index]   = new Vector3(x + 1, y + 1, z + 1);
		}

		private void AddCubeNormals(Vector3[] normals, int index)
		{
			AddCubeTopNormals (normals, index);
			index += 4;
			AddCubeBottomNormals (normals, index);

			index += 4;
			AddCubeLeftNormals (normals, index);

			index += 4;
			AddCubeRightNormals (normals, index);

			index += 4;
			AddCubeNearNormals (normals, index);

			index += 4;
			AddCubeFarNormals (normals, index);
		}

		private void AddCubeTopNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(0,  1,  0);
			normals[index++] = new Vector3(0,  1,  0);
			normals[index++] = new Vector3(0,  1,  0);
			normals[index] = new Vector3(0,  1,  0);
		}

		private void AddCubeBottomNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(0, -1,  0);
			normals[index++] = new Vector3(0, -1,  0);
			normals[index++] = new Vector3(0, -1,  0);
			normals[index] = new Vector3(0, -1,  0);
		}

		private void AddCubeLeftNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(-1,  0, 0);
			normals[index++] = new Vector3(-1,  0, 0);
			normals[index++] = new Vector3(-1,  0, 0);
			normals[index] = new Vector3(-1,  0, 0);
		}

		private void AddCubeRightNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(1,  0,  0);
			normals[index++] = new Vector3(1,  0,  0);
			normals[index++] = new Vector3(1,  0,  0);
			normals[index] = new Vector3(1,  0,  0);
		}

		private void AddCubeNearNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(0,  0, -1);
			normals[index++] = new Vector3(0,  0, -1);
			normals[index++] = new Vector3(0,  0, -1);
			normals[index] = new Vector3(0,  0, -1);
		}

		private void AddCubeFarNormals(Vector3[] normals, int index)
		{
			normals[index++] = new Vector3(0,  0,  1);
			normals[index++] = new Vector3(0,  0,  1);
			normals[index++] = new Vector3(0,  0,  1);
			normals[index] = new Vector3(0,  0,  1);
		}

		private void AddCubeColors(Color[] colors, Color color, int index)
		{
			colors[index++] = color;
			colors[index++] = color;
			colors[index++] = color;
			colors[index]   = color;
		}
		
		private void AddIndexes(int[] index, long vertCount, int indexCount)
		{
			AddIndexes (index, (int)vertCount, indexCount);
		}

		/// <summary>
		/// Splits a quad into the triangles (v, v+1, v+2) and (v+2, v+3, v). Both share the
		/// diagonal from corner 0 to corner 2 and keep the winding of the corner order.
		/// </summary>
		private void AddIndexes(int[] index, int vertCount, int indexCount)
		{
			index[indexCount++] = vertCount;
			index[indexCount++] = vertCount + 1;
			index[indexCount++] = vertCount + 2;
			index[indexCount++] = vertCount + 2;
			index[indexCount++] = vertCount + 3;
			index[indexCount] = vertCount;
		}

		private void OnPeriodChange(SunlightController.Periods newPeriod)
		{
			SetTimePeriod (newPeriod);
		}

		/// <summary>
		/// At sunrise and sundown only the underside colour changes, while the top keeps the
		/// daytime colour. An unknown period logs a message and reapplies the previous colours.
		/// </summary>
		private void SetTimePeriod(SunlightController.Periods newPeriod)
		{
			switch (newPeriod)
			{
			case SunlightController.Periods.DayTime:
					CurrentCloudColor = IsRaining ? DayTimeRainingColor : DayTimeColor;
					CurrentCloudBottomColor = IsRaining ? DayTimeRainingColor : DayTimeColor;
				break;
			case SunlightController.Periods.SunDown:
					CurrentCloudColor = IsRaining ? DayTimeRainingColor : DayTimeColor;
					CurrentCloudBottomColor = IsRaining ? SunDownRainingColor : SunDownColor;
				break;
			case SunlightController.Periods.NightTime:
					CurrentCloudColor = IsRaining ? NightTimeRainingColor : NightTimeColor;
					CurrentCloudBottomColor = IsRaining ? NightTimeRainingColor : NightTimeColor;
				break;
			case SunlightController.Periods.SunRise:
					CurrentCloudColor = IsRaining ? DayTimeRainingColor : DayTimeColor;
					CurrentCloudBottomColor = IsRaining ? SunRiseRainingColor : SunRiseColor;
				break;

				default:
					Debug.LogFormat ("Unknown Periods value: '{0}'", newPeriod);
				break;
			}

			if(CloudMesh == null)
			{
				return;
			}

			MeshRenderer meshRenderer = CloudMesh.GetComponent<MeshRenderer>();

			if (meshRenderer == null)
			{
				Debug.LogError ("The cloud renderer is null...");
				return;
			}

			// Reading Renderer.material in Unity gives this renderer its own material instance, so
			// these colours affect only this cloud mesh.
			meshRenderer.material.SetColor ("_Color", CurrentCloudColor);
			meshRenderer.material.SetColor ("_ShadowColor", CurrentCloudBottomColor);
		}
	}
}
