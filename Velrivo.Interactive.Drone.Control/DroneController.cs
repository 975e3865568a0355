/*
 * Links a program to a remote drone over UDP and TCP. Steering and settings calls build AT command
 * strings on a shared queue, and a command worker drains that queue into datagrams with rising
 * sequence numbers, resending the last flight command as a keep-alive. Separate workers trigger
 * and receive navigation data and video. The navigation worker parses each packet, raises drone
 * info and vision events, and switches the status to Connected on the first valid packet; after 5
 * s of silence it tears everything down. Connect must come first, because commands are dropped
 * while isRunning is false, and StopWorkers clears that flag before it closes the sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Velrivo.Interactive.Drone.Control.Enumerations;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// Links to the drone: sends its AT commands and receives its navigation data, video and
    /// configuration, each on a worker thread that the configuration enables.
    /// </summary>
    public class DroneController
    {
        #region Constants

        /// <summary>
        /// These are the drone ports the workers address: UDP for navigation data, video and AT
        /// commands, and TCP for the configuration text.
        /// </summary>
        private const Int32 CONST_NavigationDataPort = 5554;
        private const Int32 CONST_VideoStreamPort = 5555;
        private const Int32 CONST_ATCommandPort = 5556;
        private const Int32 CONST_ControlInfoPort = 5559;
        /// <summary>
        /// Timings are in milliseconds. The command worker sleeps 30 between passes and sends at
        /// least every 100. Receives time out after 500 so that loops recheck isRunning, 5000
        /// without navigation data means the link is lost, and each join waits at most 500.
        /// </summary>
        private const Int32 CONST_ATCommandInterval = 30;
        private const Int32 CONST_KeepAliveInterval = 100;
        private const Int32 CONST_ReceiveTimeout = 500;
        private const Int32 CONST_LinkLostTimeout = 5000;
        private const Int32 CONST_JoinTimeout = 500;
        /// <summary>
        /// Navigation data packets must start with this 32-bit value, read little-endian by
        /// BitConverter on this platform. Their options are matched by these tags, and the checksum
        /// tag ends the parse.
        /// </summary>
        private const UInt32 CONST_NavigationDataHeader = 0x55667788;
        private const UInt16 CONST_DemoTag = 0;
        private const UInt16 CONST_VisionDetectTag = 16;
        private const UInt16 CONST_ChecksumTag = 0xFFFF;
        /// <summary>
        /// These are passed unchanged as the REF argument; StopEngines and StopReset both send the
        /// land value.
        /// </summary>
        private const Int32 CONST_ReferenceLand = 290717696;
        private const Int32 CONST_ReferenceTakeOff = 290718208;
        private const Int32 CONST_ReferenceEmergency = 290717952;

        #endregion

        #region Private Members

        private readonly DroneControllerConfiguration configuration;
        /// <summary>
        /// Command strings hold "{0}" where the sequence number goes. Any thread may enqueue, but
        /// only the command worker dequeues.
        /// </summary>
        private readonly ConcurrentQueue<String> commandQueue = new ConcurrentQueue<String>();
        /// <summary>
        /// StartWorker fills this list and StopWorkers empties it; StopWorkers finds the command
        /// worker by its thread name.
        /// </summary>
        private readonly List<Thread> workerThreads = new List<Thread>();
        private readonly VideoDecoder videoDecoder = new VideoDecoder();
        /// <summary>
        /// Guards videoFile between the video worker's writes and StartRecordVideo or
        /// StopRecordVideo, so a file is never disposed in the middle of a write.
        /// </summary>
        private readonly Object videoFileLock = new Object();
        private IPAddress droneAddress;
        private UdpClient commandClient;
        private UdpClient navigationDataClient;
        private UdpClient videoStreamClient;
        private TcpClient controlInfoClient;
        /// <summary>
        /// Cleared first in StopWorkers. Every worker loop ends once it reads false, and
        /// SendCommand drops commands while it is false.
        /// </summary>
        private volatile Boolean isRunning;
        /// <summary>
        /// Only the command worker writes this, after Connect resets it to 1, so the increment
        /// needs no lock.
        /// </summary>
        private Int32 sequenceNumber;
        /// <summary>
        /// The last PCMD, repeated as keep-alive; null sends COMWDG instead.
        /// </summary>
        private volatile String flightCommand;
        private VideoChannel videoChannel = VideoChannel.Horizontal;
        private volatile Boolean visionDetectActive;
        /// <summary>
        /// Kept between packets, so the link-lost notice still reports the last known level.
        /// </summary>
        private Int32 batteryLevel;
        private FileStream videoFile;
        /// <summary>
        /// The last decoded frame, set by the decoder callback and read by TakePicture.
        /// </summary>
        private ImageSource lastImage;

        #endregion

        #region Events

        public event EventHandler<TraceNotificationEventArgs> OnNotifyTraceMessage;

        public event EventHandler<VideoNotificationEventArgs> OnNotifyVideoMessage;

        public event EventHandler<DroneInfoNotificationEventArgs> OnNotifyDroneInfoMessage;

        public event EventHandler<ConnectionStatusChangedEventArgs> OnConnectionStatusChanged;

        public event EventHandler<InputNotificationEventArgs> OnNotifyInputMessage;

        public event EventHandler<VisionDetectNotificationEventArgs> OnVisionDetectMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Trace messages below this level are not raised.
        /// </summary>
        public TraceNotificationLevel TraceNotificationLevel { get; set; }

        public ConnectionStatus ConnectionStatus { get; private set; }

        /// <summary>
        /// The flying bit of the last navigation data.
        /// </summary>
        public Boolean DroneIsFlying { get; private set; }

        /// <summary>
        /// True from a successful StartRecordVideo until StopRecordVideo or StopWorkers closes the
        /// file.
        /// </summary>
        public Boolean DroneIsRecording
        {
            get { return this.videoFile != null; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a controller with the given configuration; nothing is opened before
        /// Connect.
        /// </summary>
        public DroneController(DroneControllerConfiguration configuration)
        {
            this.configuration = configuration;
            this.videoDecoder.ImageComplete += this.VideoDecoder_ImageComplete;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens the link and starts the enabled workers; Connected follows with the first
        /// navigation data.
        /// </summary>
        public void Connect()
        {
            // A second Connect while running is ignored, so workers and sockets are never doubled.
            if (this.isRunning)
            {
                return;
            }
            this.Trace(TraceNotificationLevel.Information, String.Format("Connecting to {0} at {1}.", this.configuration.NetworkIdentifier, this.configuration.DroneIpAddress));
            // Parse throws on a malformed address, before any state changes or any status event is
            // raised.
            this.droneAddress = IPAddress.Parse(this.configuration.DroneIpAddress);
            this.sequenceNumber = 1;
            this.commandQueue.Clear();
            this.flightCommand = null;
            // This must be set before the first SendConfiguration, because SendCommand only queues
            // while running; the navdata_demo setting is therefore the first command sent.
            this.isRunning = true;
            this.SetConnectionStatus(ConnectionStatus.Connecting);
            this.SendConfiguration("general:navdata_demo", "TRUE");

            if (this.configuration.EnableATCommandThread)
            {
                if (!this.configuration.EnableATCommandSimulation)
                {
                    // Port 0 lets the system pick a local port. In simulation no socket is made,
                    // and the worker only traces its commands.
                    this.commandClient = new UdpClient(0);
                }
                this.StartWorker(this.RunATCommandWorker);
            }
            if (this.configuration.EnableNavigationDataThread)
            {
                // Each client is created before its worker starts, because the worker uses it at
                // once.
                this.navigationDataClient = new UdpClient(0);
                this.StartWorker(this.RunNavigationDataWorker);
            }
            if (this.configuration.EnableVideoStreamThread)
            {
                this.videoStreamClient = new UdpClient(0);
                this.StartWorker(this.RunVideoStreamWorker);
            }
            if (this.configuration.EnableControlInfoThread)
            {
                this.controlInfoClient = new TcpClient();
                this.StartWorker(this.RunControlInfoWorker);
            }
        }

        /// <summary>
        /// Sends what is queued, closes the link and stops the workers without waiting on them
        /// for long.
        /// </summary>
        public void Disconnect()
        {
            // This also ends any recording. The status event follows only after the sockets are
            // closed and the workers joined.
            this.StopWorkers();
            this.SetConnectionStatus(ConnectionStatus.Disconnected);
            this.Trace(TraceNotificationLevel.Information, "Disconnected.");
        }

        public void StartEngines()
        {
            // Clearing flightCommand turns the keep-alive into COMWDG, so an old PCMD is not
            // resent after the REF.
            this.flightCommand = null;
            this.SendCommand("REF", CONST_ReferenceTakeOff);
        }

        public void StopEngines()
        {
            this.flightCommand = null;
            this.SendCommand("REF", CONST_ReferenceLand);
        }

        /// <summary>
        /// Tells the drone where level is; on the ground only.
        /// </summary>
        public void SetFlatTrim()
        {
            this.SendCommand("FTRIM", String.Empty);
        }

        /// <summary>
        /// Sends the emergency bit, which toggles the drone's emergency state (engines cut, or
        /// reset).
        /// </summary>
        public void StartReset()
        {
            this.SendCommand("REF", CONST_ReferenceEmergency);
        }

        public void StopReset()
        {
            this.SendCommand("REF", CONST_ReferenceLand);
        }

        /// <summary>
        /// Steers the drone, each value -1 to 1; all four 0 hover. The command is repeated until
        /// the next one.
        /// </summary>
        public void SetFlightParameters(Single roll, Single pitch, Single height, Single yaw)
        {
            // When all four values are zero, the command is sent with flag 0 and zeros in place of
            // the values. For example, (0,0,0,0) queues "AT*PCMD={0},0,0,0,0,0".
            if (roll == 0 && pitch == 0 && height == 0 && yaw == 0)
            {
                this.flightCommand = this.SendCommand("PCMD", 0, 0, 0, 0, 0);
            }
            else
            {
                // Each float is sent as its IEEE bit pattern read as an integer: 0.5 becomes
                // 1056964608 and -0.5 becomes -1090519040. The stored string is what the
                // keep-alive resends, each time with a new sequence number.
                this.flightCommand = this.SendCommand("PCMD", 1, BitConverter.SingleToInt32Bits(roll), BitConverter.SingleToInt32Bits(pitch), BitConverter.SingleToInt32Bits(height), BitConverter.SingleToInt32Bits(yaw));
            }

            // The handler is copied first so that an unsubscribe on another thread cannot cause a
            // null call; the other raisers do the same.
            EventHandler<InputNotificationEventArgs> eventHandler = this.OnNotifyInputMessage;
            if (this.configuration.EnableInputFeedback && eventHandler != null)
            {
                eventHandler(this, new InputNotificationEventArgs(roll, pitch, height, yaw));
            }
        }

        public void PlayLedAnimation(LedAnimation animation, Single frequency, Int32 duration)
        {
            this.PlayLedAnimation((Int32)animation, frequency, duration);
        }

        /// <summary>
        /// Plays the drone's LED animation of that number at frequency Hz for duration seconds.
        /// </summary>
        public void PlayLedAnimation(Int32 animation, Single frequency, Int32 duration)
        {
            // Like the flight values, the frequency is sent as its float bits, so 2.0 Hz becomes
            // 1073741824.
            this.SendCommand("LED", animation, BitConverter.SingleToInt32Bits(frequency), duration);
        }

        /// <summary>
        /// Switches to the given camera, or back to the front camera when it is already shown.
        /// </summary>
        public void SwitchVideoChannel(VideoChannel channel)
        {
            // Calling with the channel already shown switches back to Horizontal, and calling with
            // Horizontal while Horizontal is shown keeps it there.
            this.videoChannel = this.videoChannel == channel ? VideoChannel.Horizontal : channel;
            this.SendConfiguration("video:video_channel", ((Int32)this.videoChannel).ToString(CultureInfo.InvariantCulture));
        }

        public void SetIndoorConfiguration()
        {
            this.SendConfiguration("control:outdoor", "FALSE");
            this.SendConfiguration("control:flight_without_shell", "FALSE");
        }

        /// <summary>
        /// Starts tag detection by the front camera; OnVisionDetectMessage follows each
        /// navigation data packet until StopVisionDetect.
        /// </summary>
        public void StartVisionDetect()
        {
            this.SendConfiguration("detect:detect_type", "2");
            // The flag is set after the config is queued but cleared before it in
            // StopVisionDetect, so events stop at once when detection stops.
            this.visionDetectActive = true;
        }

        public void StopVisionDetect()
        {
            this.visionDetectActive = false;
            this.SendConfiguration("detect:detect_type", "3");
        }

        /// <summary>
        /// Writes every frame received from now on, as the drone sent it, to a new timestamped
        /// file in path (VideoFilePath when none is given).
        /// </summary>
        public void StartRecordVideo(String path)
        {
            try
            {
                String fileName = this.CreateFileName(path, this.configuration.VideoFilePath, "Video", ".uvlc");
                lock (this.videoFileLock)
                {
                    // The stream is assigned under the lock, so the video worker sees either no
                    // file or an open one.
                    this.videoFile = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                }
                this.Trace(TraceNotificationLevel.Information, "Recording video to " + fileName);
            }
            catch (Exception exception)
            {
                this.Trace(TraceNotificationLevel.Error, "Video not recorded: " + exception.Message);
            }
        }

        public void StopRecordVideo()
        {
            lock (this.videoFileLock)
            {
                if (this.videoFile != null)
                {
                    this.videoFile.Dispose();
                    this.videoFile = null;
                }
            }
        }

        /// <summary>
        /// Saves the last frame as PNG to a new timestamped file in path (PictureFilePath when
        /// none is given).
        /// </summary>
        public void TakePicture(String path)
        {
            // This is null until the decoder has completed a frame, or when the last frame is not
            // a bitmap.
            BitmapSource image = this.lastImage as BitmapSource;
            if (image == null)
            {
                this.Trace(TraceNotificationLevel.Warning, "No video frame to take a picture of.");
                return;
            }
            try
            {
                String fileName = this.CreateFileName(path, this.configuration.PictureFilePath, "Picture", ".png");
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(image));
                // File.Create overwrites an existing file; the millisecond timestamp in the name
                // keeps pictures apart.
                using (FileStream file = File.Create(fileName))
                {
                    encoder.Save(file);
                }
                this.Trace(TraceNotificationLevel.Information, "Picture saved to " + fileName);
            }
            catch (Exception exception)
            {
                this.Trace(TraceNotificationLevel.Error, "Picture not saved: " + exception.Message);
            }
        }

        #endregion

        #region Private Methods

        private void Trace(TraceNotificationLevel level, String message)
        {
            EventHandler<TraceNotificationEventArgs> eventHandler = this.OnNotifyTraceMessage;
            // Levels are compared by their enum values; a message below the configured level is
            // dropped even when a handler is attached.
            if (eventHandler != null && level >= this.TraceNotificationLevel)
            {
                eventHandler(this, new TraceNotificationEventArgs(level, message));
            }
        }

        private void SetConnectionStatus(ConnectionStatus connectionStatus)
        {
            // The event is raised only on a change, so the Connected status that every packet
            // confirms fires once.
            if (this.ConnectionStatus == connectionStatus)
            {
                return;
            }
            this.ConnectionStatus = connectionStatus;
            EventHandler<ConnectionStatusChangedEventArgs> eventHandler = this.OnConnectionStatusChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new ConnectionStatusChangedEventArgs(connectionStatus));
            }
        }

        /// <summary>
        /// Queues "AT*name=seq,arguments" while the link is open; the sequence number is filled
        /// in when it is sent. Returns the queued command.
        /// </summary>
        private String SendCommand(String name, params Object[] arguments)
        {
            // For example, SendCommand("LED", 2, 1073741824, 3) builds
            // "AT*LED={0},2,1073741824,3", and the worker later replaces "{0}" with the sequence
            // number. Arguments are formatted with the invariant culture, so decimals never carry
            // a comma.
            StringBuilder command = new StringBuilder("AT*").Append(name).Append("={0}");
            foreach (Object argument in arguments)
            {
                command.Append(',').Append(Convert.ToString(argument, CultureInfo.InvariantCulture));
            }
            // While stopped the command is not queued, but the string is still returned to the
            // caller.
            if (this.isRunning)
            {
                this.commandQueue.Enqueue(command.ToString());
            }
            return command.ToString();
        }

        private void SendConfiguration(String key, String value)
        {
            // Key and value are each wrapped in double quotes, so the command becomes
            // AT*CONFIG={0},"control:outdoor","FALSE".
            this.SendCommand("CONFIG", "\"" + key + "\"", "\"" + value + "\"");
        }

        private String CreateFileName(String path, String defaultPath, String prefix, String extension)
        {
            // A null or empty path falls back to the configured folder, and CreateDirectory does
            // nothing when the folder already exists. The name is the prefix, an underscore, then
            // date, time and milliseconds, then the extension.
            path = String.IsNullOrEmpty(path) ? defaultPath : path;
            Directory.CreateDirectory(path);
            return Path.Combine(path, prefix + DateTime.Now.ToString("_yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + extension);
        }

        private void StartWorker(ThreadStart worker)
        {
            Thread thread = new Thread(worker);
            // As background threads, the workers do not keep the process alive when a join times
            // out.
            thread.IsBackground = true;
            // The thread takes the method's name. StopWorkers looks for the name
            // "RunATCommandWorker" to join that worker first, so renaming the method changes which
            // thread gets that join.
            thread.Name = worker.Method.Name;
            this.workerThreads.Add(thread);
            thread.Start();
        }

        /// <summary>
        /// Lets the command worker send what is queued, then closes the sockets so the other
        /// workers leave their receive; each is joined briefly, as one may wait on the caller.
        /// </summary>
        private void StopWorkers()
        {
            // Clearing the flag first lets the command worker make one last pass, which sends
            // whatever is still queued before it exits.
            this.isRunning = false;
            this.StopRecordVideo();
            Thread[] threads;
            // The list is copied and cleared under the lock, so a second StopWorkers, such as
            // Disconnect running alongside the link-lost path, finds no threads to join.
            lock (this.workerThreads)
            {
                threads = this.workerThreads.ToArray();
                this.workerThreads.Clear();
            }
            foreach (Thread thread in threads)
            {
                // The current thread is skipped because the navigation worker calls StopWorkers
                // itself on link loss and cannot join itself.
                if (thread.Name == "RunATCommandWorker" && thread != Thread.CurrentThread)
                {
                    thread.Join(CONST_JoinTimeout);
                }
            }
            // Disposing the clients unblocks the Receive, Connect or ReadLine that the other
            // workers wait in. Those workers then see isRunning false in their catch and return
            // without tracing.
            foreach (IDisposable client in new IDisposable[] { this.commandClient, this.navigationDataClient, this.videoStreamClient, this.controlInfoClient })
            {
                if (client != null)
                {
                    client.Dispose();
                }
            }
            foreach (Thread thread in threads)
            {
                if (thread != Thread.CurrentThread)
                {
                    thread.Join(CONST_JoinTimeout);
                }
            }
        }

        private void VideoDecoder_ImageComplete(object sender, ImageCompleteEventArgs e)
        {
            // The frame is stored for TakePicture before it is forwarded to the video event.
            this.lastImage = e.ImageSource;
            EventHandler<VideoNotificationEventArgs> eventHandler = this.OnNotifyVideoMessage;
            if (eventHandler != null)
            {
                eventHandler(this, new VideoNotificationEventArgs(e.ImageSource));
            }
        }

        #endregion

        #region Worker Threads

        /// <summary>
        /// Sends the queued commands with growing sequence numbers, and at least every 100 ms
        /// the current PCMD or a COMWDG; in simulation the commands go to the trace.
        /// </summary>
        private void RunATCommandWorker()
        {
            IPEndPoint endPoint = new IPEndPoint(this.droneAddress, CONST_ATCommandPort);
            DateTime lastSent = DateTime.MinValue;
            Boolean running = true;
            while (running)
            {
                // The flag is read at the top of the pass, so the pass that follows its clearing
                // still drains the queue.
                running = this.isRunning;
                // A keep-alive is queued only when nothing else is waiting and 100 ms have passed
                // since the last send. With 30 ms sleeps, that is about every fourth idle pass.
                // None is queued on the final pass or in simulation.
                if (running && this.commandQueue.IsEmpty && !this.configuration.EnableATCommandSimulation && (DateTime.UtcNow - lastSent).TotalMilliseconds >= CONST_KeepAliveInterval)
                {
                    // flightCommand still holds "{0}", so each resend gets a fresh sequence
                    // number.
                    this.commandQueue.Enqueue(this.flightCommand ?? "AT*COMWDG={0}");
                }
                StringBuilder datagram = new StringBuilder();
                String command;
                // All queued commands go into one datagram, each ending in a carriage return. For
                // example, two commands starting at sequence 7 give "AT*REF=7,…\rAT*PCMD=8,…\r".
                while (this.commandQueue.TryDequeue(out command))
                {
                    datagram.Append(String.Format(CultureInfo.InvariantCulture, command, this.sequenceNumber++)).Append('\r');
                }
                try
                {
                    if (datagram.Length > 0 && this.configuration.EnableATCommandSimulation)
                    {
                        this.Trace(TraceNotificationLevel.Information, datagram.ToString().Trim());
                    }
                    else if (datagram.Length > 0)
                    {
                        Byte[] bytes = Encoding.ASCII.GetBytes(datagram.ToString());
                        this.commandClient.Send(bytes, bytes.Length, endPoint);
                        // lastSent changes only after a real send, so after a failed send the
                        // keep-alive is still due on the next pass.
                        lastSent = DateTime.UtcNow;
                    }
                }
                catch (Exception exception)
                {
                    this.Trace(TraceNotificationLevel.Error, "AT command not sent: " + exception.Message);
                }
                // The final pass skips the sleep, so the join in StopWorkers returns quickly.
                if (running)
                {
                    Thread.Sleep(CONST_ATCommandInterval);
                }
            }
        }

        /// <summary>
        /// Triggers the drone's navigation data and parses each packet; with no packet for 5 s
        /// the link is lost.
        /// </summary>
        private void RunNavigationDataWorker()
        {
            IPEndPoint endPoint = new IPEndPoint(this.droneAddress, CONST_NavigationDataPort);
            DateTime lastReceived = DateTime.UtcNow;
            this.navigationDataClient.Client.ReceiveTimeout = CONST_ReceiveTimeout;
            while (this.isRunning)
            {
                try
                {
                    // The 4-byte trigger is resent on every pass until the first valid packet sets
                    // Connected, so a lost trigger is retried about every 500 ms.
                    if (this.ConnectionStatus != ConnectionStatus.Connected)
                    {
                        this.navigationDataClient.Send(new Byte[] { 1, 0, 0, 0 }, 4, endPoint);
                    }
                    IPEndPoint remoteEndPoint = null;
                    Byte[] packet = this.navigationDataClient.Receive(ref remoteEndPoint);
                    // This is set before parsing, so malformed packets still count as signs of
                    // life for the 5 s timer.
                    lastReceived = DateTime.UtcNow;
                    this.ParseNavigationData(packet);
                }
                catch (Exception exception)
                {
                    // After StopWorkers closes the socket, Receive throws, and returning here
                    // keeps that exception out of the trace.
                    if (!this.isRunning)
                    {
                        return;
                    }
                    // A receive timeout lands here every 500 ms. The link is declared lost only
                    // after 5 s without any packet, which is about ten timeouts in a row.
                    if ((DateTime.UtcNow - lastReceived).TotalMilliseconds >= CONST_LinkLostTimeout)
                    {
                        this.Trace(TraceNotificationLevel.Warning, "No navigation data for 5 s: the link to the drone is lost.");
                        // false marks the navigation data as inactive; the event still carries the
                        // last battery level.
                        this.RaiseDroneInfo(false);
                        // This stops every worker from inside this one, which is why StopWorkers
                        // skips joining the current thread.
                        this.StopWorkers();
                        this.SetConnectionStatus(ConnectionStatus.Disconnected);
                        return;
                    }
                    // Timeouts arrive as SocketException and are not traced; parse errors are
                    // traced.
                    if (!(exception is SocketException))
                    {
                        this.Trace(TraceNotificationLevel.Warning, "Navigation data skipped: " + exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads one navigation data packet: the drone state, the battery of the demo option and
        /// the first tag of the vision detect option, checked against the checksum option.
        /// </summary>
        internal void ParseNavigationData(Byte[] packet)
        {
            // The header value sits at offset 0 and the drone state at offset 4, and options start
            // at 16. Each option begins with a 16-bit tag and a 16-bit size that includes those 4
            // header bytes.
            if (packet.Length < 16 || BitConverter.ToUInt32(packet, 0) != CONST_NavigationDataHeader)
            {
                throw new InvalidDataException("The packet has no navigation data header.");
            }
            UInt32 droneState = BitConverter.ToUInt32(packet, 4);
            VisionDetectNotificationEventArgs visionDetect = new VisionDetectNotificationEventArgs();
            Boolean checksumFound = false;
            Int32 offset = 16;
            // Each step needs 8 bytes, for the tag, the size and one 32-bit value, which is enough
            // for the checksum option.
            while (!checksumFound && offset + 8 <= packet.Length)
            {
                UInt16 tag = BitConverter.ToUInt16(packet, offset);
                UInt16 size = BitConverter.ToUInt16(packet, offset + 2);
                if (tag == CONST_ChecksumTag)
                {
                    // The checksum is the sum of every byte before the checksum option, kept in a
                    // UInt32 that wraps. For example, if those bytes add up to 1500, the 32-bit
                    // value at offset+4 must be 1500.
                    UInt32 checksum = 0;
                    for (Int32 index = 0; index < offset; index++)
                    {
                        checksum += packet[index];
                    }
                    if (checksum != BitConverter.ToUInt32(packet, offset + 4))
                    {
                        throw new InvalidDataException("The navigation data checksum does not match.");
                    }
                    checksumFound = true;
                }
                else if (size < 4 || offset + size > packet.Length)
                {
                    // A size below 4 would not move past the option header, and a size beyond the
                    // packet would read past its end. Either one stops the walk, and the missing
                    // checksum then throws.
                    break;
                }
                else if (tag == CONST_DemoTag)
                {
                    // The battery is the 32-bit value that follows the option header and the first
                    // 32-bit field of the demo option.
                    this.batteryLevel = (Int32)BitConverter.ToUInt32(packet, offset + 8);
                }
                else if (tag == CONST_VisionDetectTag)
                {
                    // The first field after the header counts detections, and more than zero sets
                    // IsDetected. The box and the distance come from fixed offsets spaced 16 bytes
                    // apart.
                    visionDetect.IsDetected = BitConverter.ToUInt32(packet, offset + 4) > 0;
                    visionDetect.BoxLeft = BitConverter.ToInt32(packet, offset + 24);
                    visionDetect.BoxTop = BitConverter.ToInt32(packet, offset + 40);
                    visionDetect.BoxWidth = BitConverter.ToInt32(packet, offset + 56);
                    visionDetect.BoxHeight = BitConverter.ToInt32(packet, offset + 72);
                    visionDetect.TagDistance = BitConverter.ToInt32(packet, offset + 88);
                }
                // For example, an option at 16 with size 148 moves the walk to 164, where the next
                // tag is read.
                offset += size;
            }
            // DroneIsFlying, the status and the events change only for packets that pass this
            // check, although batteryLevel may already have been updated during the walk.
            if (!checksumFound)
            {
                throw new InvalidDataException("The navigation data has no checksum.");
            }

            // Bit 0 of the drone state is the flying bit.
            this.DroneIsFlying = (droneState & 1) != 0;
            // The first valid packet after Connect makes the link Connected, which also ends the
            // navigation trigger.
            if (this.ConnectionStatus != ConnectionStatus.Connected)
            {
                this.Trace(TraceNotificationLevel.Information, "Connected to " + this.configuration.NetworkIdentifier + ".");
                this.SetConnectionStatus(ConnectionStatus.Connected);
            }
            this.RaiseDroneInfo(true);
            EventHandler<VisionDetectNotificationEventArgs> eventHandler = this.OnVisionDetectMessage;
            // When the packet has no vision detect option, the event carries a default-constructed
            // object.
            if (this.visionDetectActive && eventHandler != null)
            {
                eventHandler(this, visionDetect);
            }
        }

        private void RaiseDroneInfo(Boolean workerThreadNavigationDataActive)
        {
            EventHandler<DroneInfoNotificationEventArgs> eventHandler = this.OnNotifyDroneInfoMessage;
            if (eventHandler != null)
            {
                eventHandler(this, new DroneInfoNotificationEventArgs(workerThreadNavigationDataActive, this.batteryLevel));
            }
        }

        /// <summary>
        /// Triggers the drone's video, records each frame as received while recording, and
        /// decodes it; a frame that fails is traced and skipped.
        /// </summary>
        private void RunVideoStreamWorker()
        {
            IPEndPoint endPoint = new IPEndPoint(this.droneAddress, CONST_VideoStreamPort);
            this.videoStreamClient.Client.ReceiveTimeout = CONST_ReceiveTimeout;
            Boolean triggered = false;
            while (this.isRunning)
            {
                try
                {
                    // The trigger is sent once, and again after each receive timeout, so a silent
                    // stream is restarted about every 500 ms.
                    if (!triggered)
                    {
                        this.videoStreamClient.Send(new Byte[] { 1, 0, 0, 0 }, 4, endPoint);
                        triggered = true;
                    }
                    IPEndPoint remoteEndPoint = null;
                    Byte[] frame = this.videoStreamClient.Receive(ref remoteEndPoint);
                    // The frame is written before decoding, so the recording keeps frames that the
                    // decoder rejects.
                    lock (this.videoFileLock)
                    {
                        if (this.videoFile != null)
                        {
                            this.videoFile.Write(frame, 0, frame.Length);
                        }
                    }
                    this.videoDecoder.AddImageStream(frame);
                }
                catch (SocketException)
                {
                    // A timeout re-arms the trigger. The exception from a closed socket also lands
                    // here, and the loop then ends on isRunning.
                    triggered = false;
                }
                catch (Exception exception)
                {
                    if (this.isRunning)
                    {
                        // Errors other than socket errors are traced only while running, and that
                        // frame is skipped.
                        this.Trace(TraceNotificationLevel.Warning, "Video frame skipped: " + exception.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the drone for its configuration and traces each line it writes on the control
        /// port.
        /// </summary>
        private void RunControlInfoWorker()
        {
            try
            {
                this.controlInfoClient.Connect(this.droneAddress, CONST_ControlInfoPort);
                // CTRL travels through the command queue, so the drone is only asked if the
                // command worker is enabled.
                this.SendCommand("CTRL", 4, 0);
                using (StreamReader reader = new StreamReader(this.controlInfoClient.GetStream(), Encoding.ASCII))
                {
                    String line;
                    // ReadLine blocks until the drone writes a line or closes the stream, which
                    // returns null. StopWorkers disposing the client makes it throw, and that
                    // exception is kept out of the trace once isRunning is false.
                    while (this.isRunning && (line = reader.ReadLine()) != null)
                    {
                        this.Trace(TraceNotificationLevel.Information, line);
                    }
                }
            }
            catch (Exception exception)
            {
                if (this.isRunning)
                {
                    this.Trace(TraceNotificationLevel.Error, "Control info not read: " + exception.Message);
                }
            }
        }

        #endregion
    }
}
