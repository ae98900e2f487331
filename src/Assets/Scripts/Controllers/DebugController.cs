/*
 * Registers a static instance on wake and leaves its stopwatch stopped at zero. It then switches
 * its own GameObject off on the first Update, so its per-frame work runs for a single frame after
 * each activation.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace JalleNor.PixCraft.Controllers
{
	public class DebugController : MonoBehaviour
	{
		private Stopwatch stopwatch = new Stopwatch ();
		public static DebugController Current;

		private void Awake()
		{
			Current = this;
			stopwatch.Start ();
			stopwatch.Stop ();
			stopwatch.Reset ();
		}

		private void Update()
		{
			gameObject.SetActive (false);	
		}

		private void PrintLoadedTextureInformation()
		{
			Texture[] textures = Resources.FindObjectsOfTypeAll<Texture>();
			Debug.Log (string.Format ("{0} textures loaded.", textures.Length));

			foreach (Texture tex in textures)
			{
				Debug.Log (string.Format ("Name: '{0}'.", tex.name));
			}
		}
	}
}
