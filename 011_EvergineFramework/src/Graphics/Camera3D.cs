using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Camera class. Represent camera entity to be attached into a scene.
    /// The transform of this entity will be use to generate and update the view matrix.
    /// Projection matrix will be updated depending on current ViewPort applied in the rendering operation. If ViewPort is null (default) the projection matrix will use the graphics context dimensions.
    /// </summary>    
    public class Camera3D : Camera
    {        
        /// <inheritdoc />
        [RenderPropertyAsFInput(float.Epsilon, float.MaxValue, DefaultValue = 0.1f)]
        public override float NearPlane
        {
            get => base.NearPlane;
            set
            {
                // The base setter stores the value first, so the check below compares against the
                // new near plane.
                base.NearPlane = value;
                // Keeps far strictly beyond near; a near plane set at or past the far plane pushes
                // the far plane to near + 0.1, e.g. near 1500 with far 1000 gives far 1500.1.
                if (this.farPlane <= this.nearPlane)
                {
                    this.farPlane = this.nearPlane + 0.1f;
                }

                // Near and far feed the projection, so the projection and both view-projection
                // products are marked for rebuild.
                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
                this.unjitteredDirtyViewProjection = true;
            }
        }

        /// <inheritdoc />
        [DontRenderProperty]
        public override FrameBuffer FrameBuffer
        {
            get => base.FrameBuffer;
            set
            {
                // Set the base first so the rebuilt projection reads the new target size.
                base.FrameBuffer = value;
                // Only the projection is flagged here; the view-projection products are flagged
                // when the dimensions are refreshed.
                this.dirtyProjection = true;
            }
        }

        /// <inheritdoc />
        [RenderPropertyAsFInput(2f, float.MaxValue, DefaultValue = 1000f)]
        public override float FarPlane
        {
            get => base.FarPlane;
            set
            {
                base.FarPlane = value;
                // Mirror of the near plane rule: a far plane at or below near pulls near to far -
                // 0.1, e.g. far 0.05 with near 0.1 gives near -0.05.
                if (this.farPlane <= this.nearPlane)
                {
                    this.nearPlane = this.farPlane - 0.1f;
                }

                this.dirtyProjection = true;
                this.dirtyViewProjection = true;
                this.unjitteredDirtyViewProjection = true;
            }
        }

        /// <summary>
        /// Gets or sets Aspect ratio.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float AspectRatio
        {
            get => this.aspectRatio;
            set
            {
                // The value is used as given until RefreshDimensions recomputes it from the render
                // target.
                this.aspectRatio = value;
                this.dirtyProjection = true;
            }
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            base.OnAttached();

            // Intialize dimensions of 3D
            if (this.aspectRatio == -1)
            {
                this.RefreshAspectRatio();
            }

            this.dirtyProjection = true;
            // Starts as the identity frustum and stays so until the view-projection is rebuilt.
            this.boundingFrustum = new BoundingFrustum(Matrix4x4.Identity);

            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera3D" /> class.
        /// </summary>
        public Camera3D()
        {
            // Setting basic values
            this.width = 0;
            this.height = 0;
            // A quarter of pi radians, that is a 45 degree field of view.
            this.fieldOfView = 0.7853982f;
            this.orthographicSize = 5f;
            this.nearPlane = 0.1f;
            this.farPlane = 1000f;

            // Setting flags to update computed values
            this.dirtyPosition = true;
            this.dirtyProjection = true;

            // The viewportFactor of the camera will be the 100%
            this.viewportFactor = Vector2.One;

            // Setting values for physical camera
            this.focalLength = 50f;
            // Sensor size in millimetres matching a 36 x 24 full-frame sensor, used with the 50 mm
            // focal length.
            this.sensorSize = new Vector2(36f, 24f);
            this.FocalDistance = 1f;
        }

        /// <summary>
        /// Refresh dimensions height and width
        /// </summary>
        protected override void RefreshDimensions()
        {
            // Without a render target there is no size to derive, so the previous dimensions and
            // flags stay as they are.
            if (this.TargetFrameBuffer == null)
            {
                return;
            }

            this.dirtyProjection = true;

            // The viewport is stored in fractions of the target, e.g. a 1920 wide target with
            // viewport width 0.5 gives 960 pixels.
            this.viewportWidth = this.width = this.TargetFrameBuffer.Width * this.viewport.Width;
            this.viewportHeight = this.height = this.TargetFrameBuffer.Height * this.viewport.Height;

            if (this.TargetFrameBuffer != null)
            {
                // Screen viewport in pixels: fractional X and Y become the pixel origin, e.g.
                // viewport X 0.5 on a 1920 wide target starts at 960.
                this.ScreenViewport = new Viewport(
                    this.viewport.X * this.TargetFrameBuffer.Width,
                    this.viewport.Y * this.TargetFrameBuffer.Height,
                    this.TargetFrameBuffer.Width * this.viewport.Width,
                    this.TargetFrameBuffer.Height * this.viewport.Height);
            }

            // The aspect ratio is refreshed after width and height so it uses the new size.
            this.RefreshAspectRatio();

            // A size change affects every derived matrix, so all are marked for rebuild.
            this.dirtyView =
                this.dirtyProjection =
                this.dirtyViewProjection =
                this.unjitteredDirtyViewProjection = true;
        }

        /// <inheritdoc />
        protected override void RefreshView()
        {
            Matrix4x4 worldTransform = this.Transform.WorldTransform;
            // The view matrix is the inverse of the entity world transform; the uninverted world
            // transform is kept as the view inverse.
            Matrix4x4.Invert(ref worldTransform, out this.view);
            this.viewInverse = worldTransform;
        }

        /// <inheritdoc />
        protected override void RefreshProjection()
        {
            // Decides whether the field of view or orthographic size measures the vertical or the
            // horizontal extent.
            bool isVerticalFOV = this.fieldOfViewAxis == FieldOfViewAxis.Vertical;

            if (this.projectionType == CameraProjectionType.Orthographic)
            {
                // Orthogonal projection doesn't take project type into account
                float fFOVWidth, fFOVHeight;

                if (isVerticalFOV)
                {
                    // The value stored in orthographicSize defines the vertical FOV, we must compute the relative horizontal width
                    fFOVHeight = this.orthographicSize;
                    // e.g. size 5 with aspect 16/9 gives a width of about 8.89.
                    fFOVWidth = fFOVHeight * this.aspectRatio;
                }
                else
                {
                    // The value stored in orthographicSize defines the horizontal FOV, we must compute the relative vertical height
                    fFOVWidth = this.orthographicSize;
                    // e.g. size 5 with aspect 2 gives a height of 2.5.
                    fFOVHeight = fFOVWidth / this.aspectRatio;
                }

                // The plain projection ignores reverse Z; only the render projection applies it.
                this.projection = Matrix4x4.CreateOrthographic(fFOVWidth, fFOVHeight, this.nearPlane, this.farPlane, this.IsClipDepthZeroToOne);
                this.renderProjection = Matrix4x4.CreateOrthographic(fFOVWidth, fFOVHeight, this.nearPlane, this.farPlane, this.IsClipDepthZeroToOne, this.reverseZBuffer);
            }
            else
            {
                // The plain projection always uses 0-to-1 clip depth and no reverse Z, so its
                // results do not depend on the device settings, unlike the render projection.
                this.projection = Matrix4x4.CreatePerspectiveFieldOfView(
                    this.fieldOfView,
                    this.aspectRatio,
                    this.nearPlane,
                    this.farPlane,
                    isVerticalFOV,
                    true);

                this.renderProjection = Matrix4x4.CreatePerspectiveFieldOfView(
                    this.fieldOfView,
                    this.aspectRatio,
                    this.nearPlane,
                    this.farPlane,
                    isVerticalFOV,
                    this.IsClipDepthZeroToOne,
                    this.reverseZBuffer);
            }

            // The inverse is taken from the plain projection, before any Y flip or jitter.
            Matrix4x4.Invert(ref this.projection, out this.projectionInverse);

            if (this.FlipYProjection)
            {
                // Negating M22 mirrors clip-space Y for backends whose Y axis points the other
                // way; only the render projection is flipped.
                this.renderProjection.M22 *= -1f;
            }

            // Jitter
            this.unjitteredProjection = this.renderProjection;
            this.UpdateJittering(ref this.renderProjection);

            // Inverted last so the inverse includes the Y flip and the jitter.
            this.renderProjectionInverse = Matrix4x4.Invert(this.renderProjection);
        }
    }
}
