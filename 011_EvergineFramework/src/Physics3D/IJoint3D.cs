using System;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a joint.
    /// </summary>
    public interface IJoint3D : IDisposable
    {
        /// <summary>
        /// This event is raised when breaking impulse threshold is exceeded.
        /// </summary>
        event OnBrokeEventHandler OnBroke;

        /// <summary>
        /// Gets physics engine joint object.
        /// </summary>
        object InternalJoint { get; }

        /// <summary>
        /// Gets rigid body A.
        /// </summary>
        IRigidBody3D BodyA { get; }

        /// <summary>
        /// Gets rigid body B.
        /// </summary>
        IRigidBody3D BodyB { get; }

        /// <summary>
        /// Gets the applied impulse to the rigid bodies A and B at last step. Applied impulse depends on solver type.
        /// </summary>
        float AppliedImpulse { get; }

        /// <summary>
        /// Gets or sets debug draw size.
        /// Used to draw the constrain in scene view.
        /// </summary>
        float DebugDrawSize { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether indicates if the physics engine can return the amount and direction of the impulse required to reach the constraint. Default value = false.
        /// </summary>
        bool NeedsFeedback { get; set; }

        /// <summary>
        /// Gets joint feedback.
        /// </summary>
        IJointFeedback3D JointFeedback { get; }

        /// <summary>
        /// Gets or sets num solver iterations.
        /// Override the number of constraint solver iterations used to solve this constraint. -1 will use the default number of iterations, as set in SolverInfo.m_numIterations.
        /// </summary>
        int OverrideNumSolverIterations { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this constraint is enabled.
        /// </summary>
        bool IsEnabled { get; set; }

        /// <summary>
        ///  Gets or sets the breaking impulse threshold. The default value is infinite, so that constraints are unbreakable.
        ///  This feature is emulated by tracking the accumulated impulse.
        ///  The user must then check after each physics simulation step whether the constraint has exceeded the impulse limit.
        /// </summary>
        float BreakingImpulseThreshold { get; set; }
    }
}
