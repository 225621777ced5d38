/*
 * Slider joint component configured by an axis and an anchor in the owner's local space, plus
 * linear and angular limits and motors. RefreshAxes turns the axis and anchor into frame A through
 * GetFrameX. It builds frame B from the connected axis and anchor, which AutoConfigureConnected
 * derives from the owner's values. The frames go into the definition and, once a joint exists,
 * through SetFrames. Limits and motors are stored in fields and pushed by their setters, or
 * replayed in InitJoint when the joint is built.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Slider Joint3D component class.
    /// </summary>
    public class SliderJoint3D : Joint3D<ISliderJoint3D, SliderJointDef3D>
    {
        private Vector3 axis;
        private Vector3 anchor;
        private Vector3 connectedAxis;
        private Vector3 connectedAnchor;
        private bool useLinearLimits;
        private float lowerLinearLimit;
        private float upperLinearLimit;
        private bool useAngularLimits;
        private float lowerAngularLimit;
        private float upperAngularLimit;
        private bool useLinearMotor;
        private float maxLinearMotorForce;
        private float targetLinearMotorVelocity;
        private bool useAngularMotor;
        private float maxAngularMotorForce;
        private float targetAngularMotorVelocity;

        // Frames
        private Matrix4x4 frameA;
        /// <summary>
        /// Joint frames built by RefreshAxes. Both start as identity, and frameB stays identity
        /// until a connected body with a transform is present.
        /// </summary>
        private Matrix4x4 frameB;

        public Vector3 Axis
        {
            get
            {
                return this.axis;
            }

            set
            {
                this.axis = value;
                // Each axis or anchor edit rebuilds both frames and, with a live joint, sends them
                // at once.
                this.RefreshAxes();
            }
        }

        public Vector3 Anchor
        {
            get
            {
                return this.anchor;
            }

            set
            {
                this.anchor = value;
                this.RefreshAxes();
            }
        }

        /// <summary>
        /// When true, every RefreshAxes overwrites ConnectedAxis and ConnectedAnchor from the
        /// owner's values.
        /// </summary>
        [RenderProperty(Tag = 1)]
        public bool AutoConfigureConnected { get; set; }

        [RenderProperty(AttachToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAxis
        {
            get
            {
                return this.connectedAxis;
            }

            set
            {
                this.connectedAxis = value;
                this.RefreshAxes();
            }
        }

        [RenderProperty(AttachToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get
            {
                return this.connectedAnchor;
            }

            set
            {
                this.connectedAnchor = value;
                this.RefreshAxes();
            }
        }

        [RenderProperty(Tag = 2)]
        public bool UseLinearLimit
        {
            get
            {
                return this.useLinearLimits;
            }

            set
            {
                this.useLinearLimits = value;
                // Turning this off keeps the stored limits, so switching it back on restores them.
                this.RefreshLinearLimits();
            }
        }

        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float LowerLinearLimit
        {
            get
            {
                return this.lowerLinearLimit;
            }

            set
            {
                // Setting a lower limit above the upper one raises the upper limit to it.
                this.lowerLinearLimit = value;
                this.upperLinearLimit = Math.Max(this.upperLinearLimit, value);
                this.RefreshLinearLimits();
            }
        }

        [RenderProperty(AttachToTag = 2, AttachToValue = true)]
        public float UpperLinearLimit
        {
            get
            {
                return this.upperLinearLimit;
            }

            set
            {
                // Clamped to the current lower limit.
                this.upperLinearLimit = Math.Max(value, this.lowerLinearLimit);
                this.RefreshLinearLimits();
            }
        }

        // Joint limits
        [RenderProperty(Tag = 3)]
        public bool UseAngularLimit
        {
            get
            {
                return this.useAngularLimits;
            }

            set
            {
                this.useAngularLimits = value;
                this.RefreshAngularLimits();
            }
        }

        [RenderProperty(AttachToTag = 3, AttachToValue = true, ConverterType = typeof(FloatRadianToDegreeConverter))]
        public float LowerAngularLimit
        {
            get
            {
                return this.lowerAngularLimit;
            }

            set
            {
                // Example: setting lower to 0.5 while upper is 0.2 leaves both at 0.5, so the pair
                // stays ordered.
                this.lowerAngularLimit = value;
                this.upperAngularLimit = Math.Max(this.upperAngularLimit, value);
                this.RefreshAngularLimits();
            }
        }

        [RenderProperty(AttachToTag = 3, AttachToValue = true, ConverterType = typeof(FloatRadianToDegreeConverter))]
        public float UpperAngularLimit
        {
            get
            {
                return this.upperAngularLimit;
            }

            set
            {
                // Example: setting upper to −1 while lower is 0 stores 0.
                this.upperAngularLimit = Math.Max(value, this.lowerAngularLimit);
                this.RefreshAngularLimits();
            }
        }

        // Motors
        [RenderProperty(Tag = 4)]
        public bool UseLinearMotor
        {
            get
            {
                return this.useLinearMotor;
            }

            set
            {
                this.useLinearMotor = value;
                // While no joint exists, motor settings are only stored, and InitJoint replays
                // them.
                if (this.joint != null)
                {
                    this.joint.EnableLinearMotor = value;
                }
            }
        }

        [RenderProperty(AttachToTag = 4, AttachToValue = true)]
        public float MaxLinearMotorForce
        {
            get
            {
                return this.maxLinearMotorForce;
            }

            set
            {
                this.maxLinearMotorForce = value;
                if (this.joint != null)
                {
                    this.joint.MaxLinearMotorForce = value;
                }
            }
        }

        [RenderProperty(AttachToTag = 4, AttachToValue = true)]
        public float TargetLinearMotorVelocity
        {
            get
            {
                return this.targetLinearMotorVelocity;
            }

            set
            {
                this.targetLinearMotorVelocity = value;
                if (this.joint != null)
                {
                    this.joint.TargetLinearMotorVelocity = value;
                }
            }
        }

        [RenderProperty(Tag = 5)]
        public bool UseAngularMotor
        {
            get
            {
                return this.useAngularMotor;
            }

            set
            {
                this.useAngularMotor = value;
                if (this.joint != null)
                {
                    this.joint.EnableAngularMotor = value;
                }
            }
        }

        [RenderProperty(AttachToTag = 5, AttachToValue = true)]
        public float MaxAngularMotorForce
        {
            get
            {
                return this.maxAngularMotorForce;
            }

            set
            {
                this.maxAngularMotorForce = value;
                if (this.joint != null)
                {
                    this.joint.MaxAngularMotorForce = value;
                }
            }
        }

        [RenderProperty(AttachToTag = 5, AttachToValue = true)]
        public float TargetAngularMotorVelocity
        {
            get
            {
                return this.targetAngularMotorVelocity;
            }

            set
            {
                this.targetAngularMotorVelocity = value;
                if (this.joint != null)
                {
                    this.joint.TargetAngularMotorVelocity = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SliderJoint3D" /> class.
        /// </summary>
        public SliderJoint3D()
        {
            this.frameA = Matrix4x4.Identity;
            this.frameB = Matrix4x4.Identity;

            this.AutoConfigureConnected = true;
            this.axis = Vector3.UnitX;
            this.connectedAxis = Vector3.UnitX;
            // Angular limits start enabled with both limits at 0, while linear limits start
            // disabled.
            this.useAngularLimits = true;
        }

        /// <summary>
        /// Init joint values
        /// </summary>
        protected override void InitJoint()
        {
            base.InitJoint();

            // Sends the current frames, which matters when the definition was filled with identity
            // frames.
            this.RefreshAxes();

            // Limits and restrictions
            this.RefreshLinearLimits();
            this.RefreshAngularLimits();

            // Motors
            this.UseAngularMotor = this.useAngularMotor;
            // Each motor value is reassigned through its property, whose setter forwards it now
            // that the joint exists.
            this.MaxAngularMotorForce = this.maxAngularMotorForce;
            this.TargetAngularMotorVelocity = this.targetAngularMotorVelocity;
            this.UseLinearMotor = this.useLinearMotor;
            this.MaxLinearMotorForce = this.maxLinearMotorForce;
            this.TargetLinearMotorVelocity = this.targetLinearMotorVelocity;
        }

        protected override void BodyAChanged()
        {
            this.RefreshAxes();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAxes();
        }

        protected override bool FillJointDef(SliderJointDef3D jointDef)
        {
            bool result = base.FillJointDef(jointDef);
            // These are whatever the last RefreshAxes produced, possibly the constructor's
            // identity if none ran while attached. InitJoint's RefreshAxes then sends the current
            // frames.
            jointDef.AFrame = this.frameA;
            jointDef.BFrame = this.frameB;
            return result;
        }

        private void RefreshAxes()
        {
            if (!this.IsAttached)
            {
                return;
            }

            // Example: axis (0,2,0) normalizes to (0,1,0). With anchor (0,0,1), frameA has rows
            // (0,1,0), (-1,0,0) and (0,0,1), and translation (0,0,1).
            this.GetFrameX(ref this.axis, ref this.anchor, out this.frameA);

            if (this.connectedBody != null && this.connectedBody.Transform3D != null)
            {
                if (this.AutoConfigureConnected)
                {
                    // Example with equal orientations: the owner is at the origin and the
                    // connected body at (0,3,0). Anchor (0,0,1) maps to (0,-3,1), and the axis is
                    // unchanged.
                    var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                    var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                    connectedWorldMatrixInv.Invert();

                    Matrix4x4 localTransform = worldMatrix * connectedWorldMatrixInv;
                    this.connectedAnchor = Vector3.Transform(this.anchor, localTransform);
                    // TransformNormal ignores translation, so only the relative rotation turns the
                    // axis. Unlike PointToPointJoint3D, no scale factor is applied here.
                    this.connectedAxis = Vector3.TransformNormal(this.axis, localTransform);
                }

                this.GetFrameX(ref this.connectedAxis, ref this.connectedAnchor, out this.frameB);
            }

            // With no joint yet, the frames are kept for the next FillJointDef.
            this.joint?.SetFrames(this.frameA, this.frameB);
        }

        private void RefreshLinearLimits()
        {
            if (this.joint != null)
            {
                if (this.useLinearLimits)
                {
                    this.joint.LowerLinearLimit = this.lowerLinearLimit;
                    this.joint.UpperLinearLimit = this.upperLinearLimit;
                }
                else
                {
                    // With limits off, an inverted range is sent (lower 1 above upper -1) in place
                    // of the stored limits, which stay untouched.
                    this.joint.LowerLinearLimit = 1.0f;
                    this.joint.UpperLinearLimit = -1.0f;
                }
            }
        }

        private void RefreshAngularLimits()
        {
            if (this.joint != null)
            {
                if (this.useAngularLimits)
                {
                    this.joint.LowerAngularLimit = this.lowerAngularLimit;
                    this.joint.UpperAngularLimit = this.upperAngularLimit;
                }
                else
                {
                    // Same inverted range as the linear case, and the stored angular limits are
                    // kept for re-enabling.
                    this.joint.LowerAngularLimit = 1.0f;
                    this.joint.UpperAngularLimit = -1.0f;
                }
            }
        }
    }
}
