/*
 * Drives each input provider over a drone link and checks the PCMD it makes the controller send,
 * setting a joystick, Wiimote or accelerometer reading beforehand through the static StandInDevice
 * hooks. Fly holds the shared sequence: initialize with fixed throttles, wait for the expected
 * command, dispose and expect hover. Each test puts a fresh default device back in finally, since
 * the static hooks outlive the test and a null or tilted device would carry into the next one.
 */
using System;
using System.Threading;
using Microsoft.WindowsAPICodePack.Sensors;
using SlimDX.DirectInput;
using Velrivo.Interactive.Drone.Contracts;
using Velrivo.Interactive.Drone.Control;
using Velrivo.Interactive.Drone.InputProviders;
using WiimoteLib;
using Xunit;

namespace Velrivo.Interactive.Drone.Tests
{
    /// <summary>
    /// Same collection as DroneControllerTests, so xUnit runs them one at a time and no other test
    /// sees the hooks changed.
    /// </summary>
    [Collection("Drone stand-in")]
    public class InputProviderTests
    {
        /// <summary>
        /// All-zero PCMD arguments: a leading 0 and four floats whose bit patterns are 0.
        /// </summary>
        private const String Hover = "0,0,0,0,0";

        private static String Command(Single roll, Single pitch, Single height, Single yaw)
        {
            // Builds a moving PCMD from a leading 1 and each float's bit pattern; Command(0, 0, 0,
            // 0) gives 1,0,0,0,0, unlike Hover.
            return String.Join(",", "1", BitConverter.SingleToInt32Bits(roll), BitConverter.SingleToInt32Bits(pitch), BitConverter.SingleToInt32Bits(height), BitConverter.SingleToInt32Bits(yaw));
        }

        /// <summary>
        /// Initializes the provider as MainWindow does (throttles 0.2, 0.2, 0.4, 0.6), waits for
        /// the expected PCMD at the drone, then disposes it and expects it to stay hovering.
        /// </summary>
        private static void Fly(Func<DroneController, IInputProvider> create, String expected)
        {
            using (StandInLink link = new StandInLink())
            {
                IInputProvider provider = create(link.Controller);
                provider.Initialize(0.2f, 0.2f, 0.4f, 0.6f);
                StandInLink.Until(() => link.LastCommand("PCMD") == expected);
                provider.Dispose();
                // Disposing must end in hover; the 150 ms wait after it catches a late read still
                // sending a non-hover command.
                StandInLink.Until(() => link.LastCommand("PCMD") == Hover);
                Thread.Sleep(150);
                Assert.Equal(Hover, link.LastCommand("PCMD"));
            }
        }

        [Fact]
        public void JoystickAxesSteerTheDroneThrottled()
        {
            // 49152 and 16384 lie a quarter of 65536 above and below 32768, and the expected
            // command has half deflection from them (roll +0.5, pitch -0.5, yaw +0.5, each times
            // its throttle); Z at 0 is expected to give full height 0.4.
            Joystick.StandInDevice = new JoystickState { X = 49152, Y = 16384, Z = 0, RotationZ = 49152 };
            try
            {
                Fly(controller => new JoystickInputProvider(controller), Command(0.5f * 0.2f, -0.5f * 0.2f, 0.4f, 0.5f * 0.6f));
            }
            finally
            {
                Joystick.StandInDevice = new JoystickState();
            }
        }

        [Fact]
        public void WiimoteTiltAndButtonsSteerTheDroneThrottledAndClamped()
        {
            // WiimoteState is a class with field members, so these writes change the shared object
            // Connect hands the provider; X 0.5 gives roll 0.1, Y -2 is expected clamped to pitch
            // -0.2, Up gives height 0.4 and Left yaw -0.6.
            Wiimote.StandInDevice.AccelState.Values.X = 0.5f;
            Wiimote.StandInDevice.AccelState.Values.Y = -2f;
            Wiimote.StandInDevice.ButtonState.Up = true;
            Wiimote.StandInDevice.ButtonState.Left = true;
            try
            {
                Fly(controller => new WiimoteInputProvider(controller), Command(0.5f * 0.2f, -0.2f, 0.4f, -0.6f));
            }
            finally
            {
                Wiimote.StandInDevice = new WiimoteState();
            }
        }

        [Fact]
        public void FlexisTiltSteersTheDroneThrottled()
        {
            // CurrentAcceleration is get-only but its object is mutable, so the axes are set in
            // place; X -0.25 and Y 0.5 give roll -0.05 and pitch 0.1, height and yaw 0.
            SensorManager.StandInDevice.CurrentAcceleration[AccelerationAxis.XCoordinate] = -0.25f;
            SensorManager.StandInDevice.CurrentAcceleration[AccelerationAxis.YCoordinate] = 0.5f;
            try
            {
                Fly(controller => new FlexisInputProvider(controller), Command(-0.25f * 0.2f, 0.5f * 0.2f, 0, 0));
            }
            finally
            {
                SensorManager.StandInDevice = new Accelerometer3D();
            }
        }

        [Fact]
        public void DeviceProvidersThrowWhenNoDeviceIsAttached()
        {
            DroneController controller = new DroneController(new DroneControllerConfiguration());
            // Null hooks mean no device: Connect throws for a null Wiimote, and GetSensorsByTypeId
            // throws because null is not an Accelerometer3D.
            Joystick.StandInDevice = null;
            Wiimote.StandInDevice = null;
            SensorManager.StandInDevice = null;
            try
            {
                Assert.Throws<InvalidOperationException>(() => new JoystickInputProvider(controller).Initialize(1, 1, 1, 1));
                Assert.Throws<WiimoteNotFoundException>(() => new WiimoteInputProvider(controller).Initialize(1, 1, 1, 1));
                Assert.Throws<SensorPlatformException>(() => new FlexisInputProvider(controller).Initialize(1, 1, 1, 1));
            }
            finally
            {
                Joystick.StandInDevice = new JoystickState();
                Wiimote.StandInDevice = new WiimoteState();
                SensorManager.StandInDevice = new Accelerometer3D();
            }
        }

        [Fact]
        public void DisposeDoesNotWaitOnAReadWhoseFeedbackWaitsOnTheDisposingThread()
        {
            DroneControllerConfiguration configuration = new DroneControllerConfiguration();
            configuration.EnableInputFeedback = true;
            DroneController controller = new DroneController(configuration);
            // The test thread plays the UI thread; the handler blocks only reads on other threads,
            // up to 5 s, until disposal is signalled.
            Thread userInterface = Thread.CurrentThread;
            ManualResetEventSlim reading = new ManualResetEventSlim();
            ManualResetEventSlim disposed = new ManualResetEventSlim();
            // As MainWindow's Dispatcher.Invoke: a read's feedback waits for the UI thread.
            controller.OnNotifyInputMessage += (sender, e) => { if (Thread.CurrentThread != userInterface) { reading.Set(); disposed.Wait(5000); } };
            JoystickInputProvider provider = new JoystickInputProvider(controller);
            provider.Initialize(1, 1, 1, 1);
            // A read must be under way and blocked before Dispose is timed.
            Assert.True(reading.Wait(2000));

            DateTime start = DateTime.UtcNow;
            // Dispose must return within 1 s although the reader is blocked waiting on this
            // thread, so it may not wait for that read to end; setting disposed afterwards
            // releases the reader.
            provider.Dispose();
            disposed.Set();
            Assert.True(DateTime.UtcNow - start < TimeSpan.FromSeconds(1));
        }

        [Fact]
        public void AssistHoversOnInitializeAndDispose()
        {
            using (StandInLink link = new StandInLink())
            {
                // A non-hover command goes out first, so the hover seen next comes from
                // Initialize.
                link.Controller.SetFlightParameters(0.1f, 0, 0, 0);
                AssistInputProvider provider = new AssistInputProvider(link.Controller);
                provider.Initialize(0.2f, 0.2f, 0.4f, 0.6f);
                StandInLink.Until(() => link.LastCommand("PCMD") == Hover);
                // A manual command after Initialize must get through, so the provider does not
                // keep forcing hover; Dispose then hovers again.
                link.Controller.SetFlightParameters(0.1f, 0, 0, 0);
                StandInLink.Until(() => link.LastCommand("PCMD") != Hover);
                provider.Dispose();
                StandInLink.Until(() => link.LastCommand("PCMD") == Hover);
            }
        }
    }
}
