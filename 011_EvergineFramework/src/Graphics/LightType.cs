namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Light type.
    /// </summary>
    public enum LightType
    {
        /// <summary>
        /// Directional light type.
        /// </summary>
        DirectionalLight,

        /// <summary>
        /// Point light type.
        /// </summary>
        PointLight,

        /// <summary>
        /// Spot light type.
        /// </summary>
        SpotLight,

        /// <summary>
        /// Tube Light type.
        /// </summary>
        TubeLight,

        /// <summary>
        /// Rectangle Light type.
        /// </summary>
        RectangleLight,

        /// <summary>
        /// Disk Light type.
        /// </summary>
        DiskLight,

        /// <summary>
        /// Sphere Light type.
        /// </summary>
        SphereLight,
    }
}
