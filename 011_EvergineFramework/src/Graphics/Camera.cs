using System;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Base of the cameras: the view from the owner's transform, the projection, the viewport on
    /// the target frame buffer and the matrices derived from them, rebuilt when marked dirty.
    /// </summary>
    public abstract partial class Camera : Component
    {
        /// <summary>
        /// The transform of the owner.
        /// </summary>
        [BindComponent(isExactType: false)]
        public Transform3D Transform;

        /// <summary>The aspect ratio (width / height); -1 until known.</summary>
        protected float aspectRatio = -1;

        /// <summary>The near plane distance.</summary>
        protected float nearPlane;

        /// <summary>The far plane distance.</summary>
        protected float farPlane;

        /// <summary>The field of view (radians).</summary>
        protected float fieldOfView;

        /// <summary>The axis measured by the field of view.</summary>
        protected FieldOfViewAxis fieldOfViewAxis;

        /// <summary>The size of the orthographic projection.</summary>
        protected float orthographicSize;

        /// <summary>The projection type.</summary>
        protected CameraProjectionType projectionType;

        /// <summary>The focal length (mm) of the physical camera.</summary>
        protected float focalLength;

        /// <summary>The sensor size (mm) of the physical camera.</summary>
        protected Vector2 sensorSize;

        /// <summary>The frame buffer the camera renders to; null for the display's.</summary>
        protected FrameBuffer frameBuffer;

        /// <summary>The viewport, in fractions of the target.</summary>
        protected Viewport viewport = new Viewport(0, 0, 1, 1);

        /// <summary>The factor applied to the viewport size.</summary>
        protected Vector2 viewportFactor;

        /// <summary>The render width in pixels.</summary>
        protected float width;

        /// <summary>The render height in pixels.</summary>
        protected float height;

        /// <summary>The viewport width in pixels.</summary>
        protected float viewportWidth;

        /// <summary>The viewport height in pixels.</summary>
        protected float viewportHeight;

        /// <summary>Whether the render projection uses a reversed depth buffer.</summary>
        protected bool reverseZBuffer;

        /// <summary>The view matrix.</summary>
        protected Matrix4x4 view = Matrix4x4.Identity;

        /// <summary>The inverse of the view matrix.</summary>
        protected Matrix4x4 viewInverse = Matrix4x4.Identity;

        /// <summary>The plain projection.</summary>
        protected Matrix4x4 projection = Matrix4x4.Identity;

        /// <summary>The inverse of the plain projection.</summary>
        protected Matrix4x4 projectionInverse = Matrix4x4.Identity;

        /// <summary>The projection used to render (device depth range, flip and jitter).</summary>
        protected Matrix4x4 renderProjection = Matrix4x4.Identity;

        /// <summary>The inverse of the render projection.</summary>
        protected Matrix4x4 renderProjectionInverse = Matrix4x4.Identity;

        /// <summary>The render projection without jitter.</summary>
        protected Matrix4x4 unjitteredProjection = Matrix4x4.Identity;

        /// <summary>The frustum of the view projection.</summary>
        protected BoundingFrustum boundingFrustum;

        /// <summary>The cached world position.</summary>
        protected Vector3 cachedPosition;

        /// <summary>Whether the position must be read again.</summary>
        protected bool dirtyPosition;

        /// <summary>Whether the view must be rebuilt.</summary>
        protected bool dirtyView = true;

        /// <summary>Whether the projection must be rebuilt.</summary>
        protected bool dirtyProjection = true;

        /// <summary>Whether the view projection must be rebuilt.</summary>
        protected bool dirtyViewProjection = true;

        /// <summary>Whether the unjittered view projection must be rebuilt.</summary>
        protected bool unjitteredDirtyViewProjection = true;

        private Matrix4x4? customProjection;
        private float cameraOrder;
        private Color backgroundColor = Color.Black;
        private LinearColor linearBackgroundColor = new LinearColor(Color.Black);
        private float exposure = 1f;
        private float lastTargetWidth;
        private float lastTargetHeight;
        private Matrix4x4 viewProjection = Matrix4x4.Identity;
        private Matrix4x4 viewProjectionInverse = Matrix4x4.Identity;
        private Matrix4x4 renderViewProjection = Matrix4x4.Identity;
        private Matrix4x4 renderViewProjectionInverse = Matrix4x4.Identity;
        private Matrix4x4 unjitteredViewProjection = Matrix4x4.Identity;

        /// <summary>
        /// Occurs when the camera order changes.
        /// </summary>
        public event EventHandler<float> OnCameraOrderChanged;

        /// <summary>
        /// Gets or sets the order of this camera among the cameras of the scene (lower first).
        /// </summary>
        public float CameraOrder
        {
            get => this.cameraOrder;
            set
            {
                if (this.cameraOrder != value)
                {
                    this.cameraOrder = value;
                    this.OnCameraOrderChanged?.Invoke(this, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the tag of the display this camera renders to (null for the default one).
        /// </summary>
        public string DisplayTag { get; set; }

        /// <summary>
        /// Gets or sets the tag filter: when set, only render objects with this tag are drawn.
        /// </summary>
        public string TagFilter { get; set; }

        /// <summary>
        /// Gets or sets the value of the render layers not set in the layer mask.
        /// </summary>
        public bool LayerMaskDefaultValue { get; set; } = true;

        /// <summary>
        /// Gets or sets the buffers cleared before rendering.
        /// </summary>
        public ClearFlags ClearFlags { get; set; } = ClearFlags.All;

        /// <summary>
        /// Gets or sets the custom clear depth.
        /// </summary>
        public float ClearDepth { get; set; } = 1f;

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="ClearDepth"/> is used.
        /// </summary>
        public bool UseCustomClearDepth { get; set; }

        /// <summary>
        /// Gets or sets the stencil clear value.
        /// </summary>
        public byte ClearStencil { get; set; }

        /// <summary>
        /// Gets or sets the background color.
        /// </summary>
        [IgnoreEvergine]
        public Color BackgroundColor
        {
            get => this.backgroundColor;
            set
            {
                this.backgroundColor = value;
                this.linearBackgroundColor = new LinearColor(value);
            }
        }

        /// <summary>
        /// Gets or sets the background color in linear space.
        /// </summary>
        public LinearColor LinearBackgroundColor
        {
            get => this.linearBackgroundColor;
            set
            {
                this.linearBackgroundColor = value;
                this.backgroundColor = value.ToColor();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the camera renders in high dynamic range.
        /// </summary>
        public virtual bool HDREnabled { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether objects outside the frustum are culled.
        /// </summary>
        public bool FrustumCullingEnabled { get; set; } = true;

        /// <summary>
        /// Gets a value indicating whether the camera renders this frame.
        /// </summary>
        [IgnoreEvergine]
        public virtual bool CameraShouldRender => this.IsActivated;

        /// <summary>
        /// Gets or sets a value indicating whether the exposure comes from the physical
        /// parameters (aperture, shutter speed, sensitivity).
        /// </summary>
        public bool UsePhysicalParameters { get; set; }

        /// <summary>
        /// Gets or sets the aperture (f-stops).
        /// </summary>
        public float Aperture { get; set; } = 16f;

        /// <summary>
        /// Gets or sets the shutter speed (seconds).
        /// </summary>
        public float ShutterSpeed { get; set; } = 1f / 125f;

        /// <summary>
        /// Gets or sets the sensitivity (ISO).
        /// </summary>
        public float Sensitivity { get; set; } = 100f;

        /// <summary>
        /// Gets or sets the exposure compensation (EV).
        /// </summary>
        public float Compensation { get; set; }

        /// <summary>
        /// Gets the exposure value at ISO 100 of the physical parameters.
        /// </summary>
        [IgnoreEvergine]
        public float EV100 => (float)Math.Log((this.Aperture * this.Aperture) / this.ShutterSpeed * 100f / this.Sensitivity, 2);

        /// <summary>
        /// Gets or sets the exposure; with physical parameters it is computed from them.
        /// </summary>
        public float Exposure
        {
            get => this.UsePhysicalParameters ? ExposureHelpers.Exposure(this.EV100 - this.Compensation) : this.exposure;
            set => this.exposure = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the exposure adapts to the scene luminance.
        /// </summary>
        public bool AutoExposureEnabled { get; set; }

        /// <summary>
        /// Gets or sets the minimum log2 luminance measured by the auto exposure.
        /// </summary>
        public float MinLogLuminance { get; set; } = -10f;

        /// <summary>
        /// Gets or sets the log2 luminance range measured by the auto exposure.
        /// </summary>
        public float LogLuminanceRange { get; set; } = 12f;

        /// <summary>
        /// Gets or sets the adaptation time constant of the auto exposure.
        /// </summary>
        public float TAU { get; set; } = 1.1f;

        /// <summary>
        /// Gets or sets a value indicating whether the depth bounds are measured every frame.
        /// </summary>
        public bool AutoDepthBounds { get; set; }

        /// <summary>
        /// Gets or sets the depth bounds measured in the last frame.
        /// </summary>
        [IgnoreEvergine]
        public DepthBounds Bounds { get; set; } = new DepthBounds { Min = 0, Max = 1 };

        /// <summary>
        /// Gets the number of eyes (views) rendered.
        /// </summary>
        [IgnoreEvergine]
        public int EyeCount { get; protected set; } = 1;

        /// <summary>
        /// Gets the position of each eye.
        /// </summary>
        [IgnoreEvergine]
        public Vector4[] MultiviewPosition => this.stereoViews != null ? this.GetStereoPositions() : new[] { new Vector4(this.Position, 1f) };

        /// <summary>
        /// Gets the projection of each eye.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4[] MultiviewProjection => this.stereoViews != null ? this.GetStereoMatrices(StereoMatrix.Projection) : new[] { this.RenderProjection };

        /// <summary>
        /// Gets the inverse projection of each eye.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4[] MultiviewProjectionInverse => this.stereoViews != null ? this.GetStereoMatrices(StereoMatrix.ProjectionInverse) : new[] { this.RenderProjectionInverse };

        /// <summary>
        /// Gets the view of each eye.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4[] MultiviewView => this.stereoViews != null ? this.GetStereoMatrices(StereoMatrix.View) : new[] { this.View };

        /// <summary>
        /// Gets the view projection of each eye.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4[] MultiviewViewProjection => this.stereoViews != null ? this.GetStereoMatrices(StereoMatrix.ViewProjection) : new[] { this.RenderViewProjection };

        /// <summary>
        /// Gets the unjittered view projection of the previous frame.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 PreviousViewProjection { get; private set; } = Matrix4x4.Identity;

        /// <summary>
        /// Gets the jitter of the previous frame.
        /// </summary>
        [IgnoreEvergine]
        public Vector2 PreviousJitter { get; private set; }

        /// <summary>
        /// Gets or sets the near plane distance.
        /// </summary>
        public virtual float NearPlane
        {
            get => this.nearPlane;
            set
            {
                // Only a new value drops a custom projection; writing the same value back keeps it.
                if (this.nearPlane != value)
                {
                    this.MarkProjectionDirty();
                }

                this.nearPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the far plane distance.
        /// </summary>
        public virtual float FarPlane
        {
            get => this.farPlane;
            set
            {
                // Only a new value drops a custom projection; writing the same value back keeps it.
                if (this.farPlane != value)
                {
                    this.MarkProjectionDirty();
                }

                this.farPlane = value;
            }
        }

        /// <summary>
        /// Gets or sets the frame buffer the camera renders to; null renders to its display.
        /// </summary>
        [IgnoreEvergine]
        public virtual FrameBuffer FrameBuffer
        {
            get => this.frameBuffer;
            set
            {
                this.frameBuffer = value;
                this.FrameBufferUpdateCounter++;
                this.RefreshDimensions();
            }
        }

        /// <summary>
        /// Gets the frame buffer rendered to: its own, else its display's.
        /// </summary>
        [IgnoreEvergine]
        public FrameBuffer TargetFrameBuffer
        {
            get
            {
                var target = this.frameBuffer;
                if (target == null)
                {
                    this.GetDisplayFrameBuffer(ref target);
                }

                return target;
            }
        }

        /// <summary>
        /// Gets a counter that grows each time the frame buffer changes.
        /// </summary>
        [IgnoreEvergine]
        public int FrameBufferUpdateCounter { get; protected internal set; }

        /// <summary>
        /// Gets or sets the field of view (radians).
        /// </summary>
        public float FieldOfView
        {
            get => this.fieldOfView;
            set
            {
                this.fieldOfView = value;
                this.MarkProjectionDirty();
            }
        }

        /// <summary>
        /// Gets or sets the axis the field of view measures.
        /// </summary>
        public FieldOfViewAxis FieldOfViewAxis
        {
            get => this.fieldOfViewAxis;
            set
            {
                this.fieldOfViewAxis = value;
                this.MarkProjectionDirty();
            }
        }

        /// <summary>
        /// Gets or sets the projection type.
        /// </summary>
        public CameraProjectionType ProjectionType
        {
            get => this.projectionType;
            set
            {
                this.projectionType = value;
                this.MarkProjectionDirty();
            }
        }

        /// <summary>
        /// Gets or sets the orthographic size.
        /// </summary>
        public float OrthographicSize
        {
            get => this.orthographicSize;
            set
            {
                this.orthographicSize = value;
                this.MarkProjectionDirty();
            }
        }

        /// <summary>
        /// Gets or sets the focal length (mm).
        /// </summary>
        public float FocalLength
        {
            get => this.focalLength;
            set => this.focalLength = value;
        }

        /// <summary>
        /// Gets or sets the sensor size (mm).
        /// </summary>
        public Vector2 SensorSize
        {
            get => this.sensorSize;
            set => this.sensorSize = value;
        }

        /// <summary>
        /// Gets or sets the focal distance.
        /// </summary>
        public float FocalDistance { get; set; }

        /// <summary>
        /// Gets or sets the viewport, in fractions of the target.
        /// </summary>
        public Viewport Viewport
        {
            get => this.viewport;
            set
            {
                this.viewport = value;
                this.RefreshDimensions();
            }
        }

        /// <summary>
        /// Gets or sets the viewport in pixels.
        /// </summary>
        [IgnoreEvergine]
        public Viewport ScreenViewport { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the clip depth goes from 0 to 1 (else -1 to 1).
        /// </summary>
        [IgnoreEvergine]
        public bool IsClipDepthZeroToOne { get; protected set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the render projection flips Y.
        /// </summary>
        [IgnoreEvergine]
        public bool FlipYProjection { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the projection is jittered each frame.
        /// </summary>
        public bool JitteringEnabled { get; set; }

        /// <summary>
        /// Gets or sets the jitter of this frame, in clip units.
        /// </summary>
        [IgnoreEvergine]
        public Vector2 Jitter { get; set; }

        /// <summary>
        /// Gets the world position.
        /// </summary>
        [IgnoreEvergine]
        public Vector3 Position
        {
            get
            {
                if (this.dirtyPosition && this.Transform != null)
                {
                    this.cachedPosition = this.Transform.Position;
                    this.dirtyPosition = false;
                }

                return this.cachedPosition;
            }
        }

        /// <summary>
        /// Gets the view matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 View
        {
            get
            {
                this.RefreshIfDirty();
                return this.view;
            }
        }

        /// <summary>
        /// Gets the inverse of the view matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 ViewInverse
        {
            get
            {
                this.RefreshIfDirty();
                return this.viewInverse;
            }
        }

        /// <summary>
        /// Gets the projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 Projection
        {
            get
            {
                this.RefreshIfDirty();
                return this.projection;
            }
        }

        /// <summary>
        /// Gets the inverse of the projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 ProjectionInverse
        {
            get
            {
                this.RefreshIfDirty();
                return this.projectionInverse;
            }
        }

        /// <summary>
        /// Gets the render projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 RenderProjection
        {
            get
            {
                this.RefreshIfDirty();
                return this.renderProjection;
            }
        }

        /// <summary>
        /// Gets the inverse of the render projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 RenderProjectionInverse
        {
            get
            {
                this.RefreshIfDirty();
                return this.renderProjectionInverse;
            }
        }

        /// <summary>
        /// Gets the render projection without jitter.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 UnjitteredProjection
        {
            get
            {
                this.RefreshIfDirty();
                return this.unjitteredProjection;
            }
        }

        /// <summary>
        /// Gets the view projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 ViewProjection
        {
            get
            {
                this.RefreshIfDirty();
                return this.viewProjection;
            }
        }

        /// <summary>
        /// Gets the inverse of the view projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 ViewProjectionInverse
        {
            get
            {
                this.RefreshIfDirty();
                return this.viewProjectionInverse;
            }
        }

        /// <summary>
        /// Gets the render view projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 RenderViewProjection
        {
            get
            {
                this.RefreshIfDirty();
                return this.renderViewProjection;
            }
        }

        /// <summary>
        /// Gets the inverse of the render view projection matrix.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 RenderViewProjectionInverse
        {
            get
            {
                this.RefreshIfDirty();
                return this.renderViewProjectionInverse;
            }
        }

        /// <summary>
        /// Gets the view projection without jitter.
        /// </summary>
        [IgnoreEvergine]
        public Matrix4x4 UnjitteredViewProjection
        {
            get
            {
                this.RefreshIfDirty();
                return this.unjitteredViewProjection;
            }
        }

        /// <summary>
        /// Gets the frustum of the view projection.
        /// </summary>
        [IgnoreEvergine]
        public BoundingFrustum BoundingFrustum
        {
            get
            {
                this.RefreshIfDirty();
                return this.boundingFrustum;
            }
        }

        /// <summary>
        /// Gets the kind of drawables this camera renders.
        /// </summary>
        [IgnoreEvergine]
        public virtual DrawableType DrawablesToRender => DrawableType.Drawable3D;

        /// <summary>
        /// Converts a screen point (pixels from the top-left of the screen viewport, Z the depth
        /// from 0 at the near plane to 1 at the far plane) to a world position.
        /// </summary>
        /// <param name="screen">The screen point.</param>
        /// <param name="world">The world position.</param>
        public void ScreenToWorld(ref Vector3 screen, out Vector3 world)
        {
            var screenViewport = this.ScreenViewport;
            var ndc = new Vector3(
                (((screen.X - screenViewport.X) / screenViewport.Width) * 2f) - 1f,
                1f - (((screen.Y - screenViewport.Y) / screenViewport.Height) * 2f),
                screen.Z);
            world = Vector3.TransformCoordinate(ndc, this.ViewProjectionInverse);
        }

        /// <summary>
        /// Calculates the ray that goes from the near plane through a screen point.
        /// </summary>
        /// <param name="screenPosition">The screen point in pixels.</param>
        /// <param name="ray">The ray.</param>
        public void CalculateRay(ref Vector2 screenPosition, ref Ray ray)
        {
            var near = new Vector3(screenPosition.X, screenPosition.Y, 0f);
            var far = new Vector3(screenPosition.X, screenPosition.Y, 1f);
            this.ScreenToWorld(ref near, out var nearPoint);
            this.ScreenToWorld(ref far, out var farPoint);
            ray.Position = nearPoint;
            ray.Direction = Vector3.Normalize(farPoint - nearPoint);
        }

        /// <summary>
        /// Gets the depth the depth buffer is cleared to.
        /// </summary>
        /// <returns>The clear depth.</returns>
        public float GetEffectiveClearDepth()
        {
            return this.UseCustomClearDepth ? this.ClearDepth : (this.reverseZBuffer ? 0f : 1f);
        }

        /// <summary>
        /// Replaces the projection by a custom one, kept until a projection property changes.
        /// </summary>
        /// <param name="customProjection">The projection.</param>
        public void SetCustomProjection(ref Matrix4x4 customProjection)
        {
            this.customProjection = customProjection;
            this.dirtyProjection = true;
        }

        /// <summary>
        /// Replaces the projection by a custom one, kept until a projection property changes.
        /// </summary>
        /// <param name="customProjection">The projection.</param>
        public void SetCustomProjection(Matrix4x4 customProjection)
        {
            this.SetCustomProjection(ref customProjection);
        }

        /// <summary>
        /// Refreshes the render size when the target frame buffer has changed size.
        /// </summary>
        public void RefreshFrameBuffer()
        {
            var target = this.TargetFrameBuffer;
            if (target != null && (target.Width != (uint)this.lastTargetWidth || target.Height != (uint)this.lastTargetHeight))
            {
                this.lastTargetWidth = target.Width;
                this.lastTargetHeight = target.Height;
                this.FrameBufferUpdateCounter++;
                this.RefreshDimensions();
            }
        }

        /// <summary>
        /// Called before the camera renders a frame.
        /// </summary>
        public virtual void PreRender()
        {
            this.RefreshIfDirty();
        }

        /// <summary>
        /// Called after the camera has rendered a frame: keeps this frame's matrices as the
        /// previous ones.
        /// </summary>
        public virtual void PostRender()
        {
            this.PreviousViewProjection = this.UnjitteredViewProjection;
            this.PreviousJitter = this.Jitter;
        }

        /// <summary>
        /// Recomputes the aspect ratio from the render size.
        /// </summary>
        public void RefreshAspectRatio()
        {
            if (this.width > 0 && this.height > 0)
            {
                this.aspectRatio = this.width / this.height;
                this.MarkProjectionDirty();
            }
        }

        /// <summary>
        /// Adds the jitter of this frame to a projection, when jittering is enabled.
        /// </summary>
        /// <param name="projection">The projection.</param>
        public void UpdateJittering(ref Matrix4x4 projection)
        {
            if (this.JitteringEnabled)
            {
                projection.M31 += this.Jitter.X;
                projection.M32 += this.Jitter.Y;
            }
        }

        /// <summary>
        /// Rebuilds the matrices that are marked dirty.
        /// </summary>
        protected void RefreshIfDirty()
        {
            if (this.dirtyView && this.Transform != null)
            {
                this.RefreshView();
                this.dirtyView = false;
                this.dirtyViewProjection = this.unjitteredDirtyViewProjection = true;
            }

            if (this.dirtyProjection && this.customProjection.HasValue)
            {
                this.projection = this.renderProjection = this.unjitteredProjection = this.customProjection.Value;
                this.projectionInverse = this.renderProjectionInverse = Matrix4x4.Invert(this.projection);
                this.dirtyProjection = false;
                this.dirtyViewProjection = this.unjitteredDirtyViewProjection = true;
            }

            if (this.dirtyProjection)
            {
                if (this.aspectRatio <= 0)
                {
                    this.RefreshAspectRatio();
                }

                if (this.aspectRatio > 0)
                {
                    this.RefreshProjection();
                    this.dirtyProjection = false;
                    this.dirtyViewProjection = this.unjitteredDirtyViewProjection = true;
                }
            }

            if (this.dirtyViewProjection)
            {
                this.viewProjection = this.view * this.projection;
                this.viewProjectionInverse = Matrix4x4.Invert(this.viewProjection);
                this.renderViewProjection = this.view * this.renderProjection;
                this.renderViewProjectionInverse = Matrix4x4.Invert(this.renderViewProjection);
                this.boundingFrustum = new BoundingFrustum(this.viewProjection);
                this.dirtyViewProjection = false;
            }

            if (this.unjitteredDirtyViewProjection)
            {
                this.unjitteredViewProjection = this.view * this.unjitteredProjection;
                this.unjitteredDirtyViewProjection = false;
            }
        }

        /// <summary>
        /// Recomputes the render size from the target frame buffer.
        /// </summary>
        protected abstract void RefreshDimensions();

        /// <summary>
        /// Rebuilds the view matrix.
        /// </summary>
        protected abstract void RefreshView();

        /// <summary>
        /// Rebuilds the projection matrices.
        /// </summary>
        protected abstract void RefreshProjection();

        /// <summary>
        /// Called when the position of the owner changes.
        /// </summary>
        protected virtual void OnPositionChanged()
        {
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            this.Transform.TransformChanged += this.OnTransformChanged;
            this.dirtyView = this.dirtyPosition = true;
            this.RefreshDimensions();
            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            if (this.Transform != null)
            {
                this.Transform.TransformChanged -= this.OnTransformChanged;
            }

            base.OnDetached();
        }

        /// <summary>
        /// Gives the frame buffer of the display the camera renders to.
        /// </summary>
        /// <param name="frameBuffer">The frame buffer found.</param>
        partial void GetDisplayFrameBuffer(ref FrameBuffer frameBuffer);

        private void MarkProjectionDirty()
        {
            this.customProjection = null;
            this.dirtyProjection = this.dirtyViewProjection = this.unjitteredDirtyViewProjection = true;
        }

        private void OnTransformChanged(object sender, EventArgs e)
        {
            this.dirtyView = this.dirtyPosition = true;
            this.OnPositionChanged();
        }

        /// <summary>
        /// The nearest and farthest depth seen by the camera (GPU layout: two floats).
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        public struct DepthBounds
        {
            /// <summary>
            /// The minimum depth.
            /// </summary>
            public float Min;

            /// <summary>
            /// The maximum depth.
            /// </summary>
            public float Max;
        }
    }
}
