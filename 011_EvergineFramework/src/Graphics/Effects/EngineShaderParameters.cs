/*
 * Supplies the per-draw values that shader effects read: object transforms, camera and projection
 * data, light and image-based-lighting buffers, sun values and a skybox transform. Most camera and
 * view values are read live from the DrawContext given to the constructor. The derived world
 * matrices are computed lazily and cached behind dirty flags, which only the constructor and the
 * World setter raise. Values that only a CameraDrawContext carries fall back to a default matrix,
 * vector or zero for other contexts. Multiview properties return the context's arrays when it is
 * multiview, and otherwise a reused one-element array.
 */
global using Evergine.Framework.Graphics.Effects.Analyzer;
global using System;
global using System.Collections.Generic;
global using BufferUpdatePolicy = Evergine.Framework.Graphics.Effects.Analyzer.UpdatePolicy;
global using EngineFieldSemantic = Evergine.Framework.Graphics.Effects.Analyzer.ParameterInfo.ParameterSemantic;
global using ParameterSemantic = Evergine.Framework.Graphics.Effects.Analyzer.ParameterInfo.ParameterSemantic;
global using TextureSemantic = Evergine.Framework.Graphics.Effects.Analyzer.TextureInfo.TextureSemantic;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Implements IEngineShaderParameters, and one instance is bound to a single DrawContext for
    /// its whole life.
    /// </summary>
    public class EngineShaderParameters : DisposableObject, IEngineShaderParameters
    {
        private readonly EnvironmentManager environmentManager;
        /// <summary>
        /// Each dirty flag pairs with the cached matrix below it. True means the next read
        /// recomputes that matrix from the current world.
        /// </summary>
        private bool worldViewProjDirty;
        private Matrix4x4 worldViewProj;
        private bool unjitteredWorldViewProjDirty;
        private Matrix4x4 unjitteredWorldViewProj;
        private Matrix4x4 world;
        private Matrix4x4 preWorld;

        private bool worldInverseDirty;
        private Matrix4x4 worldInverse;
        private bool worldInverseTransposeDirty;
        private Matrix4x4 worldInverseTranspose;

        /// <summary>
        /// Captured once in the constructor, so it stays fixed even if the context's hash would
        /// later change.
        /// </summary>
        private readonly int drawContextID;
        /// <summary>
        /// One-element array shared by the single-view branches of several Multiview properties.
        /// Every call overwrites element 0, so an array returned earlier changes under the caller.
        /// </summary>
        private readonly Matrix4x4[] auxMatrices;
        /// <summary>
        /// Allocated on first multiview inverse read and reallocated only when the eye count
        /// changes.
        /// </summary>
        private Matrix4x4[] multiviewAuxMatrices;
        /// <summary>
        /// One-element array reused by MultiviewPosition in single-view mode, with the same
        /// overwrite rule as auxMatrices.
        /// </summary>
        private readonly Vector4[] auxVector;
        public readonly DrawContext DrawContext;

        public bool FlipYProjection;
        #region Methods

        public EngineShaderParameters(DrawContext drawContext)
        {
            this.DrawContext = drawContext;
            this.drawContextID = this.DrawContext.GetHashCode();
            // The null-conditional chain leaves this null when any link is missing. The sun
            // properties then return their fixed defaults instead of throwing.
            this.environmentManager = drawContext?.RenderManager?.Scene?.Managers?.EnvironmentManager;
            // All flags start true so that the first read of each derived matrix computes it
            // rather than returning a zero matrix.
            this.worldInverseTransposeDirty = true;
            this.worldInverseDirty = true;
            this.worldViewProjDirty = true;
            this.unjitteredWorldViewProjDirty = true;
            this.auxMatrices = new Matrix4x4[1];
            this.auxVector = new Vector4[1];
        }
        #endregion

        #region Properties
        public long FrameID => this.DrawContext.FrameCount;

        public int DrawContextID => this.drawContextID;
        public int DrawContextViewIndex => this.DrawContext.ViewIndex;

        public Matrix4x4 World
        {
            get => this.world;
            set
            {
                // Setting World marks all four world-derived caches stale. Reading View or
                // ViewProjection does not, so only this setter triggers their recomputation.
                this.world = value;
                this.worldViewProjDirty = true;
                this.unjitteredWorldViewProjDirty = true;
                this.worldInverseDirty = true;
                this.worldInverseTransposeDirty = true;
            }
        }

        /// <summary>
        /// Plain storage: no cache depends on it, and setting it does not touch any dirty flag.
        /// </summary>
        public Matrix4x4 PreWorld
        {
            get => this.preWorld;
            set => this.preWorld = value;
        }

        public Matrix4x4 WorldInverse
        {
            get
            {
                if (this.worldInverseDirty)
                {
                    // Recomputed at most once per World assignment; later reads return the cached
                    // inverse.
                    Matrix4x4.Invert(ref this.world, out this.worldInverse);
                    this.worldInverseDirty = false;
                }

                return this.worldInverse;
            }
        }

        public Matrix4x4 View => this.DrawContext.View;
        public Matrix4x4 ViewInverse => this.DrawContext.ViewInverse;
        public Matrix4x4 Projection => this.DrawContext.RenderProjection;
        /// <summary>
        /// Non-camera contexts have no jitter-free projection, so the default (all-zero) matrix is
        /// returned.
        /// </summary>
        public Matrix4x4 UnjitteredProjection => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.UnjitteredProjection : default;
        public Matrix4x4 ProjectionInverse => this.DrawContext.RenderProjectionInverse;
        public Matrix4x4 ViewProjection => this.DrawContext.RenderViewProjection;        
        public Matrix4x4 ViewProjectionInverse => this.DrawContext.RenderViewProjectionInverse;
        public Matrix4x4 UnjitteredViewProjection => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.UnjitteredViewProjection : default;
        public Matrix4x4 PreviousViewProjection => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.PreviousViewProjection : default;

        public Matrix4x4 WorldViewProjection
        {
            get
            {
                if (this.worldViewProjDirty)
                {
                    // Copied to a local because Multiply takes its operands by ref, and a property
                    // value cannot be passed by ref.
                    var view_projection = this.ViewProjection;
                    Matrix4x4.Multiply(ref this.world, ref view_projection, out this.worldViewProj);
                    this.worldViewProjDirty = false;
                }

                return this.worldViewProj;
            }
        }

        public Matrix4x4 WorldViewProjectionInverse
        {
            get
            {
                // Not cached: every read inverts the current world-view-projection again.
                return Matrix4x4.Invert(this.WorldViewProjection);
            }
        }

        public Matrix4x4 UnjitteredWorldViewProjection
        {
            get
            {
                // For non-camera contexts the cache and its flag are left untouched and a default
                // matrix is returned.
                if (this.DrawContext is CameraDrawContext cameraDrawContext)
                {
                    if (this.unjitteredWorldViewProjDirty)
                    {
                        var unjitteredViewProjection = cameraDrawContext.UnjitteredViewProjection;
                        Matrix4x4.Multiply(ref this.world, ref unjitteredViewProjection, out this.unjitteredWorldViewProj);
                        this.unjitteredWorldViewProjDirty = false;
                    }

                    return this.unjitteredWorldViewProj;
                }

                return default;
            }
        }

        public Matrix4x4 WorldInverseTranspose
        {
            get
            {
                if (this.worldInverseTransposeDirty)
                {
                    // Goes through the WorldInverse property, so a stale inverse is refreshed
                    // first and the transpose always matches the current world.
                    var worldInverse = this.WorldInverse;
                    Matrix4x4.Transpose(ref worldInverse, out this.worldInverseTranspose);
                    this.worldInverseTransposeDirty = false;
                }

                return this.worldInverseTranspose;
            }
        }

        public float Time => (float)this.DrawContext.TotalTime.TotalSeconds;

        public Vector3 CameraPosition => this.DrawContext.Position;
        public Vector2 CameraJitter => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.Jitter : default;
        public Vector2 CameraPreviousJitter => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.PreviousJitter : default;
        public float CameraFarPlane => this.DrawContext.FarPlane;
        /// <summary>
        /// Gives -1 for any clip-depth capability other than ZeroToOne. Together with ClipDepthMax,
        /// shaders then see a depth range of [-1, 1] or [0, 1].
        /// </summary>
        public float ClipDepthMin => this.DrawContext.RenderManager.GraphicsContext.Capabilities.ClipDepth != ClipDepth.ZeroToOne ? -1 : 0;
        public float ClipDepthMax => 1;
        /// <summary>
        /// A 1/0 flag for shaders that branch on reversed depth. ReverseDepthFactor gives the same
        /// choice as -1/+1 for multiplying.
        /// </summary>
        public float ReverseDepth => this.DrawContext.RenderManager.GraphicsContext.ReverseZBuffer ? 1 : 0;

        public float ReverseDepthFactor => this.DrawContext.RenderManager.GraphicsContext.ReverseZBuffer ? -1 : 1;

        public float CameraFieldOfView => this.DrawContext.FieldOfView;

        public float CameraNearPlane => this.DrawContext.NearPlane;

        public Vector3 CameraRight => this.DrawContext.Transform.Right;

        /// <summary>
        /// Up is read from the world transform matrix, while Right and Forward come from the
        /// transform's own properties.
        /// </summary>
        public Vector3 CameraUp => this.DrawContext.Transform.WorldTransform.Up;

        public Vector3 CameraForward => this.DrawContext.Transform.Forward;

        /// <summary>
        /// These lens values exist only on CameraDrawContext; other contexts get 0.
        /// </summary>
        public float CameraFocalDistance => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.FocalDistance : 0;
        public float CameraFocalLength => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.FocalLength : 0;
        public float CameraAperture => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.Aperture : 0;
        public float CameraExposure => this.DrawContext is CameraDrawContext cameraDrawContext ? cameraDrawContext.Exposure : 0;

        public int MultiviewCount => this.DrawContext.MultiviewEyeCount;

        public Matrix4x4[] MultiviewProjection
        {
            get
            {
                // In multiview mode the context's own array is returned directly, with one entry
                // per eye.
                if (this.DrawContext.IsMultiview)
                {
                    return this.DrawContext.MultiviewProjection;
                }
                else
                {
                    // Single-view mode wraps DrawContext.Projection in the shared one-element
                    // array, so shaders can index it like the multiview case.
                    this.auxMatrices[0] = this.DrawContext.Projection;
                    return this.auxMatrices;
                }
            }
        }

        public Matrix4x4[] MultiviewView
        {
            get
            {
                if (this.DrawContext.IsMultiview)
                {
                    return this.DrawContext.MultiviewView;
                }
                else
                {
                    this.auxMatrices[0] = this.DrawContext.View;
                    return this.auxMatrices;
                }
            }
        }

        public Matrix4x4[] MultiviewViewProjection
        {
            get
            {
                if (this.DrawContext.IsMultiview)
                {
                    return this.DrawContext.MultiviewViewProjection;
                }
                else
                {
                    this.auxMatrices[0] = this.DrawContext.ViewProjection;
                    return this.auxMatrices;
                }
            }
        }

        /// <summary>
        /// Both branches return view-projection inverses; the multiview ones are computed from
        /// MultiviewViewProjection into a reused array.
        /// </summary>
        public Matrix4x4[] MultiviewViewProjectionInverse
        {
            get
            {
                if (this.DrawContext.IsMultiview)
                {
                    var viewProjection = this.DrawContext.MultiviewViewProjection;
                    // Resized only when the eye count differs. For example, two eyes allocate a
                    // 2-element array once, and later reads reuse it.
                    if (this.multiviewAuxMatrices == null || this.multiviewAuxMatrices.Length != viewProjection.Length)
                    {
                        this.multiviewAuxMatrices = new Matrix4x4[viewProjection.Length];
                    }

                    for (int i = 0; i < viewProjection.Length; i++)
                    {
                        // Each eye's view-projection is inverted on every read; nothing here is
                        // cached across calls.
                        this.multiviewAuxMatrices[i] = Matrix4x4.Invert(viewProjection[i]);
                    }

                    return this.multiviewAuxMatrices;
                }
                else
                {
                    // Single view uses the inverse the context already holds instead of inverting
                    // again.
                    this.auxMatrices[0] = this.DrawContext.ViewProjectionInverse;
                    return this.auxMatrices;
                }
            }
        }

        public Vector4[] MultiviewPosition
        {
            get
            {
                if (this.DrawContext.IsMultiview)
                {
                    return this.DrawContext.MultiviewPosition;
                }
                else
                {
                    // Widens the camera position to a Vector4 with w = 1, written straight into
                    // the shared array's only slot.
                    this.DrawContext.Position.ToVector4(out this.auxVector[0], 1);
                    return this.auxVector;
                }
            }
        }

        /// <summary>
        /// These light, shadow and IBL values are only stored here; other code sets them before the
        /// draw that reads them.
        /// </summary>
        public ulong ForwardLightMask { get; set; }
        public uint LightCount { get; set; }
        public IntPtr LightBufferPtr { get; set; }
        public uint LightBufferSize { get; set; }
        public IntPtr ShadowViewProjectionBufferPtr { get; set; }
        public uint ShadowViewProjectionBufferSize { get; set; }
        public uint IBLMipMapLevel { get; set; }
        public float IBLLuminance { get; set; }
        public IntPtr IrradianceSHPtr { get; set; }
        public uint IrradianceSHBufferSize { get; set; }
        public float EV100 { get; set; }

        public float Exposure { get; set; }

        /// <summary>
        /// The light's direction is negated, so shaders get the direction towards the sun. Without
        /// a sun light the fallback is Vector3.Backward.
        /// </summary>
        public Vector3 SunDirection => this.environmentManager?.SunLight == null ? Vector3.Backward : -this.environmentManager.SunLight.Direction;
        /// <summary>
        /// Without a sun light, the color falls back to white (Vector3.One) and the intensity to 1.
        /// </summary>
        public Vector3 SunColor => this.environmentManager?.SunLight == null ? Vector3.One : this.environmentManager.SunLight.color.AsVector3;
        public float SunIntensity => this.environmentManager?.SunLight == null ? 1 : this.environmentManager.SunLight.Intensity;
        public Matrix4x4 SkyboxTransform
        {
            get
            {
                // Scaling to 0.999 of the far plane keeps the skybox just inside the far clip
                // plane. For example, a far plane of 1000 gives a scale of 999.
                float distance = this.DrawContext.FarPlane * 0.999f;
                Vector3 xyz = this.DrawContext.Position;
                Matrix4x4 model;
                // Builds a translation-plus-uniform-scale matrix, so the skybox is centred on the
                // camera and follows it each draw.
                Matrix4x4.CreateFromTS(ref xyz, distance, out model);
                return model;
            }
        }

        #endregion

        /// <summary>
        /// Delegates to the draw context, which resolves the semantic and index to a concrete
        /// texture.
        /// </summary>
        public Texture GetTexture(TextureInfo.TextureSemantic textureSemantic, int textureIndex)
        {
            return this.DrawContext.GetTexture(textureSemantic, textureIndex);
        }

        /// <summary>
        /// Nothing to release here: the arrays are managed, and the context and manager are not
        /// owned by this object.
        /// </summary>
        protected override void Destroy()
        {
        }
    }
}
