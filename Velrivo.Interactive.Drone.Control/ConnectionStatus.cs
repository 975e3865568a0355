namespace Velrivo.Interactive.Drone.Control.Enumerations
{
    /// <summary>
    /// The states the link to the drone passes through.
    /// </summary>
    public enum ConnectionStatus
    {
        Unknown,
        Connecting,
        Connected,
        Disconnected
    }
}
