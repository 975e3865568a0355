using System;

namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// The slider's new value, -1 to 1.
    /// </summary>
    public class SliderValueChangedEventArgs : EventArgs
    {
        public float SliderValue { get; set; }

        public SliderValueChangedEventArgs(float sliderValue)
        {
            this.SliderValue = sliderValue;
        }
    }
}
