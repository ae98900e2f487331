/*
 * Exposes an on-screen control as a named virtual button in the cross-platform input system, so
 * code that reads input by that name sees its presses. Start replaces any button already
 * registered under InputName with a new one. After that, UpdateVirtualButton forwards each down or
 * up state to the new button.
 */
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace JalleNor.PixCraft.UI
{
    public class CrossPlatformInputButtonController : MonoBehaviour
    {
        public string InputName = "Jump";

        private CrossPlatformInputManager.VirtualButton _virtualButton;


        private CrossPlatformInputManager.VirtualButton VirtualButton { get { return _virtualButton; } set { _virtualButton = value; } }

        // Use this for initialization
        public void Start()
        {
            // Unregister anything that was using the button name.
            if (CrossPlatformInputManager.ButtonExists(InputName))
            {
                // Removing the existing entry first lets this component's button take over the
                // name.
                CrossPlatformInputManager.UnRegisterVirtualButton(InputName);
            }

            // Register our button.
            VirtualButton = new CrossPlatformInputManager.VirtualButton(InputName);
            CrossPlatformInputManager.RegisterVirtualButton(VirtualButton);
        }

        public void UpdateVirtualButton(bool down)
        {
            // Calls that arrive before Start has run find no button yet and are ignored.
            if (VirtualButton == null)
            {
                return;
            }
            if (down)
            {
                VirtualButton.Pressed();
            }
            else
            {
                VirtualButton.Released();
            }
        }



    }
}
