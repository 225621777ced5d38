using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// The entry points are strings and default to null, which matches the "not used" case
    /// described in their summaries.
    /// </summary>
    public struct HitGroupDescription
    {
        /// <summary>
        /// General is 0, so a zeroed description is a General group.
        /// </summary>
        public enum HitGroupType
        {
            General,
            Triangles,
            Procedural,
        }

        /// <summary>
        /// Type decides which entry points apply to the group.
        /// </summary>
        public HitGroupDescription.HitGroupType Type;

        /// <summary>
        /// Group name
        /// </summary>
        public string Name;

        /// <summary>
        /// Entry point for ray tracing pipeline stage according to Type
        /// </summary>
        public string GeneralEntryPoint;

        /// <summary>
        /// Closest-hit shader entry point, or NULL if not used. This shader returns color using its own
        /// material properties, lights, and textures, and also determines if rays should continue or stop
        /// bouncing by calling TraceRay recursively.
        /// </summary>
        public string ClosestHitEntryPoint;

        /// <summary>
        /// Any shader entry point, or NULL if not used. This shader is like a DXR-only version of the 
        /// alpha pixel shader, and gets executed on every alpha-tested hit as it is traversing the scene.
        /// </summary>
        public string AnyHitEntryPoint;

        /// <summary>
        /// Optional shader entry point for programmatic raycasting (shape) intersection. This shader only
        /// runs when a ray hits the shape's bounding box, and it determines if the ray hits the shape.
        /// See definition of structure BuiltInTriangleIntersectionAttributes and the DXR Walkthrough.
        /// </summary>
        public string IntersectionEntryPoint;
    }
}
