/*
 * Toggles a placeable door open and shut, and turns it in 90-degree steps about the vertical axis.
 * To toggle, it passes its animator, its current open state and its sounds to a ScriptStandardDoor
 * and runs that through the scripting controller. The open flag flips only when the script's Setup
 * accepts, and the button label reads Close or Open from that flag. Only the rotation is
 * persisted: SaveData writes the angle followed by two zero doubles, and SetLoadedData rebuilds
 * the rotation from the first value.
 */
using System.IO;
using JalleNor.PixCraft.Scripting;
using JalleNor.PixCraft.Scripting.Scripts;
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Items.Doors
{
	public class StandardDoor : MonoBehaviour, IActivatableItem
	{
		public Animator Animator;

		public AudioSource AudioSource;
		public AudioClip OpenSound;

		public AudioClip CloseSound;

		#region IActivatableItem

		private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The label names the action the next Activate would take, so it must stay in step with
        /// IsOpen.
        /// </summary>
        public string ActivateButtonText { get { return IsOpen ? Localization.LocalizationController.Current.GetValue("text.Close") : Localization.LocalizationController.Current.GetValue("text.Open"); } }
        public string SecondaryButtonText { get { return Localization.LocalizationController.Current.GetValue("text.Rotate"); } }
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

		private ScriptStandardDoor _scriptDoor = new ScriptStandardDoor();
		public ScriptStandardDoor ScriptDoor
		{
			get { return _scriptDoor; }
			set { _scriptDoor = value; }
		}

		#endregion

		private bool _isOpen = false;
		public bool IsOpen
		{
			get { return _isOpen; }
			set { _isOpen = value; }
		}

		private float _currentAngle = 0f;

		private float CurrentAngle
		{
			get { return _currentAngle; }
			set { _currentAngle = value; }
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
			// Setup is given the state from before the toggle. When it returns false the script
			// does not run and IsOpen is left unchanged, so the label still matches the door.
			if (this.ScriptDoor.Setup(this.Animator, this.IsOpen, this.OpenSound, this.CloseSound))
			{
				Scripting.ScriptingController.Current.RunScript(this.ScriptDoor);
				IsOpen = !IsOpen;
			}
		}
		
		public void ActivateSecondary()
		{
			// Multiplying on the right applies the quarter turn in the door's own frame, so four
			// presses bring it back to where it started.
			Quaternion rot90 = Quaternion.AngleAxis(90,Vector3.up);
			transform.localRotation = transform.localRotation * rot90;
			
			Vector3 axis;
			// ToAngleAxis writes the angle in degrees straight into _currentAngle, the value
			// SaveData persists; the axis it returns is discarded.
			transform.localRotation.ToAngleAxis(out _currentAngle, out axis);
		}

        #region Storage

        public void SaveData(BinaryWriter writer)
		{
            // Three doubles are written, as in the other items' SaveData, to fill the three slots
            // UnloadedItemData allocates; only the first carries data.
            writer.Write((double)CurrentAngle);
            writer.Write(0.0);
            writer.Write(0.0);
		}
		
		public void SetLoadedData(double[] data)
		{
			//Rotate correctly
			CurrentAngle = (float)data[0];
			// This replaces the whole local rotation rather than multiplying onto it, so loading
			// the same data twice gives the same result.
			transform.localRotation = Quaternion.AngleAxis(CurrentAngle, Vector3.up);
		}

		#endregion
	}
}
