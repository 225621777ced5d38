/*
 * Configures a gear joint between this body and a connected body through one axis per body and a
 * ratio, sending raw axes rather than frames. RefreshAxes runs on axis changes, in InitJoint and
 * on body changes. It optionally rotates Axis into the connected body's orientation to get
 * ConnectedAxis, then writes both axes to the joint if it exists. Ratio is forwarded the same way
 * and replayed in InitJoint.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D;

public class GearJoint3D : Joint3D<IGearJoint3D, GearJointDef3D>
{
    private Vector3 axis;
    private Vector3 connectedAxis;
    private float ratio;

    public Vector3 Axis
    {
        get => this.axis;
        set
        {
            this.axis = value;
            this.RefreshAxes();
        }
    }

    /// <summary>
    /// When true, ConnectedAxis is recomputed from Axis on every refresh, and any value set on it
    /// is replaced.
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

    public float Ratio
    {
        get => this.ratio;
        set
        {
            this.ratio = value;
            if (this.joint != null)
            {
                this.joint.Ratio = this.ratio;
            }
        }
    }

    public GearJoint3D()
    {
        this.AutoConfigureConnected = true;
        this.axis = Vector3.UnitY;
        this.connectedAxis = Vector3.UnitY;
        this.ratio = 1;
    }

    protected override void InitJoint()
    {
        base.InitJoint();
        this.RefreshAxes();
        this.Ratio = this.ratio;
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
    /// Only the axes go into the definition. Ratio reaches the joint through the Ratio assignment
    /// in InitJoint.
    /// </summary>
    protected override bool FillJointDef(GearJointDef3D jointDef)
    {
        var result = base.FillJointDef(jointDef);
        jointDef.AxisInA = this.axis;
        jointDef.AxisInB = this.connectedAxis;
        return result;
    }

    private void RefreshAxes()
    {
        if (!this.IsAttached)
        {
            return;
        }

        // There is no anchor, so auto-configuration needs only the two orientations.
        if (this.connectedBody != null && this.connectedBody.Transform3D != null && this.AutoConfigureConnected)
        {
            // Axes are directions, so only rotation is applied. Both orientations combine into one
            // quaternion that Vector3.Transform applies to Axis. With both bodies unrotated, UnitY
            // stays UnitY.
            var worldOrientation = this.transform3D.Orientation;
            var connectedWorldOrientationInv = Quaternion.Inverse(this.connectedBody.Transform3D.Orientation);
            Quaternion worldToConnected = connectedWorldOrientationInv * worldOrientation;
            this.connectedAxis = Vector3.Transform(this.axis, worldToConnected);
        }

        if (this.joint != null)
        {
            this.joint.AxisInA = this.axis;
            this.joint.AxisInB = this.connectedAxis;
        }
    }
}
