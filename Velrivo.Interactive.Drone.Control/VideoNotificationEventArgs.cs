using System;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// A decoded camera frame, frozen so that any thread may show it.
    /// </summary>
    public class VideoNotificationEventArgs : EventArgs
    {
        public System.Windows.Media.ImageSource CurrentImage { get; set; }

        public VideoNotificationEventArgs(System.Windows.Media.ImageSource currentImage)
        {
            this.CurrentImage = currentImage;
        }
    }
}
