/*
 * Wraps a WPF ImageSource as event data, visible only inside this assembly because the type and
 * its members are internal.
 */
using System;

namespace Velrivo.Interactive.Drone.Control
{
    internal class ImageCompleteEventArgs : EventArgs
    {
        internal System.Windows.Media.ImageSource ImageSource { get; set; }

        internal ImageCompleteEventArgs(System.Windows.Media.ImageSource imageSource)
        {
            ImageSource = imageSource;
        }
    }
}
