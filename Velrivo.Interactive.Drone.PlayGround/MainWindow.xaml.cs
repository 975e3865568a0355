using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Timers;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Diagnostics;
using Velrivo.Interactive.Drone.Control.Enumerations;
using Velrivo.Interactive.Drone.Control;
using Velrivo.Interactive.Drone.Contracts;
using Velrivo.Interactive.Drone.InputProviders;
using Velrivo.Interactive.Drone.Extensions;

namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// The PlayGround main window.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Private Members

        private DroneController droneController = null;
        private DroneControllerConfiguration droneControllerConfiguration = null;
        private Random random = null;
        private Rectangle visionDetectBox = null;
        private IInputProvider inputProvider = null;
        /// <summary>
        /// The latest screen command values are written by the UI handlers and read by the timer
        /// thread on each tick.
        /// </summary>
        private float pitch = 0;
        private float roll = 0;
        private float height = 0;
        private float yaw = 0;
        private bool simulate = false;
        private string picturesPath = @"F:\Users\Velrivo\Desktop\DroneFiles\Pictures";
        private string videosPath = @"F:\Users\Velrivo\Desktop\DroneFiles\Videos";
        /// <summary>
        /// This counts frames without a detected tag since the last reset.
        /// </summary>
        private int noDetectionCount = 0;
        /// <summary>
        /// The detection commands persist across frames until the no-detection reset clears them.
        /// </summary>
        private float detectionYaw = 0;
        private float detectionHeight = 0;
        private float detectionPitch = 0;

        #endregion

        #region Properties

        private Timer ScreenInputTimer { get; set; }

        public SolidColorBrush StatusGreen
        {
            // This returns the brush declared in the window resources, used for an active
            // navigation status.
            get { return this.Resources["StatusGreen"] as SolidColorBrush; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow" /> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ShowInTaskbar = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Instantiates the drone controller with all required parameters.
        /// </summary>
        private void Connect()
        {
            // Each connect builds a fresh configuration and controller. The screen handlers read
            // their throttles from this configuration.
            droneControllerConfiguration = new DroneControllerConfiguration();

            // Ensure that the Drone SSID is set correctly!
            droneControllerConfiguration.NetworkIdentifier = @"ardrone_229";
            droneControllerConfiguration.DroneIpAddress = Properties.Settings.Default.DroneIpAddress;

            // Enable all desired threads
            droneControllerConfiguration.EnableNavigationDataThread = true;
            droneControllerConfiguration.EnableVideoStreamThread = true;
            droneControllerConfiguration.EnableATCommandThread = true;
            droneControllerConfiguration.EnableControlInfoThread = false;

            // Set the path for recorded Pictures and Videos
            droneControllerConfiguration.VideoFilePath = videosPath;
            droneControllerConfiguration.PictureFilePath = picturesPath;

            // Select the drone navigation throttle values
            droneControllerConfiguration.EnableATCommandSimulation = simulate;
            droneControllerConfiguration.EnableInputFeedback = true;
            // The throttles scale full-deflection input: roll and pitch to 0.2, yaw to 0.6 and
            // height to 0.4.
            droneControllerConfiguration.RollThrottle = 0.2f;
            droneControllerConfiguration.PitchThrottle = 0.2f;
            droneControllerConfiguration.YawThrottle = 0.6f;
            droneControllerConfiguration.HeightThrottle = 0.4f;

            // instantiate the drone controller
            droneController = new DroneController(droneControllerConfiguration);

            // Select the level of trace notification messages
            droneController.TraceNotificationLevel = TraceNotificationLevel.All;

            // Hook up the required events
            droneController.OnNotifyTraceMessage += droneController_NotifyTraceMessage;
            droneController.OnNotifyVideoMessage += droneController_NotifyVideoMessage;
            droneController.OnNotifyDroneInfoMessage += droneController_NotifyDroneInfoMessage;
            droneController.OnConnectionStatusChanged += droneController_OnConnectionStatusChanged;
            droneController.OnNotifyInputMessage += droneController_OnNotifyInputMessage;
            droneController.OnVisionDetectMessage += droneController_OnVisionDetectMessage;

            // The simulation notice is shown before the connection is attempted.
            if (droneControllerConfiguration.EnableATCommandSimulation)
            {
                MessageBox.Show("Connected in simulation mode.");
            }

            // Connect to the drone
            droneController.Connect();
        }

        /// <summary>
        /// Handles the OnVisionDetectMessage event of the droneController control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.VisionDetectNotificationEventArgs"/> instance containing the event data.</param>
        private void droneController_OnVisionDetectMessage(object sender, VisionDetectNotificationEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // The handler re-invokes itself on the UI thread and returns, so the body below
                // always runs on the UI thread. Invoke blocks the calling thread until the body
                // has finished.
                Dispatcher.Invoke(new Action<object, VisionDetectNotificationEventArgs>(droneController_OnVisionDetectMessage), sender, e);
                return;
            }
            // create a Rectangle to hover above the Tag
            if (drawingSurface.Children.Count == 0)
            {
                visionDetectBox = new Rectangle();
                visionDetectBox.Stroke = Brushes.Yellow;
                visionDetectBox.StrokeThickness = 4;
                drawingSurface.Children.Add(visionDetectBox);
            }

            // show the Tag/Box only if it was detected in the image
            if (e.IsDetected)
            {
                // correct box height, was not identified exactly by the vision system
                var fixedBoxHeight = e.BoxHeight + 50;
                
                // set the position of the Tag/Box in the video stream
                visionDetectBox.Margin = new Thickness((e.BoxLeft-e.BoxWidth/2-10) * imageDroneCamera.ActualWidth / 1000, (e.BoxTop-fixedBoxHeight/2) * imageDroneCamera.ActualHeight / 1000, 0, 0);
                // The vision system reports boxes on a 0 to 1000 scale in both axes, so each value
                // is divided by 1000 and multiplied by the image's rendered size to get pixels.
                // The width adds 20 units, and the left margin above subtracts 10, so the box is
                // padded by 10 on each side. Example: BoxLeft 600, BoxWidth 100 on a 640 px wide
                // image gives a left of (600 - 50 - 10) * 0.64 = 345.6 px and a width of 120 *
                // 0.64 = 76.8 px.
                visionDetectBox.Width = (e.BoxWidth + 20) * imageDroneCamera.ActualWidth / 1000;
                visionDetectBox.Height = fixedBoxHeight * imageDroneCamera.ActualHeight / 1000;
                visionDetectBox.Visibility = Visibility.Visible;

                // create command vectors for the drone control algorithm
                if (e.TagDistance > 100)
                {
                    // Pitch changes only outside the 50 to 100 distance band: -0.2 above 100, +0.2
                    // below 50. Inside the band the last pitch is kept until the no-detection
                    // reset clears it.
                    detectionPitch = -0.2f;
                }
                if (e.TagDistance < 50)
                {
                    detectionPitch = 0.2f;
                }

                // These centres use the same 0 to 1000 scale, so 500 is the middle of the image. A
                // centre of exactly 500 matches neither branch below, and the previous yaw or
                // height command stays in force.
                var boxCenterHorizontal = e.BoxLeft + e.BoxWidth / 2; // image center is on 500
                var boxCenterVertical = e.BoxTop + e.BoxHeight / 2; // image center is on 500

                if (boxCenterHorizontal > 500) 
                {
                    detectionYaw = 0.9f; // turn right a little bit
                } 
                else if (boxCenterHorizontal < 500)
                {
                    detectionYaw = -0.9f; // turn left a little bit
                }
                if (boxCenterVertical > 500)
                {
                    detectionHeight = -0.5f; // descend a little bit
                }
                else if(boxCenterVertical < 500)
                {
                    detectionHeight = 0.5f; // ascend a little bit
                }
                
                // give command vectors over to the drone
                droneController.SetFlightParameters(0, detectionPitch, detectionHeight, detectionYaw);

                // play a red on green led animation
                droneController.PlayLedAnimation(LedAnimation.BlinkRedSnake, 10, 1);
            }
            else
            {
                visionDetectBox.Visibility = Visibility.Hidden;

                // play a standard led animation
                droneController.PlayLedAnimation(LedAnimation.BlinkRed, 10, 1);

                // reset values after 20 frames without detection
                noDetectionCount++;
                // The counter grows only on misses, and a detection does not clear it. The reset
                // therefore fires on the 21st miss since the last reset, whether or not those
                // misses were consecutive. Until then the last yaw, height and pitch commands stay
                // in the fields.
                if (noDetectionCount > 20)
                {
                    detectionPitch = 0;
                    detectionHeight = 0;
                    detectionYaw = 0;
                    noDetectionCount = 0;
                    Debug.Print("Resetting detectionValues");
                }
            }
        }

        /// <summary>
        /// Handles the OnNotifyInputMessage event of the droneController control.
        /// Whenever input is recognized by the Input provider, this events fires.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.InputNotificationEventArgs"/> instance containing the event data.</param>
        private void droneController_OnNotifyInputMessage(object sender, InputNotificationEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, InputNotificationEventArgs>(droneController_OnNotifyInputMessage), sender, e);
                return;
            }

            // Ensure that the input provider exists
            if (comboboxInputProvider.SelectedIndex > 0)
            {
                radarScreen.Roll = e.Roll;
                radarScreen.Pitch = e.Pitch;

                // Only the visible tab is updated: index 0 is the joystick tab, and any other
                // index is the sliders tab.
                if (tabControlSwitch.SelectedIndex == 0)
                {
                    joystickBase.DroneHeight = e.Height;
                    joystickBase.Yaw = e.Yaw;
                }
                else
                {
                    sliderHeight.SliderValue = e.Height;
                    sliderYaw.SliderValue = e.Yaw;
                }
            }
        }

        /// <summary>
        /// Handles the OnConnectionStatusChanged event of the droneController control.
        /// Whenever the connection status of the drone changes, this event is fired.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.ConnectionStatusChangedEventArgs"/> instance containing the event data.</param>
        private void droneController_OnConnectionStatusChanged(object sender, ConnectionStatusChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action<object, ConnectionStatusChangedEventArgs>(droneController_OnConnectionStatusChanged), sender, e);
                return;
            }

            if (e.ConnectionStatus == ConnectionStatus.Connected)
            {
                buttonHeader.SetConnectState(true);

                // The on-screen controls are hooked up only when Screen is the selected input at
                // the moment of connecting.
                if (comboboxInputProvider.SelectedIndex == 0)
                {
                    PrepareScreenInputProvider(true);
                }
            }
            else
            {
                buttonHeader.SetConnectState(false);
            }
        }

        /// <summary>
        /// Clean up the allocated objects and instances.
        /// </summary>
        private void Disconnect()
        {
            StopScreenInputTimer();
            if (droneController != null)
            {
                // The input provider is released before the engines stop. Recording is stopped
                // while the link is still up, before Disconnect.
                if (droneController.DroneIsFlying)
                {
                    ClearInputProvider();
                    droneController.StopEngines();
                }
                if (droneController.DroneIsRecording)
                {
                    droneController.StopRecordVideo();
                }

                droneController.Disconnect();
                listBoxTrace.Items.Clear();
                buttonDroneNavigationStatus.InnerButtonColor = Brushes.Red;
                buttonTakeOff.Content = "Take Off";
            }

            // Clean up the screen input provider
            if (comboboxInputProvider.SelectedIndex == 0)
            {
                PrepareScreenInputProvider(false); 
            }

            // default to controller input
            comboboxInputProvider.SelectedIndex = 0;
            imageDroneCamera.Source = new BitmapImage(new Uri("/Resources/Images/Default.png", UriKind.Relative));
            imageBatteryLevel.Source = new BitmapImage(new Uri("/Resources/Images/BatteryDisabled.png", UriKind.Relative));
            buttonDroneNavigationStatus.InnerButtonColor = Brushes.SlateGray;
            buttonRecordingStatus.InnerButtonColor = Brushes.SlateGray;
            buttonHeader.SetConnectState(false);

            if (visionDetectBox != null)
            {
                visionDetectBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hooks up or removes the handles of Screen-based input providers.
        /// </summary>
        /// <param name="enable">if input provider should be hooked up, true. Else false.</param>
        private void PrepareScreenInputProvider(bool enable)
        {
            // remove eventHandlers
            radarScreen.DroneCoordinatesChanged -= DroneCoordinatesChangedEventHandler;
            joystickBase.DroneCoordinatesChanged -= DroneCoordinatesChangedEventHandler;
            sliderHeight.SliderValueChanged -= sliderHeight_SliderValueChanged;
            sliderYaw.SliderValueChanged -= sliderYaw_SliderValueChanged;
            
            if (enable)
            {
                // register eventHandlers
                radarScreen.DroneCoordinatesChanged += DroneCoordinatesChangedEventHandler;
                joystickBase.DroneCoordinatesChanged += DroneCoordinatesChangedEventHandler;
                sliderHeight.SliderValueChanged += sliderHeight_SliderValueChanged;
                sliderYaw.SliderValueChanged += sliderYaw_SliderValueChanged;
            }
        }
        
        /// <summary>
        /// Clean up the current input provider.
        /// </summary>
        private void ClearInputProvider()
        {
            // When no provider has been created this does nothing.
            if (inputProvider != null)
            {
                inputProvider.Dispose();
                inputProvider = null;
            }
        }

        /// <summary>
        /// Handles the NotifyDroneInfoMessage event of the droneController control.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.DroneInfoNotificationEventArgs"/> instance containing the event data.</param>
        private void droneController_NotifyDroneInfoMessage(object sender, DroneInfoNotificationEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                // update contol groups
                buttonDroneNavigationStatus.InnerButtonColor = e.WorkerThreadNavigationDataActive ? StatusGreen : Brushes.Red;

                // This only switches the caption to "Land". Returning to "Take Off" happens in the
                // button handler and in Disconnect.
                if (droneController.DroneIsFlying)
                {
                    if (buttonTakeOff.Content.ToString() != "Land")
                    {
                        buttonTakeOff.Content = "Land";
                    }
                }

                // Integer division maps the percentage to four bar images: 0-24 gives 0, 25-49
                // gives 1, 50-74 gives 2 and 75 or more gives 3. The clamp covers 100, which would
                // give 4. Example: 60 % gives Battery2.png.
                int barLevel = e.BatteryLevel / 25;
                barLevel = barLevel > 3 ? 3 : barLevel;
                var source = @"Battery" + barLevel + ".png";
                // The image is compared by file name so the bitmap is only reloaded when the bar
                // level changes, not on every notification.
                if (!imageBatteryLevel.Source.ToString().Contains(source))
                {
                    imageBatteryLevel.Source = new BitmapImage(new Uri("/Resources/Images/" + source, UriKind.Relative));
                }
                imageBatteryLevel.ToolTip = "" + e.BatteryLevel + " %";

                // update Recording Control Group
                if (droneController.DroneIsRecording)
                {
                    // The blinking check keeps the red colour and blinking from being re-applied
                    // on every notification while recording.
                    if(!buttonRecordingStatus.IsBlinking)
                    {
                        buttonRecordingStatus.InnerButtonColor = Brushes.Red;
                        buttonRecordingStatus.IsBlinking = true;
                    }
                }
                else
                {
                    // The colour is compared first so the brush is not reassigned on every
                    // notification.
                    if (buttonRecordingStatus.InnerButtonColor != Brushes.DimGray)
                    {
                        buttonRecordingStatus.InnerButtonColor = Brushes.DimGray;
                    }
                }
            });
        }

        /// <summary>
        /// Handles the NotifyTraceMessage event of the droneController control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.TraceNotificationEventArgs"/> instance containing the event data.</param>
        private void droneController_NotifyTraceMessage(object sender, TraceNotificationEventArgs e)
        {
            var message = string.Format("{0} - {1}", e.NotificationLevel.ToString(), e.NotificationMessage);
            if (this.Dispatcher.CheckAccess())
            {
                // clear listbox if too many items already in it
                if (listBoxTrace.Items.Count > 512)
                {
                    listBoxTrace.Items.Clear();
                    listBoxTrace.Items.Add("Trace cleared.");
                }

                listBoxTrace.Items.Add(message);
                listBoxTrace.ScrollIntoView(listBoxTrace.Items[listBoxTrace.Items.Count - 1]);
            }
            else
            {
                // This branch repeats the body above for calls from other threads. The message is
                // formatted before marshalling, and both copies must be changed together.
                this.Dispatcher.Invoke((System.Action<string>)((string x) =>
                {
                    // clear listbox if too many items already in it
                    if (listBoxTrace.Items.Count > 512)
                    {
                        listBoxTrace.Items.Clear();
                        listBoxTrace.Items.Add("Trace cleared.");
                    }

                    listBoxTrace.Items.Add(x);
                    listBoxTrace.ScrollIntoView(listBoxTrace.Items[listBoxTrace.Items.Count - 1]);
                }), message);
            }
        }

        /// <summary>
        /// Handles the NotifyVideoMessage event of the droneController control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.Control.VideoNotificationEventArgs"/> instance containing the event data.</param>
        private void droneController_NotifyVideoMessage(object sender, VideoNotificationEventArgs e)
        {
            // Each frame replaces the image source on the UI thread. Invoke holds the video thread
            // until the frame is assigned.
            this.Dispatcher.Invoke((System.Action<ImageSource>)((ImageSource x)=>
            {
                imageDroneCamera.Source = x;
                imageDroneCamera.InvalidateVisual();
            }), e.CurrentImage);
        }

        /// <summary>
        /// Handles DroneCoordinatesChangedEventHandler event of the input sources on the screen.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.PlayGround.DroneCoordinatesChangedEventArgs"/> instance containing the event data.</param>
        private void DroneCoordinatesChangedEventHandler(object sender, DroneCoordinatesChangedEventArgs e)
        {
            // Screen input is scaled by the configured throttles before the timer sends it. An
            // input of 1.0 becomes roll 0.2, pitch 0.2, yaw 0.6 and height 0.4. The slider
            // handlers assign their values without this scaling.
            roll = e.Roll * droneControllerConfiguration.RollThrottle;
            pitch = e.Pitch * droneControllerConfiguration.PitchThrottle;
            yaw = e.Yaw * droneControllerConfiguration.YawThrottle;
            height = e.Height * droneControllerConfiguration.HeightThrottle;
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Escape:
                    // Escape only leaves the maximized state and restores the normal border. In
                    // any other state it does nothing.
                    if (this.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.WindowState = System.Windows.WindowState.Normal;
                        this.WindowStyle = System.Windows.WindowStyle.ThreeDBorderWindow;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles the SizeChanged event of the Window control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.SizeChangedEventArgs"/> instance containing the event data.</param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Segment 1 of the header shows whether the window is maximized.
            buttonHeader.SelectSegment(1, WindowState == System.Windows.WindowState.Maximized);
            viewboxRadar.Height = viewboxRadar.Width;
        }

        /// <summary>
        /// Handles the Loaded event of the MainWindow.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            buttonHeader.Title = this.simulate ? "Drone Interactive Demo (simulation mode)" : "Drone Interactive Demo";
            random = new Random();
        }

        /// <summary>
        /// Handles the SegmentClicked event of the buttonHeader control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.PlayGround.SegmentClickedEventArgs"/> instance containing the event data.</param>
        private void buttonHeader_SegmentClicked(object sender, SegmentClickedEventArgs e)
        {
            // Segment 0 toggles the connection and segment 2 exits the application. Other segments
            // are ignored here.
            switch (e.SegmentIndex)
            {
                case 0:
                    if (droneController == null)
                    {
                        Connect();
                    }
                    else
                    {
                        // Any status other than Unknown or Disconnected, including the default
                        // case, is treated as connected and disconnects.
                        switch (droneController.ConnectionStatus)
                        {
                            case ConnectionStatus.Unknown:
                            case ConnectionStatus.Disconnected:
                                Connect();
                                break;
                            case ConnectionStatus.Connected:
                                Disconnect();
                                break;
                            default:
                                Disconnect();
                                break;
                        }
                    }
                    break;

                case 2:
                    Application.Current.Shutdown();
                    break;
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonTakeOff control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonTakeOff_Click(object sender, RoutedEventArgs e)
        {
            if (droneController == null)
            {
                return;
            }

            // The button caption holds the flight state. It is flipped first and then read back: a
            // caption of "Take Off" after the flip means the drone was flying and must land.
            buttonTakeOff.Content = buttonTakeOff.Content.ToString().Contains("Take") ? "Land" : "Take Off";

            if (buttonTakeOff.Content.ToString().Contains("Take"))
            {
                droneController.StopEngines();
                StopScreenInputTimer();
            }
            else
            {
                // Flat trim is set while the drone is still on the ground, before the engines
                // start.
                droneController.SetFlatTrim();
                droneController.StartEngines();

                if (comboboxInputProvider.SelectedIndex == 0)
                {
                    // Only the screen input needs the timer. The other providers are constructed
                    // with the controller.
                    StartScreenInputTimer();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonSwitch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The button named with a trailing "1" sits on the joystick tab and switches to the
            // sliders tab. The other switch button returns to the joystick tab.
            if ((sender as Button).Name.EndsWith("1"))
            {
                tabControlSwitch.SelectedIndex = 1;
            }
            else
            {
                tabControlSwitch.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Handles the Closing event of the mainWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void mainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (droneController != null)
            {
                // The timer is stopped first so no further flight commands are sent. Then the
                // engines are stopped and a reset is started before the link is closed.
                StopScreenInputTimer();
                droneController.StopEngines();
                droneController.StartReset();
                droneController.Disconnect();
            }
        }

        /// <summary>
        /// Starts the screen input timer. This is only required of Screen-based input providers.
        /// </summary>
        private void StartScreenInputTimer()
        {
            // 100 ms means about ten flight commands per second. System.Timers.Timer raises
            // Elapsed on a thread-pool thread, so the handler reads the command fields without
            // going through the dispatcher. Each call creates a new timer, and
            // StopScreenInputTimer stops only the one currently held in the property.
            ScreenInputTimer = new Timer(100);
            ScreenInputTimer.Elapsed += new ElapsedEventHandler(ScreenInputTimer_Elapsed);
            ScreenInputTimer.Start();
        }

        /// <summary>
        /// Stops the screen input timer.
        /// </summary>
        private void StopScreenInputTimer()
        {
            if (ScreenInputTimer != null)
            {
                ScreenInputTimer.Stop();
            }
        }

        /// <summary>
        /// Handles the Elapsed event of the ScreenInputTimer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
        private void ScreenInputTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (droneController != null)
            {
                // The latest values are sent on every tick even when unchanged, so the drone keeps
                // receiving a steady command stream while flying.
                droneController.SetFlightParameters(roll, pitch, height, yaw);
            }
        }

        /// <summary>
        /// Resets the drone.
        /// </summary>
        /// <param name="shouldStartReset">if set to <c>true</c> [should start reset].</param>
        private void ResetDrone(bool shouldStartReset) 
        {
            if (droneController != null)
            {
                if (shouldStartReset)
                {
                    droneController.StartReset();
                }
                else
                {
                    droneController.StopReset();
                }
            }
        }

        /// <summary>
        /// Handles the MouseDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the MouseUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the TouchDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_TouchDown(object sender, TouchEventArgs e)
        {
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the TouchUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_TouchUp(object sender, TouchEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the StylusDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.StylusDownEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_StylusDown(object sender, StylusDownEventArgs e)
        {
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the StylusUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.StylusEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_StylusUp(object sender, StylusEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the PreviewMouseDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press starts the reset and the release stops it, so the reset lasts as long as the
            // button is held. Touch and stylus input can also be promoted to mouse events, so a
            // single press may call StartReset and StopReset more than once.
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the PreviewMouseUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the PreviewStylusDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.StylusDownEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the PreviewStylusUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.StylusEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the PreviewTouchDown event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            ResetDrone(true);
        }

        /// <summary>
        /// Handles the PreviewTouchUp event of the buttonResetDrone control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.TouchEventArgs"/> instance containing the event data.</param>
        private void buttonResetDrone_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            ResetDrone(false);
        }

        /// <summary>
        /// Handles the SelectionChanged event of the comboboxInputProvider control.
        /// Instantiates the selected input provider.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void comboboxInputProvider_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without a connection only the Screen choice is allowed. Forcing the index back to 0
            // raises this handler again, which then takes the no-op path.
            if (droneController == null)
            {
                if (comboboxInputProvider.SelectedIndex != 0)
                {
                    MessageBox.Show("Connect before selecting an input provider.");
                    comboboxInputProvider.SelectedIndex = 0;
                }
            }
            else
                SelectInputProvider(comboboxInputProvider.SelectedIndex);
        }

        /// <summary>
        /// Handles the SliderValueChanged event of the sliderYaw control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.PlayGround.SliderValueChangedEventArgs"/> instance containing the event data.</param>
        private void sliderYaw_SliderValueChanged(object sender, SliderValueChangedEventArgs e)
        {
            yaw = e.SliderValue;
        }

        /// <summary>
        /// Handles the SliderValueChanged event of the sliderHeight control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrivo.Interactive.Drone.PlayGround.SliderValueChangedEventArgs"/> instance containing the event data.</param>
        private void sliderHeight_SliderValueChanged(object sender, SliderValueChangedEventArgs e)
        {
            height = e.SliderValue;
        }

        /// <summary>
        /// Handles the Click event of the buttonRecordVideo control.
        /// Toggles video recording on the drone.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonRecordVideo_Click(object sender, RoutedEventArgs e)
        {
            if (buttonRecordVideo.IsChecked.Value)
            {
                StartRecordVideo();
            }
            else
            {
                StopRecordVideo();
            }
        }

        /// <summary>
        /// Starts recording video to the file system.
        /// </summary>
        private void StartRecordVideo()
        {
            if (droneController != null)
            {
                droneController.StartRecordVideo(videosPath);
                // Blinking starts immediately. The drone info handler also keeps it on while the
                // controller reports recording.
                buttonRecordingStatus.IsBlinking = true;
            }
        }

        /// <summary>
        /// Stops video recording from the drone.
        /// </summary>
        private void StopRecordVideo()
        {
            if (droneController != null)
            {
                droneController.StopRecordVideo();
                // The blinking is stopped and the status is set to its idle colour right away,
                // without waiting for the next drone info notification.
                buttonRecordingStatus.IsBlinking = false;
                buttonRecordingStatus.InnerButtonColor = Brushes.DimGray;
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonTakePicture control.
        /// Takes a picture of the current video frame and saves it to the file system.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonTakePicture_Click(object sender, RoutedEventArgs e)
        {
            if (droneController != null)
            {
                droneController.TakePicture(picturesPath);
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonPlayLed control.
        /// Starts a random animation on the LEDs of the drone.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonPlayLed_Click(object sender, RoutedEventArgs e)
        {
            if (droneController != null)
            {
                // The upper bound is exclusive, so the animation index is 1 to 5.
                int anim = random.Next(1, 6);
                droneController.PlayLedAnimation(anim, 10, 3);
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonSwitchVideoChannel control.
        /// Switches the video channel between front and bottom camera, if the drone is equipped with a front camera.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonSwitchVideoChannel_Click(object sender, RoutedEventArgs e)
        {
            if (droneController != null)
            {
                // Vertical, only on drones with front camera
                droneController.SwitchVideoChannel(VideoChannel.Vertical);
            }
        }

        /// <summary>
        /// Handles the Click event of the buttonDesignPath control.
        /// Initializes the path designer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonDesignPath_Click(object sender, RoutedEventArgs e)
        {
            if (droneController == null)
            {
                MessageBox.Show("Connect before using this feature.");
            }
            else
            {
                // The assist provider is in place only while the designer dialog is open.
                // ShowDialog blocks until the dialog closes, and then the provider chosen in the
                // combobox is restored.
                ClearInputProvider();
                StopScreenInputTimer();
                inputProvider = new AssistInputProvider(droneController);
                inputProvider.Initialize(droneControllerConfiguration.RollThrottle, droneControllerConfiguration.PitchThrottle, droneControllerConfiguration.HeightThrottle, droneControllerConfiguration.YawThrottle);
                var designer = new PathDesigner(droneController);
                designer.ShowDialog();
                SelectInputProvider(comboboxInputProvider.SelectedIndex);
            }
        }

        /// <summary>
        /// Selects the input provider.
        /// </summary>
        /// <param name="inputProviderIndex">Index of the input provider.</param>
        private void SelectInputProvider(int inputProviderIndex)
        {
            // The screen timer is stopped in every outcome. An exception from constructing or
            // initializing a provider is shown in a message box instead of propagating.
            try
            {
                ClearInputProvider();
                switch (inputProviderIndex)
                {
                    case 0:
                        ClearInputProvider();
                        break;
                    case 1:
                        inputProvider = new JoystickInputProvider(droneController);
                        break;
                    case 2:
                        inputProvider = new WiimoteInputProvider(droneController);
                        break;
                    case 3:
                        inputProvider = new FlexisInputProvider(droneController);
                        break;
                }

                if (inputProvider != null)
                {
                    inputProvider.Initialize(droneControllerConfiguration.RollThrottle, droneControllerConfiguration.PitchThrottle, droneControllerConfiguration.HeightThrottle, droneControllerConfiguration.YawThrottle);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally { StopScreenInputTimer(); }
        }

        /// <summary>
        /// Handles the Click event of the buttonFollowMe control.
        /// Initializes the Vision Detect system.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void buttonFollowMe_Click(object sender, RoutedEventArgs e)
        {
            if (buttonFollowMe.IsChecked.Value)
            {
                if (droneController == null)
                {
                    MessageBox.Show("Connect before using this feature.");
                }
                else
                {
                    ClearInputProvider();
                    StopScreenInputTimer();
                    inputProvider = new AssistInputProvider(droneController);
                    inputProvider.Initialize(droneControllerConfiguration.RollThrottle, droneControllerConfiguration.PitchThrottle, droneControllerConfiguration.HeightThrottle, droneControllerConfiguration.YawThrottle);
                    // The indoor configuration is applied before vision detection starts. From
                    // then on tag detections steer the drone through the vision-detect handler.
                    droneController.SetIndoorConfiguration();
                    droneController.StartVisionDetect();
                }
            }
            else if (droneController != null)
            {
                // Detection is stopped first, and then the provider chosen in the combobox takes
                // over again.
                droneController.StopVisionDetect();
                SelectInputProvider(comboboxInputProvider.SelectedIndex);
            }
        }

        #endregion
    }
}
