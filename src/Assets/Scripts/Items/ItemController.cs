/*
 * Component that tags a GameObject with an ItemTypes value.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Items
{
	public class ItemController : MonoBehaviour 
	{
		public ItemTypes Type;
	}
}
