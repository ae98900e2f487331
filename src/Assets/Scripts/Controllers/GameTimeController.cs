/*
 * Advances an in-game clock one hour each time SecondsInGameHour real seconds pass, starting from
 * the time stored in player prefs or a fixed default. Each new hour is copied to the player's
 * persistent properties, and then the biome and sunlight controllers are notified in that order.
 */
using System;
using JalleNor.PixCraft.World.Biomes;
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.Controllers
{
	public class GameTimeController : MonoBehaviour
	{
		public static GameTimeController Current;

		public int SecondsInGameHour = 60;

		public DateTime CurrentGameTime { get { return _currentGameTime; } private set { _currentGameTime = value; } }
		private DateTime _currentGameTime = new DateTime (2000, 1, 1, 12, 0, 0);

		private float ElapsedSeconds { get; set; }


		private void Awake ()
		{
			Current = this;

			// The default is written in round-trip format so it parses the same way a stored value
			// does. The parsed time is converted back to local.
			string defaultString = new DateTime(2000, 1, 1, 12, 0, 0).ToUniversalTime().ToString("o");
			string gameTimeString = PlayerPrefs.GetString ("CurrentGameTime", defaultString);
			CurrentGameTime = DateTime.Parse (gameTimeString).ToLocalTime();
		}

		private void Update ()
		{
			ElapsedSeconds += Time.deltaTime;

			// The counter resets to 0 and drops any overshoot. With 60 seconds per hour, a full
			// game day takes about 24 real minutes.
			if (ElapsedSeconds > SecondsInGameHour) 
			{
				ElapsedSeconds = 0;
				CurrentGameTime = CurrentGameTime.AddHours (1);

				PlayerController.Current.PersistentPlayerProperties.CurrentGameTime = CurrentGameTime;

				CallOnHourEvents();
			}
		}

		private void CallOnHourEvents()
		{
			BiomesController.Current.OnHourEvent (CurrentGameTime);
			SunlightController.Current.OnHourEvent (CurrentGameTime);
		}
	}
}
