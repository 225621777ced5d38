using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a Mesh collider shape.
    /// </summary>
    public interface IMeshColliderShape3D : IColliderShape3D, IDisposable
    {
        /// <summary>
        /// Mesh to use to create the collider.
        /// </summary>
        Mesh Mesh { get; set; }

        /// <summary>
        /// Specifies if the mesh is a convex or not.
        /// </summary>
        bool Convex { get; set; }

        /// <summary>
        /// Gets or sets the half extents.
        /// </summary>
        Vector3 Size { get; set; }
    }
}
