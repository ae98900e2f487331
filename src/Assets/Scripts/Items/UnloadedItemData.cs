/*
 * Pairs an item name with a three-slot array of saved doubles.
 */
using UnityEngine;

namespace JalleNor.PixCraft.Items
{
    public struct UnloadedItemData
    {
        public string Name;
		public double[] Data;
		
		public UnloadedItemData(string name)
		{
			Name = name;
			Data = new double[3];
		}
    }
}
