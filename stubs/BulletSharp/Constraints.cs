// Plain stand-in: constraints keep their frames, limits and motor settings and no joint is solved (ray and sweep tests elsewhere in this stand-in are computed for real).
using System;
using Evergine.Mathematics;

namespace BulletSharp
{
    public class JointFeedback
    {
        public Vector3 AppliedForceBodyA { get; set; }

        public Vector3 AppliedTorqueBodyA { get; set; }

        public Vector3 AppliedForceBodyB { get; set; }

        public Vector3 AppliedTorqueBodyB { get; set; }
    }

    public abstract class TypedConstraint : IDisposable
    {
        private static RigidBody fixedBody;

        protected TypedConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB)
        {
            this.RigidBodyA = rigidBodyA;
            this.RigidBodyB = rigidBodyB ?? GetFixedBody();
        }

        public RigidBody RigidBodyA { get; }

        public RigidBody RigidBodyB { get; }

        public float AppliedImpulse { get; internal set; }

        public float BreakingImpulseThreshold { get; set; } = float.MaxValue;

        public float DebugDrawSize { get; set; } = 0.3f;

        public bool IsEnabled { get; set; } = true;

        public bool NeedsFeedback
        {
            get => this.JointFeedback != null;
            set => this.JointFeedback = value ? (this.JointFeedback ?? new JointFeedback()) : null;
        }

        public JointFeedback JointFeedback { get; set; }

        public int OverrideNumSolverIterations { get; set; } = -1;

        public object UserObject { get; set; }

        public static RigidBody GetFixedBody()
        {
            return fixedBody ??= new RigidBody(new RigidBodyConstructionInfo(0, null, null));
        }

        public void Dispose()
        {
        }
    }

    public class Point2PointConstraint : TypedConstraint
    {
        public Point2PointConstraint(RigidBody rigidBodyA, Vector3 pivotInA)
            : base(rigidBodyA, null)
        {
            this.PivotInA = pivotInA;
            // Anchored to the world at the pivot's current world position.
            this.PivotInB = Vector3.Transform(pivotInA, rigidBodyA.WorldTransform);
        }

        public Point2PointConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Vector3 pivotInA, Vector3 pivotInB)
            : base(rigidBodyA, rigidBodyB)
        {
            this.PivotInA = pivotInA;
            this.PivotInB = pivotInB;
        }

        public Vector3 PivotInA { get; set; }

        public Vector3 PivotInB { get; set; }
    }

    public class SliderConstraint : TypedConstraint
    {
        private Matrix4x4 frameInA;
        private Matrix4x4 frameInB;

        public SliderConstraint(RigidBody rigidBodyB, Matrix4x4 frameInB, bool useLinearReferenceFrameA)
            : base(GetFixedBody(), rigidBodyB)
        {
            this.frameInB = frameInB;
            this.frameInA = MathConv.Mul(frameInB, rigidBodyB.WorldTransform);
            this.UseLinearReferenceFrameA = useLinearReferenceFrameA;
            this.CalculateTransforms(this.RigidBodyA.WorldTransform, this.RigidBodyB.WorldTransform);
        }

        public SliderConstraint(RigidBody rigidBodyA, RigidBody rigidBodyB, Matrix4x4 frameInA, Matrix4x4 frameInB, bool useLinearReferenceFrameA)
            : base(rigidBodyA, rigidBodyB)
        {
            this.frameInA = frameInA;
            this.frameInB = frameInB;
            this.UseLinearReferenceFrameA = useLinearReferenceFrameA;
            this.CalculateTransforms(rigidBodyA.WorldTransform, rigidBodyB.WorldTransform);
        }

        public bool UseLinearReferenceFrameA { get; }

        public Matrix4x4 FrameOffsetA => this.frameInA;

        public Matrix4x4 FrameOffsetB => this.frameInB;

        public bool UseFrameOffset { get; set; } = true;

        public Matrix4x4 CalculatedTransformA { get; private set; }

        public Matrix4x4 CalculatedTransformB { get; private set; }

        public Vector3 AncorInA { get; private set; }

        public Vector3 AncorInB { get; private set; }

        public float LinearPosition { get; private set; }

        public float AngularPosition { get; private set; }

        public float LowerLinearLimit { get; set; } = 1;

        public float UpperLinearLimit { get; set; } = -1;

        public float LowerAngularLimit { get; set; }

        public float UpperAngularLimit { get; set; }

        public bool SolveLinearLimit => this.LowerLinearLimit <= this.UpperLinearLimit && (this.LinearPosition <= this.LowerLinearLimit || this.LinearPosition >= this.UpperLinearLimit);

        public bool SolveAngularLimit => this.LowerAngularLimit <= this.UpperAngularLimit && (this.AngularPosition <= this.LowerAngularLimit || this.AngularPosition >= this.UpperAngularLimit);

        public float LinearDepth => this.LowerLinearLimit > this.UpperLinearLimit ? 0
            : (this.LinearPosition > this.UpperLinearLimit ? this.LinearPosition - this.UpperLinearLimit
            : (this.LinearPosition < this.LowerLinearLimit ? this.LinearPosition - this.LowerLinearLimit : 0));

        public float AngularDepth => this.LowerAngularLimit > this.UpperAngularLimit ? 0
            : (this.AngularPosition > this.UpperAngularLimit ? this.AngularPosition - this.UpperAngularLimit
            : (this.AngularPosition < this.LowerAngularLimit ? this.AngularPosition - this.LowerAngularLimit : 0));

        public bool PoweredLinearMotor { get; set; }

        public float MaxLinearMotorForce { get; set; }

        public float TargetLinearMotorVelocity { get; set; }

        public bool PoweredAngularMotor { get; set; }

        public float MaxAngMotorForce { get; set; }

        public float TargetAngularMotorVelocity { get; set; }

        public float DampingDirAngular { get; set; }

        public float DampingDirLinear { get; set; }

        public float DampingLimAngular { get; set; } = 1;

        public float DampingLimLinear { get; set; } = 1;

        public float DampingOrthoAngular { get; set; } = 1;

        public float DampingOrthoLinear { get; set; } = 1;

        public float RestitutionDirAngular { get; set; }

        public float RestitutionDirLinear { get; set; }

        public float RestitutionLimAngular { get; set; } = 1;

        public float RestitutionLimLinear { get; set; } = 1;

        public float RestitutionOrthoAngular { get; set; }

        public float RestitutionOrthoLinear { get; set; }

        public float SoftnessDirAngular { get; set; } = 1;

        public float SoftnessDirLinear { get; set; } = 1;

        public float SoftnessLimAngular { get; set; } = 1;

        public float SoftnessLimLinear { get; set; } = 1;

        public float SoftnessOrthoAngular { get; set; } = 1;

        public float SoftnessOrthoLinear { get; set; } = 1;

        public void SetFramesRef(ref Matrix4x4 frameA, ref Matrix4x4 frameB)
        {
            this.frameInA = frameA;
            this.frameInB = frameB;
            this.CalculateTransforms(this.RigidBodyA.WorldTransform, this.RigidBodyB.WorldTransform);
        }

        /// <summary>
        /// Places both frames in the world and measures the slide along, and the turn about, the
        /// slider axis (the X axis of frame A).
        /// </summary>
        public void CalculateTransforms(Matrix4x4 transA, Matrix4x4 transB)
        {
            this.CalculatedTransformA = MathConv.Mul(this.frameInA, transA);
            this.CalculatedTransformB = MathConv.Mul(this.frameInB, transB);
            var a = Affine.From(this.CalculatedTransformA);
            var b = Affine.From(this.CalculatedTransformB);
            var axis = new V3d(a.M11, a.M12, a.M13).Normalized();
            var delta = b.T - a.T;
            // UseLinearReferenceFrameA is never read, so the offset always runs from A's pivot to
            // B's. In Bullet, when that flag is false, the offset runs from B to A, which flips
            // the sign of the linear position and of the limit depths taken from it.
            this.LinearPosition = (float)V3d.Dot(delta, axis);
            this.AncorInA = (a.T + (axis * this.LinearPosition)).ToVector3();
            this.AncorInB = b.T.ToVector3();
            var ay = new V3d(a.M21, a.M22, a.M23);
            var by = new V3d(b.M21, b.M22, b.M23);
            var az = new V3d(a.M31, a.M32, a.M33);
            this.AngularPosition = (float)Math.Atan2(V3d.Dot(by, az), V3d.Dot(by, ay));
        }
    }
}
