/*
 * Declares a slider joint with lower and upper limits for sliding and rotation, plus linear and
 * angular motors.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    public interface ISliderJoint3D : IJoint3D
    {
        float LowerLinearLimit { get; set; }

        float UpperLinearLimit { get; set; }

        float LowerAngularLimit { get; set; }

        float UpperAngularLimit { get; set; }

        bool EnableLinearMotor { get; set; }

        float MaxLinearMotorForce { get; set; }

        float TargetLinearMotorVelocity { get; set; }

        bool EnableAngularMotor { get; set; }

        float MaxAngularMotorForce { get; set; }

        float TargetAngularMotorVelocity { get; set; }

        /// <summary>
        /// Sets frames A and B in one call rather than one at a time.
        /// </summary>
        void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB);
    }
}
