/*
 * Carries one message and its level from the controller's Trace, which builds it only when a
 * handler is attached and the level is at least TraceNotificationLevel.
 */
using System;
using Velrivo.Interactive.Drone.Control.Enumerations;

namespace Velrivo.Interactive.Drone.Control
{
    /// <summary>
    /// A trace message of the controller.
    /// </summary>
    public class TraceNotificationEventArgs : EventArgs
    {
        public TraceNotificationLevel NotificationLevel { get; set; }

        public String NotificationMessage { get; set; }

        public TraceNotificationEventArgs(TraceNotificationLevel notificationLevel, String notificationMessage)
        {
            this.NotificationLevel = notificationLevel;
            this.NotificationMessage = notificationMessage;
        }
    }
}
