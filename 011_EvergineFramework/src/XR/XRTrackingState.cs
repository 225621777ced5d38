namespace Evergine.Framework.XR
{
    /// <summary>
    /// Defines the XR tracking state from where the application's coordinate system originates.
    /// </summary>
    public enum XRTrackingState
    {
        /// <summary>
        /// The initial tracking state before tracking has been initiated.
        /// </summary>
        Uninitialized = 0,

        /// <summary>
        /// An area calibration is in progress that will enable the user to move 
        /// more than an acceptable distance away from their position at the time of origin creation. 
        /// </summary>
        Calibrating_InProgress,

        /// <summary>
        /// The tracking system's accuracy will likely be reduced if the user moves 
        /// more than an acceptable distance away from their position at the time of origin creation. 
        /// The system is currently being tracked in this scenario means that successfully locating 
        /// positional tracked devices is currently impossible, but Graphics.ViewPose for instance, are still available.
        /// 
        /// Examples: A magic leap device being out-of-range of any known visual tracking environments.
        /// A magic leap device being in-range before the physical environment scan has begun.
        /// The HMD USB cable is disconnected on a Rift S that is making use of Oculus' guardian/boundary.
        /// </summary>
        Calibrating_OutOfRange,

        /// <summary>
        /// The tracking system is running normally.
        /// </summary>
        Running_OK,

        /// <summary>
        /// The tracking system's accuracy will likely be reduced if the user moves 
        /// more than an acceptable distance away from their position at the time of origin creation. 
        /// The system is currently being tracked in this scenario means that successfully locating 
        /// positional tracked devices is currently impossible, but Graphics.ViewPose are still available.
        /// 
        /// Unlike hand tracking HMDs, controllers for a Rift S are tracked by their headset. Placing a 
        /// controller or all controllers outside of the headsets view, or behing the player would cause 
        /// a XRTrackingState.Running_OutOfRange.
        /// 
        /// Examples: a magic leap device being in a registered magic leap area, but tracking some distance away from the creation position. 
        /// Placing the Oculus Touch Controllers for a Rift S outside of the view of the headset.
        /// </summary>
        Running_OutOfRange,

        /// <summary>
        /// The tracking system can no longer provide reliable Graphics.ViewPose data due to,
        /// for instance, having the HMD covered, fully occluded hand tracking gloves, or an HMD 
        /// with limited rotation based tracking (Gear VR) is unable to receive sensor data.
        /// </summary>
        Fallback_RotationOnly,
    }
}
