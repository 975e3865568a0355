/*
 * Lets a user drag a drone marker across a radar or spin the radar by touch, and reports the
 * result as scaled values. ManipulationStarting picks the mode from what was touched: the Drone
 * element starts a drag, and anything else starts a single-touch rotation. ManipulationDelta then
 * either translates the drone or rotates it together with sweepRotate, and UpdateValues raises
 * DroneCoordinatesChanged. ManipulationCompleted resets both to zero. The Roll, Pitch and Yaw
 * setters drive the same transform and sweep angle from code but raise no event.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Microsoft.Expression.Shapes;

namespace Velrivo.Interactive.Drone.PlayGround
{   
    public partial class Radar
    {
        /// <summary>
        /// Raised by UpdateValues after each manipulation step and after recentering.
        /// </summary>
        public event EventHandler<DroneCoordinatesChangedEventArgs> DroneCoordinatesChanged;

        public Radar()
        {
            this.InitializeComponent();
        }

        public float Roll
        {
            set
            {
                MatrixTransform matrixTransform = this.drone.RenderTransform as MatrixTransform;
                if (matrixTransform != null)
                {
                    float deflection = value;
                    if (Math.Abs(deflection) > 1f)
                    {
                        deflection = Math.Sign(deflection);
                    }
                    Matrix matrix = matrixTransform.Matrix;
                    // Example: a canvas 300 wide and a roll of -0.4 put the drone 60 left of its
                    // origin, after clamping by sign past ±1.
                    matrix.OffsetX = this.canvas.ActualWidth / 2.0 * deflection;
                    matrixTransform.Matrix = matrix;
                }
            }
        }

        public float Pitch
        {
            set
            {
                MatrixTransform matrixTransform = this.drone.RenderTransform as MatrixTransform;
                if (matrixTransform != null)
                {
                    float deflection = value;
                    if (Math.Abs(deflection) > 1f)
                    {
                        deflection = Math.Sign(deflection);
                    }
                    Matrix matrix = matrixTransform.Matrix;
                    matrix.OffsetY = this.canvas.ActualHeight / 2.0 * deflection;
                    matrixTransform.Matrix = matrix;
                }
            }
        }

        public float Yaw
        {
            set
            {
                MatrixTransform matrixTransform = this.drone.RenderTransform as MatrixTransform;
                if (matrixTransform != null)
                {
                    float deflection = value;
                    if (Math.Abs(deflection) > 1f)
                    {
                        deflection = Math.Sign(deflection);
                    }
                    Matrix matrix = matrixTransform.Matrix;
                    // ±1 maps to ±180 degrees, so 0.5 gives 90. The drone turns by the change from
                    // the sweep angle, so both keep the same heading.
                    matrix.Rotate(deflection * 180f - this.sweepRotate.Angle);
                    // Storing the new angle makes the next call rotate only by the difference:
                    // from 90, a value of 1 rotates another 90 and leaves the sweep at 180.
                    this.sweepRotate.Angle = deflection * 180f;
                    matrixTransform.Matrix = matrix;
                }
            }
        }

        /// <summary>
        /// Set once per gesture in canvas_ManipulationStarting. True makes deltas translate the
        /// drone, and false makes them rotate it along with the sweep.
        /// </summary>
        private bool droneIsActive = false;
        private void UserControl_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
		{
            MatrixTransform matrixTransform = this.drone.RenderTransform as MatrixTransform;
			if (matrixTransform != null)
			{
                Matrix matrix = matrixTransform.Matrix;
                if (droneIsActive)
                {
                    matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
                }
                else
                {
                    // calc the center of rotation based on current transform
                    Point currentRotationCenter = matrix.Transform(new Point(0, 0));
                    // Rotating about the point where the drone's own origin currently sits makes
                    // it spin in place rather than orbit.
                    matrix.RotateAt(e.DeltaManipulation.Rotation, currentRotationCenter.X, currentRotationCenter.Y);

                    // The sweep builds up the same degrees. CenterDrone later uses this total to
                    // undo the drone's rotation, and UpdateValues reduces it to a sign.
                    this.sweepRotate.Angle += e.DeltaManipulation.Rotation;
                }
				matrixTransform.Matrix = matrix;
                UpdateValues(matrix);
			}
			e.Handled = true;
		}

        private void canvas_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // OriginalSource is the element actually touched, so only touches on the Drone element
            // start a drag.
            if (e.OriginalSource is Velrivo.Interactive.Drone.PlayGround.Drone)
            {
                droneIsActive = true;
            }
            else
            {
                // A pivot with single touch enabled lets one finger produce rotation, and Rotate
                // mode keeps translation deltas out of the gesture.
                ManipulationPivot pivot = new ManipulationPivot();
                pivot.Center = new Point();
                pivot.Radius = 100;
                e.Pivot = pivot;
                e.IsSingleTouchEnabled = true;
                e.Mode = ManipulationModes.Rotate;
                droneIsActive = false;
            }
            e.ManipulationContainer = this;
            e.Handled = true;
        }
		private void buttonUp_Click(object sender, RoutedEventArgs e)
		{
		}
		private void Canvas_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
		{
			CenterDrone();
		}
        
        private void CenterDrone()
        {
            Matrix move = ((MatrixTransform) drone.RenderTransform).Matrix;
            move.OffsetX = 0.0;
            move.OffsetY = 0.0;
            // reset translate and rotation
            move.Rotate(-sweepRotate.Angle);
            
            this.drone.RenderTransform = new MatrixTransform(move);
            // This is zeroed only after the Rotate above has used the old angle; reversing the
            // order would leave the drone rotated.
            sweepRotate.Angle = 0.0;
            UpdateValues(move);
        }

        private void UpdateValues(Matrix matrix)
        {
            // Example: an offset of half the radar screen's height gives 1.
            float y = (float)((matrix.OffsetY / radarScreen.ActualHeight) * 2.0);
            float x = (float)((matrix.OffsetX / radarScreen.ActualWidth) * 2.0);
            EventHandler<DroneCoordinatesChangedEventArgs> eventHandler = DroneCoordinatesChanged;
            if (eventHandler != null)
            {
                float yaw = 0;
                // Yaw is only the sign of the sweep angle: 30 degrees reports 1, -5 reports -1,
                // and exactly 0 reports 0.
                if (sweepRotate.Angle > 0)
                {
                    yaw = 1;
                }
                else if (sweepRotate.Angle < 0)
                {
                    yaw = -1;
                }
                eventHandler(this, new DroneCoordinatesChangedEventArgs(y, x, yaw, 0));
            }
        }
    }
}
