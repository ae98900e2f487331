/*
 * A placeable chest that cannot be recalled. It opens through a ScriptTreasureChest and gives an
 * item at most once per cooldown, which is tracked in a per-world text log. Activate checks the
 * log, passes the result to the script's Setup, and, only when an item is allowed, appends a line
 * holding the chest's chunk key and the current ticks. Animation events on the lid play the open
 * and close sounds and forward the lid-finished notices to the script. The item data saves only
 * zeros; the log file carries the chest's state.
 */
using System.IO;
using System.Linq;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Items.TreasureChests
{
	public class TreasureChest : MonoBehaviour, IActivatableItem
	{
		public Animator Animator;
		public TreasureChestTypes TreasureChestType;

		public AudioSource AudioSource;
		public AudioClip OpenSound;

		public AudioClip CloseSound;

        /// <summary>
        /// Cooldown in minutes; the default of 24 * 60 is one day.
        /// </summary>
        public int MinutesBetweenItemTakings = 24 * 60;

		#region IActivatableItem

		private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ActivateButtonText { get { return Localization.LocalizationController.Current.GetValue("text.Open"); } }
        public string SecondaryButtonText { get { return string.Empty; } }
        public bool CanRecallItem { get { return false; } }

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

		private Vector3 _worldPos = new Vector3();
		private Vector3 WorldPos
		{
			get { return _worldPos; }
			set { _worldPos = value;}
		}

		private ScriptTreasureChest _scriptTreasureChest = new ScriptTreasureChest();
		public ScriptTreasureChest ScriptTreasureChest
		{
			get { return _scriptTreasureChest; }
			set { _scriptTreasureChest = value; }
		}

		#endregion

		#region IActivatableItem

		public void OnPlace(Vector3 worldPos)
		{
			WorldPos = worldPos;
		}

		public void OnRecall(Vector3 worldPos)
		{
		}

		#endregion
		

		#region MonoBehaviour

		/// <summary>
		/// Mutes the chest's AudioSource when sound effects are off in the player's saved settings.
		/// </summary>
		public void Start()
		{
			//Sound Effects Enabled
			this.AudioSource.mute = !PlayerController.Current.PersistentPlayerProperties.AudioSFXOn;
		}

		#endregion
		
		public void Activate()
		{
			// Evaluated once, so the same answer drives both the script's Setup and whether the
			// log is written.
			var canGiveItem = CanGiveItem();
			if (this.ScriptTreasureChest.Setup(this.Animator, this.TreasureChestType, canGiveItem))
			{
				Scripting.ScriptingController.Current.RunScript(this.ScriptTreasureChest);
			    Advertising.AnalyticsController.Current.TreasureChestOpened();
			}
			
			//Only store logs real items
			if (canGiveItem)
			{
				// The log line is written whenever an item was allowed, independent of what Setup
				// returned.
				MarkAsOpened();
			}
		}
		
		public void ActivateSecondary()
		{
		}

        #region Storage

        public void SaveData(BinaryWriter writer)
		{
            writer.Write(0.0);
            writer.Write(0.0);
            writer.Write(0.0);
		}
		
		public void SetLoadedData(double[] data)
		{
		}

		#endregion
		
		#region Animation Events

		/// <summary>
		/// Called from animation events on the lid clips; the sounds play here, timed to the
		/// animation, rather than in Activate.
		/// </summary>
		public void AnimationEvent_OpenLidStarted()
		{
			AudioSource.PlayOneShot(OpenSound);
		}
		
		public void AnimationEvent_OpenLidFinished()
		{
			this.ScriptTreasureChest.OnTreasureChestOpenLidFinished();
		}
		
		public void AnimationEvent_CloseLidStarted()
		{
			AudioSource.PlayOneShot(CloseSound);
        }
		
		public void AnimationEvent_CloseLidFinished()
		{
			this.ScriptTreasureChest.OnTreasureChestCloseLidFinished();		
		}

		#endregion

		#region Item Logs

		private static string TreasureChestLogFileName = "treasurechestopenlog.txt";

		/// <summary>
		/// Returns true when this chest's chunk key has no log line, or when its latest line is
		/// older than the cooldown. With the default 1440 minutes, a line written 1500 minutes ago
		/// allows an item, while one written 60 minutes ago does not.
		/// </summary>
		private bool CanGiveItem()
		{
			//Check players have not opened this before
			var worldTreasurePath = System.IO.Path.Combine(World.NewWorldManager.WorldDataPath, TreasureChestLogFileName);

			//Ensure File Exists
			if (!File.Exists(worldTreasurePath))
			{
				// CreateText returns a writer, which is closed at once so the file is not held
				// open when it is read just below.
				File.CreateText(worldTreasurePath).Close();
			}

			var contents = File.ReadAllLines(worldTreasurePath);
			var key = ChunkKey.GetChunkKey(WorldPos);
			// Repeated openings leave several lines for one chest; LastOrDefault takes the most
			// recently appended one.
			var existingRow = contents.Where(l => l.ToLower().Trim().StartsWith(key)).LastOrDefault();
			if (string.IsNullOrEmpty(existingRow))
			{
				return true;
			}
			
			var logItems = existingRow.Split(';');
			var timeStampTicks = System.Convert.ToInt64(logItems[1]);
			// Abs keeps the elapsed time non-negative even when the stored ticks are later than
			// the current clock.
			var elapsed = new System.TimeSpan(System.Math.Abs(System.DateTime.Now.Ticks - timeStampTicks));
			return elapsed.TotalMinutes > MinutesBetweenItemTakings;			
		}
		
		private string GetLogKey()
		{
			// The line format is "chunkKey;ticks", which CanGiveItem splits on ';' to read the
			// ticks from index 1.
			return string.Format("{0};{1}", ChunkKey.GetChunkKey(WorldPos), System.DateTime.Now.Ticks);
		}
		
		private void MarkAsOpened()
		{
			var worldTreasurePath = System.IO.Path.Combine(World.NewWorldManager.WorldDataPath, TreasureChestLogFileName);
			var key = GetLogKey();
			// FileMode.Append creates the file if needed and writes after any existing lines.
			using (var fs = File.Open(worldTreasurePath, FileMode.Append))
			using (var writer = new StreamWriter(fs))
			{
				writer.WriteLine("{0}", key);
			}
		}

		#endregion Item Logs
	}
}
