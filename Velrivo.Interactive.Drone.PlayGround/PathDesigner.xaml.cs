using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Velrivo.Interactive.Drone.Control;

namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// A dialog to draw a path from the drone's place (the centre; up is forward) and fly it.
    /// </summary>
    public partial class PathDesigner : Window
    {
        /// <summary>
        /// Each leg is flown at this roll and pitch, for a tenth of a second per 10 pixels.
        /// </summary>
        private const float FlightSpeed = 0.2f;
        private const double PixelsPerTick = 10;

        private readonly DroneController droneController;
        private readonly DispatcherTimer flightTimer;
        private int legIndex = 0;
        private int legTicks = 0;

        public PathDesigner(DroneController droneController)
        {
            InitializeComponent();
            this.droneController = droneController;
            this.flightTimer = new DispatcherTimer();
            this.flightTimer.Interval = TimeSpan.FromMilliseconds(100);
            this.flightTimer.Tick += flightTimer_Tick;
        }

        private void canvasPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.flightTimer.IsEnabled)
            {
                this.linePath.Points.Add(e.GetPosition(this.canvasPath));
            }
        }

        private void buttonClear_Click(object sender, RoutedEventArgs e)
        {
            StopFlight();
            while (this.linePath.Points.Count > 1)
            {
                this.linePath.Points.RemoveAt(this.linePath.Points.Count - 1);
            }
        }

        private void buttonFly_Click(object sender, RoutedEventArgs e)
        {
            this.legIndex = 0;
            this.legTicks = 0;
            this.flightTimer.Start();
        }

        /// <summary>
        /// Sends the current leg's direction every 100 ms until its length is flown, then takes
        /// the next leg; after the last one the drone hovers.
        /// </summary>
        private void flightTimer_Tick(object sender, EventArgs e)
        {
            while (this.legIndex < this.linePath.Points.Count - 1)
            {
                Vector leg = this.linePath.Points[this.legIndex + 1] - this.linePath.Points[this.legIndex];
                if (this.legTicks * PixelsPerTick < leg.Length)
                {
                    leg.Normalize();
                    this.droneController.SetFlightParameters((float)leg.X * FlightSpeed, (float)leg.Y * FlightSpeed, 0, 0);
                    this.legTicks++;
                    return;
                }
                this.legIndex++;
                this.legTicks = 0;
            }
            StopFlight();
        }

        private void StopFlight()
        {
            if (this.flightTimer.IsEnabled)
            {
                this.flightTimer.Stop();
                this.droneController.SetFlightParameters(0, 0, 0, 0);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            StopFlight();
        }
    }
}
