/*
 * Builds the Drone element from its XAML markup and holds no other logic.
 */
namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class Drone
    {
        public Drone()
        {
            InitializeComponent();
        }
    }
}
