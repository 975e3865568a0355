namespace Velrivo.Interactive.Drone.Control.Enumerations
{
    /// <summary>
    /// The level of a trace message; as a filter, a message passes when its level is at least
    /// the filter's.
    /// </summary>
    public enum TraceNotificationLevel
    {
        All,
        Information,
        Warning,
        Error
    }
}
