/*
 * Builds the Divider element from its XAML markup and holds no other logic.
 */
namespace Velrivo.Interactive.Drone.PlayGround
{
    public partial class Divider
    {
        public Divider()
        {
            InitializeComponent();
        }
    }
}
