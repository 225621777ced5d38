namespace Evergine.Framework.XR
{
    /// <summary>
    /// The XR eye type
    /// </summary>
    public enum XREyeType
    {
        /// <summary>
        /// The left eye
        /// </summary>
        LeftEye = 0,

        /// <summary>
        /// The right eye
        /// </summary>
        RightEye,
    }
}
