/*
 * Reads the first attached game controller through DirectInput each time the DeviceInputProvider
 * timer fires, mapping its axes to -1..1 steering values.
 */
using System;
using System.Collections.Generic;
using SlimDX.DirectInput;
using Velrivo.Interactive.Drone.Control;

namespace Velrivo.Interactive.Drone.InputProviders
{
    /// <summary>
    /// A game controller through DirectInput: X roll, Y pitch, Z (throttle) height, twist yaw.
    /// </summary>
    public class JoystickInputProvider : DeviceInputProvider
    {
        /// <summary>
        /// DirectInput axes span 0 to 65535 by default, so 0 maps to -1 and 65535 to just under 1.
        /// </summary>
        private const Single CONST_AxisCentre = 32768f;

        private DirectInput directInput;
        private Joystick joystick;

        public JoystickInputProvider(DroneController droneController) : base(droneController)
        {
        }

        protected override void OpenDevice()
        {
            this.directInput = new DirectInput();
            IList<DeviceInstance> devices = this.directInput.GetDevices(DeviceClass.GameController, DeviceEnumerationFlags.AttachedOnly);
            if (devices.Count == 0)
            {
                // Releases DirectInput before throwing, so a failed Initialize leaves nothing open
                // and never starts the read timer.
                this.directInput.Dispose();
                throw new InvalidOperationException("No joystick is attached.");
            }
            this.joystick = new Joystick(this.directInput, devices[0].InstanceGuid);
            this.joystick.Acquire();
        }

        protected override void ReadDevice(out Single roll, out Single pitch, out Single height, out Single yaw)
        {
            this.joystick.Poll();
            JoystickState state = this.joystick.GetCurrentState();
            roll = (state.X - CONST_AxisCentre) / CONST_AxisCentre;
            pitch = (state.Y - CONST_AxisCentre) / CONST_AxisCentre;
            // Z is inverted: Z 0 gives height 1, and Z 65535 gives about -1.
            height = (CONST_AxisCentre - state.Z) / CONST_AxisCentre;
            yaw = (state.RotationZ - CONST_AxisCentre) / CONST_AxisCentre;
        }

        protected override void CloseDevice()
        {
            this.joystick.Unacquire();
            this.joystick.Dispose();
            this.directInput.Dispose();
        }
    }
}
