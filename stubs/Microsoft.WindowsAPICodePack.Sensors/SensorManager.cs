// Stand-in for Microsoft.WindowsAPICodePack.Sensors (not served): one 3D accelerometer (the Flexis
// JM badge board), attached and at rest, whose reading a test may set through
// SensorManager.StandInDevice (null: none attached).
using System;
using System.Collections.Generic;

namespace Microsoft.WindowsAPICodePack.Sensors
{
    public enum AccelerationAxis
    {
        XCoordinate,
        YCoordinate,
        ZCoordinate
    }

    /// <summary>
    /// Acceleration in g on each axis.
    /// </summary>
    public class Acceleration3D
    {
        private readonly Single[] values = new Single[3];

        public Single this[AccelerationAxis axis]
        {
            get { return this.values[(Int32)axis]; }
            set { this.values[(Int32)axis] = value; }
        }
    }

    public class Accelerometer3D
    {
        public Acceleration3D CurrentAcceleration { get; } = new Acceleration3D();

        public Boolean TryUpdateData()
        {
            return true;
        }
    }

    public class SensorList<S> : List<S>
    {
    }

    public class SensorPlatformException : Exception
    {
        public SensorPlatformException(String message) : base(message)
        {
        }
    }

    public static class SensorManager
    {
        public static Accelerometer3D StandInDevice = new Accelerometer3D();

        public static SensorList<S> GetSensorsByTypeId<S>()
        {
            if (!(StandInDevice is S))
            {
                throw new SensorPlatformException("No sensor of that type found.");
            }
            SensorList<S> sensors = new SensorList<S>();
            sensors.Add((S)(Object)StandInDevice);
            return sensors;
        }
    }
}
