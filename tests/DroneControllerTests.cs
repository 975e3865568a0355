/*
 * Exercises DroneController end to end against a drone reached through StandInLink, whose StandIn
 * keeps the AT commands it received, its configuration and its flying and emergency flags, while
 * the link keeps the controller's statuses, traces and drone info. Commands and navigation data
 * cross threads and sockets, so most checks poll with StandInLink.Until instead of asserting right
 * after a call, which could race. One test skips the link and feeds hand-built packets to
 * ParseNavigationData on a fresh controller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velrivo.Interactive.Drone.Control;
using Velrivo.Interactive.Drone.Control.Enumerations;
using Velrivo.Interactive.Drone.StandIn;
using Xunit;

namespace Velrivo.Interactive.Drone.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time, so these never overlap with
    /// InputProviderTests, which also open links to the drone and change static device state.
    /// </summary>
    [Collection("Drone stand-in")]
    public class DroneControllerTests
    {
        /// <summary>
        /// Gives a float's IEEE 754 bit pattern as a signed decimal, the form the expected AT
        /// arguments carry floats in; Bits(0) is "0", which is why a hover reads 0,0,0,0,0.
        /// </summary>
        private static String Bits(Single value)
        {
            return BitConverter.SingleToInt32Bits(value).ToString();
        }

        [Fact]
        public void ConnectReportsStatusTraceAndBatteryAndDisconnectStopsTheLink()
        {
            using (StandInLink link = new StandInLink())
            {
                // Both statuses are checked without waiting, so they must already be recorded, in
                // this order, once the link is built.
                Assert.Equal(new[] { ConnectionStatus.Connecting, ConnectionStatus.Connected }, link.Statuses);
                Assert.Contains("Connecting to ardrone_229 at 127.0.0.1.", link.Traces);
                // Drone info only arrives with navigation data, so it is awaited; the
                // configuration check expects navdata_demo to be TRUE on the drone after
                // connecting.
                StandInLink.Until(() => link.LastDroneInfo != null);
                Assert.True(link.LastDroneInfo.WorkerThreadNavigationDataActive);
                Assert.Equal(100, link.LastDroneInfo.BatteryLevel);
                Assert.Equal("TRUE", link.StandIn.Configuration["general:navdata_demo"]);

                // Disconnect is timed: it must return within two seconds rather than wait out a
                // pending receive.
                DateTime start = DateTime.UtcNow;
                link.Controller.Disconnect();
                Assert.True(DateTime.UtcNow - start < TimeSpan.FromSeconds(2));
                Assert.Equal(ConnectionStatus.Disconnected, link.Statuses.Last());
                // The command count taken after Disconnect must not grow over the next 300 ms, so
                // the sending loop has stopped, not just the status.
                Int32 taken = link.StandIn.Commands.Length;
                Thread.Sleep(300);
                Assert.Equal(taken, link.StandIn.Commands.Length);
            }
        }

        [Fact]
        public void TakeOffAfterFlatTrimAndLandAreSeenByTheDroneAndInDroneIsFlying()
        {
            using (StandInLink link = new StandInLink())
            {
                link.Controller.SetFlatTrim();
                link.Controller.StartEngines();
                StandInLink.Until(() => link.StandIn.Flying && link.Controller.DroneIsFlying);
                String[] commands = link.StandIn.Commands;
                // Flat trim must be sent before the first REF; a missing REF gives FindIndex -1
                // and fails the check.
                Assert.True(Array.FindIndex(commands, c => c.StartsWith("AT*FTRIM=")) < Array.FindIndex(commands, c => c.StartsWith("AT*REF=")));
                // The latest REF argument must equal this exact value once flying.
                Assert.Equal("290718208", link.LastCommand("REF"));

                link.Controller.StopEngines();
                StandInLink.Until(() => !link.StandIn.Flying && !link.Controller.DroneIsFlying);
            }
        }

        [Fact]
        public void ResetTogglesTheEmergencyStateWhileHeld()
        {
            using (StandInLink link = new StandInLink())
            {
                link.Controller.StartEngines();
                StandInLink.Until(() => link.StandIn.Flying);
                // Two StartReset calls in a row still leave the drone in emergency, so a held
                // reset toggles once rather than per call; only after StopReset does the next
                // StartReset toggle it back.
                link.Controller.StartReset();
                link.Controller.StartReset();
                StandInLink.Until(() => link.StandIn.Emergency && !link.StandIn.Flying);
                link.Controller.StopReset();
                link.Controller.StartReset();
                StandInLink.Until(() => !link.StandIn.Emergency);
            }
        }

        [Fact]
        public void FlightParametersArriveAsFloatBitsAreRepeatedAndFedBack()
        {
            using (StandInLink link = new StandInLink())
            {
                InputNotificationEventArgs feedback = null;
                link.Controller.OnNotifyInputMessage += (sender, e) => feedback = e;
                // The values go out as roll, pitch, height and yaw in that order, as the feedback
                // check below confirms; a non-zero call yields a leading 1, the all-zero call a
                // leading 0.
                link.Controller.SetFlightParameters(0.2f, -0.1f, 0.4f, 0.6f);
                String expected = "1," + Bits(0.2f) + "," + Bits(-0.1f) + "," + Bits(0.4f) + "," + Bits(0.6f);
                StandInLink.Until(() => link.LastCommand("PCMD") == expected);
                Assert.Equal(new[] { 0.2f, -0.1f, 0.4f, 0.6f }, new[] { feedback.Roll, feedback.Pitch, feedback.Height, feedback.Yaw });
                // With no further call, more than two new copies of the same PCMD must arrive, so
                // the controller keeps resending the last parameters.
                Int32 sent = link.StandIn.Commands.Count(c => c.EndsWith(expected));
                StandInLink.Until(() => link.StandIn.Commands.Count(c => c.EndsWith(expected)) > sent + 2);

                link.Controller.SetFlightParameters(0, 0, 0, 0);
                StandInLink.Until(() => link.LastCommand("PCMD") == "0,0,0,0,0");
            }
        }

        [Fact]
        public void LedAnimationCameraSwitchAndIndoorConfigurationReachTheDrone()
        {
            using (StandInLink link = new StandInLink())
            {
                // The animation is expected as 9, the frequency 10 as its float bits, and the
                // duration 1 as a plain integer.
                link.Controller.PlayLedAnimation(LedAnimation.BlinkRedSnake, 10, 1);
                StandInLink.Until(() => link.LastCommand("LED") == "9," + Bits(10) + ",1");

                // Asking for the same channel twice flips video_channel to 1 and then back to 0,
                // so SwitchVideoChannel toggles rather than sets.
                link.Controller.SwitchVideoChannel(VideoChannel.Vertical);
                StandInLink.Until(() => link.StandIn.Configuration["video:video_channel"] == "1");
                link.Controller.SwitchVideoChannel(VideoChannel.Vertical);
                StandInLink.Until(() => link.StandIn.Configuration["video:video_channel"] == "0");

                link.Controller.SetIndoorConfiguration();
                StandInLink.Until(() => link.StandIn.Configuration["control:outdoor"] == "FALSE" && link.StandIn.Configuration["control:flight_without_shell"] == "FALSE");
            }
        }

        [Fact]
        public void VisionDetectReportsTheMovingTagUntilStopped()
        {
            using (StandInLink link = new StandInLink())
            {
                List<VisionDetectNotificationEventArgs> detections = new List<VisionDetectNotificationEventArgs>();
                link.Controller.OnVisionDetectMessage += (sender, e) => { lock (detections) { detections.Add(e); } };
                // Nothing may be reported before detection starts; the 200 ms wait gives stray
                // events time to show up.
                Thread.Sleep(200);
                Assert.Empty(detections);

                link.Controller.StartVisionDetect();
                Func<VisionDetectNotificationEventArgs[]> detected = () => { lock (detections) { return detections.Where(d => d.IsDetected).ToArray(); } };
                // More than two distinct BoxLeft values show the tag moving between reports, while
                // top, width, height and distance stay fixed.
                StandInLink.Until(() => detected().Select(d => d.BoxLeft).Distinct().Count() > 2);
                VisionDetectNotificationEventArgs tag = detected().Last();
                Assert.Equal(new[] { 500, 100, 80, 120 }, new[] { tag.BoxTop, tag.BoxWidth, tag.BoxHeight, tag.TagDistance });

                link.Controller.StopVisionDetect();
                // The 100 ms pause lets events already in flight land before counting; the count
                // must then hold for 200 ms, and detect_type is expected back at 3.
                Thread.Sleep(100);
                Int32 count = detections.Count;
                Thread.Sleep(200);
                Assert.Equal(count, detections.Count);
                StandInLink.Until(() => link.StandIn.Configuration["detect:detect_type"] == "3");
            }
        }

        [Fact]
        public void SimulationTracesTheCommandsAndSendsNone()
        {
            using (StandInLink link = new StandInLink(simulate: true))
            {
                link.Controller.StartEngines();
                // In simulation the REF with the take-off argument still shows up in the traces,
                // yet the drone must record no command at all.
                StandInLink.Until(() => link.Traces.Any(t => t.Contains("AT*REF=") && t.EndsWith(",290718208")));
                Thread.Sleep(200);
                Assert.Empty(link.StandIn.Commands);
            }
        }

        [Fact]
        public void ControlInfoTracesTheDroneConfiguration()
        {
            using (StandInLink link = new StandInLink(controlInfo: true))
            {
                // Each drone setting is traced as key = value.
                StandInLink.Until(() => link.Traces.Contains("detect:detect_type = 3"));
            }
        }

        [Fact]
        public void NavigationDataWithoutHeaderOrMatchingChecksumIsRefused()
        {
            DroneController controller = new DroneController(new DroneControllerConfiguration());
            List<Byte> packet = new List<Byte>();
            // The packet is a header word, three more 32-bit words, four option bytes, then a
            // 32-bit checksum.
            foreach (UInt32 value in new UInt32[] { 0x55667788, 1, 7, 0 })
            {
                packet.AddRange(BitConverter.GetBytes(value));
            }
            packet.AddRange(new Byte[] { 0xFF, 0xFF, 8, 0 });
            // The checksum is the byte sum of the first 16 bytes only, plus 1, so the full packet
            // fails on a mismatch.
            packet.AddRange(BitConverter.GetBytes((UInt32)packet.Take(16).Sum(b => b) + 1));

            Assert.Throws<InvalidDataException>(() => controller.ParseNavigationData(packet.ToArray()));
            // Dropping the first four bytes removes the header word, which must also be refused;
            // neither refused packet may set DroneIsFlying.
            Assert.Throws<InvalidDataException>(() => controller.ParseNavigationData(packet.Skip(4).ToArray()));
            Assert.False(controller.DroneIsFlying);
            // Byte 20 is the checksum's low byte in little-endian order; lowering it by one turns
            // sum plus 1 into the exact sum, as the low byte here is not 0 and cannot borrow.
            packet[16 + 4]--;
            controller.ParseNavigationData(packet.ToArray());
            // One accepted packet alone sets DroneIsFlying and reports Connected, with no Connect
            // call.
            Assert.True(controller.DroneIsFlying);
            Assert.Equal(ConnectionStatus.Connected, controller.ConnectionStatus);
        }

        [Fact]
        public void LinkIsLostWithoutNavigationDataFor5Seconds()
        {
            using (StandInLink link = new StandInLink())
            {
                // Disposing the drone stops its navigation data; the 8 s wait leaves room past the
                // 5 s loss limit.
                link.StandIn.Dispose();
                StandInLink.Until(() => link.Controller.ConnectionStatus == ConnectionStatus.Disconnected, 8000);
                Assert.Contains(link.Traces, t => t.Contains("link to the drone is lost"));
                Assert.False(link.LastDroneInfo.WorkerThreadNavigationDataActive);
            }
        }
    }
}
