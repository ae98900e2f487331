/*
 * Tints a slider's fill between two colours according to the slider's position.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalleNor.PixCraft.UI
{
    public class ColorSlider : MonoBehaviour
    {
        public Color StartColor;
        public Color EndColor;
        public Image Fill;
        public Image Handle;

        /// <summary>
        /// Reads truncate the slider's float value to a byte; writes also refresh the fill colour.
        /// </summary>
        public byte value
        {
            get
            {
                return (byte)GetComponent<Slider>().value;
            }

            set
            {
                GetComponent<Slider>().value = value;
                UpdateColor();
            }
        }

        public void UpdateColor()
        {
            float current = gameObject.GetComponent<Slider>().value;
            float max = gameObject.GetComponent<Slider>().maxValue;
            // The ratio uses only maxValue, e.g. 64 of 255 puts the colour about a quarter of the
            // way to EndColor.
            Color color = Color.Lerp(StartColor, EndColor, current / max);
            Fill.color = color;
        }
    }
}
