using System;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// The settings a DroneController links to the drone with.
    /// </summary>
    public class DroneControllerConfiguration
    {
        /// <summary>
        /// The drone's Wi-Fi name; joining that network is left to the operating system.
        /// </summary>
        public String NetworkIdentifier { get; set; }

        /// <summary>
        /// The drone's address; 192.168.1.1 is where the drone itself answers.
        /// </summary>
        public String DroneIpAddress { get; set; }

        public Boolean EnableNavigationDataThread { get; set; }

        public Boolean EnableVideoStreamThread { get; set; }

        public Boolean EnableATCommandThread { get; set; }

        public Boolean EnableControlInfoThread { get; set; }

        /// <summary>
        /// AT commands go to the trace instead of the drone.
        /// </summary>
        public Boolean EnableATCommandSimulation { get; set; }

        /// <summary>
        /// SetFlightParameters also raises OnNotifyInputMessage with the values it sends.
        /// </summary>
        public Boolean EnableInputFeedback { get; set; }

        /// <summary>
        /// The folder for recorded videos when a call gives none.
        /// </summary>
        public String VideoFilePath { get; set; }

        /// <summary>
        /// The folder for pictures when a call gives none.
        /// </summary>
        public String PictureFilePath { get; set; }

        public Single RollThrottle { get; set; }

        public Single PitchThrottle { get; set; }

        public Single YawThrottle { get; set; }

        public Single HeightThrottle { get; set; }

        public DroneControllerConfiguration()
        {
            this.NetworkIdentifier = "ardrone";
            this.DroneIpAddress = "192.168.1.1";
            this.EnableNavigationDataThread = true;
            this.EnableVideoStreamThread = true;
            this.EnableATCommandThread = true;
            this.VideoFilePath = "Videos";
            this.PictureFilePath = "Pictures";
            this.RollThrottle = 1;
            this.PitchThrottle = 1;
            this.YawThrottle = 1;
            this.HeightThrottle = 1;
        }
    }
}
