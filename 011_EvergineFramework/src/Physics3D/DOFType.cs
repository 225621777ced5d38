namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Degree-Of-Freedom for 6Dof joint.
    /// </summary>
    public enum DOFType
    {
        /// <summary>
        /// The x translation.
        /// </summary>
        TranslationX,

        /// <summary>
        /// The y translation.
        /// </summary>
        TranslationY,

        /// <summary>
        /// The z translation.
        /// </summary>
        TranslationZ,

        /// <summary>
        /// The rotation x.
        /// </summary>
        RotationX,

        /// <summary>
        /// The rotation y.
        /// </summary>
        RotationY,

        /// <summary>
        /// The rotation z.
        /// </summary>
        RotationZ,
    }
}
