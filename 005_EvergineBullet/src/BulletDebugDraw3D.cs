/*
 * Bullet's debug-draw callbacks are forwarded to an Evergine ISimulationDebugDraw3D
 * implementation. Positions and radii coming from the physics world are divided by the manager's
 * PhysicWorldResolution to get back to scene units, and Bullet's Vector3 colours are converted to
 * Color before forwarding. When ImplementationInstance is null every forwarding call does nothing,
 * and IsActive reports false. The colour properties read and edit a private DefaultColors value
 * and hand it to the base class after each edit.
 */
using BulletSharp;
using Evergine.Common.Graphics;
using Evergine.Framework.Physics3D;

namespace Evergine.Bullet
{
    public class BulletDebugDraw3D : EvergineDebugDraw
    {
        /// <summary>
        /// Owning manager whose PhysicWorldResolution divides every drawn position and radius; the
        /// draw callbacks use it without a null check, so it must be set before Bullet draws.
        /// </summary>
        internal BulletPhysicManager3D Simulation3D;
        /// <summary>
        /// Scratch colour reused by DrawLine and DrawSphere so a ref can be passed to the
        /// implementation without a new local on each call.
        /// </summary>
        private Evergine.Common.Graphics.Color auxColor;

        public BulletDebugDraw3D()
        {
        }

        /// <summary>
        /// Each colour property reads its slot in the private DefaultColors and writes through
        /// RefreshColor, so the base class sees the new value.
        /// </summary>
        public Evergine.Common.Graphics.Color ActiveObject
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.ActiveObject);
            set => this.RefreshColor(value, ref this.defaultColors.ActiveObject);
        }

        public Evergine.Common.Graphics.Color DeactivatedObject
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.DeactivatedObject);
            set => this.RefreshColor(value, ref this.defaultColors.DeactivatedObject);
        }
        public Evergine.Common.Graphics.Color WantsDeactivationObject
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.WantsDeactivationObject);
            set => this.RefreshColor(value, ref this.defaultColors.WantsDeactivationObject);
        }
        public Evergine.Common.Graphics.Color DisabledDeactivationObject
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.DisabledDeactivationObject);
            set => this.RefreshColor(value, ref this.defaultColors.DisabledDeactivationObject);
        }
        public Evergine.Common.Graphics.Color DisabledSimulationObject
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.DisabledSimulationObject);
            set => this.RefreshColor(value, ref this.defaultColors.DisabledSimulationObject);
        }
        public Evergine.Common.Graphics.Color Aabb
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.Aabb);
            set => this.RefreshColor(value, ref this.defaultColors.Aabb);
        }
        public Evergine.Common.Graphics.Color ContactPoint
        {
            get => Evergine.Common.Graphics.Color.FromVector3(ref this.defaultColors.ContactPoint);
            set => this.RefreshColor(value, ref this.defaultColors.ContactPoint);
        }

        public bool IsActive => this.ImplementationInstance != null;

        /// <summary>
        /// Receiver of every forwarded call; leaving it null disables drawing without any other
        /// change.
        /// </summary>
        public ISimulationDebugDraw3D ImplementationInstance;

        public override void Draw3DText(ref Mathematics.Vector3 location, string textString)
        {
            // location is a ref parameter, so the caller's vector is rescaled too; with a
            // resolution of 10, a physics point (20, 0, 0) is drawn at (2, 0, 0).
            location = location / this.Simulation3D.PhysicWorldResolution;
            this.ImplementationInstance?.Draw3dText(ref location, textString);
        }

        public override void DrawLine(ref Mathematics.Vector3 from, ref Mathematics.Vector3 to, ref Mathematics.Vector3 color)
        {
            this.auxColor = Evergine.Common.Graphics.Color.FromVector3(ref color);
            Mathematics.Vector3 start = from / this.Simulation3D.PhysicWorldResolution;
            Mathematics.Vector3 end = to / this.Simulation3D.PhysicWorldResolution;
            this.ImplementationInstance?.DrawLine(ref start, ref end, ref this.auxColor);
        }

        public override void ReportErrorWarning(string warningString)
        {
            this.ImplementationInstance?.ReportErrorWarning(warningString);
        }

        public override void DrawSphere(float radius, ref Mathematics.Matrix4x4 transform, ref Mathematics.Vector3 color)
        {
            this.auxColor = Evergine.Common.Graphics.Color.FromVector3(ref color);
            // The sphere is drawn as three circles of the rescaled radius; transform is a ref
            // parameter, so the caller's matrix gets the rescaled translation.
            transform.Translation /= this.Simulation3D.PhysicWorldResolution;
            radius /= this.Simulation3D.PhysicWorldResolution;
            this.ImplementationInstance?.DrawCircle(radius, ref transform, ref this.auxColor);

            // Second circle, with the same centre and radius, is turned a quarter turn about the Y
            // axis relative to the first.
            Mathematics.Matrix4x4 rotatedTransform = Mathematics.Matrix4x4.CreateFromAxisAngle(Mathematics.Vector3.UnitY, Mathematics.MathHelper.PiOver2) * transform;
            this.ImplementationInstance?.DrawCircle(radius, ref rotatedTransform, ref this.auxColor);

            // Third circle is turned a quarter turn about the X axis, giving three mutually
            // perpendicular outlines.
            rotatedTransform = Mathematics.Matrix4x4.CreateFromAxisAngle(Mathematics.Vector3.UnitX, Mathematics.MathHelper.PiOver2) * transform;
            this.ImplementationInstance?.DrawCircle(radius, ref rotatedTransform, ref this.auxColor);
        }

        /// <summary>
        /// Writes into one slot of the private DefaultColors, then reassigns the whole value to
        /// base.DefaultColors; that reassignment is what makes the edit visible to the base class.
        /// </summary>
        private void RefreshColor(Evergine.Common.Graphics.Color value, ref Mathematics.Vector3 color)
        {
            color = value.ToVector3();
            base.DefaultColors = this.defaultColors;
        }

        /// <summary>
        /// Starts from DefaultColors.Default; the base class receives this copy only after the
        /// first colour setter runs.
        /// </summary>
        private DefaultColors defaultColors = DefaultColors.Default;
    }
}
