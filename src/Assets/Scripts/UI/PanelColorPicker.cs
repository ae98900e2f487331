/*
 * Builds a color from three sliders ranging 0 to 255 and reports the user's OK or Cancel to
 * handlers that a caller attaches for one opening. SetDefaultColor and Display load the sliders
 * and then update the preview image, whose color is read back as FinalColor. Close drops all
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using JalleNor.PixCraft.Player;

namespace JalleNor.PixCraft.UI
{
    public class PanelColorPicker : MonoBehaviour
    {
        public delegate void OnOKDelegate();
        public delegate void OnCancelDelegate();
        public event OnOKDelegate OnOK;
        public event OnCancelDelegate OnCancel;

        public ColorSlider sliderRed;
        public ColorSlider sliderGreen;
        public ColorSlider sliderBlue;
        public Image panelFinalColor;

        public Color FinalColor { get { return panelFinalColor.color; } }

        public void Display()
        {
            sliderRed.UpdateColor();
            sliderGreen.UpdateColor();
            sliderBlue.UpdateColor();

            UpdateColor();
        }

        public void SetDefaultColor(Color color)
        {
            // Channels in 0 to 1 are scaled to bytes with truncation; for example, r 0.5 gives
            // 127.5, which becomes 127.
            sliderRed.value = (byte)(255 * color.r);
            sliderGreen.value = (byte)(255 * color.g);
            sliderBlue.value = (byte)(255 * color.b);

            UpdateColor();
        }

        public void Close()
        {
            // Setting an event to null removes every subscriber, so handlers from one opening
            // never fire on the next.
            if (OnOK != null)
            {
                OnOK = null;
            }

            if (OnCancel != null)
            {
                OnCancel = null;
            }
        }

        public void UpdateColor()
        {
            // Alpha is fixed at 1, so any alpha in the default color is dropped.
            panelFinalColor.color = new Color(sliderRed.value / 255f, sliderGreen.value / 255f, sliderBlue.value / 255f, 1);
        }

        public void OK()
        {
            if (OnOK != null)
            {
                OnOK();
            }
        }

        public void Cancel()
        {
            if (OnCancel != null)
            {
                OnCancel();
            }
        }



    }
}
