using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class StatusButton
    {
        private bool isBlinking = false;

        public StatusButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The light's colour; the getter returns the brush that was set.
        /// </summary>
        public Brush InnerButtonColor
        {
            get { return this.innerButton.Fill; }
            set { this.innerButton.Fill = value; }
        }

        /// <summary>
        /// While true the light fades in and out twice a second.
        /// </summary>
        public bool IsBlinking
        {
            get { return this.isBlinking; }
            set
            {
                this.isBlinking = value;
                DoubleAnimation blink = new DoubleAnimation(1, 0.2, TimeSpan.FromMilliseconds(250));
                blink.AutoReverse = true;
                blink.RepeatBehavior = RepeatBehavior.Forever;
                this.innerButton.BeginAnimation(UIElement.OpacityProperty, value ? blink : null);
            }
        }
    }
}
