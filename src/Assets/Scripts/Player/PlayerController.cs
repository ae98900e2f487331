/*
 * Holds the player's current state and tool, and Awake publishes the instance as the static
 * Current, through which other components reach PersistentPlayerProperties. Changing state puts
 * the current tool away and equips the one for the new state, and Start switches to Idle.
 */
using JalleNor.PixCraft.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.Player
{
    public class PlayerController : MonoBehaviour
    {
        public static PlayerController Current;

        public ToolController Tool;
        public PlayerStates State = PlayerStates.Building;

        private PersistentPlayerProperties _persistentPlayerProperties = new PersistentPlayerProperties();

        public PersistentPlayerProperties PersistentPlayerProperties
        {
            get { return _persistentPlayerProperties; }
            private set { _persistentPlayerProperties = value; }
        }

        public void SetState(PlayerStates state)
        {
            // A call with the current state returns early, so the tool is not put away and
            // re-equipped.
            if (state == State) return;

            State = state;

            Tool.PutAway();
            Tool.SetToolForPlayerState(state);
        }

        public void UseTool()
        {
            Tool.Swing();
        }

        private void Awake()
        {
            Current = this;
        }

        private void Start()
        {
            // Starting from the default Building state, this switch to Idle runs the tool change.
            SetState(PlayerStates.Idle);
        }
    }
}
