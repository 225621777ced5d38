/*
 * Keeps a 2D camera's view and projection in step with its bound Transform2D and with the display,
 * framebuffer or virtual screen it renders to. A field of view at or below perspectiveThreshold
 * gives an orthographic projection; above it, an off-center perspective is placed by
 * vanishingPoint at a distance derived from height and field of view. OnAttached runs the
 * orientation and scale handlers once and then subscribes them, so rotation becomes upVector and
 * scale becomes zoom. RefreshDimensions sizes the camera, and RefreshView and RefreshProjection
 * rebuild matrices from the dirty flags these paths set.
 */
using System;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// A camera that uses an orthographic projection.(for 2D games).
    /// </summary>
    public class Camera2D : Camera
    {
        /// <summary>
        /// The field of view above which the camera uses a perspective projection.
        /// </summary>
        private readonly float perspectiveThreshold = MathHelper.ToRadians(0.2f);

        /// <summary>
        /// The zoom factor.
        /// </summary>
        private Vector2 zoom;

        /// <summary>
        /// The rotation angle.
        /// </summary>
        private float rotation;

        /// <summary>
        /// Determines if the refreshing process is in progress.
        /// </summary>
        private bool refreshing;

        /// <summary>
        /// The origin position for perspective projection.
        /// </summary>
        private Vector2 vanishingPoint;

        /// <summary>
        /// The distance from the object for perspective projection.
        /// </summary>
        private float distance;

        /// <summary>
        /// Anchors needs to be updated
        /// </summary>
        private bool pendingUpdateAnchor;

        /// <summary>
        /// The assigned transform.
        /// </summary>
        [BindComponent]
        private Transform2D transform2D;

        /// <summary>
        /// Get the assigned Transform2D of this camera.
        /// </summary>
        [DontRenderProperty]
        public Transform2D Transform => this.transform2D;

        /// <summary>
        /// The assigned virtual screen manager.
        /// </summary>
        [BindSceneManager(false, false)]
        private VirtualScreenManager virtualScreen;

        /// <summary>
        /// The up vector.
        /// </summary>
        protected Vector3 upVector;

        /// <summary>
        /// Gets a value if this camera uses perspective.
        /// </summary>
        public bool HasPerspective => this.fieldOfView > this.perspectiveThreshold;

        /// <summary>
        /// Gets or sets the up vector.
        /// </summary>
        /// <value>The up vector.</value>
        public Vector3 UpVector
        {
            get
            {
                return this.upVector;
            }

            set
            {
                this.upVector = value;
                // The up vector only feeds the look-at in RefreshView, so the projection stays
                // valid and only the view-based matrices are invalidated.
                this.dirtyView = true;
                this.dirtyViewProjection = true;
                this.unjitteredDirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets the vanishing point.
        /// </summary>
        /// <value>The vanishing point.</value>
        public Vector2 VanishingPoint
        {
            get
            {
                return this.vanishingPoint;
            }

            set
            {
                // The vanishing point moves the perspective eye in RefreshView and the frustum
                // bounds in RefreshProjection, so the projection is invalidated too.
                this.vanishingPoint = value;
                this.dirtyView = true;
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
                this.unjitteredDirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Determines whether the refresh of the camera dimensions is skipped.
        /// </summary>
        [DontRenderProperty]
        public bool IgnoreVirtualScreenRefresh;

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera2D"/> class.
        /// </summary>
        public Camera2D()
        {
            // Zero width and height are filled in by RefreshDimensions from the render target.
            this.width = 0; // autosize
            this.height = 0; // autosize
            // Zero is below perspectiveThreshold, so a new camera is orthographic until
            // fieldOfView is raised.
            this.fieldOfView = 0;
            // In orthographic mode this is a symmetric depth range; in perspective mode both
            // planes are offsets added to the computed distance.
            this.nearPlane = -1000;
            this.farPlane = 1000;
            this.zoom = Vector2.One;
            this.rotation = 0;
            this.upVector = new Vector3(0, 1, 0);
            this.vanishingPoint = Vector2.Center;
        }

        /// <summary>
        /// Attach all RenderManager's handlers
        /// </summary>
        /// <returns>OnAttached result</returns>
        protected override bool OnAttached()
        {
            base.OnAttached();

            // An aspect ratio of -1 is treated as not yet computed.
            if (this.aspectRatio == -1f)
            {
                this.RefreshAspectRatio();
            }

            this.boundingFrustum = new BoundingFrustum(Matrix4x4.Identity);

            this.RefreshDimensions();
            // Running both handlers before subscribing makes rotation, upVector and zoom match the
            // transform even if it never raises a change event.
            this.OnOrientationChanged(this, null);
            this.OnScaleChanged(this, null);
            this.Transform.OrientationChanged += this.OnOrientationChanged;
            this.Transform.ScaleChanged += this.OnScaleChanged;
            // The virtual screen manager is bound optionally and may be null, so the subscription
            // is guarded here and in OnDetach.
            if (this.virtualScreen != null)
            {
                this.virtualScreen.OnRefresh += this.OnVirtualScreenRefresh;
            }

            return true;
        }

        /// <summary>
        /// Detach all RenderManager's handlers.
        /// </summary>
        protected override void OnDetach()
        {
            base.OnDetach();
            // Unsubscribes exactly what OnAttached subscribed.
            this.Transform.OrientationChanged -= this.OnOrientationChanged;
            this.Transform.ScaleChanged -= this.OnScaleChanged;
            if (this.virtualScreen != null)
            {
                this.virtualScreen.OnRefresh -= this.OnVirtualScreenRefresh;
            }
        }

        private void OnVirtualScreenRefresh(object sender, VirtualScreenManager e)
        {
            this.RefreshDimensions();
        }

        /// <summary>
        /// Inner function that center the screen.
        /// </summary>
        private void InternalCenterScreen()
        {
            // Dimensions are refreshed first because the fallback origin below reads width and
            // height.
            this.RefreshDimensions();

            Vector3 originPosition;
            if (this.virtualScreen != null)
            {
                // Centers on the virtual resolution, e.g. 1280x720 gives (640, 360, -10).
                originPosition.X = this.virtualScreen.VirtualWidth * 0.5f;
                originPosition.Y = this.virtualScreen.VirtualHeight * 0.5f;
                originPosition.Z = -10.0f;
            }
            else
            {
                originPosition = new Vector3(this.width * 0.5f, this.height * 0.5f, -10.0f);
            }

            ((this.Transform as Transform3D) ?? (Transform3D)this.Owner.FindComponent<Transform2D>()).Position = this.cachedPosition = originPosition;
        }

        /// <inheritdoc/>
        public override DrawableType DrawablesToRender => DrawableType.Drawable2D;

        /// <summary>
        /// Handles the transform partial orientation changes.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event arguments.</param>
        private void OnOrientationChanged(object sender, EventArgs e)
        {
            // Rotation is negated and the up vector is (sin r, cos r): 0 gives (0, 1), and a
            // transform rotation of π/2 gives r = -π/2 and up (-1, 0).
            this.rotation = -this.transform2D.Rotation;
            this.upVector.X = (float)Math.Sin(this.rotation);
            this.upVector.Y = (float)Math.Cos(this.rotation);
            this.dirtyView = true;
            this.dirtyViewProjection = true;
            this.unjitteredDirtyViewProjection = true;
        }

        /// <summary>
        /// Handles the transform partial scale changes
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event arguments.</param>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            // Zoom multiplies the visible area in RefreshProjection, so a scale of 2 shows twice
            // the width and height of the world; it also shifts the perspective eye, hence the
            // projection flag.
            this.zoom = this.transform2D.Scale;
            this.dirtyView = true;
            this.dirtyProjection = true;
            this.dirtyViewProjection = true;
            this.unjitteredDirtyViewProjection = true;
        }

        /// <summary>
        /// Refresh camera size
        /// </summary>
        protected override void RefreshDimensions()
        {
            // Guards against re-entry while a refresh is running; set below and cleared just
            // before UpdateAnchors.
            if (this.refreshing)
            {
                return;
            }

            if (this.IgnoreVirtualScreenRefresh)
            {
                return;
            }

            var display = this.Display;

            // With no framebuffer there must be a visible display; otherwise the previous
            // dimensions are kept.
            if (this.frameBuffer == null && (display == null || !display.IsVisible))
            {
                return;
            }

            this.refreshing = true;

            this.pendingUpdateAnchor = true;
            this.dirtyProjection = true;

            float left;
            float top;
            float right;
            float bottom;

            // With an enabled virtual screen the edges are in virtual units, while viewportWidth
            // and viewportHeight are in physical pixels.
            if (this.virtualScreen != null && this.virtualScreen.IsEnabled)
            {
                if (this.frameBuffer == null)
                {
                    left = this.virtualScreen.LeftEdge;
                    top = this.virtualScreen.TopEdge;
                    right = this.virtualScreen.RightEdge;
                    bottom = this.virtualScreen.BottomEdge;
                    this.viewportWidth = display.Width * this.viewport.Width;
                    this.viewportHeight = display.Height * this.viewport.Height;
                }
                else
                {
                    // Asks the virtual screen manager for the edges it would use at the
                    // framebuffer's size; only the four edge outputs are kept.
                    this.virtualScreen.GetVirtualScreenManagerProperties(
                        this.frameBuffer.Width,
                        this.frameBuffer.Height,
                        out _,
                        out _,
                        out _,
                        out _,
                        out left,
                        out right,
                        out top,
                        out bottom);
                }
            }
            else
            {
                // Without a virtual screen the camera works in target pixels starting at the
                // origin.
                left = 0;
                top = 0;

                if (this.frameBuffer == null)
                {
                    right = display.Width;
                    bottom = display.Height;
                }
                else
                {
                    right = this.frameBuffer.Width;
                    bottom = this.frameBuffer.Height;
                }

                // The viewport size here is the full target size, not scaled by the normalized
                // viewport rectangle.
                this.viewportWidth = right;
                this.viewportHeight = bottom;
            }

            // Camera size is the edge span times the normalized viewport fraction, e.g. edges 0 to
            // 1280 with viewport.Width 0.5 gives width 640.
            this.width = (right - left) * this.viewport.Width;
            this.height = (bottom - top) * this.viewport.Height;

            // Pixels per camera unit, e.g. a 1280-unit virtual width on a 1920-pixel display with
            // a full viewport gives 1.5.
            this.viewportFactor.X = this.viewportWidth / this.width;
            this.viewportFactor.Y = this.viewportHeight / this.height;

            this.dirtyView = this.dirtyProjection = this.dirtyViewProjection = this.unjitteredDirtyViewProjection = true;
            // ScreenViewport is the normalized viewport rectangle scaled to target pixels, e.g.
            // (0.5, 0, 0.5, 1) on 1920x1080 gives (960, 0, 960, 1080).
            if (this.frameBuffer == null)
            {
                this.ScreenViewport = new Viewport(
                    this.viewport.X * display.Width,
                    this.viewport.Y * display.Height,
                    display.Width * this.viewport.Width,
                    display.Height * this.viewport.Height);
            }
            else
            {
                this.ScreenViewport = new Viewport(
                    this.viewport.X * this.frameBuffer.Width,
                    this.viewport.Y * this.frameBuffer.Height,
                    this.frameBuffer.Width * this.viewport.Width,
                    this.frameBuffer.Height * this.viewport.Height);
            }

            this.pendingUpdateAnchor = false;
            this.refreshing = false;

            this.UpdateAnchors();
        }

        /// <summary>
        /// Refresh the anchors used by aspect ratio scaling.
        /// </summary>
        private void UpdateAnchors()
        {
            if (!this.pendingUpdateAnchor)
            {
                return;
            }
        }

        /// <summary>
        /// Recalculates the view matrix.
        /// </summary>
        protected override void RefreshView()
        {
            // Recalculate distance for possible size change in projection matrix
            if (this.dirtyView || this.dirtyProjection)
            {
                // Distance depends on height and field of view, either of which may have changed
                // when the view or projection is dirty.
                this.RefreshDistance();
            }

            if (!this.HasPerspective)
            {
                // Orthographic view: the eye sits at Z -1 looking toward +Z over the same XY, with
                // the up vector negated.
                this.view = Matrix4x4.CreateLookAt(new Vector3(this.Position.X, this.Position.Y, -1), new Vector3(this.Position.X, this.Position.Y, 0), -this.UpVector);
            }
            else
            {
                var position = this.Transform.Position;

                // Moves the eye so the vanishing point lines up with the transform position; at
                // the default center (0.5, 0.5) the offset is zero, and at X 0 the eye shifts left
                // by half the zoomed width.
                var offsetX = (position.X - (this.width * (0.5f - this.vanishingPoint.X) * this.zoom.X)) * 1;
                var offsetY = (position.Y - (this.height * (0.5f - this.vanishingPoint.Y) * this.zoom.Y)) * 1;

                this.view = Matrix4x4.CreateLookAt(new Vector3(offsetX, offsetY, -this.distance), new Vector3(offsetX, offsetY, 0), -this.upVector);
            }

            // A view rebuild always forces the projection to be rebuilt as well.
            this.dirtyProjection = true;
        }

        /// <summary>
        /// Recalculates the projection matrix.
        /// </summary>
        protected override void RefreshProjection()
        {
            if (!this.HasPerspective)
            {
                // The projection is always built with the true depth flag; renderProjection reuses
                // it when the device clips depth from zero to one, and otherwise is built with
                // false.
                Matrix4x4.CreateOrthographic(this.width * this.zoom.X, this.height * this.zoom.Y, this.nearPlane, this.farPlane, true, out this.projection);

                if (this.IsClipDepthZeroToOne)
                {
                    this.renderProjection = this.projection;
                }
                else
                {
                    Matrix4x4.CreateOrthographic(this.width * this.zoom.X, this.height * this.zoom.Y, this.nearPlane, this.farPlane, false, out this.renderProjection);
                }

                if (this.FlipYProjection)
                {
                    // Only renderProjection is flipped; projection keeps its Y direction.
                    this.renderProjection.M22 = -this.renderProjection.M22;
                }
            }
            else
            {
                // Recalculate distance for possible size change in view matrix
                if (this.dirtyView || this.dirtyProjection)
                {
                    this.RefreshDistance();
                }

                // The near plane is clamped to 0.1 because nearPlane is an offset that may be
                // negative; e.g. height 720 and fov 60° give distance ≈ 623.5, so xNear = max(0.1,
                // -376.5) = 0.1 and xFar ≈ 1623.5.
                var xNear = Math.Max(0.1f, this.distance + this.nearPlane);
                var xFar = this.distance + this.farPlane;
                // By similar triangles this shrinks the width by height rectangle seen at the Z 0
                // plane down to the near plane.
                var scale = xNear / this.distance;

                // Bounds of the frustum at the near plane, split around the vanishing point; max.Y
                // is passed as bottom and min.Y as top.
                Vector3 min = new Vector3(this.width * -this.vanishingPoint.X * scale * this.zoom.X, this.height * this.vanishingPoint.Y * scale * this.zoom.Y, xNear);
                Vector3 max = new Vector3(this.width * (1 - this.vanishingPoint.X) * scale * this.zoom.X, this.height * (-1 + this.vanishingPoint.Y) * scale * this.zoom.Y, xNear);

                Matrix4x4.CreatePerspectiveOffCenter(min.X, max.X, max.Y, min.Y, xNear, xFar, true, out this.projection);

                if (this.IsClipDepthZeroToOne)
                {
                    this.renderProjection = this.projection;
                }
                else
                {
                    Matrix4x4.CreatePerspectiveOffCenter(min.X, max.X, max.Y, min.Y, xNear, xFar, false, out this.renderProjection);
                }
            }

            // Update the anchors used by aspect ratio scaling.
            this.UpdateAnchors();
        }

        /// <summary>
        /// Convert a 2D point to screen position of camera.
        /// </summary>
        /// <param name="source">Source point.</param>
        /// <param name="result">Position in screen coordinates.</param>
        public void Unproject(ref Vector2 source, out Vector2 result)
        {
            // The point is lifted to Z 0, mapped through ScreenToWorld, and its Z is dropped.
            Vector3 input = source.ToVector3(0);
            this.ScreenToWorld(ref input, out Vector3 output);
            result = output.ToVector2();
        }

        /// <summary>
        /// Recalculates the distance.
        /// </summary>
        private void RefreshDistance()
        {
            if (this.HasPerspective)
            {
                // Chosen so the vertical extent at the Z 0 plane equals height: distance = (height
                // / 2) / tan(fov / 2).
                this.distance = (float)((this.height * 0.5f) / Math.Tan(this.fieldOfView * 0.5f));

                // The computed distance is written into the transform's Z position.
                var position = this.Transform.Transform3D.Position;
                position.Z = this.distance;
                this.Transform.Transform3D.Position = position;
            }
        }
    }
}
