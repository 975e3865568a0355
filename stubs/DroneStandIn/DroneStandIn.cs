// Stand-in for the AR.Drone 1.0 (a device): answers the drone's protocol (shared/drone-protocol.md)
// on a local address, keeps the AT commands it took for tests to read, sends navigation data and
// video to whoever triggered them, and writes its configuration on the control port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Velrivo.Interactive.Drone.StandIn
{
    public class DroneStandIn : IDisposable
    {
        private readonly UdpClient commandSocket;
        private readonly UdpClient navigationDataSocket;
        private readonly UdpClient videoSocket;
        private readonly TcpListener controlListener;
        private readonly List<String> commands = new List<String>();
        private volatile Boolean running = true;
        private IPEndPoint navigationDataClient;
        private IPEndPoint videoClient;
        private Int32 lastSequence;
        private Boolean lastReferenceEmergency;
        private DateTime lastCommandTime = DateTime.UtcNow;
        private Int32 configurationRequests;
        private UInt32 packetNumber;

        /// <summary>
        /// The drone's configuration, as AT*CONFIG sets it.
        /// </summary>
        public ConcurrentDictionary<String, String> Configuration { get; } = new ConcurrentDictionary<String, String>();

        public Boolean Flying { get; private set; }

        public Boolean Emergency { get; private set; }

        public Int32 Battery { get; private set; } = 100;

        /// <summary>
        /// The AT commands taken so far, each without its closing carriage return.
        /// </summary>
        public String[] Commands
        {
            get
            {
                lock (this.commands)
                {
                    return this.commands.ToArray();
                }
            }
        }

        public DroneStandIn(IPAddress address)
        {
            foreach (String setting in new[] { "general:navdata_demo=FALSE", "video:video_channel=0", "control:outdoor=TRUE", "control:flight_without_shell=TRUE", "detect:detect_type=3" })
            {
                this.Configuration[setting.Split('=')[0]] = setting.Split('=')[1];
            }
            this.commandSocket = new UdpClient(new IPEndPoint(address, 5556));
            this.navigationDataSocket = new UdpClient(new IPEndPoint(address, 5554));
            this.videoSocket = new UdpClient(new IPEndPoint(address, 5555));
            this.controlListener = new TcpListener(address, 5559);
            this.controlListener.Start();
            this.Start(this.ReceiveCommands);
            this.Start(() => this.ReceiveTriggers(this.navigationDataSocket, true));
            this.Start(() => this.ReceiveTriggers(this.videoSocket, false));
            this.Start(this.AcceptControlClients);
            this.Start(this.SendData);
        }

        public void Dispose()
        {
            this.running = false;
            this.commandSocket.Dispose();
            this.navigationDataSocket.Dispose();
            this.videoSocket.Dispose();
            this.controlListener.Stop();
        }

        private void Start(ThreadStart work)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception) when (!this.running)
                {
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private void ReceiveCommands()
        {
            while (this.running)
            {
                IPEndPoint sender = null;
                String datagram = Encoding.ASCII.GetString(this.commandSocket.Receive(ref sender));
                foreach (String command in datagram.Split(new[] { '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    this.TakeCommand(command);
                }
            }
        }

        /// <summary>
        /// Takes one command, unless its sequence number is below the last one taken (1 starts a
        /// new link).
        /// </summary>
        private void TakeCommand(String command)
        {
            Int32 equals = command.IndexOf('=');
            String[] fields = command.Substring(equals + 1).Split(',');
            Int32 sequence;
            if (equals < 0 || !Int32.TryParse(fields[0], out sequence) || (sequence != 1 && sequence < this.lastSequence))
            {
                return;
            }
            this.lastSequence = sequence;
            this.lastCommandTime = DateTime.UtcNow;
            lock (this.commands)
            {
                this.commands.Add(command);
            }
            switch (command.Substring(0, equals))
            {
                case "AT*REF":
                    Int32 bits = Int32.Parse(fields[1]);
                    Boolean emergency = (bits & 0x100) != 0;
                    if (emergency && !this.lastReferenceEmergency)
                    {
                        this.Emergency = !this.Emergency;
                    }
                    this.lastReferenceEmergency = emergency;
                    // Flying follows the take-off bit the moment it changes, whereas a real drone
                    // needs several seconds to take off or land.
                    this.Flying = !this.Emergency && (emergency ? this.Flying : (bits & 0x200) != 0);
                    break;
                case "AT*CONFIG":
                    this.Configuration[fields[1].Trim('"')] = fields[2].Trim('"');
                    break;
                case "AT*CTRL":
                    if (fields[1] == "4")
                    {
                        Interlocked.Increment(ref this.configurationRequests);
                    }
                    break;
            }
        }

        private void ReceiveTriggers(UdpClient socket, Boolean navigationData)
        {
            while (this.running)
            {
                IPEndPoint sender = null;
                socket.Receive(ref sender);
                if (navigationData)
                {
                    this.navigationDataClient = sender;
                }
                else
                {
                    this.videoClient = sender;
                }
            }
        }

        /// <summary>
        /// Every 50 ms a navigation data packet, every 100 ms a video frame, to whoever
        /// triggered them.
        /// </summary>
        private void SendData()
        {
            while (this.running)
            {
                this.packetNumber++;
                // The battery drains at a fixed rate, one point every 20 packets (about once a
                // second), only while flying, and it never recovers, unlike a real battery.
                if (this.Flying && this.packetNumber % 20 == 0 && this.Battery > 0)
                {
                    this.Battery--;
                }
                if (this.navigationDataClient != null)
                {
                    Byte[] packet = this.CreateNavigationData();
                    this.navigationDataSocket.Send(packet, packet.Length, this.navigationDataClient);
                }
                if (this.videoClient != null && this.packetNumber % 2 == 0)
                {
                    Boolean bottom = this.Configuration["video:video_channel"] == "1";
                    Byte[] frame = VideoFrame.Create(this.packetNumber / 2, bottom ? 176 : 320, bottom ? 144 : 240);
                    this.videoSocket.Send(frame, frame.Length, this.videoClient);
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// State, demo option, vision detect option (one tag moving left to right while
        /// detect:detect_type is 2) and checksum.
        /// </summary>
        private Byte[] CreateNavigationData()
        {
            Boolean detecting = this.Configuration["detect:detect_type"] == "2";
            UInt32 state = (this.Flying ? 1u : 0u) | (this.videoClient != null ? 2u : 0u) | (detecting ? 4u : 0u)
                | (this.Configuration["general:navdata_demo"] == "TRUE" ? 1u << 10 : 0u) | (this.Battery < 20 ? 1u << 15 : 0u)
                | ((DateTime.UtcNow - this.lastCommandTime).TotalSeconds > 2 ? 1u << 30 : 0u) | (this.Emergency ? 1u << 31 : 0u);
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(0x55667788u);
            writer.Write(state);
            writer.Write(this.packetNumber);
            writer.Write(0u);

            writer.Write((UInt16)0);
            writer.Write((UInt16)148);
            writer.Write(this.Flying ? 3u : 2u);
            writer.Write((UInt32)this.Battery);
            writer.Write(new Byte[12]);
            writer.Write(this.Flying ? 100 : 0);
            writer.Write(new Byte[120]);

            writer.Write((UInt16)16);
            writer.Write((UInt16)104);
            writer.Write(detecting ? 1u : 0u);
            // The tag is synthetic: its first coordinate steps by 10 per packet from 200 to 790
            // and wraps, whatever the camera sees, unlike real vision detection.
            foreach (UInt32 value in new UInt32[] { 1, 200 + this.packetNumber * 10 % 600, 500, 100, 80, 120 })
            {
                writer.Write(detecting ? value : 0u);
                writer.Write(new Byte[12]);
            }

            UInt32 checksum = 0;
            foreach (Byte data in stream.ToArray())
            {
                checksum += data;
            }
            writer.Write((UInt16)0xFFFF);
            writer.Write((UInt16)8);
            writer.Write(checksum);
            return stream.ToArray();
        }

        private void AcceptControlClients()
        {
            while (this.running)
            {
                TcpClient client = this.controlListener.AcceptTcpClient();
                this.Start(() => this.WriteConfiguration(client));
            }
        }

        /// <summary>
        /// Writes the configuration as "key = value" lines after each AT*CTRL 4.
        /// </summary>
        private void WriteConfiguration(TcpClient client)
        {
            using (client)
            {
                Int32 written = 0;
                StreamWriter writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
                while (this.running)
                {
                    if (written < this.configurationRequests)
                    {
                        written++;
                        foreach (KeyValuePair<String, String> setting in this.Configuration)
                        {
                            writer.WriteLine(setting.Key + " = " + setting.Value);
                        }
                        writer.Flush();
                    }
                    Thread.Sleep(50);
                }
            }
        }
    }
}
