/*
 * On Start, fills the about panel with the application version and a fixed edition label.
 */
using JalleNor.PixCraft.Controllers;
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class PanelAboutPixCraft : MonoBehaviour
    {
        public Text textVersion;
        public Text textGameType;

        private void Start()
        {
            textVersion.text = Application.version;
            textGameType.text = "Standard";
        }
    }
}
