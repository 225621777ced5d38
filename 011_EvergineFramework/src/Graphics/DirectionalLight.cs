/*
 * Provides an infinitely distant light whose shadows use four cascades. For culling, Intersects
 * always returns true and the bounding box collapses to the origin, so no frustum or box test ever
 * excludes this light. ActiveCascade is called with a cascade index and the viewing camera. It
 * splits the camera's depth range into four slices, fits an orthographic box around the chosen
 * slice, and overwrites the view, projection and frustum fields inherited from Light, so only the
 * most recently activated cascade is held at a time. It reads graphicsContextCapabilities, which
 * Light resolves in OnAttached, so it must run after the light is attached.
 */
using System;
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    public class DirectionalLight : Light
    {
        /// <summary>
        /// One entry per cascade, written by ActiveCascade at the activated index with the depth
        /// extent of that cascade's orthographic box (twice the rounded bounding radius).
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public float[] SplitDistance;

        /// <summary>
        /// Reused by every ActiveCascade call: first filled with split positions as fractions of
        /// the camera's near-to-far range, then rescaled at the end of the call to distances scaled
        /// by the far plane.
        /// </summary>
        internal float[] CascadeSplits;

        public override LightType LightType => LightType.DirectionalLight;

        /// <summary>
        /// Fixed at four; both arrays are allocated with four entries and the final rescaling in
        /// ActiveCascade is written out for exactly four indices.
        /// </summary>
        public override int CascadeCount => 4;

        /// <summary>
        /// Uses tag 3 so the shadow properties below attach to this toggle rather than to the base
        /// class group, which uses tag 1.
        /// </summary>
        [RenderProperty(Tag = 3, CustomPropertyName = "Shadow enabled")]
        public override bool IsShadowEnabled { get => base.IsShadowEnabled; set => base.IsShadowEnabled = value; }

        [RenderProperty(AttachToValue = true, AttachToTag = 3, CustomPropertyName = "Debug Mode")]
        public bool DebugMode { get; set; }

        [RenderProperty(AttachToValue = true, AttachToTag = 3)]
        public override float ShadowBias { get => base.ShadowBias; set => base.ShadowBias = value; }

        [RenderProperty(AttachToValue = true, AttachToTag = 3)]
        public float ShadowDistance { get; set; }

        [RenderProperty(AttachToValue = true, AttachToTag = 3)]
        public float GammaDistribution { get; set; }

        /// <summary>
        /// Zero while detached because there is no Transform to read; otherwise the normalized
        /// forward vector.
        /// </summary>
        [DontRenderProperty]
        public Vector3 Direction => this.IsAttached ? Vector3.Normalize(this.Transform.Forward) : Vector3.Zero;

        public DirectionalLight()
            : base()
        {
            this.SplitDistance = new float[4];
            // Written to the field directly, replacing the 0.004 set by the Light constructor.
            this.shadowBias = 0.005f;
            this.ShadowDistance = 80;
            this.DebugMode = false;
            this.CascadeSplits = new float[4];
            // Blend weight used in ActiveCascade between uniform spacing (0) and logarithmic
            // spacing (1).
            this.GammaDistribution = 0.8f;
        }

        public override bool Intersects(ref BoundingFrustum frustum)
        {
            // A directional light reaches the whole scene, so every intersection test passes.
            return true;
        }

        public override bool Intersects(ref BoundingBox frustum)
        {
            return true;
        }

        public override void ComputeBoundingBox(out BoundingBox boundingBox)
        {
            // An out parameter must have all fields assigned, so every component is zeroed.
            boundingBox.Max.X = 0;
            boundingBox.Max.Y = 0;
            boundingBox.Max.Z = 0;
            boundingBox.Min.X = 0;
            boundingBox.Min.Y = 0;
            boundingBox.Min.Z = 0;
        }

        internal unsafe void ActiveCascade(int cascadeIdx, Camera camera)
        {
            var reverseZBuffer = Application.Current.Container.Resolve<GraphicsContext>().ReverseZBuffer;

            // Records the active cascade so later drawing knows which slice these matrices
            // describe.
            this.LightDrawContext.CurrentCascadeIndex = cascadeIdx;

            // clipMin and clipMax are fractions of the near-to-far range; for example, with far
            // 1000, ShadowDistance 80 and AutoDepthBounds off, clipMax = min(1, 80/1000) = 0.08.
            float clipMin = camera.AutoDepthBounds ? camera.Bounds.Min : 0;
            float clipMax = Math.Min(
                camera.AutoDepthBounds ? camera.Bounds.Max : 1,
                this.ShadowDistance / camera.FarPlane);

            float nearPlane = camera.NearPlane;
            float farPlane = camera.FarPlane;
            float range = farPlane - nearPlane;

            // Converts the fractions to view distances; for example, near 0.1 and far 1000 give
            // range 999.9, minZ 0.1 and maxZ ≈ 80.09.
            float minZ = nearPlane + (clipMin * range);
            float maxZ = nearPlane + (clipMax * range);
            float scaleZ = maxZ - minZ;
            float ratio = maxZ / minZ;

            float splitDistance;
            for (int i = 0; i < this.CascadeCount; ++i)
            {
                // Cascade i ends at fraction (i+1)/4 of the clipped range: 0.25, 0.5, 0.75 and 1.
                float scale = (i + 1f) / (float)this.CascadeCount;

                // Worked with minZ 0.1 and maxZ 80.09 for i = 0: logSplit = 0.1·800.9^0.25 ≈ 0.532
                // and uniSplit ≈ 20.10, so a gamma of 0.8 gives ≈ 4.45, stored as (4.45−0.1)/999.9
                // ≈ 0.00435.
                float logSplit = minZ * (float)Math.Pow(ratio, scale);
                float uniSplit = minZ + (scaleZ * scale);

                splitDistance = (this.GammaDistribution * (logSplit - uniSplit)) + uniSplit;
                this.CascadeSplits[i] = (splitDistance - nearPlane) / range;
            }

            var points = stackalloc Vector3[8];
            camera.BoundingFrustum.GetCorners(points);

            // The slice starts at the previous cascade's split, or at clipMin for the first
            // cascade.
            float s = cascadeIdx == 0
                      ? clipMin // 0
                      : this.CascadeSplits[cascadeIdx - 1];

            float f = this.CascadeSplits[cascadeIdx];

            // Pairs corner i with corner i+4 as a near-to-far ray and moves both to fractions s
            // and f along it; the far point is updated first because it needs the original
            // points[i].
            for (int i = 0; i < 4; ++i)
            {
                var cornerRay = points[i + 4] - points[i];
                var nearRayPoint = cornerRay * s;
                var farRayPoint = cornerRay * f;

                points[i + 4] = points[i] + farRayPoint;
                points[i] = points[i] + nearRayPoint;
            }

            // The slice center is the average of its eight corners.
            Vector3 center = Vector3.Zero;
            for (uint i = 0; i < 8; ++i)
            {
                center += points[i];
            }

            center *= 1.0f / 8.0f;

            // Get position of the shadow camera
            var eye = center;

            // Set the up vector
            var up = camera.Transform.Up;

            // A bounding sphere instead of a tight box keeps the cascade's size the same when the
            // camera rotates.
            var radius = 0.0f;
            for (int i = 0; i < 8; ++i)
            {
                var length = (points[i] - center).Length();
                radius = Math.Max(radius, length);
            }

            // Rounds the radius up to a multiple of 1/16; for example, 10.03 becomes
            // ceil(160.48)/16 = 10.0625, which damps small frame-to-frame size changes.
            radius = (float)Math.Ceiling(radius * 16.0f) / 16.0f;

            Vector3 maxExtents = new Vector3(radius);
            Vector3 minExtents = -maxExtents;

            var extent = maxExtents - minExtents;

            // Places the eye one radius back from the center, against the light direction, so the
            // depth range 0 to extent.Z (twice the radius) encloses the whole sphere.
            eye = center + (-this.Direction * -minExtents.Z);

            bool flipProj = graphicsContextCapabilities.FlipProjectionRequired;
            bool adjustedNearPlane = this.graphicsContextCapabilities.ClipDepth == ClipDepth.ZeroToOne;
            float nearClipDistance = 0;
            float farClipDistance = extent.Z;

            // This projection always uses homogeneous depth and is the one used for viewProjection
            // and the culling frustum.
            Matrix4x4.CreateOrthographicOffCenter(
                    minExtents.X,
                    maxExtents.X,
                    minExtents.Y,
                    maxExtents.Y,
                    nearClipDistance,
                    farClipDistance,
                    homogeneousDepthProjection: true,
                    reverseZ: reverseZBuffer,
                    out this.projection);

            // Only the render projection built next receives the swapped Y bounds when the backend
            // needs a flipped projection.
            if (flipProj)
            {
                var temp = minExtents.Y;
                minExtents.Y = maxExtents.Y;
                maxExtents.Y = temp;
            }

            // The render projection follows the backend's depth convention, using a depth flag
            // taken from whether the backend's clip depth is ZeroToOne.
            Matrix4x4.CreateOrthographicOffCenter(
                    minExtents.X,
                    maxExtents.X,
                    minExtents.Y,
                    maxExtents.Y,
                    nearClipDistance,
                    farClipDistance,
                    adjustedNearPlane,
                    reverseZBuffer,
                    out this.renderProjection);

            this.renderProjectionInverse = Matrix4x4.Invert(this.renderProjection);

            SplitDistance[cascadeIdx] = extent.Z - (0 - 0);

            // Both projections share this view, which looks from eye to center with the camera's
            // up vector.
            this.view = Matrix4x4.CreateLookAt(eye, center, up);
            this.viewProjection = Matrix4x4.Multiply(this.view, this.projection);

            // The culling frustum comes from the non-render view-projection.
            this.boundingFrustum.SetMatrix(ref viewProjection);

            this.renderViewProjection = Matrix4x4.Multiply(this.view, this.renderProjection);
            this.renderViewProjectionInverse = Matrix4x4.Invert(this.renderViewProjection);

            // Turns the fractions into distances: the 0.00435 from the example becomes 0 +
            // 0.00435·1000 ≈ 4.35 when clipMin is 0.
            this.CascadeSplits[0] = clipMin + (this.CascadeSplits[0] * farPlane);
            this.CascadeSplits[1] = clipMin + (this.CascadeSplits[1] * farPlane);
            this.CascadeSplits[2] = clipMin + (this.CascadeSplits[2] * farPlane);
            this.CascadeSplits[3] = clipMin + (this.CascadeSplits[3] * farPlane);
        }
    }
}
