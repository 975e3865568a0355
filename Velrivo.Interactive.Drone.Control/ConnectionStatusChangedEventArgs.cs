/*
 * Carries a ConnectionStatus value as event data, set by the constructor, though the public setter
 * lets handlers change it.
 */
using System;
using Velrivo.Interactive.Drone.Control.Enumerations;

namespace Velrivo.Interactive.Drone.Control
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public ConnectionStatus ConnectionStatus { get; set; }

        public ConnectionStatusChangedEventArgs(ConnectionStatus connectionStatus)
        {
            this.ConnectionStatus = connectionStatus;
        }
    }
}
