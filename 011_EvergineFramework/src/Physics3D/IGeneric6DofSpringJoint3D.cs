namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a 6Dof spring joint.
    /// </summary>
    public interface IGeneric6DofSpringJoint3D : IGeneric6DofJoint3D
    {
        /// <summary>
        /// Enables/disables the spring support for a coordinate.
        /// </summary>
        void EnableSpring(DOFType index, bool isEnabled);

        /// <summary>
        /// Sets the stifness for a coordinate.
        /// </summary>
        void SetStiffness(DOFType index, float stiffness);

        /// <summary>
        /// Sets the damping for a coordinate.
        /// </summary>
        void SetDamping(DOFType index, float damping);

        /// <summary>
        /// Sets the equilibrium point for a coordinate.
        /// </summary>
        void SetEquilibriumPoint(DOFType index, float equilibriumPoint);
    }
}
