using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// ContactPoint structure.
    /// </summary>
    public struct ContactPoint3D
    {
        /// <summary>
        /// Distance of penetration.
        /// </summary>
        public float Distance;

        /// <summary>
        /// Point normal.
        /// </summary>
        public Vector3 Normal;

        /// <summary>
        /// Contact point location on this collider.
        /// </summary>
        public Vector3 PositionOnThis;

        /// <summary>
        /// Contact point location on other collider.
        /// </summary>
        public Vector3 PositionOnOther;

        /// <summary>
        /// This collider in the contact point.
        /// </summary>
        public Collider3D ThisCollider;

        /// <summary>
        /// Other collider in the contact point.
        /// </summary>
        public Collider3D OtherCollider;
    }
}
