using System;

namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// The header segment clicked: 0 Connect, 1 Full screen, 2 Exit.
    /// </summary>
    public class SegmentClickedEventArgs : EventArgs
    {
        public int SegmentIndex { get; set; }

        public SegmentClickedEventArgs(int segmentIndex)
        {
            this.SegmentIndex = segmentIndex;
        }
    }
}
