/*
 * Wraps one animator parameter change in a script. Setup points the On action at the given
 * animator, sets its "On" parameter value to isOn, and adds it as the only step. It returns false
 * without changes when steps already exist, and true after adding.
 */
using System.Collections.Generic;
using UnityEngine;
using JalleNor.PixCraft.Scripting.ScriptActions;

namespace JalleNor.PixCraft.Scripting.Scripts
{
    public class ScriptSingleAnimationOnOff : Script
    {
        private List<IScriptAction> _actions = new List<IScriptAction>();
        private ScriptActionPlayAnimation _on  = new ScriptActionPlayAnimation();
        private ScriptActionPlayAnimation _off = new ScriptActionPlayAnimation();


        public override List<IScriptAction> Actions
        {
            get { return _actions;  }
        }
        
        public ScriptActionPlayAnimation On
        {
            get { return _on;  }
            set { _on = value; }
        }
        
        public ScriptActionPlayAnimation Off
        {
            get { return _off;  }
            set { _off = value; }
        }


        public bool Setup(Animator animator, bool isOn)
        {
            if (Actions.Count > 0)
                return false;

            On.Animator = animator;
            On.VariableName = "On";
            On.VariableValue = isOn;
            // AnimationFinished is set to true at setup, unlike the treasure chest script, which
            // sets it from a callback.
            On.AnimationFinished = true;
            Actions.Add(On);

            return true;
        }
    }
}
