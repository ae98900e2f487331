/*
 * Base class for a scripted sequence of actions that runs one step per call. A subclass supplies
 * the Actions list and the caller invokes RunIteration repeatedly, for example once a frame. Each
 * call updates only the current action and moves to the next one once that action reports
 * completion, while Reset rewinds to the first action and resets every action.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting
{
    public abstract class Script
    {
        private int _currentAction;
        private bool _isComplete = false;
        private bool _isRunning = false;

        protected Script() { }

        #region "Public: Properties"

        public abstract List<IScriptAction> Actions { get; }
      
        private int CurrentAction
        {
            get { return _currentAction; }
            set { _currentAction = value; }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
            set { _isComplete = value; }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
            set { _isRunning = value; }
        }
        #endregion

        #region "Public: Methods"

        /// <summary>
        /// IsComplete and IsRunning are left unchanged, so a finished script stays complete until a
        /// caller clears IsComplete.
        /// </summary>
        public virtual void Reset()
        {
            //Set
            CurrentAction = 0;

            //Reset
            for (int i = 0; i < Actions.Count; i++)
                Actions[i].Reset();
        }

        /// <summary>
        /// At most one action advances per call, even an action that finishes at once. Example:
        /// with three actions that each return true immediately, the script becomes complete on the
        /// third call.
        /// </summary>
        public void RunIteration()
        {
            //Exit if no actions in this script
            if (Actions.Count <= 0)
                IsComplete = true;

            //Exit if completed
            if (IsComplete)
                return;

            //Update and see if the action completed
            bool actionIsCompleted = Actions[CurrentAction].Update();

            if (actionIsCompleted)
            {
                //Next action
                CurrentAction++;

                //Is final action?
                if (CurrentAction >= Actions.Count)
                    IsComplete = true;
            }
        }
        #endregion
    }
}
