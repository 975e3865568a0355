namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class Thumb
    {
        /// <summary>
        /// The joystick's knob; JoystickBase moves it.
        /// </summary>
        public Thumb()
        {
            InitializeComponent();
        }
    }
}
