namespace Velrivo.Interactive.Drone.PlayGround
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application
    {
    }
}
