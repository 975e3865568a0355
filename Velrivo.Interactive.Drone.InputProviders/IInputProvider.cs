using System;

namespace Velrivo.Interactive.Drone.Contracts
{
    /// <summary>
    /// A source of flight commands; Dispose leaves the drone hovering.
    /// </summary>
    public interface IInputProvider : IDisposable
    {
        /// <summary>
        /// Starts steering the drone; each value sent is the input (-1 to 1) times its throttle.
        /// </summary>
        void Initialize(Single rollThrottle, Single pitchThrottle, Single heightThrottle, Single yawThrottle);
    }
}
