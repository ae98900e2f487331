/*
 * Script action that sets a bool parameter on an Animator and waits for AnimationFinished. Update
 * writes VariableValue to VariableName on every call and returns AnimationFinished, which nothing
 * in this class sets, so another component must set it true before the script can move on. Reset
 * leaves AnimationFinished as it is.
 */
using JalleNor.PixCraft.Localization;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionPlayAnimation : IScriptAction
    {
        private Animator _animator;
        private string _variableName;
        private bool _variableValue;
        private bool _animationFinished;

        #region "Public: Properties"

        public Animator Animator

        {
            get { return _animator; }
            set { _animator = value; }
        }

        public string VariableName
        {
            get { return _variableName; }
            set { _variableName = value; }
        }

        public bool VariableValue
        {
            get { return _variableValue; }
            set { _variableValue = value; }
        }

        public bool AnimationFinished
        {
            get { return _animationFinished; }
            set { _animationFinished = value; }
        }
        #endregion

        #region "Public: Methods"

        public void Reset()
        { }

        /// <summary>
        /// Animator and VariableName must be assigned before the first Update.
        /// </summary>
        public bool Update()
        {
            //Update animator
            Animator.SetBool(VariableName, VariableValue);

            //Complete, or wait until animation completes?
            return AnimationFinished;
        }
        #endregion
    }
}
