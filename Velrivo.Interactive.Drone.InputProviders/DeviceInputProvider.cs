using System;
using System.Threading;
using Velrivo.Interactive.Drone.Contracts;
using Velrivo.Interactive.Drone.Control;

namespace Velrivo.Interactive.Drone.InputProviders
{
    /// <summary>
    /// Reads an input device every 50 ms and steers the drone with its reading, each value
    /// clamped to -1..1 and scaled by its throttle.
    /// </summary>
    public abstract class DeviceInputProvider : IInputProvider
    {
        private const Int32 CONST_ReadInterval = 50;

        private readonly DroneController droneController;
        private readonly Object readLock = new Object();
        private volatile Timer readTimer;
        private Single rollThrottle;
        private Single pitchThrottle;
        private Single heightThrottle;
        private Single yawThrottle;

        protected DeviceInputProvider(DroneController droneController)
        {
            this.droneController = droneController;
        }

        /// <summary>
        /// Finds the device, throwing when none is attached, and starts reading it.
        /// </summary>
        public void Initialize(Single rollThrottle, Single pitchThrottle, Single heightThrottle, Single yawThrottle)
        {
            this.rollThrottle = rollThrottle;
            this.pitchThrottle = pitchThrottle;
            this.heightThrottle = heightThrottle;
            this.yawThrottle = yawThrottle;
            this.OpenDevice();
            this.readTimer = new Timer(this.ReadTimer_Elapsed, null, 0, CONST_ReadInterval);
        }

        /// <summary>
        /// Stops reading, releases the device and leaves the drone hovering. The lock guards the
        /// device only: SetFlightParameters may wait on the UI thread, which may be the caller.
        /// </summary>
        public void Dispose()
        {
            lock (this.readLock)
            {
                if (this.readTimer == null)
                {
                    return;
                }
                this.readTimer.Dispose();
                this.readTimer = null;
                this.CloseDevice();
            }
            this.droneController.SetFlightParameters(0, 0, 0, 0);
        }

        protected abstract void OpenDevice();

        /// <summary>
        /// Reads the device: each value -1 to 1, roll right, pitch forward negative, height up
        /// and yaw clockwise positive.
        /// </summary>
        protected abstract void ReadDevice(out Single roll, out Single pitch, out Single height, out Single yaw);

        protected abstract void CloseDevice();

        /// <summary>
        /// Sends the reading; when Dispose came meanwhile, hovering again, so that hover stays last.
        /// </summary>
        private void ReadTimer_Elapsed(Object state)
        {
            Single roll, pitch, height, yaw;
            lock (this.readLock)
            {
                if (this.readTimer == null)
                {
                    return;
                }
                this.ReadDevice(out roll, out pitch, out height, out yaw);
            }
            this.droneController.SetFlightParameters(Math.Clamp(roll, -1f, 1f) * this.rollThrottle, Math.Clamp(pitch, -1f, 1f) * this.pitchThrottle, Math.Clamp(height, -1f, 1f) * this.heightThrottle, Math.Clamp(yaw, -1f, 1f) * this.yawThrottle);
            if (this.readTimer == null)
            {
                this.droneController.SetFlightParameters(0, 0, 0, 0);
            }
        }
    }
}
