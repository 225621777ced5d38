/*
 * Configures a cone-twist joint between this entity's rigid body and a connected body. Every
 * setting is kept in a field and is forwarded to the joint object only when that object is not
 * null. RefreshAxes turns each side's local axis and anchor into a frame matrix. FillJointDef
 * copies those frames into the definition, and SetFrames pushes them to a live joint. InitJoint
 * calls the base, then replays every stored value through the setters, so values assigned before a
 * joint existed reach it. Body changes re-run RefreshAxes because the auto-configured connected
 * frame depends on both bodies' poses.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Physics3D;

public class ConeTwistJoint3D : Joint3D<IConeTwistJoint3D, ConeTwistJointDef3D>
{
    private Vector3 axis;
    private Vector3 anchor;
    private Vector3 connectedAxis;
    private Vector3 connectedAnchor;
    private Vector3 limits;
    private float limitSoftness;
    private float limitBiasFactor;
    private float limitRelaxationFactor;
    private bool angularOnly;
    private float damping;
    private float fixThresh;
    private bool useMotor;
    private Quaternion motorTarget;
    private float maxMotorImpulse;
    /// <summary>
    /// Frames for this body (A) and the connected body (B). They stay identity until RefreshAxes
    /// runs while attached.
    /// </summary>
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
    /// When true, every RefreshAxes overwrites ConnectedAxis and ConnectedAnchor with values
    /// derived from Axis and Anchor, so anything assigned to them is replaced. The editor ties
    /// those two properties to this toggle (tag 1) for its false value.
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
    /// X, Y and Z are passed in that order as the first three SetLimit arguments. They are stored
    /// in radians and shown in degrees.
    /// </summary>
    [RenderProperty(ConverterType = typeof(Vector3RadianToDegreeConverter))]
    public Vector3 ConeTwistSettings
    {
        get => this.limits;
        set
        {
            this.limits = value;
            this.RefreshLimits();
        }
    }

    public bool AngularOnly
    {
        get => this.angularOnly;
        set
        {
            this.angularOnly = value;
            if (this.joint != null)
            {
                this.joint.AngularOnly = value;
            }
        }
    }

    public float Damping
    {
        get => this.damping;
        set
        {
            this.damping = value;
            if (this.joint != null)
            {
                this.joint.Damping = value;
            }
        }
    }

    public float FixThresh
    {
        get => this.fixThresh;
        set
        {
            this.fixThresh = value;
            if (this.joint != null)
            {
                this.joint.FixThresh = value;
            }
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

    [RenderProperty(Tag = 2)]
    public bool UseMotor
    {
        get => this.useMotor;
        set
        {
            this.useMotor = value;
            if (this.joint != null)
            {
                this.joint.IsMotorEnabled = value;
            }
        }
    }

    [DontRenderProperty]
    public Quaternion MotorTarget
    {
        get => this.motorTarget;
        set
        {
            this.motorTarget = value;
            if (this.joint != null)
            {
                this.joint.MotorTarget = value;
            }
        }
    }

    /// <summary>
    /// Euler view of MotorTarget for the editor. The setter treats Y as yaw, X as pitch and Z as
    /// roll, and assigns through MotorTarget so a live joint also receives it. The getter converts
    /// back with Quaternion.ToEuler.
    /// </summary>
    [IgnoreEvergine]
    [RenderProperty(AttachToTag = 2, AttachToValue = true, ConverterType = typeof(Vector3RadianToDegreeConverter))]
    public Vector3 MotorTargetRotation
    {
        get => Quaternion.ToEuler(this.motorTarget);
        set => this.MotorTarget = Quaternion.CreateFromYawPitchRoll(value.Y, value.X, value.Z);
    }

    [RenderProperty(AttachToTag = 2, AttachToValue = true)]
    public float MaxMotorImpulse
    {
        get => this.maxMotorImpulse;
        set
        {
            this.maxMotorImpulse = value;
            if (this.joint != null)
            {
                this.joint.MaxMotorImpulse = value;
            }
        }
    }

    public ConeTwistJoint3D()
    {
        this.frameA = Matrix4x4.Identity;
        this.frameB = Matrix4x4.Identity;
        this.AutoConfigureConnected = true;
        this.axis = Vector3.UnitX;
        this.connectedAxis = Vector3.UnitX;
        this.limitSoftness = 1f;
        this.limitBiasFactor = 0.3f;
        this.limitRelaxationFactor = 1f;
        // 2π/8 = π/4 ≈ 0.785 rad (45°) for X and Y. Z is a full turn, 2π (360°).
        this.limits = new Vector3(MathF.PI * 2f / 8f, MathF.PI * 2f / 8f, MathF.PI * 2f);
        this.angularOnly = false;
        this.damping = 0.01f;
        this.fixThresh = 0.05f;
    }

    protected override void InitJoint()
    {
        // The self-assignments below route each stored value through its setter, and each setter
        // null-checks the joint. RefreshAxes runs before RefreshLimits.
        base.InitJoint();
        this.RefreshAxes();
        this.RefreshLimits();
        this.FixThresh = this.fixThresh;
        this.AngularOnly = this.angularOnly;
        this.Damping = this.damping;
        this.UseMotor = this.useMotor;
        this.MotorTarget = this.motorTarget;
        this.MaxMotorImpulse = this.maxMotorImpulse;
    }

    /// <summary>
    /// Auto-configured connected values depend on both poses, so a change of either body rebuilds
    /// both frames.
    /// </summary>
    protected override void BodyAChanged()
    {
        this.RefreshAxes();
    }

    protected override void BodyBChanged()
    {
        this.RefreshAxes();
    }

    protected override bool FillJointDef(ConeTwistJointDef3D jointDef)
    {
        // The frames are whatever the last RefreshAxes produced. They are identity if it never ran
        // while attached.
        var result = base.FillJointDef(jointDef);
        jointDef.AFrame = this.frameA;
        jointDef.BFrame = this.frameB;
        return result;
    }

    private void RefreshAxes()
    {
        // Axes need the entity's transform, so nothing is computed while detached. The setters
        // still keep their values for InitJoint to apply later.
        if (!this.IsAttached)
        {
            return;
        }

        this.GetFrameX(ref this.axis, ref this.anchor, out this.frameA);

        // Without a connected body that has a transform, frameB keeps its previous value.
        if (this.connectedBody != null && this.connectedBody.Transform3D != null)
        {
            if (this.AutoConfigureConnected)
            {
                // worldToConnected combines this body's world pose with the inverse of the
                // connected pose, using position and orientation only. Example: this body at
                // (0,0,0) and the connected body at (2,0,0), both unrotated, turn anchor (1,0,0)
                // into connectedAnchor (-1,0,0).
                var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                connectedWorldMatrixInv.Invert();
                Matrix4x4 worldToConnected = worldMatrix * connectedWorldMatrixInv;
                this.connectedAnchor = Vector3.Transform(this.anchor, worldToConnected);
                // TransformNormal ignores translation, so the axis is only rotated.
                this.connectedAxis = Vector3.TransformNormal(this.axis, worldToConnected);
            }

            this.GetFrameX(ref this.connectedAxis, ref this.connectedAnchor, out this.frameB);
        }

        // While the joint is null, the frames still reach the definition through FillJointDef.
        this.joint?.SetFrames(this.frameA, this.frameB);
    }

    private void RefreshLimits()
    {
        // All six limit values are always sent together, so changing any one of them resends the
        // whole set.
        this.joint?.SetLimit(this.limits.X, this.limits.Y, this.limits.Z, this.limitSoftness, this.limitBiasFactor, this.limitRelaxationFactor);
    }
}
