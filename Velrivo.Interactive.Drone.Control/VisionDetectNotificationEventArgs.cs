using System;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// The first tag the drone's vision detection reports. BoxLeft and BoxTop carry the tag's
    /// centre as the drone reports it; all box values are on a 0 to 1000 scale of the image.
    /// </summary>
    public class VisionDetectNotificationEventArgs : EventArgs
    {
        public Boolean IsDetected { get; set; }

        public Int32 BoxLeft { get; set; }

        public Int32 BoxTop { get; set; }

        public Int32 BoxWidth { get; set; }

        public Int32 BoxHeight { get; set; }

        /// <summary>
        /// The tag's distance in cm.
        /// </summary>
        public Int32 TagDistance { get; set; }
    }
}
