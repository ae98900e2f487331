/*
 * Scrolls the LineRenderer material's main texture offset with game time, moving faster along y
 * than along x.
 */
using UnityEngine;
 
namespace JalleNor.PixCraft.Effects
{
	public class TextureRotater : MonoBehaviour
	{
		void Update()
		{
			GetComponent<LineRenderer>().material.SetTextureOffset ("_MainTex", new Vector2(-Time.time * 0.2f, -Time.time * 0.3f));
		}
	}
}
