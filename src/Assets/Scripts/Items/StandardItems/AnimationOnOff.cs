/*
 * Toggles a single animation on or off. It passes its animator and current state to a
 * ScriptSingleAnimationOnOff and runs that through the scripting controller. Unlike the door, the
 * IsOn flag flips on every Activate, even when Setup returns false and no script runs. Nothing is
 * persisted: SaveData writes three zero doubles and SetLoadedData ignores its data, so IsOn is
 * true again after a reload.
 */
using System.IO;
using JalleNor.PixCraft.Localization;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Items.StandardItems
{
	public class AnimationOnOff : MonoBehaviour, IActivatableItem
	{
		public Animator Animator;

		#region IActivatableItem

		private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ActivateButtonText { get { return IsOn ? LocalizationController.Current.GetValue("text.TurnOn") : LocalizationController.Current.GetValue("text.TurnOff"); } }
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

		private Vector3 _worldPos = new Vector3();
		private Vector3 WorldPos
		{
			get { return _worldPos; }
			set { _worldPos = value;}
		}

		private ScriptSingleAnimationOnOff _scriptSingleAnimationOnOff = new ScriptSingleAnimationOnOff();
		public ScriptSingleAnimationOnOff ScriptSingleAnimationOnOff
		{
			get { return _scriptSingleAnimationOnOff; }
			set { _scriptSingleAnimationOnOff = value; }
		}

		#endregion

		/// <summary>
		/// Starts as true, so the first Activate passes true to Setup and leaves IsOn false.
		/// </summary>
		private bool _isOn = true;
		public bool IsOn
		{
			get { return _isOn; }
			set { _isOn = value; }
		}

		#region IActivatableItem

		public void OnPlace(Vector3 worldPos)
		{
			WorldPos = worldPos;
		}

		public void OnRecall(Vector3 worldPos)
		{
		}

		#endregion
		
		public void Start()
		{
			
		}
		
		public void Activate()
		{
			// Setup receives the state from before the toggle. The toggle below happens whatever
			// Setup returns.
			if (this.ScriptSingleAnimationOnOff.Setup(this.Animator, this.IsOn))
			{
				Scripting.ScriptingController.Current.RunScript(this.ScriptSingleAnimationOnOff);
			}
			IsOn = !IsOn;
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
	}
}
