/*
 * Wraps an inner WPF slider, exposing its value as a float and raising each change again as
 * SliderValueChanged.
 */
using System;
using System.Windows;

namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class Slider
    {
        public Slider()
        {
            InitializeComponent();
        }

        public event EventHandler<SliderValueChangedEventArgs> SliderValueChanged;

        /// <summary>
        /// The value, -1 (bottom) to 1 (top); values beyond are held at the ends.
        /// </summary>
        public float SliderValue
        {
            get { return (float)this.slider.Value; }
            // Setting the value here also raises SliderValueChanged when the value differs, since
            // the inner slider's ValueChanged fires on any change.
            set { this.slider.Value = value; }
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            EventHandler<SliderValueChangedEventArgs> eventHandler = SliderValueChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new SliderValueChangedEventArgs((float)e.NewValue));
            }
        }
    }
}
