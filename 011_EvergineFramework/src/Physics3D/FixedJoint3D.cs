/*
 * Configures a fixed joint between this entity's rigid body and a connected body at frames built
 * with GetFrameZ from a local axis and anchor. Each axis or anchor setter stores its value and
 * calls RefreshAxes, which does nothing while detached. When attached, RefreshAxes builds frame A,
 * then optionally derives the connected axis and anchor from both current poses, builds frame B,
 * and pushes both frames to the joint if it exists. InitJoint and body changes re-run the same
 * refresh, and FillJointDef copies the frames into the definition.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class FixedJoint3D : Joint3D<IFixedJoint3D, FixedJointDef3D>
{
    private Vector3 axis;
    private Vector3 anchor;
    private Vector3 connectedAxis;
    private Vector3 connectedAnchor;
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
    /// When true, RefreshAxes overwrites ConnectedAxis and ConnectedAnchor every time it runs. The
    /// editor ties those two properties to this toggle's false value.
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

    public FixedJoint3D()
    {
        // Frames stay identity until RefreshAxes runs while attached.
        this.frameA = Matrix4x4.Identity;
        this.frameB = Matrix4x4.Identity;
        this.AutoConfigureConnected = true;
        this.axis = Vector3.UnitX;
        this.connectedAxis = Vector3.UnitX;
    }

    protected override void InitJoint()
    {
        base.InitJoint();
        this.RefreshAxes();
    }

    protected override void BodyAChanged()
    {
        this.RefreshAxes();
    }

    protected override void BodyBChanged()
    {
        this.RefreshAxes();
    }

    protected override bool FillJointDef(FixedJointDef3D jointDef)
    {
        var result = base.FillJointDef(jointDef);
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

        this.GetFrameZ(ref this.axis, ref this.anchor, out this.frameA);

        if (this.connectedBody != null && this.connectedBody.Transform3D != null)
        {
            if (this.AutoConfigureConnected)
            {
                // Maps a point from this body's local space to the connected body's local space.
                // Example: with this body at (0,1,0) and the connected body at the origin, both
                // unrotated, anchor (0,0,0) becomes (0,1,0).
                var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                connectedWorldMatrixInv.Invert();
                Matrix4x4 worldToConnected = worldMatrix * connectedWorldMatrixInv;
                this.connectedAnchor = Vector3.Transform(this.anchor, worldToConnected);
                this.connectedAxis = Vector3.TransformNormal(this.axis, worldToConnected);
            }

            // Without a connected body, frameB keeps its previous value, which is identity by
            // default.
            this.GetFrameZ(ref this.connectedAxis, ref this.connectedAnchor, out this.frameB);
        }

        this.joint?.SetFrames(this.frameA, this.frameB);
    }
}
