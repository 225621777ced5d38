using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a cylinder collider shape.
    /// </summary>
    public interface ICylinderColliderShape3D : IColliderShape3D, IDisposable
    {
        /// <summary>
        /// Gets or sets the radius.
        /// </summary>
        float Radius { get; set; }

        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        float Height { get; set; }
    }
}
