using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Velrivo.Interactive.Drone.Control;
using Velrivo.Interactive.Drone.Control.Enumerations;
using Velrivo.Interactive.Drone.StandIn;
using Xunit;

namespace Velrivo.Interactive.Drone.Tests
{
    /// <summary>
    /// The tests that share the drone stand-in's ports.
    /// </summary>
    [CollectionDefinition("Drone stand-in", DisableParallelization = true)]
    public class StandInCollection
    {
    }

    /// <summary>
    /// A controller configured as MainWindow.Connect() configures it, connected to the drone
    /// stand-in on 127.0.0.1.
    /// </summary>
    internal sealed class StandInLink : IDisposable
    {
        /// <summary>
        /// Guarded by locking the list itself, both in the trace handler and in Traces, since the
        /// handler can fire while a test reads.
        /// </summary>
        private readonly List<String> traces = new List<String>();

        public DroneStandIn StandIn { get; } = new DroneStandIn(IPAddress.Loopback);

        public DroneController Controller { get; }

        public List<ConnectionStatus> Statuses { get; } = new List<ConnectionStatus>();

        public DroneInfoNotificationEventArgs LastDroneInfo { get; private set; }

        public String[] Traces
        {
            get
            {
                lock (this.traces)
                {
                    // Copies under the lock so callers get a snapshot they can enumerate while
                    // traces keep arriving.
                    return this.traces.ToArray();
                }
            }
        }

        /// <summary>
        /// Blocks until connected and fails the calling test if that takes over three seconds;
        /// simulate and controlInfo map to AT command simulation and the control info thread.
        /// </summary>
        public StandInLink(Boolean simulate = false, Boolean controlInfo = false)
        {
            DroneControllerConfiguration configuration = new DroneControllerConfiguration();
            configuration.NetworkIdentifier = "ardrone_229";
            configuration.DroneIpAddress = "127.0.0.1";
            configuration.EnableNavigationDataThread = true;
            configuration.EnableVideoStreamThread = true;
            configuration.EnableATCommandThread = true;
            configuration.EnableControlInfoThread = controlInfo;
            configuration.EnableATCommandSimulation = simulate;
            configuration.EnableInputFeedback = true;
            this.Controller = new DroneController(configuration);
            this.Controller.TraceNotificationLevel = TraceNotificationLevel.All;
            // Handlers are attached before Connect so the messages and status changes raised while
            // connecting are captured too.
            this.Controller.OnNotifyTraceMessage += (sender, e) => { lock (this.traces) { this.traces.Add(e.NotificationMessage); } };
            this.Controller.OnConnectionStatusChanged += (sender, e) => this.Statuses.Add(e.ConnectionStatus);
            this.Controller.OnNotifyDroneInfoMessage += (sender, e) => this.LastDroneInfo = e;
            this.Controller.Connect();
            Until(() => this.Controller.ConnectionStatus == ConnectionStatus.Connected);
        }

        /// <summary>
        /// The arguments after the sequence number of the last command of that name the stand-in
        /// took.
        /// </summary>
        public String LastCommand(String name)
        {
            String command = this.StandIn.Commands.LastOrDefault(c => c.StartsWith("AT*" + name + "="));
            // Drops everything up to the first comma, e.g. "AT*PCMD=12,1,0" gives "1,0"; returns
            // null when no such command was taken, and a command with no comma comes back whole
            // because IndexOf gives -1.
            return command == null ? null : command.Substring(command.IndexOf(',') + 1);
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or the time runs out, then asserts it once
        /// more, so a test fails only when that last check is still false.
        /// </summary>
        public static void Until(Func<Boolean> condition, Int32 milliseconds = 3000)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        public void Dispose()
        {
            this.Controller.Disconnect();
            this.StandIn.Dispose();
        }
    }
}
