/*
 * A placeable map marker whose colour is tinted onto its line, flare, cube, podium and particles.
 * Each marker's world position and colour is recorded in a shared per-world text file, one line
 * per marker in the form "x:y:z;r:g:b:a". Placing appends a line, recalling removes the exactly
 * matching line, and choosing a new colour removes the old line before adding the new one. Every
 * file access takes the same static lock, so one marker's read-modify-write steps cannot
 * interleave with another's. On load, only the position comes from the item data; the colour is
 * looked up in the file by that position.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.UI;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Items.Mapping
{
	public class MapMarker : MonoBehaviour, IActivatableItem
	{
		public LineRenderer LineRenderer;
		public LensFlare LensFlare;
		public GameObject Cube;
		public GameObject Podium;
		public ParticleSystem ParticleSystem;

		public Color Color = new Color(255, 0, 255);

		/// <summary>
		/// The lock is static, so all instances and the static helpers share a single lock over the
		/// file.
		/// </summary>
		private static object MapMarkerFileLock = new object();

		#region IActivatableItem

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

		public string ActivateButtonText { get { return LocalizationController.Current.GetValue("text.ChangeColor"); } }
        public string SecondaryButtonText { get { return string.Empty;} }
        public bool CanRecallItem { get { return true; } }

        private ChunkKey _parentChunkKey = ChunkKey.Empty;
		public ChunkKey ParentChunkKey
		{
			get { return _parentChunkKey; }
			set { _parentChunkKey = value; }
		}

		private Vector3 _positionInChunk = new Vector3();
		public Vector3 PositionInChunk
		{
			get { return _positionInChunk; }
			set { _positionInChunk = value;}
		}

		private Vector3 _worldPosition = new Vector3();
		public Vector3 WorldPosition
		{
			get { return _worldPosition; }
			set { _worldPosition = value; }
		}

		#endregion

		/// <summary>
		/// Returns every recorded marker keyed by world position, or an empty map when no file
		/// exists yet. Each position may appear only once, because Dictionary.Add throws on a
		/// repeated key.
		/// </summary>
		public static Dictionary<Vector3, Color> GetMapMarkerPositionsInWorldSpace()
		{
			var markerPositions = new Dictionary<Vector3, Color>();
			
			lock (MapMarkerFileLock)
			{
				var mapMarkersFileName = GetMapMarkerFileName();
				if (!File.Exists(mapMarkersFileName)) return markerPositions;

				var contents = File.ReadAllLines(mapMarkersFileName);
				foreach (var content in contents)
				{
					var split = content.Split(';');
					var key = Vector3FromKey(split[0]);
					var value = ColorFromKey(split[1]);
					
					markerPositions.Add(key, value);
				}
			}

			return markerPositions;
		}

		/// <summary>
		/// Parses "x:y:z". A part that fails TryParse stays 0, so "1.5:abc:2" gives (1.5, 0, 2),
		/// while a key with fewer than three parts throws IndexOutOfRangeException.
		/// </summary>
		private static Vector3 Vector3FromKey(string key)
		{
			var x = 0f;
		    var y = 0f;
		    var z = 0f;
			var split = key.Split(':');
			float.TryParse(split[0], out x);
			float.TryParse(split[1], out y);
			float.TryParse(split[2], out z);

			return new Vector3(x, y, z);
		} 
		
		/// <summary>
		/// Uses the same scheme for four parts r:g:b:a. An unparsable part becomes 0, so a bad
		/// alpha yields a fully transparent colour.
		/// </summary>
		private static Color ColorFromKey(string key)
		{
			var r = 0f;
			var g = 0f;
			var b = 0f;
			var a = 0f;
		    var split = key.Split(':');
			float.TryParse(split[0], out r);
			float.TryParse(split[1], out g);
			float.TryParse(split[2], out b);
			float.TryParse(split[3], out a);

			return new Color(r, g, b, a);
		}
		
		/// <summary>
		/// Looks up the colour saved for a position, and falls back to white when there is no file
		/// or no matching line. Matching on the prefix "x:y:z;" keeps 1:2:3 from matching a line
		/// for 1:2:30. SingleOrDefault throws if two lines share the position.
		/// </summary>
		private static Color GetMarkerColor(Vector3 pos)
		{
			lock (MapMarkerFileLock)
			{
				var mapMarkersFileName = GetMapMarkerFileName();
				
				if (!File.Exists(mapMarkersFileName))
				{
					return Color.white;
				}

				var contents = File.ReadAllLines(mapMarkersFileName);
				var key = BuildKey(pos);
				var line = contents.SingleOrDefault(c => c.StartsWith(key + ";"));
				if (string.IsNullOrEmpty(line))
				{
					return Color.white;
				}

				var split = line.Split(';');
				return ColorFromKey(split[1]);
			}
		}

		/// <summary>
		/// Appends one line for this position and colour. An empty file is created first so that
		/// ReadAllLines cannot fail on a missing file.
		/// </summary>
		private static void SaveMarkerPosition(Vector3 pos, Color color)
		{
			lock (MapMarkerFileLock)
			{
				var mapMarkersFileName = GetMapMarkerFileName();
				
				//Ensure File Exists
				if (!File.Exists(mapMarkersFileName))
				{
					// The using disposes the stream that File.Create returns, releasing the handle
					// before the file is read and reopened below.
					using (File.Create(mapMarkersFileName)){}
				}
				
				//Only log if it does not exist yet incase player re-presses
				var contents = File.ReadAllLines(mapMarkersFileName);
                var key = BuildMapMarkerKey(pos, color);
				// The comparison covers the whole line, colour included, so the same position
				// saved with a different colour is still appended.
				if (contents.Contains(key))
				{
					return;
				}

				//Save key to file
				using (var fs = File.Open(mapMarkersFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite))
				using (var writer = new StreamWriter(fs))
				{
					// Seeking to the end turns this into an append; without it, OpenOrCreate would
					// start writing at offset 0, over the first line.
					writer.BaseStream.Seek(0, SeekOrigin.End);
					writer.WriteLine("{0}", key);
				}
			}
		}
		
		/// <summary>
		/// Removes the line matching both position and colour, and does nothing when the file or
		/// the exact line is missing. List.Remove drops only the first occurrence, and the whole
		/// file is then rewritten.
		/// </summary>
		private static void DeleteMarkerPosition(Vector3 pos, Color color)
		{
			lock (MapMarkerFileLock)
			{
				var mapMarkersFileName = GetMapMarkerFileName();
				
				//Ensure File Exists
				if (!File.Exists(mapMarkersFileName))
				{
					return;
				}
				
				var contents = File.ReadAllLines(mapMarkersFileName).ToList();
                var key = BuildMapMarkerKey(pos, color);
				if (!contents.Contains(key))
				{
					return;
				}

				contents.Remove(key);

				File.WriteAllLines(mapMarkersFileName, contents.ToArray());
			}
		}
        
        /// <summary>
        /// Builds a full file line: position (1,2,3) with opaque red gives "1:2:3;1:0:0:1".
        /// </summary>
        private static string BuildMapMarkerKey(Vector3 pos, Color color)
        {
            var keyPos = BuildKey(pos);
            var keyColor = string.Format("{0}:{1}:{2}:{3}", color.r, color.g, color.b, color.a);
            return string.Format("{0};{1}", keyPos, keyColor);
        }
		
		private static string BuildKey(Vector3 v)
		{
			return string.Format("{0}:{1}:{2}", v.x, v.y, v.z);
		}

		private static string GetMapMarkerFileName()
		{
			// One marker file is kept per world, under that world's data path.
			return Path.Combine(World.NewWorldManager.WorldDataPath, "mapmarkers.dat");
		}

		#region IActivatableItem

		/// <summary>
		/// The colour is read from the particle system before saving, so the recorded line matches
		/// what the marker shows.
		/// </summary>
		public void OnPlace(Vector3 worldPos)
		{
			WorldPosition = worldPos;

			//Avoid Overwrite if pixelized
			RecallColor();
			
			SaveMarkerPosition(worldPos, this.Color);
		}

		/// <summary>
		/// Deletion uses the current Color, so a line is removed only while Color still equals the
		/// colour last saved; panelColorPicker_OnOK keeps the two in step.
		/// </summary>
		public void OnRecall(Vector3 worldPos)
		{
			DeleteMarkerPosition(worldPos, this.Color);
		}
		
		#endregion

		#region MonoBehaviour

		public void Start()
		{
			RecallColor();

			// Mutes this marker's AudioSource when sound effects are off in the player's saved
			// settings.
			GetComponent<AudioSource>().mute = !PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
		}

		#endregion

		public void Activate()
		{
			// Opens the colour picker seeded with the current colour; OK goes to
			// panelColorPicker_OnOK, and Cancel does nothing.
			LevelCanvasController.Current.SetShowColorPicker(true, panelColorPicker_OnOK, panelColorPicker_OnCancel, this.Color);
		}
		
		public void ActivateSecondary()
		{
		}
		
		#region Storage
		
		/// <summary>
		/// Writes the world position as three doubles, which SetLoadedData reads back in the same
		/// order.
		/// </summary>
		public void SaveData(BinaryWriter writer)
		{
			writer.Write((double)WorldPosition.x);
			writer.Write((double)WorldPosition.y);
			writer.Write((double)WorldPosition.z);
		}

		public void SetLoadedData(double[] data)
		{
            // The colour is not kept in the item data, so it is fetched from the marker file by
            // this position, or is white if no line exists.
            WorldPosition = new Vector3((float)data[0], (float)data[1], (float)data[2]);
			
			//Colour back
            this.Color = GetMarkerColor(WorldPosition);
			ApplyColor();
		}
		
		#endregion

		/// <summary>
		/// Pushes Color onto every visual part. ParticleSystem.startColor is also where RecallColor
		/// reads it back from.
		/// </summary>
		public void ApplyColor()
		{
			LineRenderer.material.color = this.Color;
			LensFlare.color = this.Color;
			Cube.GetComponent<MeshRenderer>().material.color = this.Color;
			Podium.GetComponent<MeshRenderer>().material.color = this.Color;
			ParticleSystem.startColor = this.Color;
		}
		
		/// <summary>
		/// The old line must be deleted while Color still holds the old value, because file lines
		/// are keyed by both position and colour.
		/// </summary>
		public void panelColorPicker_OnOK()
		{
			//Remove Existing
			DeleteMarkerPosition(WorldPosition, this.Color);
            
			//Save New 
			this.Color = LevelCanvasController.Current.panelColorPicker.FinalColor;

			ApplyColor();

			SaveMarkerPosition(WorldPosition, this.Color);
		}
		
		public void panelColorPicker_OnCancel()
		{
		}
		
		/// <summary>
		/// Treats the particle system's start colour as the source of Color.
		/// </summary>
		private void RecallColor()
		{
			this.Color = ParticleSystem.startColor;
		}
	}
}
