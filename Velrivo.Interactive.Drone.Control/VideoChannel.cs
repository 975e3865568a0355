namespace Velrivo.Interactive.Drone.Control.Enumerations
{
    /// <summary>
    /// The drone's cameras by the numbers of its video:video_channel setting.
    /// </summary>
    public enum VideoChannel
    {
        Horizontal = 0,
        Vertical = 1
    }
}
