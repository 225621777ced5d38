using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a cone twist joint.
    /// </summary>
    public interface IConeTwistJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets or sets transformation matrix of A in constraint space.
        /// </summary>
        Matrix4x4 AFrame { get; }

        /// <summary>
        /// Gets transformation matrix of B in constraint space.
        /// </summary>
        Matrix4x4 BFrame { get; }

        /// <summary>
        /// Gets or sets swingSpan1.
        /// </summary>
        float SwingSpan1 { get; }

        /// <summary>
        /// Gets or sets swingSpan2.
        /// </summary>
        float SwingSpan2 { get; }

        /// <summary>
        /// Gets or sets twistSpan.
        /// </summary>
        float TwistSpan { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to solve twist and swing angle limit as a single angular constraint row with a corresponding combined constraint limit.
        /// </summary>
        bool AngularOnly { get; set; }

        /// <summary>
        /// Gets or sets damping.
        /// </summary>
        float Damping { get; set; }

        /// <summary>
        /// Gets or sets fixThresh.
        /// </summary>
        float FixThresh { get; set; }

        /// <summary>
        /// Gets a value indicating whether this joint is using normalized motor impulse.
        /// </summary>
        bool IsMaxMotorImpulseNormalized { get; }

        /// <summary>
        /// Gets or sets a value indicating whether motor is enabled.
        /// </summary>
        bool IsMotorEnabled { get; set; }

        /// <summary>
        /// Gets a value indicating whether swing limits is past swing lmit.
        /// </summary>
        bool IsPastSwingLimit { get; }

        /// <summary>
        /// Gets or sets of the limit (softness, bias, and relaxation).
        /// </summary>
        float LimitSoftness { get; }

        /// <summary>
        /// Gets or sets the maximal impulse that the motor can deliver.
        /// </summary>
        float MaxMotorImpulse { get; set; }

        /// <summary>
        /// Gets or sets the matrix and the motor will apply torque to reach the required orientation.
        /// </summary>
        Quaternion MotorTarget { get; set; }

        /// <summary>
        /// Gets the factor by which the twist limit error is multiplied when applying the corrective impulse.
        /// Lower values cause the joint to move back later
        /// Range: [0.0f..1.0f]
        /// Default: 1.0.
        /// </summary>
        float RelaxationFactor { get; }

        /// <summary>
        /// Gets x value used in atan2 to calculate limit.
        /// </summary>
        int SolveSwingLimit { get; }

        /// <summary>
        /// Gets x value used in atan2 to calculate limit.
        /// </summary>
        int SolveTwistLimit { get; }

        /// <summary>
        /// Gets or sets used just to help twist over 180.
        /// </summary>
        float TwistLimitSign { get; set; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        int Flags { get; }

        /// <summary>
        /// Gets the frame jacob a.
        /// </summary>
        Matrix4x4 FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame jacob b.
        /// </summary>
        Matrix4x4 FrameOffsetB { get; }

        /// <summary>
        /// Sets the frames.
        /// </summary>
        void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB);

        /// <summary>
        /// Sets the limit.
        /// </summary>
        void SetLimit(float swingSpan1, float swingSpan2, float twistSpan, float softness = 1f, float biasFactor = 0.3f, float relaxationFactor = 1f);

        /// <summary>
        /// This specifies the limit sign of the twist motion (this constraint is unilateral).
        /// if btConeTwistConstraint is UseFrameB=0 or A was the body 'b' in btConeTwistConstraint constructor you need to use -1
        /// if btConeTwistConstraint is UseFrameB=1 or A was the body 'a' in btConeTwistConstraint constructor you need to use +1.
        /// </summary>
        /// <param name="target">The target.</param>
        void SetMotorTargetInConstraintSpace(Quaternion target);

        /// <summary>
        /// Use this function to fix a problem where the joint gets a combined error, and then twists joint so limits are satisfied, but you want to modify the limits to affect the twist correction.
        /// </summary>
        void SetMaxMotorImpulseNormalized(float impulse);
    }
}
