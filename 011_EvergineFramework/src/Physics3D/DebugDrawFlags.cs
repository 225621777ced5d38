namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Debug draw flags.
    /// </summary>
    public enum DebugDrawFlags
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// Draw wireframe.
        /// </summary>
        DrawWireframe = 1 << 0,

        /// <summary>
        /// Draw AABB.
        /// </summary>
        DrawAabb = 1 << 1,

        /// <summary>
        /// Draw features text.
        /// </summary>
        DrawFeaturesText = 1 << 2,

        /// <summary>
        /// Draw contact points.
        /// </summary>
        DrawContactPoints = 1 << 3,

        /// <summary>
        /// No deactivation.
        /// </summary>
        NoDeactivation = 1 << 4,

        /// <summary>
        /// No help text.
        /// </summary>
        NoHelpText = 1 << 5,

        /// <summary>
        /// Draw text.
        /// </summary>
        DrawText = 1 << 6,

        /// <summary>
        /// Profile timings.
        /// </summary>
        ProfileTimings = 1 << 7,

        /// <summary>
        /// Enable satComparison.
        /// </summary>
        EnableSatComparison = 1 << 8,

        /// <summary>
        /// Disable BulletLCP.
        /// </summary>
        DisableBulletLCP = 1 << 9,

        /// <summary>
        /// Enable CCD.
        /// </summary>
        EnableCCD = 1 << 10,

        /// <summary>
        /// Draw constraints.
        /// </summary>
        DrawConstraints = 1 << 11,

        /// <summary>
        /// Draw constraint limits.
        /// </summary>
        DrawConstraintLimits = 1 << 12,

        /// <summary>
        /// Draw fast wireframe.
        /// </summary>
        DrawFastWireframe = 1 << 13,

        /// <summary>
        /// Draw normals.
        /// </summary>
        DrawNormals = 1 << 14,

        /// <summary>
        /// All flags.
        /// </summary>
        All = DrawWireframe | DrawAabb | DrawFeaturesText | DrawContactPoints |
              DrawText | DrawConstraints | DrawConstraintLimits,

        /// <summary>
        /// Max flag.
        /// </summary>
        MaxDebugDrawMode = All + 1,
    }
}
