namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Animation clip type.
    /// </summary>
    public enum AnimationClipType
    {
        /// <summary>
        /// The clip sets the animated values.
        /// </summary>
        Normal,

        /// <summary>
        /// The clip adds its values to the animated values.
        /// </summary>
        Additive,
    }
}
