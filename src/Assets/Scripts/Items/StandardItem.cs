/*
 * A placeable item that meets IActivatableItem but has no behaviour of its own. Placing,
 * recalling, activating and loading all do nothing, and its button label is the localized
 * "text.MapPaper" string. It can be recalled, and it saves three zero doubles so its stored record
 * has the same shape as other items' records.
 */
using System.IO;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Items
{
	public class StandardItem : MonoBehaviour, IActivatableItem
    {
        #region IActivatableItem

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ActivateButtonText { get { return LocalizationController.Current.GetValue("text.MapPaper"); } }
        public string SecondaryButtonText { get { return string.Empty; } }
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
		#endregion

		#region IActivatableItem

		public void OnPlace(Vector3 worldPos)
		{
		}

		public void OnRecall(Vector3 worldPos)
		{
		}
		
		#endregion
		
		public void Activate()
		{
		}
		
		public void ActivateSecondary()
		{
		}

        #region Storage

        /// <summary>
        /// Writes zeros so the record still holds three values, the same count UnloadedItemData
        /// allocates and the other items write.
        /// </summary>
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
	}
}
