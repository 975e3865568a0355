/*
 * Carries the four flight values as SetFlightParameters received them, not their sent bit
 * patterns, and is raised with OnNotifyInputMessage only when EnableInputFeedback is on.
 */
using System;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// The flight parameters SetFlightParameters sent, each -1 to 1.
    /// </summary>
    public class InputNotificationEventArgs : EventArgs
    {
        public Single Roll { get; set; }

        public Single Pitch { get; set; }

        public Single Height { get; set; }

        public Single Yaw { get; set; }

        public InputNotificationEventArgs(Single roll, Single pitch, Single height, Single yaw)
        {
            this.Roll = roll;
            this.Pitch = pitch;
            this.Height = height;
            this.Yaw = yaw;
        }
    }
}
