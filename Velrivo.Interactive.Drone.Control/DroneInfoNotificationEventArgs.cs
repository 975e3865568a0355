using System;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// What a navigation data packet, or its absence, tells of the drone.
    /// </summary>
    public class DroneInfoNotificationEventArgs : EventArgs
    {
        public Boolean WorkerThreadNavigationDataActive { get; set; }

        /// <summary>
        /// The battery's charge in percent, 0 to 100.
        /// </summary>
        public Int32 BatteryLevel { get; set; }

        public DroneInfoNotificationEventArgs(Boolean workerThreadNavigationDataActive, Int32 batteryLevel)
        {
            this.WorkerThreadNavigationDataActive = workerThreadNavigationDataActive;
            this.BatteryLevel = batteryLevel;
        }
    }
}
