using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.TrackedDevices
{
    /// <summary>
    /// Defines the XR frame's tracked device state.
    /// </summary>
    public struct XRTrackedDeviceState
    {
        /// <summary>
        /// Gets a value indicating whether the tracked device is currently connected to the system.
        /// </summary>
        public bool IsConnected;

        /// <summary>
        /// Gets a value indicating whether the tracked device has received valid Graphics.ViewPose data that can be used.
        /// </summary>
        public bool PoseIsValid;

        /// <summary>
        /// Gets or sets the XR current tracking state.
        /// </summary>
        public XRTrackingState TrackingState;

        /// <summary>
        /// Gets or sets the latest available Graphics.ViewPose for the current tracked device.
        /// </summary>
        public ViewPose Pose;

        /// <summary>
        /// Gets or sets the current tracked device's pointer ray.
        /// 
        /// This property will only return data from tracked devices that have been mapped to a supported platform interactions profile,
        /// for instance, Oculus Touch Controllers or HandGestures on the Oculus Quest.
        /// </summary>
        public Ray Pointer;

        /// <summary>
        /// Gets or sets the current tracked device's linear velocity vector.
        ///  
        /// This property will only return data from tracked devices that have been mapped to a supported platform interactions profile,
        /// for instance, Oculus Touch Controllers or HandGestures on the Oculus Quest.
        /// </summary>
        public Vector3 Velocity;

        /// <summary>
        /// Gets or sets the current tracked device's angular velocity vector.
        /// 
        /// This property will only return data from tracked devices that have been mapped to a supported platform interactions profile,
        /// for instance, Oculus Touch Controllers or HandGestures on the Oculus Quest.
        /// </summary>
        public Vector3 AngularVelocity;
    }
}
