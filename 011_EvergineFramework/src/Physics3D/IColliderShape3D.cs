using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a collider shape.
    /// </summary>
    public interface IColliderShape3D : IDisposable
    {
        /// <summary>
        /// Gets or sets the local scaling.
        /// </summary>
        Vector3 LocalScaling { get; set; }

        /// <summary>
        /// Gets or sets the offset transform.
        /// </summary>
        Matrix4x4 OffsetTransform { get; set; }

        /// <summary>
        /// Gets the collider.
        /// </summary>
        object InternalCollider { get; }

        /// <summary>
        /// Gets or sets the collider component.
        /// </summary>
        Collider3D ColliderComponent { get; set; }

        /// <summary>
        /// Gets or sets the collision margin.
        /// </summary>
        float Margin { get; set; }
    }
}
