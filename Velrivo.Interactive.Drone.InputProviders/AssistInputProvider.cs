using System;
using Velrivo.Interactive.Drone.Contracts;
using Velrivo.Interactive.Drone.Control;

namespace Velrivo.Interactive.Drone.InputProviders
{
    /// <summary>
    /// No device: the program itself steers (path designer, follow me) while this provider is in
    /// place.
    /// </summary>
    public class AssistInputProvider : IInputProvider
    {
        private readonly DroneController droneController;

        public AssistInputProvider(DroneController droneController)
        {
            this.droneController = droneController;
        }

        /// <summary>
        /// Leaves the drone hovering until the program steers it.
        /// </summary>
        public void Initialize(Single rollThrottle, Single pitchThrottle, Single heightThrottle, Single yawThrottle)
        {
            this.droneController.SetFlightParameters(0, 0, 0, 0);
        }

        public void Dispose()
        {
            this.droneController.SetFlightParameters(0, 0, 0, 0);
        }
    }
}
