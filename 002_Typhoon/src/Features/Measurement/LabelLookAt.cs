using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;

namespace Typhoon.Features.Measurement
{
    /// <summary>
    /// Constrains a label's transform to face the active 3D camera each frame.
    /// </summary>
    public class LabelLookAt : Behavior
    {
        [BindComponent(isRequired: true)]
        private Transform3D transform;

        private Camera camera;

        protected override bool OnAttached()
        {
            this.camera = this.Managers.RenderManager.ActiveCamera3D;
            return base.OnAttached();
        }

        /// <summary>
        /// The label copies the camera's forward and up instead of aiming at the camera position,
        /// so all labels stay parallel to the view plane.
        /// </summary>
        protected override void Update(TimeSpan gameTime)
        {
            // Use LocalLookAt to set the local rotation directly
            this.transform.LocalLookAt(this.camera.Transform.Forward, this.camera.Transform.Up, true);
        }
    }
}
