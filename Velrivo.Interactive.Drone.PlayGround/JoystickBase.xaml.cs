/*
 * Turns touch drags on a joystick thumb into values scaled to the thumb box, and lets callers
 * place the thumb from values. ManipulationStarting makes this control the container. Each
 * ManipulationDelta moves the thumb through JoystickBox's MatrixTransform if the touch stays
 * within bounds, and reports the new offset through UpdateValues. ManipulationCompleted recenters
 * the thumb, which reports zeros. The DroneHeight and Yaw setters write the same transform's
 * offsets directly but raise no event. The setters and the delta handler skip their work when
 * RenderTransform is not a MatrixTransform, while CenterThumb casts it and would throw.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Velrivo.Interactive.Drone.Extensions;

namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class JoystickBase
    {
        public JoystickBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised from UpdateValues on each accepted drag step and on recentering, with each offset
        /// scaled so that half the box size reads as 1.
        /// </summary>
        public event EventHandler<DroneCoordinatesChangedEventArgs> DroneCoordinatesChanged;

        public float DroneHeight
        {
            set
            {
                MatrixTransform matrixTransform = this.JoystickBox.RenderTransform as MatrixTransform;
                if (matrixTransform != null)
                {
                    float deflection = value;
                    // Values past ±1 are clamped by sign, so 3.2 becomes 1 and -7 becomes -1.
                    if (Math.Abs(deflection) > 1f)
                    {
                        deflection = Math.Sign(deflection);
                    }
                    Matrix matrix = matrixTransform.Matrix;
                    // Example: a box height of 200 and a grid width of 60 give a travel of 70, so
                    // a value of 0.5 moves the thumb down by 35.
                    matrix.OffsetY = (JoystickBox.ActualHeight - grid.ActualWidth) / 2.0 * deflection;
                    matrixTransform.Matrix = matrix;

                    JoystickThumb.ShowOuterGlow();
                   
                }
            }
        }

        public float Yaw
        {
            set
            {
                MatrixTransform matrixTransform = this.JoystickBox.RenderTransform as MatrixTransform;
                if (matrixTransform != null)
                {
                    float deflection = value;
                    if (Math.Abs(deflection) > 1f)
                    {
                        deflection = Math.Sign(deflection);
                    }
                    Matrix matrix = matrixTransform.Matrix;
                    matrix.OffsetX = this.grid.ActualWidth / 2.0 * deflection;
                    matrixTransform.Matrix = matrix;
                    JoystickThumb.ShowOuterGlow();
                }
            }
        }

        private void userControl_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            MatrixTransform matrixTransform = this.JoystickBox.RenderTransform as MatrixTransform;
            double x = e.ManipulationOrigin.X + e.DeltaManipulation.Translation.X;
            double y = e.ManipulationOrigin.Y + e.DeltaManipulation.Translation.Y;
            // Touch positions more than half the box width beyond the margins are swallowed
            // without moving the thumb, and the y test below does the same vertically.
            if (x < this.JoystickBox.Margin.Left - (this.JoystickBox.ActualWidth / 2) || x > this.ActualWidth - this.JoystickBox.Margin.Right + (this.JoystickBox.ActualWidth / 2))
            {
                e.Handled = true;
            }
            else if (y < this.JoystickBox.Margin.Top - (this.JoystickBox.ActualHeight / 2) || y > (this.ActualHeight - this.JoystickBox.Margin.Bottom + (this.JoystickBox.ActualHeight / 2)))
            {
                e.Handled = true;
            }
            else
            {
                if (matrixTransform != null)
                {
                    Matrix matrix = matrixTransform.Matrix;
                    matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

                    matrixTransform.Matrix = matrix;
                    UpdateValues(matrix);
                }
                e.Handled = true;
            }
        }

        private void userControl_ManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            // Makes manipulation coordinates, including the ManipulationOrigin used in the bounds
            // test, relative to this control.
            e.ManipulationContainer = this;
            e.Handled = true;
        }

        private void CenterThumb()
        {
            Matrix move = ((MatrixTransform)JoystickBox.RenderTransform).Matrix;
            move.OffsetX = 0.0;
            move.OffsetY = 0.0;
            // A new MatrixTransform replaces the old one. It keeps the matrix's other components
            // but clears the translation, so later casts to MatrixTransform still succeed.
            this.JoystickBox.RenderTransform = new MatrixTransform(move);
            UpdateValues(move);
        }
        
        private void userControl_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            CenterThumb();
        }

        private void UpdateValues(Matrix matrix)
        {
            // Example: an OffsetX of 25 on a box 100 wide gives 0.5.
            float x = (float)((matrix.OffsetX / JoystickBox.ActualWidth) * 2.0);
            float y = (float)((matrix.OffsetY / JoystickBox.ActualHeight) * 2.0);
            EventHandler<DroneCoordinatesChangedEventArgs> eventHandler = DroneCoordinatesChanged;
            if (eventHandler != null)
            {
                // Y is negated here, so dragging up (negative OffsetY) reports a positive value.
                eventHandler(this, new DroneCoordinatesChangedEventArgs(0, 0, x, -y));
            }
        }
    }
}
