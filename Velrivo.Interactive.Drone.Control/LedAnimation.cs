namespace Velrivo.Interactive.Drone.Control.Enumerations
{
    /// <summary>
    /// LED animations by the drone's own numbers.
    /// </summary>
    public enum LedAnimation
    {
        BlinkRed = 2,
        BlinkRedSnake = 9
    }
}
