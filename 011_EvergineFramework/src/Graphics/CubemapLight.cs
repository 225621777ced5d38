/*
 * Base for lights that cast shadows into a cube map: each of the six faces is drawn as a separate
 * cascade. ActiveCubeFace selects a face and rebuilds the light's view, projection and frustum for
 * it. The projections use a 90-degree field of view with a square aspect, so the six faces
 * together cover every direction around the light position.
 */
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Graphics
{
    public abstract class CubemapLight : VolumeLight
    {
        /// <summary>
        /// Look direction for each face index; it must stay in step with CubeFaceUpVectors, since
        /// both are read with the same index.
        /// </summary>
        private static readonly Vector3[] CubeFaceTargets =
        [
            Vector3.UnitX,
            -Vector3.UnitX,
            Vector3.UnitY,
            -Vector3.UnitY,
            Vector3.UnitZ,
            -Vector3.UnitZ
        ];

        /// <summary>
        /// Up vector for each face; the two vertical faces use Z because an up of Y would be
        /// parallel to their look direction.
        /// </summary>
        private static readonly Vector3[] CubeFaceUpVectors =
        [
            Vector3.UnitY,
            Vector3.UnitY,
            -Vector3.UnitZ,
            Vector3.UnitZ,
            Vector3.UnitY,
            Vector3.UnitY
        ];

        public abstract float LightRange { get; set; }

        /// <summary>
        /// One cascade for each cube face.
        /// </summary>
        public override int CascadeCount => 6;

        [RenderProperty(CustomPropertyName = "Debug Mode", AttachToTag = 1, AttachToValue = true)]
        public bool DebugMode { get; set; }

        [DontRenderProperty]
        public Vector3 Position => this.Transform.Position;

        private float shadowNearPlane = 0.1f;

        /// <summary>
        /// Clamped to the range 0 to ShadowFarPlane; for example, with LightRange 0.5 the far plane
        /// is 1, so setting 3 stores 1.
        /// </summary>
        public float ShadowNearPlane
        {
            get => this.shadowNearPlane;
            set => this.shadowNearPlane = Math.Max(0, Math.Min(this.ShadowFarPlane, value));
        }

        /// <summary>
        /// Never below 1, whatever the light range.
        /// </summary>
        internal float ShadowFarPlane => (float)Math.Max(1.0, this.LightRange);

        /// <summary>
        /// Must be called before drawing each face, because it overwrites the shared matrices and
        /// frustum with those for cubeFace.
        /// </summary>
        internal void ActiveCubeFace(int cubeFace)
        {
            this.LightDrawContext.CurrentCascadeIndex = cubeFace;

            var graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
            bool reverseZ = graphicsContext.ReverseZBuffer;
            bool requireFlip = this.graphicsContextCapabilities.FlipProjectionRequired;
            bool requireClipZ = this.graphicsContextCapabilities.ClipDepth == ClipDepth.NegativeOneToOne;

            // The plain projection feeds viewProjection and the culling frustum, while
            // renderProjection follows the device's clip depth range and is then flipped to 0 to
            // 1.
            this.projection = Matrix4x4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, this.shadowNearPlane, this.ShadowFarPlane, true, true, reverseZ);
            this.renderProjection = Matrix4x4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, this.shadowNearPlane, this.ShadowFarPlane, requireClipZ, reverseZ).FlipZTo01();
            this.renderProjectionInverse = Matrix4x4.Invert(this.renderProjection);
            // The Y flip is applied after the inverse has been taken, so renderProjectionInverse
            // does not include it.
            if (requireFlip)
            {
                this.renderProjection.M22 = -this.renderProjection.M22;
            }

            this.view = Matrix4x4.CreateLookAt(this.Position, this.Position + CubeFaceTargets[cubeFace], CubeFaceUpVectors[cubeFace]);

            this.viewProjection = Matrix4x4.Multiply(this.view, this.projection);
            this.viewProjectionInverse = Matrix4x4.Invert(this.viewProjection);

            this.renderViewProjection = Matrix4x4.Multiply(this.view, this.renderProjection);
            this.renderViewProjectionInverse = Matrix4x4.Invert(this.renderViewProjection);

            // Culling for this face uses the frustum of the plain projection.
            this.boundingFrustum.SetMatrix(ref this.viewProjection);
        }
    }
}
