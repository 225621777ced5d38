using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a box collider shape.
    /// </summary>
    public interface IBoxColliderShape3D : IColliderShape3D, IDisposable
    {
        /// <summary>
        /// Gets or sets the half extents.
        /// </summary>
        Vector3 Size { get; set; }
    }
}
