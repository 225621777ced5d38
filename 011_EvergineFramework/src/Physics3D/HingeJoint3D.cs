/*
 * Configures a hinge joint between this body and a connected body. It covers frames built from a
 * local axis and anchor, an optional angular limit range with softness, bias and relaxation, and
 * an optional angular motor. Each setter stores its value and calls the matching refresh, which
 * writes to the joint only when it exists. InitJoint replays limits, then frames, then motor.
 * Frame building uses GetFrameZ and can auto-configure the connected side from both poses.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D;

public class HingeJoint3D : Joint3D<IHingeJoint3D, HingeJointDef3D>
{
    private Vector3 axis;
    private Vector3 anchor;
    private Vector3 connectedAxis;
    private Vector3 connectedAnchor;

    private bool useAngularLimits;
    private float lowerAngularLimit;
    private float upperAngularLimit;

    private bool useMotor;
    private float motorTargetVelocity;
    private float maxMotorImpulse;

    private float limitSoftness;
    private float limitBiasFactor;
    private float limitRelaxationFactor;

    private Matrix4x4 frameA;
    private Matrix4x4 frameB;

    public Vector3 Axis
    {
        get => this.axis;
        set
        {
            this.axis = value;
            this.RefreshAxes();
        }
    }

    public Vector3 Anchor
    {
        get => this.anchor;
        set
        {
            this.anchor = value;
            this.RefreshAxes();
        }
    }

    /// <summary>
    /// When true, ConnectedAxis and ConnectedAnchor are overwritten on every refresh. The editor
    /// ties them to this toggle's false value.
    /// </summary>
    [RenderProperty(Tag = 1)]
    public bool AutoConfigureConnected { get; set; }

    [RenderProperty(AttachToTag = 1, AttachToValue = false)]
    public Vector3 ConnectedAxis
    {
        get => this.connectedAxis;
        set
        {
            this.connectedAxis = value;
            this.RefreshAxes();
        }
    }

    [RenderProperty(AttachToTag = 1, AttachToValue = false)]
    public Vector3 ConnectedAnchor
    {
        get => this.connectedAnchor;
        set
        {
            this.connectedAnchor = value;
            this.RefreshAxes();
        }
    }

    /// <summary>
    /// Turning this off keeps the stored range and sends an inverted range instead.
    /// </summary>
    [RenderProperty(Tag = 2)]
    public bool UseAngularLimit
    {
        get => this.useAngularLimits;
        set
        {
            this.useAngularLimits = value;
            this.RefreshLimits();
        }
    }

    /// <summary>
    /// The setter raises the upper limit to this value when it is lower, so lower never exceeds
    /// upper.
    /// </summary>
    [RenderProperty(AttachToTag = 2, AttachToValue = true, ConverterType = typeof(FloatRadianToDegreeConverter))]
    public float LowerAngularLimit
    {
        get => this.lowerAngularLimit;
        set
        {
            // Example: with upper 0 and value 0.5, lower becomes 0.5 and upper is raised to 0.5
            // until the upper value is set.
            this.lowerAngularLimit = value;
            this.upperAngularLimit = Math.Max(this.upperAngularLimit, value);
            this.RefreshLimits();
        }
    }

    [RenderProperty(AttachToTag = 2, AttachToValue = true, ConverterType = typeof(FloatRadianToDegreeConverter))]
    public float UpperAngularLimit
    {
        get => this.upperAngularLimit;
        set
        {
            // Clamped from below by the lower limit. With lower 0.5, setting -1 stores 0.5.
            this.upperAngularLimit = Math.Max(value, this.lowerAngularLimit);
            this.RefreshLimits();
        }
    }

    public float LimitSoftness
    {
        get => this.limitSoftness;
        set
        {
            this.limitSoftness = value;
            this.RefreshLimits();
        }
    }

    public float LimitBiasFactor
    {
        get => this.limitBiasFactor;
        set
        {
            this.limitBiasFactor = value;
            this.RefreshLimits();
        }
    }

    public float LimitRelaxationFactor
    {
        get => this.limitRelaxationFactor;
        set
        {
            this.limitRelaxationFactor = value;
            this.RefreshLimits();
        }
    }

    [RenderProperty(Tag = 3)]
    public bool UseMotor
    {
        get => this.useMotor;
        set
        {
            this.useMotor = value;
            this.RefreshMotor();
        }
    }

    [RenderProperty(AttachToTag = 3, AttachToValue = true)]
    public float MotorTargetVelocity
    {
        get => this.motorTargetVelocity;
        set
        {
            this.motorTargetVelocity = value;
            this.RefreshMotor();
        }
    }

    /// <summary>
    /// Backed by maxMotorImpulse and passed as the third EnableAngularMotor argument.
    /// </summary>
    [RenderProperty(AttachToTag = 3, AttachToValue = true)]
    public float MotorTargetImpulse
    {
        get => this.maxMotorImpulse;
        set
        {
            this.maxMotorImpulse = value;
            this.RefreshMotor();
        }
    }

    public HingeJoint3D()
    {
        this.frameA = Matrix4x4.Identity;
        this.frameB = Matrix4x4.Identity;
        this.AutoConfigureConnected = true;

        this.axis = Vector3.UnitX;
        this.connectedAxis = Vector3.UnitX;

        // Angular limits start at 0 and the motor is off.
        this.limitSoftness = 0.9f;
        this.limitBiasFactor = 0.3f;
        this.limitRelaxationFactor = 1.0f;
    }

    /// <summary>
    /// Each refresh null-checks the joint, so this replay is what applies values set before the
    /// joint existed.
    /// </summary>
    protected override void InitJoint()
    {
        base.InitJoint();
        this.RefreshLimits();
        this.RefreshAxes();
        this.RefreshMotor();
    }

    protected override void BodyAChanged()
    {
        this.RefreshAxes();
    }

    protected override void BodyBChanged()
    {
        this.RefreshAxes();
    }

    protected override bool FillJointDef(HingeJointDef3D jointDef)
    {
        var result = base.FillJointDef(jointDef);
        jointDef.AFrame = this.frameA;
        jointDef.BFrame = this.frameB;
        return result;
    }

    private void RefreshMotor()
    {
        if (this.joint != null)
        {
            // Enable flag, velocity and impulse are always sent together. Even with UseMotor
            // false, the call carries the stored velocity and impulse.
            this.joint.EnableAngularMotor(this.useMotor, this.motorTargetVelocity, this.maxMotorImpulse);
        }
    }

    private void RefreshLimits()
    {
        if (this.joint != null)
        {
            if (this.useAngularLimits)
            {
                // Softness, bias and relaxation are sent with both branches, so they apply whether
                // or not the range is used.
                this.joint.SetLimit(this.lowerAngularLimit, this.upperAngularLimit, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
            }
            else
            {
                // Lower 1 and upper -1, an inverted range, are sent when limits are off. The
                // stored limits stay in their fields.
                this.joint.SetLimit(1, -1, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
            }
        }
    }

    private void RefreshAxes()
    {
        if (!this.IsAttached)
        {
            return;
        }

        // Nothing below runs while detached, so frames stay at their last values.
        this.GetFrameZ(ref this.axis, ref this.anchor, out this.frameA);

        if (this.connectedBody != null && this.connectedBody.Transform3D != null)
        {
            if (this.AutoConfigureConnected)
            {
                // Maps a point from this body's local space to the connected body's local space.
                // Example: this body at (0,1,0) and the connected body at the origin, both
                // unrotated, turn anchor (0,0,0) into (0,1,0).
                var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                connectedWorldMatrixInv.Invert();
                Matrix4x4 worldToConnected = worldMatrix * connectedWorldMatrixInv;
                this.connectedAnchor = Vector3.Transform(this.anchor, worldToConnected);
                // TransformNormal ignores translation, so the axis is only rotated.
                this.connectedAxis = Vector3.TransformNormal(this.axis, worldToConnected);
            }

            // Without a connected body that has a transform, frameB keeps its previous value.
            this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, out this.frameB);
        }

        this.joint?.SetFrames(this.frameA, this.frameB);
    }
}
