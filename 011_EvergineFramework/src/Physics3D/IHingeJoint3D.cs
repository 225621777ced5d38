using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Interface to represent a hinge joint.
    /// </summary>
    public interface IHingeJoint3D : IJoint3D
    {
        /// <summary>
        /// Gets transformation matrix of A in constraint space.
        /// </summary>
        Matrix4x4 AFrame { get; }

        /// <summary>
        /// Gets transformation matrix of B in constraint space.
        /// </summary>
        Matrix4x4 BFrame { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to solve twist and swing angle limit as a single angular constraint row with a corresponding combined constraint limit.
        /// </summary>
        bool AngularOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable motor.
        /// </summary>
        bool EnableMotor { get; set; }

        /// <summary>
        /// Gets the flags.
        /// </summary>
        int Flags { get; }

        /// <summary>
        /// Gets the frame jacobi a.
        /// </summary>
        Matrix4x4 FrameOffsetA { get; }

        /// <summary>
        /// Gets the frame jacobi b.
        /// </summary>
        Matrix4x4 FrameOffsetB { get; }

        /// <summary>
        /// Gets a value indicating whether is a limit defined.
        /// </summary>
        bool HasLimit { get; }

        /// <summary>
        /// Gets hinge angle.
        /// </summary>
        float HingeAngle { get; }

        /// <summary>
        /// Gets limit bias factor.
        /// </summary>
        float LimitBiasFactor { get; }

        /// <summary>
        /// Gets limit relaxation factor.
        /// </summary>
        float LimitRelaxationFactor { get; }

        /// <summary>
        /// Gets sign of hinge axis limit.
        /// </summary>
        float LimitSign { get; }

        /// <summary>
        /// Gets limit tfm.
        /// </summary>
        float LimitSoftness { get; }

        /// <summary>
        /// Gets lower limit.
        /// </summary>
        float LowerLimit { get; }

        /// <summary>
        /// Gets or sets max motor impulse.
        /// </summary>
        float MaxMotorImpulse { get; set; }

        /// <summary>
        /// Gets the motor target velocity.
        /// </summary>
        float MotorTargetVelocity { get; }

        /// <summary>
        /// Gets the solve limit.
        /// </summary>
        int SolveLimit { get; }

        /// <summary>
        /// Gets upper limit.
        /// </summary>
        float UpperLimit { get; }

        /// <summary>
        /// Gets or sets a value indicating whether use frame offset.
        /// </summary>
        bool UseFrameOffset { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether use the joint transform of bodyA as the constraint transform.
        /// </summary>
        bool UseReferenceFrameA { get; set; }

        /// <summary>
        /// Sets motor frame and set velocity and impulse.
        /// </summary>
        /// <param name="motorEnabled">if set to <c>true</c> [motor enabled].</param>
        /// <param name="targetVelocity">The target velocity.</param>
        /// <param name="maxMotorImpulse">The max motor impulse.</param>
        void EnableAngularMotor(bool motorEnabled, float targetVelocity, float maxMotorImpulse);

        /// <summary>
        /// Sets axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        void SetAxis(Vector3 axis);

        /// <summary>
        /// Sets limit.
        /// </summary>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <param name="softness">The softness.</param>
        /// <param name="biasFactor">The bias factor.</param>
        /// <param name="relaxationFactor">The relaxation factor.</param>
        void SetLimit(float low, float high, float softness = 0.9f, float biasFactor = 0.3f, float relaxationFactor = 1.0f);

        /// <summary>
        /// Sets the frames.
        /// </summary>
        /// <param name="frameA">The frame a.</param>
        /// <param name="frameB">The frame b.</param>
        void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB);

        /// <summary>
        /// Set the motor to rotate to the desired target angle. for auto motor use motor target velocity.
        /// </summary>
        /// <param name="targetAngle">The target angle.</param>
        /// <param name="deltaTime">The delta time.</param>
        void SetMotorTarget(float targetAngle, float deltaTime);

        /// <summary>
        /// Set the motor to rotate to the desired target angle. for auto motor use motor target velocity.
        /// </summary>
        /// <param name="qAinB">The q ainb.</param>
        /// <param name="deltaTime">The delta time.</param>
        void SetMotorTarget(Quaternion qAinB, float deltaTime);
    }
}
