/*
 * Plays one audio clip through the shared player-scope sound controller when the action is
 * updated. The clip is set beforehand through AudioClip, and a null clip makes the update do
 * nothing but return.
 */
using JalleNor.PixCraft.Player;
using UnityEngine;

namespace JalleNor.PixCraft.Scripting.ScriptActions
{
    public class ScriptActionPlayPlayerScopeSound : IScriptAction
    {
        private AudioClip _audioClip;


        /// <summary>
        /// Constructor
        /// </summary>
        public ScriptActionPlayPlayerScopeSound() {}


        public AudioClip AudioClip
        {
            get { return _audioClip; }
            set { _audioClip = value; }
        }


        public void Reset()
        {

        }


        /// <summary>
        /// Returns true on every call, whether or not a clip was set.
        /// </summary>
        public bool Update()
        {
            if (AudioClip != null)
                PlayerScopeSoundController.Current.PlaySound(AudioClip);

            return true;
        }
    }

}
