/*
 * Supplies Wiimote readings to DeviceInputProvider: OpenDevice connects and asks for button and
 * acceleration reports, ReadDevice maps the latest state to the four inputs, and CloseDevice
 * disconnects. If Connect throws, Initialize fails before any reading starts.
 */
using System;
using Velrivo.Interactive.Drone.Control;
using WiimoteLib;

namespace Velrivo.Interactive.Drone.InputProviders
{
    /// <summary>
    /// A Wiimote: tilt (acceleration in g) for roll and pitch, the pad's up and down for height,
    /// right and left for yaw.
    /// </summary>
    public class WiimoteInputProvider : DeviceInputProvider
    {
        private Wiimote wiimote;

        public WiimoteInputProvider(DroneController droneController) : base(droneController)
        {
        }

        protected override void OpenDevice()
        {
            this.wiimote = new Wiimote();
            this.wiimote.Connect();
            this.wiimote.SetReportType(InputReport.ButtonsAccel, true);
        }

        protected override void ReadDevice(out Single roll, out Single pitch, out Single height, out Single yaw)
        {
            WiimoteState state = this.wiimote.WiimoteState;
            // Tilt in g can exceed 1; the base class clamps it to -1..1.
            roll = state.AccelState.Values.X;
            pitch = state.AccelState.Values.Y;
            // Opposite pad buttons cancel: Up alone gives 1, Down alone -1, both or neither 0.
            height = (state.ButtonState.Up ? 1 : 0) - (state.ButtonState.Down ? 1 : 0);
            yaw = (state.ButtonState.Right ? 1 : 0) - (state.ButtonState.Left ? 1 : 0);
        }

        protected override void CloseDevice()
        {
            this.wiimote.Disconnect();
            this.wiimote.Dispose();
        }
    }
}
