// Stand-in for SlimDX's DirectInput (not served): one game controller, attached and at rest,
// whose state a test may set through Joystick.StandInDevice (null: none attached).
using System;
using System.Collections.Generic;

namespace SlimDX.DirectInput
{
    public enum DeviceClass
    {
        GameController
    }

    public enum DeviceEnumerationFlags
    {
        AttachedOnly
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
    }

    /// <summary>
    /// Axes in DirectInput's default range, 0 to 65535; 32768 is the centre.
    /// </summary>
    public class JoystickState
    {
        public Int32 X { get; set; } = 32768;

        public Int32 Y { get; set; } = 32768;

        public Int32 Z { get; set; } = 32768;

        public Int32 RotationZ { get; set; } = 32768;
    }

    public class DirectInput : IDisposable
    {
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            List<DeviceInstance> devices = new List<DeviceInstance>();
            if (Joystick.StandInDevice != null)
            {
                devices.Add(new DeviceInstance { InstanceGuid = Guid.Empty });
            }
            return devices;
        }

        public void Dispose()
        {
        }
    }

    public class Joystick : IDisposable
    {
        public static JoystickState StandInDevice = new JoystickState();

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
        }

        /// <summary>
        /// Acquire, Unacquire and Poll do nothing in this stub, unlike SlimDX, where they take,
        /// release and refresh the device; here GetCurrentState just copies StandInDevice.
        /// </summary>
        public void Acquire()
        {
        }

        public void Unacquire()
        {
        }

        public void Poll()
        {
        }

        public JoystickState GetCurrentState()
        {
            return new JoystickState { X = StandInDevice.X, Y = StandInDevice.Y, Z = StandInDevice.Z, RotationZ = StandInDevice.RotationZ };
        }

        public void Dispose()
        {
        }
    }
}
