// Stand-in for WiimoteLib (not served): one Wiimote, attached and at rest, whose state a test may
// set through Wiimote.StandInDevice (null: none attached).
using System;

namespace WiimoteLib
{
    public enum InputReport
    {
        ButtonsAccel
    }

    public struct Point3F
    {
        public Single X;
        public Single Y;
        public Single Z;
    }

    /// <summary>
    /// Acceleration in g on each axis.
    /// </summary>
    public struct AccelState
    {
        public Point3F Values;
    }

    public struct ButtonState
    {
        public Boolean Up;
        public Boolean Down;
        public Boolean Left;
        public Boolean Right;
    }

    public class WiimoteState
    {
        public AccelState AccelState;
        public ButtonState ButtonState;
    }

    public class WiimoteNotFoundException : Exception
    {
        public WiimoteNotFoundException(String message) : base(message)
        {
        }
    }

    public class Wiimote : IDisposable
    {
        public static WiimoteState StandInDevice = new WiimoteState();

        public WiimoteState WiimoteState { get; private set; }

        public void Connect()
        {
            if (StandInDevice == null)
            {
                throw new WiimoteNotFoundException("No Wiimote found.");
            }
            this.WiimoteState = StandInDevice;
        }

        public void SetReportType(InputReport type, Boolean continuous)
        {
        }

        public void Disconnect()
        {
            this.WiimoteState = null;
        }

        public void Dispose()
        {
        }
    }
}
