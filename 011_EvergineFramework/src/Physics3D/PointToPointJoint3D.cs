/*
 * Ball-socket joint that holds together one point fixed in each body's local space. Anchors are
 * kept unscaled and multiplied componentwise by each body's scale whenever they reach the
 * definition or the live joint. RefreshAnchors reapplies them on anchor edits, joint creation and
 * scale changes. With AutoConfigureConnected, the connected anchor is derived from the owner's
 * anchor, so both points start at the same world position.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;

namespace Evergine.Framework.Physics3D
{
    /// <summary>
    /// Point to point joint/Ball socket joint. It keeps the two attached bodies in the selected points.
    /// </summary>
    public class PointToPointJoint3D : Joint3D<IPointToPointJoint3D, PointToPointJointDef3D>
    {
        private Vector3 anchor;
        private Vector3 connectedAnchor;

        public Vector3 Anchor
        {
            get { return this.anchor; }
            set
            {
                this.anchor = value;
                this.RefreshAnchors();
            }
        }

        [RenderProperty(Tag = 1)]
        public bool AutoConfigureConnected { get; set; }

        [RenderProperty(AttachToTag = 1, AttachToValue = false)]
        public Vector3 ConnectedAnchor
        {
            get { return this.connectedAnchor; }
            set
            {
                this.connectedAnchor = value;
                this.RefreshAnchors();
            }
        }

        public PointToPointJoint3D()
        {
            this.AutoConfigureConnected = true;
        }

        protected override void InitJoint()
        {
            base.InitJoint();
            this.RefreshAnchors();
        }

        protected override void BodyAChanged()
        {
            this.RefreshAnchors();
        }

        protected override void BodyBChanged()
        {
            this.RefreshAnchors();
        }

        protected override bool FillJointDef(PointToPointJointDef3D jointDef)
        {
            var result = base.FillJointDef(jointDef);
            // Scaled componentwise: anchor (1,0,0) with scale (2,2,2) gives the pivot (2,0,0).
            jointDef.PivotInA = this.anchor * this.transform3D.Scale;
            if (this.connectedBody != null)
            {
                jointDef.PivotInB = this.connectedAnchor * this.connectedBody.Transform3D.Scale;
            }

            return result;
        }

        private void RefreshAnchors()
        {
            // Before attach, the value is only stored, and InitJoint applies it once the joint
            // exists.
            if (!this.IsAttached)
            {
                return;
            }

            if (this.joint != null)
            {
                this.joint.LocalAnchorA = this.anchor * this.transform3D.Scale;
                if (this.AutoConfigureConnected)
                {
                    // Example with unit scales and equal orientations: the owner is at the origin,
                    // the connected body at (5,0,0) and the anchor is (1,0,0). The relative
                    // transform shifts points by -5, so the connected anchor becomes (-4,0,0).
                    var worldMatrix = Matrix4x4.CreateFromTR(this.transform3D.Position, this.transform3D.Orientation);
                    var connectedWorldMatrixInv = Matrix4x4.CreateFromTR(this.connectedBody.Transform3D.Position, this.connectedBody.Transform3D.Orientation);
                    connectedWorldMatrixInv.Invert();

                    Matrix4x4 localTransform = worldMatrix * connectedWorldMatrixInv;
                    // The scaled anchor is mapped here, and the result is stored before the
                    // connected body's scale, which is applied again for LocalAnchorB.
                    this.connectedAnchor = Vector3.Transform(this.anchor * this.transform3D.Scale, localTransform) / this.connectedBody.Transform3D.Scale;
                }

                if (this.connectedBody != null)
                {
                    this.joint.LocalAnchorB = this.connectedAnchor * this.connectedBody.Transform3D.Scale;
                }
            }
        }
    }
}
