/*
 * Holds one ray hit as read-only fields: the hit body's handle, the shape part and triangle index,
 * the fraction along the ray, and the hit point and normal.
 */
using Evergine.Mathematics;
using System;

namespace Evergine.Bullet
{
    /// <summary>
    /// Represents a raycast result of bullet.
    /// </summary>
    public struct BulletRaycastResult
    {
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
        public readonly IntPtr Body;
        public readonly int ShapePart;
        public readonly int TriangleIndex;
        public readonly float HitFraction;
        public readonly Vector3 Point;
        public readonly Vector3 Normal;
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
    }
}
