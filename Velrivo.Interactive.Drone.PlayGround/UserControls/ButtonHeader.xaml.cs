using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Velrivo.Interactive.Drone.PlayGround.UserControls
{
    /// <summary>
    /// The window's header: a title and the segments 0 Connect, 1 Full screen, 2 Exit.
    /// </summary>
    public partial class ButtonHeader
    {
        private readonly ToggleButton[] segments;

        public ButtonHeader()
        {
            InitializeComponent();
            this.segments = new ToggleButton[] { this.segmentConnect, this.segmentFullScreen, this.segmentExit };
        }

        public event EventHandler<SegmentClickedEventArgs> SegmentClicked;

        public string Title
        {
            get { return this.textTitle.Text; }
            set { this.textTitle.Text = value; }
        }

        /// <summary>
        /// Shows segment 0 as Disconnect while connected, else as Connect.
        /// </summary>
        public void SetConnectState(bool connected)
        {
            this.segmentConnect.Content = connected ? "Disconnect" : "Connect";
            this.SelectSegment(0, connected);
        }

        public void SelectSegment(int segmentIndex, bool selected)
        {
            this.segments[segmentIndex].IsChecked = selected;
        }

        /// <summary>
        /// Segment 1 toggles the window between full screen (maximized, no border) and normal
        /// itself; every click is raised as SegmentClicked.
        /// </summary>
        private void segment_Click(object sender, RoutedEventArgs e)
        {
            int segmentIndex = Array.IndexOf(this.segments, sender);
            Window window = Window.GetWindow(this);
            if (segmentIndex == 1 && window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
                window.WindowStyle = WindowStyle.ThreeDBorderWindow;
            }
            else if (segmentIndex == 1)
            {
                window.WindowStyle = WindowStyle.None;
                window.WindowState = WindowState.Maximized;
            }
            EventHandler<SegmentClickedEventArgs> eventHandler = SegmentClicked;
            if (eventHandler != null)
            {
                eventHandler(this, new SegmentClickedEventArgs(segmentIndex));
            }
        }
    }
}
