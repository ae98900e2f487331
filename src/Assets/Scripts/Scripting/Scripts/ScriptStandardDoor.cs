/*
 * Builds a door toggle as three steps: a sound for the coming change, then an "Open" and a "Close"
 * animator parameter step, both on the same animator. The values depend on the current door state,
 * so exactly one of the two parameters is true. Setup returns false without changes when steps
 * already exist.
 */
using System.Collections.Generic;
using UnityEngine;
using JalleNor.PixCraft.Controllers;
using JalleNor.PixCraft.Player;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptStandardDoor : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();
        private ScriptActionPlayAnimation _openDoor  = new ScriptActionPlayAnimation();
        private ScriptActionPlayAnimation _closeDoor = new ScriptActionPlayAnimation();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }
        
        public ScriptActionPlayAnimation OpenDoor
        {
            get { return _openDoor;  }
            set { _openDoor = value; }
        }
        
        public ScriptActionPlayAnimation CloseDoor
        {
            get { return _closeDoor;  }
            set { _closeDoor = value; }
        }


        public bool Setup(Animator animator, bool isDoorCurrentlyOpen, AudioClip openSound, AudioClip closeSound)
        {
            if (Actions.Count > 0)
                return false;

            ScriptActionPlayPlayerScopeSound action2 = new ScriptActionPlayPlayerScopeSound();
            // For a closed door (isDoorCurrentlyOpen false), this picks openSound, and Open gets
            // true while Close gets false. An open door gives closeSound, Open false and Close
            // true.
            action2.AudioClip = isDoorCurrentlyOpen ? closeSound : openSound;
            Actions.Add(action2);

            OpenDoor.Animator = animator;
            OpenDoor.VariableName = "Open";
            OpenDoor.VariableValue = !isDoorCurrentlyOpen;
            // Both animation steps are marked finished at setup, with no callback involved.
            OpenDoor.AnimationFinished = true;
            Actions.Add(OpenDoor);

            CloseDoor.Animator = animator;
            CloseDoor.VariableName = "Close";
            CloseDoor.VariableValue = isDoorCurrentlyOpen;
            CloseDoor.AnimationFinished = true;
            Actions.Add(CloseDoor);

            return true;
        }
    }
}
