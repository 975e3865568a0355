/*
 * Carries one reading of an on-screen control's four flight values.
 */
using System;

namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// Flight values of an on-screen control, each about -1 to 1.
    /// </summary>
    public class DroneCoordinatesChangedEventArgs : EventArgs
    {
        public float Pitch { get; set; }

        public float Roll { get; set; }

        public float Yaw { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// The arguments go pitch, roll, yaw, height, unlike SetFlightParameters, which takes roll,
        /// pitch, height, yaw.
        /// </summary>
        public DroneCoordinatesChangedEventArgs(float pitch, float roll, float yaw, float height)
        {
            this.Pitch = pitch;
            this.Roll = roll;
            this.Yaw = yaw;
            this.Height = height;
        }
    }
}
