using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Hit result.
    /// </summary>
    public struct HitResult3D
    {
        /// <summary>
        /// Hit normal.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// Hit point.
        /// </summary>
        public Vector3 Point;

        /// <summary>
        /// Hit fraction.
        /// </summary>
        public float HitFraction;

        /// <summary>
        /// Indicates if the raycast hit something.
        /// </summary>
        public bool Succeeded;

        /// <summary>
        /// triangle index for ConvexHull or Mesh.
        /// </summary>
        public int TriangleIndex;

        /// <summary>
        /// Physic body 3D.
        /// </summary>
        public IPhysicBody3D PhysicBody;

        /// <summary>
        /// The collider.
        /// </summary>
        public IColliderShape3D Collider;
    }
}
