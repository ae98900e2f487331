using UnityEngine;

namespace JalleNor.PixCraft.NPCs.Animals
{ 
	/// <summary>
	/// This is used to identify an animal in the scene.
	/// </summary>
	public class AnimalController : MonoBehaviour
	{
		/// <summary>
		/// Public so each animal instance can be set and read elsewhere.
		/// </summary>
		public AnimalTypes Type;
	}
}
