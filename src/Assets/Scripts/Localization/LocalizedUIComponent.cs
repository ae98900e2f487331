using System.Collections.Generic;
using UnityEngine;

namespace JalleNor.PixCraft.Localization
{
    /// <summary>
    /// Base of the UI components whose text depends on the game language; every live (enabled)
    /// component is told to refresh its text when the language changes.
    /// </summary>
    public abstract class LocalizedUIComponent : MonoBehaviour
    {
        private static readonly List<LocalizedUIComponent> _liveComponents = new List<LocalizedUIComponent>();

        /// <summary>
        /// Sets the component's text in the current game language.
        /// </summary>
        public abstract void RefreshLanguage();

        /// <summary>
        /// Refreshes the text of every live component; called when the game language changes.
        /// </summary>
        public static void RefreshAllLanguage()
        {
            foreach (LocalizedUIComponent component in _liveComponents.ToArray())
            {
                component.RefreshLanguage();
            }
        }

        protected virtual void OnEnable()
        {
            _liveComponents.Add(this);
        }

        protected virtual void OnDisable()
        {
            _liveComponents.Remove(this);
        }
    }
}
