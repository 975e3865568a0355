using System;
using Microsoft.WindowsAPICodePack.Sensors;
using Velrivo.Interactive.Drone.Control;

namespace Velrivo.Interactive.Drone.InputProviders
{
    /// <summary>
    /// The Flexis JM badge board's 3D accelerometer through the Windows sensor API: tilt (in g)
    /// for roll and pitch; it has no control for height or yaw.
    /// </summary>
    public class FlexisInputProvider : DeviceInputProvider
    {
        private Accelerometer3D accelerometer;

        public FlexisInputProvider(DroneController droneController) : base(droneController)
        {
        }

        protected override void OpenDevice()
        {
            this.accelerometer = SensorManager.GetSensorsByTypeId<Accelerometer3D>()[0];
        }

        protected override void ReadDevice(out Single roll, out Single pitch, out Single height, out Single yaw)
        {
            this.accelerometer.TryUpdateData();
            roll = this.accelerometer.CurrentAcceleration[AccelerationAxis.XCoordinate];
            pitch = this.accelerometer.CurrentAcceleration[AccelerationAxis.YCoordinate];
            height = 0;
            yaw = 0;
        }

        protected override void CloseDevice()
        {
            this.accelerometer = null;
        }
    }
}
