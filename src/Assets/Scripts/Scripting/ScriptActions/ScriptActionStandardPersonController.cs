/*
 * Sets a standard person's waving state as a script step: Update turns IsWaving on or off
 * according to DesiredState and then calls UpdateIsWaving once the flag is set. Person, Action and
 * DesiredState are set before the action runs.
 */
using JalleNor.PixCraft.NPCs.States;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionStandardPersonController : IScriptAction
    {
        /// <summary>
        /// None is the default value of the field, so a new action does nothing until Action is set
        /// to Wave.
        /// </summary>
        public enum Actions
        {
            None,
            Wave
        }

        public enum ActionStates
        {
            Start,
            Stop
        }

        private StandardPersonController _person;
        private Actions _action;
        private ActionStates _desiredState;


        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptActionStandardPersonController() {}


        public StandardPersonController Person
        {
            get { return _person;  }
            set { _person = value; }
        }

        public Actions Action
        {
            get { return _action;  }
            set { _action = value; }
        }

        public ActionStates DesiredState
        {
            get { return _desiredState;  }
            set { _desiredState = value; }
        }


        public void Reset()
        {

        }


        /// <summary>
        /// A null Person, or an Action other than Wave, leaves the person untouched; in every case
        /// the method returns true.
        /// </summary>
        public bool Update()
        {
            if (Person != null && Action == Actions.Wave)
            {
                // Any state other than Start, which here can only be Stop, turns waving off.
                if (DesiredState == ActionStates.Start)
                    Person.IsWaving = true;
                else
                    Person.IsWaving = false;

                Person.UpdateIsWaving();
            }

            return true;
        }
    }

}
