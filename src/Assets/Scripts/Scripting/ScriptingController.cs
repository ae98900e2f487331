/*
 * Runs scripts once per frame. RunScript resets a script, marks it running and not complete, and
 * adds it to the list. Update advances each running script by one iteration; once a script reports
 * completion, it is reset, its actions are emptied, it is stopped, and it is then dropped from the
 * list. Current points to this instance after Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting
{
    public class ScriptingController : MonoBehaviour
    {
        public static ScriptingController Current;


        private List<Script> _runningScripts = new List<Script>();


        public List<Script> RunningScripts
        {
            get { return _runningScripts; }
            set { _runningScripts = value; }
        }


        public void RunScript(Script script)
        {
            script.Reset();
            script.IsRunning  = true;
            script.IsComplete = false;
            RunningScripts.Add(script);
        }


        private void Awake()
        {
            Current = this;
        }


        private void Update()
        {
            // Completed scripts stay in the list until the RemoveAll after the loop, so indices
            // don't shift during iteration.
            for (int i=0; i<RunningScripts.Count; i++)
            {
                if (RunningScripts[i].IsRunning == false)
                    continue;

                Script script = RunningScripts[i];
                script.RunIteration();

                if (script.IsComplete)
                {
                    script.Reset();
                    // Clearing the actions lets the scripts' Setup methods, which return early on
                    // a non-empty list, build the steps again.
                    script.Actions.Clear();
                    script.IsRunning = false;
                }
            }

            RunningScripts.RemoveAll(s => s.IsComplete == true);
        }
    }
}
