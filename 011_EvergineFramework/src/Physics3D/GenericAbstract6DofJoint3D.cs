/*
 * Shared component logic for six-degree-of-freedom joints. Axes, anchors and per-axis angular and
 * linear limits are kept in fields and mirrored onto the joint of type T when it is not null.
 * RefreshAxes turns each body's local axis and anchor into a frame matrix, optionally deriving the
 * connected side from the current poses. FillJointDef writes those frames into the K definition.
 * InitJoint calls the base, then refreshes frames, angular limits and linear limits in that order,
 * while body changes refresh only the frames. K's new() constraint lets the base create
 * definitions of that type.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Attributes.Converters;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public abstract class GenericAbstract6DofJoint3D<T, K> : Joint3D<T, K>
    where T : IGeneric6DofJoint3D
    where K : GenericAbstract6DofJointDef3D<T>, new()
{
    private Vector3 axis;
    private Vector3 anchor;
    private Vector3 connectedAxis;
    private Vector3 connectedAnchor;
    /// <summary>
    /// These flags choose between the stored limits and the inverted pair (One, -One) when limits
    /// are sent to the joint. The stored limits are kept either way.
    /// </summary>
    private bool useAngularLimits;
    private bool useLinearLimits;
    /// <summary>
    /// Angular limits are in radians and shown in degrees. Linear limits are shown without
    /// conversion.
    /// </summary>
    private Vector3 lowerAngularLimit;
    private Vector3 upperAngularLimit;
    private Vector3 lowerLinearLimit;
    private Vector3 upperLinearLimit;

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
    /// Tag 2 links LowerAngularLimit and UpperAngularLimit to this toggle's true value in the
    /// editor.
    /// </summary>
    [RenderProperty(Tag = 2)]
    public bool UseAngularLimit
    {
        get => this.useAngularLimits;
        set
        {
            this.useAngularLimits = value;
            this.RefreshAngularLimits();
        }
    }

    [RenderProperty(AttachToTag = 2, AttachToValue = true, ConverterType = typeof(Vector3RadianToDegreeConverter))]
    public Vector3 LowerAngularLimit
    {
        get => this.lowerAngularLimit;
        set
        {
            this.lowerAngularLimit = value;
            this.RefreshAngularLimits();
        }
    }

    [RenderProperty(AttachToTag = 2, AttachToValue = true, ConverterType = typeof(Vector3RadianToDegreeConverter))]
    public Vector3 UpperAngularLimit
    {
        get => this.upperAngularLimit;
        set
        {
            this.upperAngularLimit = value;
            this.RefreshAngularLimits();
        }
    }

    /// <summary>
    /// Tag 3 links the two linear limit properties to this toggle's true value in the editor.
    /// </summary>
    [RenderProperty(Tag = 3)]
    public bool UseLinearLimit
    {
        get => this.useLinearLimits;
        set
        {
            this.useLinearLimits = value;
            this.RefreshLinearLimits();
        }
    }

    [RenderProperty(AttachToTag = 3, AttachToValue = true)]
    public Vector3 LowerLinearLimit
    {
        get => this.lowerLinearLimit;
        set
        {
            this.lowerLinearLimit = value;
            this.RefreshLinearLimits();
        }
    }

    [RenderProperty(AttachToTag = 3, AttachToValue = true)]
    public Vector3 UpperLinearLimit
    {
        get => this.upperLinearLimit;
        set
        {
            this.upperLinearLimit = value;
            this.RefreshLinearLimits();
        }
    }

    /// <summary>
    /// Frames stay identity until RefreshAxes runs while attached. Limits start at zero with both
    /// toggles off.
    /// </summary>
    public GenericAbstract6DofJoint3D()
    {
        this.frameA = Matrix4x4.Identity;
        this.frameB = Matrix4x4.Identity;
        this.AutoConfigureConnected = true;
        this.axis = Vector3.UnitX;
        this.connectedAxis = Vector3.UnitX;
    }

    /// <summary>
    /// Frames first, then angular and linear limits. Each refresh null-checks the joint.
    /// </summary>
    protected override void InitJoint()
    {
        base.InitJoint();
        this.RefreshAxes();
        this.RefreshAngularLimits();
        this.RefreshLinearLimits();
    }

    protected override void BodyAChanged()
    {
        this.RefreshAxes();
    }

    protected override void BodyBChanged()
    {
        this.RefreshAxes();
    }

    /// <summary>
    /// The frames come from the last RefreshAxes.
    /// </summary>
    protected override bool FillJointDef(K jointDef)
    {
        var result = base.FillJointDef(jointDef);
        jointDef.AFrame = this.frameA;
        jointDef.BFrame = this.frameB;
        return result;
    }

    private void RefreshAngularLimits()
    {
        if (this.joint != null)
        {
            if (this.useAngularLimits)
            {
                this.joint.AngularLowerLimit = this.lowerAngularLimit;
                this.joint.AngularUpperLimit = this.upperAngularLimit;
            }
            else
            {
                // With limits off, the joint gets lower 1 and upper -1 on every axis, an inverted
                // range. Setting UseAngularLimit true again resends the stored values.
                this.joint.AngularLowerLimit = Vector3.One;
                this.joint.AngularUpperLimit = -Vector3.One;
            }
        }
    }

    private void RefreshLinearLimits()
    {
        if (this.joint != null)
        {
            if (this.useLinearLimits)
            {
                this.joint.LinearLowerLimit = this.lowerLinearLimit;
                this.joint.LinearUpperLimit = this.upperLinearLimit;
            }
            else
            {
                // Same inverted (1, -1) pair per axis as the angular case.
                this.joint.LinearLowerLimit = Vector3.One;
                this.joint.LinearUpperLimit = -Vector3.One;
            }
        }
    }

    /// <summary>
    /// Nothing is computed while detached. The setters keep their values for InitJoint.
    /// </summary>
    private void RefreshAxes()
    {
        if (!this.IsAttached)
        {
            return;
        }

        this.GetFrameZ(ref this.axis, ref this.anchor, out this.frameA);

        if (this.connectedBody != null && this.connectedBody.Transform3D != null)
        {
            if (this.AutoConfigureConnected)
            {
                // Maps a point from this body's local space to the connected body's local space,
                // using only position and orientation. Example: connected body at (2,0,0), this
                // body at the origin, anchor (1,0,0) gives (-1,0,0).
                var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                connectedWorldMatrixInv.Invert();
                Matrix4x4 worldToConnected = worldMatrix * connectedWorldMatrixInv;
                this.connectedAnchor = Vector3.Transform(this.anchor, worldToConnected);
                this.connectedAxis = Vector3.TransformNormal(this.axis, worldToConnected);
            }

            // Without a connected body, frameB keeps its previous value.
            this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, out this.frameB);
        }

        this.joint?.SetFrames(this.frameA, this.frameB);
    }
}
