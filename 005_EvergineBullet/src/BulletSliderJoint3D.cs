/*
 * Exposes a Bullet slider constraint, which lets two bodies, or one body and the world, slide
 * along and turn about a shared axis. Nearly all of its properties pass straight through to that
 * constraint. Lengths and translations are multiplied by the simulation's world resolution on the
 * way in and divided by it on the way out. Angles, motor values, damping, restitution and softness
 * cross unchanged. The base constructor builds the constraint once through CreateJoint from the
 * definition's frames, and every later call goes to that same instance.
 */
using BulletSharp;
using Evergine.Framework.Physics3D;
using Evergine.Mathematics;

namespace Evergine.Bullet
{
    public class BulletSliderJoint3D : BulletJoint3D<SliderConstraint, SliderJointDef3D>, ISliderJoint3D
    {
        /// <summary>
        /// There is no setter, so this only reports the constraint's own state. UseLinearLimit
        /// below works the same way.
        /// </summary>
        public bool UseAngularLimit => this.joint.SolveAngularLimit;

        /// <summary>
        /// The angular limits are angles, so they pass through without resolution scaling.
        /// </summary>
        public float LowerAngularLimit
        {
            get => this.joint.LowerAngularLimit;
            set => this.joint.LowerAngularLimit = value;
        }

        public float UpperAngularLimit
        {
            get => this.joint.UpperAngularLimit;
            set => this.joint.UpperAngularLimit = value;
        }

        public bool UseLinearLimit => this.joint.SolveLinearLimit;

        /// <summary>
        /// The linear limits are distances, so the getter divides and the setter multiplies by the
        /// resolution. With a resolution of 10, setting 0.5 stores 5 in Bullet and reads back as
        /// 0.5.
        /// </summary>
        public float LowerLinearLimit
        {
            get => this.joint.LowerLinearLimit / this.simulation.PhysicWorldResolution;
            set => this.joint.LowerLinearLimit = value * this.simulation.PhysicWorldResolution;
        }

        public float UpperLinearLimit
        {
            get => this.joint.UpperLinearLimit / this.simulation.PhysicWorldResolution;
            set => this.joint.UpperLinearLimit = value * this.simulation.PhysicWorldResolution;
        }

        /// <summary>
        /// The motor flags, forces and target velocities are passed through without resolution
        /// scaling, unlike the linear limits and positions.
        /// </summary>
        public bool EnableLinearMotor
        {
            get => this.joint.PoweredLinearMotor;
            set => this.joint.PoweredLinearMotor = value;
        }

        public float MaxLinearMotorForce
        {
            get => this.joint.MaxLinearMotorForce;
            set => this.joint.MaxLinearMotorForce = value;
        }

        public float TargetLinearMotorVelocity
        {
            get => this.joint.TargetLinearMotorVelocity;
            set => this.joint.TargetLinearMotorVelocity = value;
        }

        public bool EnableAngularMotor
        {
            get => this.joint.PoweredAngularMotor;
            set => this.joint.PoweredAngularMotor = value;
        }

        public float MaxAngularMotorForce
        {
            get => this.joint.MaxAngMotorForce;
            set => this.joint.MaxAngMotorForce = value;
        }

        public float TargetAngularMotorVelocity
        {
            get => this.joint.TargetAngularMotorVelocity;
            set => this.joint.TargetAngularMotorVelocity = value;
        }

        /// <summary>
        /// Anchors are distances, so they are divided by the resolution to return them in caller
        /// units. Neither anchor has a setter.
        /// </summary>
        public Vector3 AncorInA => this.joint.AncorInA / this.simulation.PhysicWorldResolution;

        public Vector3 AncorInB => this.joint.AncorInB / this.simulation.PhysicWorldResolution;

        /// <summary>
        /// Angular depth and position are angles and are returned unscaled.
        /// </summary>
        public float AngularDepth => this.joint.AngularDepth;

        public float AngularPosition => this.joint.AngularPosition;

        /// <summary>
        /// Linear depth and position come from Bullet in scaled units and are divided here.
        /// </summary>
        public float LinearDepth => this.joint.LinearDepth / this.simulation.PhysicWorldResolution;

        public float LinearPosition => this.joint.LinearPosition / this.simulation.PhysicWorldResolution;

        /// <summary>
        /// Only the translation is divided. The rotation part is returned as Bullet gives it.
        /// </summary>
        public Matrix4x4 CalculatedTransformA
        {
            get
            {
                var res = this.joint.CalculatedTransformA;
                // The translation here is divided, as in FrameOffsetA and
                // FrameOffsetB, so the two groups of getters give results in the same units.
                res.Translation /= this.simulation.PhysicWorldResolution;

                return res;
            }
        }

        /// <summary>
        /// Mirrors CalculatedTransformA for body B, with the same translation rescaling.
        /// </summary>
        public Matrix4x4 CalculatedTransformB
        {
            get
            {
                var res = this.joint.CalculatedTransformB;
                res.Translation /= this.simulation.PhysicWorldResolution;

                return res;
            }
        }

        /// <summary>
        /// A pass-through flag. The frame offsets below have no setters, and SetFrames is the only
        /// method here that sends new frames to the constraint.
        /// </summary>
        public bool EnableFrameOffset
        {
            get => this.joint.UseFrameOffset;
            set => this.joint.UseFrameOffset = value;
        }

        /// <summary>
        /// The translation is divided so the offset comes back in caller units. This matches the
        /// multiplication that SetFrames and CreateJoint apply on the way in.
        /// </summary>
        public Matrix4x4 FrameOffsetA
        {
            get
            {
                var result = this.joint.FrameOffsetA;
                result.Translation /= this.simulation.PhysicWorldResolution;
                return result;
            }
        }

        public Matrix4x4 FrameOffsetB
        {
            get
            {
                var result = this.joint.FrameOffsetB;
                result.Translation /= this.simulation.PhysicWorldResolution;
                return result;
            }
        }

        /// <summary>
        /// Each Dir, Lim and Ortho variant of Damping, Restitution and Softness, angular and
        /// linear, from here down is a direct pass-through with no resolution scaling.
        /// </summary>
        public float DampingDirAngular
        {
            get => this.joint.DampingDirAngular;
            set => this.joint.DampingDirAngular = value;
        }

        public float DampingDirLinear
        {
            get => this.joint.DampingDirLinear;
            set => this.joint.DampingDirLinear = value;
        }

        public float DampingLimAngular
        {
            get => this.joint.DampingLimAngular;
            set => this.joint.DampingLimAngular = value;
        }

        public float DampingLimLinear
        {
            get => this.joint.DampingLimLinear;
            set => this.joint.DampingLimLinear = value;
        }

        public float DampingOrthoAngular
        {
            get => this.joint.DampingOrthoAngular;
            set => this.joint.DampingOrthoAngular = value;
        }

        public float DampingOrthoLinear
        {
            get => this.joint.DampingOrthoLinear;
            set => this.joint.DampingOrthoLinear = value;
        }

        public float RestitutionDirAngular
        {
            get => this.joint.RestitutionDirAngular;
            set => this.joint.RestitutionDirAngular = value;
        }

        public float RestitutionDirLinear
        {
            get => this.joint.RestitutionDirLinear;
            set => this.joint.RestitutionDirLinear = value;
        }

        public float RestitutionLimAngular
        {
            get => this.joint.RestitutionLimAngular;
            set => this.joint.RestitutionLimAngular = value;
        }

        public float RestitutionLimLinear
        {
            get => this.joint.RestitutionLimLinear;
            set => this.joint.RestitutionLimLinear = value;
        }

        public float RestitutionOrthoAngular
        {
            get => this.joint.RestitutionOrthoAngular;
            set => this.joint.RestitutionOrthoAngular = value;
        }

        public float RestitutionOrthoLinear
        {
            get => this.joint.RestitutionOrthoLinear;
            set => this.joint.RestitutionOrthoLinear = value;
        }

        public float SoftnessDirAngular
        {
            get => this.joint.SoftnessDirAngular;
            set => this.joint.SoftnessDirAngular = value;
        }

        public float SoftnessDirLinear
        {
            get => this.joint.SoftnessDirLinear;
            set => this.joint.SoftnessDirLinear = value;
        }

        public float SoftnessLimAngular
        {
            get => this.joint.SoftnessLimAngular;
            set => this.joint.SoftnessLimAngular = value;
        }

        public float SoftnessLimLinear
        {
            get => this.joint.SoftnessLimLinear;
            set => this.joint.SoftnessLimLinear = value;
        }

        public float SoftnessOrthoAngular
        {
            get => this.joint.SoftnessOrthoAngular;
            set => this.joint.SoftnessOrthoAngular = value;
        }

        public float SoftnessOrthoLinear
        {
            get => this.joint.SoftnessOrthoLinear;
            set => this.joint.SoftnessOrthoLinear = value;
        }

        /// <summary>
        /// The base constructor calls CreateJoint and adds the result to the world, so the
        /// constraint already exists when this empty body runs.
        /// </summary>
        public BulletSliderJoint3D(BulletPhysicManager3D simulation, SliderJointDef3D def)
            : base(simulation, def)
        {
        }

        /// <summary>
        /// Both frames arrive in caller units and have their translations multiplied by the
        /// resolution before reaching Bullet. With a resolution of 2, a frame translated by (0,1,0)
        /// is sent as (0,2,0). If there is no constraint, the call does nothing.
        /// </summary>
        public void SetFrames(Matrix4x4 frameA, Matrix4x4 frameB)
        {
            frameA.Translation *= this.simulation.PhysicWorldResolution;
            frameB.Translation *= this.simulation.PhysicWorldResolution;
            this.joint?.SetFramesRef(ref frameA, ref frameB);
        }

        /// <summary>
        /// Scales both transforms' translations the same way as SetFrames, then hands them to the
        /// constraint's own CalculateTransforms. If there is no constraint, nothing happens.
        /// </summary>
        public void CalculateTransforms(Matrix4x4 transA, Matrix4x4 transB)
        {
            transA.Translation *= this.simulation.PhysicWorldResolution;
            transB.Translation *= this.simulation.PhysicWorldResolution;
            this.joint?.CalculateTransforms(transA, transB);
        }

        /// <summary>
        /// bodyA is expected to be a BulletRigidBody3D, because both constructor branches below
        /// dereference it.
        /// </summary>
        protected override SliderConstraint CreateJoint()
        {
            SliderConstraint joint = null;

            var bodyA = def.BodyA as BulletRigidBody3D;
            var bodyB = def.BodyB as BulletRigidBody3D;

            // Only the translation is scaled. The frame's rotation goes to Bullet unchanged.
            Matrix4x4 frameA = def.AFrame;
            frameA.Translation *= this.simulation.PhysicWorldResolution;

            // If bodyB not exists, bind in fixed to world
            if (bodyB == null)
            {
                // With no body B, Bullet receives only frame A, and the definition's BFrame is
                // ignored.
                joint = new SliderConstraint(bodyA.Body, frameA, false);
            }
            else
            {
                Matrix4x4 frameB = def.BFrame;
                frameB.Translation *= this.simulation.PhysicWorldResolution;
                joint = new SliderConstraint(bodyA.Body, bodyB.Body, frameA, frameB, false);
            }

            return joint;
        }
    }
}
