/*
 * Script action that shows or hides the library through WorldController according to Open, which
 * defaults to true, and completes on its first Update.
 */
using JalleNor.PixCraft.World;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionOpenLibrary : IScriptAction
    {
        private bool _open = true;
       
        #region "Public: Properties"

        public bool Open
        {
            get { return _open; }
            set { _open = value; }
        }
        #endregion

        #region "Public: Methods"

        public void Reset()
        { }

        public bool Update()
        {
            //Library open
            WorldController.Current.SetShowLibrary(Open);

            //No time required, complete
            return true;
        }
        #endregion
    }
}
