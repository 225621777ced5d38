using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represenet the joint feedback.
    /// </summary>
    public interface IJointFeedback3D
    {
        /// <summary>
        /// Gets applied force body A.
        /// </summary>
        Vector3 AppliedForceBodyA { get; }

        /// <summary>
        /// Gets applied torque body A.
        /// </summary>
        Vector3 AppliedTorqueBodyA { get; }

        /// <summary>
        /// Gets applied force body B.
        /// </summary>
        Vector3 AppliedForceBodyB { get; }

        /// <summary>
        /// Gets applied torque body B.
        /// </summary>
        Vector3 AppliedTorqueBodyB { get; }
    }
}
