/*
 * Holds game-wide settings and session counters behind a static Current instance set in Awake. The
 * graphics level lives on the player's persistent properties, and setting it changes the engine
 * quality level by name and then has the world refresh chunk materials. Awake zeroes the counters
 * and notes the start time. When the component is disabled, the counters and the session length go
 * out as one analytics event. Update maps keys to a fullscreen toggle, a fixed resolution and a
 * screenshot saved under the world data folder.
 */
using JalleNor.PixCraft.Graphics;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.World;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Controllers
{
	public class GameController : MonoBehaviour {
	
		public static GameController Current;

		
		/// <summary>
		/// Reads and writes through PlayerController.Current, so that controller must exist.
		/// Assigning the current value does nothing, so the quality level is not reapplied.
		/// </summary>
		public GraphicsLevels GraphicsLevel { 
			get
			{
				return PlayerController.Current.PersistentPlayerProperties.GraphicsLevel;					
			}
			set 
			{
				if (GraphicsLevel == value)
				{
					return;
				}

				PlayerController.Current.PersistentPlayerProperties.GraphicsLevel = value;
				UpdateGraphicsLevel (value);
			}
		}

		/// <summary>
		/// These are compared against quality names after trimming and lowercasing, so they must be
		/// lowercase to match at all.
		/// </summary>
		public string GraphicsLevelLowName = "low";
		public string GraphicsLevelMediumName = "medium";
		public string GraphicsLevelHighName = "high";

		public bool IsPremiumVersion { get { return false; } }
		
		public BuildTargets GameBuildTarget { get { return BuildTargets.Standard; } }
		
		public enum BuildTargets
		{
			Standard,
			StandardAmazon,
			Premium,
			PremiumAmazonUnderground
		}

		public enum GameModes
		{
			Loading,
			InGame,
			MenuOpen
		}
		
		public enum ParticipationModes
		{
			Build,
			Spectator
		}

		public int TargetFrameRate = 30;

		public string AmazonUndergroundVersionDownloadURL = "http://www.amazon.com/gp/product/B01GP8MGYS";

		public GameModes GameMode { get { return _gameMode; } set { _gameMode = value; } }
		public ParticipationModes ParticipationMode { get { return _participationMode; } set { _participationMode = value; } }
		
		public DateTime GameStartTime { get { return _gameStartTime; } set { _gameStartTime = value; } }
		
		public bool IsPremiumVersionSetter;
		
		public int NumberOfBlocksBuilt { get { return _numberOfBlocksBuilt; } set { _numberOfBlocksBuilt = value; } }
		
		public int NumberOfBlocksDestroyed { get { return _numberOfBlocksDestroyed; } set { _numberOfBlocksDestroyed = value; } }
		
		public int NumberOfDecalsPlaced { get { return _numberOfDecalsPlaced; } set { _numberOfDecalsPlaced = value; } }
		
		public int NumberOfItemsPlaced { get { return _numberOfItemsPlaced; } set { _numberOfItemsPlaced = value; } }
		
		public int NumberOfItemsRecalled { get { return _numberOfItemsRecalled; } set { _numberOfItemsRecalled = value; } }
		
		public int NumberOfTerrainItemsPlaced { get { return _numberOfTerrainItemsPlaced; } set { _numberOfTerrainItemsPlaced = value; } }
		
		public int AmountOfWoodMined { get { return _amountOfWoodMined; } set { _amountOfWoodMined = value; } }
		
		
		private GameModes _gameMode = GameModes.InGame;
		private ParticipationModes _participationMode;
		private DateTime _gameStartTime = DateTime.MinValue;
		
		private int _numberOfBlocksBuilt;
		private int _numberOfBlocksDestroyed;
		private int _numberOfDecalsPlaced;
		private int _numberOfItemsPlaced;
		private int _numberOfItemsRecalled;
		private int _numberOfTerrainItemsPlaced;
		private int _amountOfWoodMined;

		/// <summary>
		/// Picks the first quality level whose name matches the configured name for the requested
		/// level, or index 0 if none matches. For example, with names Low, Medium and High and
		/// level Medium, the trimmed lowercase "medium" at index 1 is chosen.
		/// </summary>
		public void UpdateGraphicsLevel(GraphicsLevels level)
		{
			int levelIndex = 0;

			for (int i = 0 ; i < QualitySettings.names.Length ; ++i)
			{
				string levelName = QualitySettings.names[i].Trim().ToLower();

				if ((level == GraphicsLevels.Low && levelName == GraphicsLevelLowName) 
				   || (level == GraphicsLevels.Medium && levelName == GraphicsLevelMediumName) 
				   || (level == GraphicsLevels.High && levelName == GraphicsLevelHighName))
				{
					levelIndex = i;
					break;
				}
			}

			// Passing true also applies expensive changes such as anti-aliasing. The chunk
			// materials are then updated to match.
			QualitySettings.SetQualityLevel (levelIndex, true);
			WorldController.Current.UpdateChunkGraphicsLevelMaterials ();
		}


		public void DownloadAmazonUndergroundVersion()
		{
		}
		
		private void Awake()
		{
			Current = this;
			Application.targetFrameRate = TargetFrameRate;

			// OnDisable measures the session length from this time.
			GameStartTime = DateTime.Now;

			NumberOfBlocksBuilt = 0;
			NumberOfBlocksDestroyed = 0;
			NumberOfDecalsPlaced = 0;
			NumberOfItemsPlaced = 0;
			NumberOfItemsRecalled = 0;
			NumberOfTerrainItemsPlaced = 0;
			AmountOfWoodMined = 0;
		}


		private void OnDisable()
		{
			// Coins are read from player prefs, with 0 when the key is absent.
			int numberOfCoins = PlayerPrefs.GetInt ("Coins", 0);

			Dictionary<string, object> values = new Dictionary<string, object>();

			values.Add("Version", Application.version);
			values.Add("Build Target", GameBuildTarget);
			values.Add("Time in Seconds", (DateTime.Now - GameStartTime).TotalSeconds);
			values.Add("Number of Coins", numberOfCoins);
			values.Add("Number of Blocks Built", NumberOfBlocksBuilt);
			values.Add("Number of Blocks Destroyed", NumberOfBlocksDestroyed);
			values.Add("Number of Decals Placed", NumberOfDecalsPlaced);
			values.Add("Number of Items Placed", NumberOfItemsPlaced);
			values.Add("Number of Items Recalled", NumberOfItemsRecalled);
			values.Add("Number of Terrain Items Placed", NumberOfTerrainItemsPlaced);
			values.Add("Amount of Wood Mined", AmountOfWoodMined);

			// All counters and the session length are sent as one named event each time this
			// component is disabled.
			UnityEngine.Analytics.Analytics.CustomEvent("PixCraft.PlayTime", values);
		}

		private void Start()
		{
			SetScreenResolution ();
		}
		
		private void Update()
		{
			if (Input.GetKeyDown (KeyCode.P)) {
				Screen.fullScreen = !Screen.fullScreen;
			}

			if (Input.GetKeyDown (KeyCode.O)) {
				Screen.SetResolution(1024, 500, true);
			}

			if (Input.GetKeyDown (KeyCode.Escape)) {
				SaveScreenShot();
			}
		}

		/// <summary>
		/// Picks the first unused numbered name, counting from 1. For example, if screenshot1.png
		/// and screenshot2.png exist, screenshot3.png is written. The folder is created under the
		/// world data path when missing.
		/// </summary>
		private void SaveScreenShot()
		{
			int screenShotCount = 0;
			string screenshotPath = System.IO.Path.Combine(NewWorldManager.WorldDataPath, "screenshots");
				
			if (!System.IO.Directory.Exists(screenshotPath))
			{
				System.IO.Directory.CreateDirectory(screenshotPath);
			}
				
			string fileName = string.Empty;
			string savePath = string.Empty;
				
			do
			{
				screenShotCount ++;
				fileName = string.Format("screenshot{0}.png", screenShotCount);
				savePath = System.IO.Path.Combine(screenshotPath, fileName);
			} while (System.IO.File.Exists(savePath));
				
			// Unity writes the capture after the frame renders, so the file may not exist yet when
			// the log line appears.
			ScreenCapture.CaptureScreenshot(savePath);
			Debug.LogFormat ("Captured: '{0}'", savePath);
		}

		private void SetScreenResolution ()
		{
			// Start applies this 1280x720 fullscreen mode once, and the O key can change it later.
			Screen.SetResolution (1280, 720, true);
		}
	}
}
