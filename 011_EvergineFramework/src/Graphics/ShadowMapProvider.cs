/*
 * Maintains the depth texture arrays, framebuffers and light view-projection matrices used to
 * render and sample shadow maps for directional, spot and punctual lights. Lights grow or shrink
 * the slice counts with ExtendShadowMapSlot and ReduceShadowMapSlot. Growth only marks a texture
 * dirty, and BeginFrame rebuilds dirty arrays at the start of a frame. Each frame,
 * ReserveShadowMapSlots hands out consecutive slices per light type, RefreshLightProjection writes
 * the light matrices into one shared unmanaged buffer, and the Next*ShadowMapFramebuffer methods
 * create and cache a framebuffer for each slice the first time it is drawn. The matrix buffer
 * stores directional matrices first, then spot, then punctual.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Shadow Map provider
    /// </summary>
    public class ShadowMapProvider : DisposableObject
    {
        /// <summary>
        /// DirectionalLight shadow Filtering mode
        /// </summary>
        public enum Filter : int
        {
            /// <summary>
            /// Values run 0 to 3 in declaration order; ShadowFilter keeps the chosen value, and a
            /// low profile application forces PCF3x3.
            /// </summary>
            PCF2x2 = 0,
            PCF3x3,
            PCF5x5,
            PCF7x7,
        }

        /// <summary>
        /// Shadow Map Resolution
        /// </summary>
        public enum ShadowMapSize : int
        {
            /// <summary>
            /// Each value is its own texel size (1 &lt;&lt; 8 = 256, up to 1 &lt;&lt; 12 = 4096),
            /// so casting it to uint gives the texture width and height directly.
            /// </summary>
            Size_256 = 1 << 8,
            Size_512 = 1 << 9,
            Size_1024 = 1 << 10,
            Size_2048 = 1 << 11,
            Size_4096 = 1 << 12,
        }

        /// <summary>
        /// Total slice counts per light type, built up by ExtendShadowMapSlot: 4 per directional
        /// light, 1 per spot light and 6 per punctual light. They set both the array sizes and the
        /// layout of the matrix buffer.
        /// </summary>
        private uint maxDirectionalShadowMapSlices;
        private uint maxSpotShadowMapSlices;
        private uint maxPunctualShadowMapSlices;

        /// <summary>
        /// Slices reserved per directional light by ExtendShadowMapSlot, one per cascade.
        /// </summary>
        public const uint NumCascades = 4;

        /// <summary>
        /// Directional Shadow Map array
        /// </summary>
        public Texture DirectionalShadowMapArray;

        /// <summary>
        /// Spot Shadow Map array
        /// </summary>
        public Texture SpotShadowMapArray;

        /// <summary>
        /// Punctual Shadow Map array
        /// </summary>
        public Texture PunctualShadowMapArray;

        /// <summary>
        /// Shadow Matrix Buffer
        /// </summary>
        public IntPtr ShadowViewProjectionBuffer;

        /// <summary>
        /// Directional Shadow Map Framebuffers
        /// </summary>
        public FrameBuffer[] DirectionalShadowMapFramebuffers;

        /// <summary>
        /// Spot Shadow Map Framebuffers
        /// </summary>
        public FrameBuffer[] SpotShadowMapFramebuffers;

        /// <summary>
        /// Punctual Shadow Map Framebuffers
        /// </summary>
        public FrameBuffer[] PunctualShadowMapFramebuffers;

        /// <summary>
        /// All three start dirty, but BeginFrame only rebuilds an array once its slice count is
        /// above zero, so the flag stays set until a light reserves slots.
        /// </summary>
        private bool directionalTextureDirty = true;
        private bool spotTextureDirty = true;
        private bool punctualTextureDirty = true;

        /// <summary>
        /// Default sizes are 2048 for directional maps and 512 for spot and punctual maps.
        /// </summary>
        private ShadowMapSize directionalShadowMapResolution = ShadowMapSize.Size_2048;

        /// <summary>
        /// Gets/sets DirectionalShadowMaps resolution
        /// </summary>
        public ShadowMapSize DirectionalShadowMapResolution
        {
            get
            {
                return this.directionalShadowMapResolution;
            }

            set
            {
                // Setting the same size again leaves the flag untouched, so the array is not
                // rebuilt needlessly; a real change takes effect at the next BeginFrame.
                if (this.directionalShadowMapResolution != value)
                {
                    this.directionalShadowMapResolution = value;
                    this.directionalTextureDirty = true;
                }
            }
        }

        private ShadowMapSize spotShadowMapResolution = ShadowMapSize.Size_512;

        /// <summary>
        /// Gets/sets SpotShadowMaps resolution
        /// </summary>
        public ShadowMapSize SpotShadowMapResolution
        {
            get
            {
                return this.spotShadowMapResolution;
            }

            set
            {
                if (this.spotShadowMapResolution != value)
                {
                    this.spotShadowMapResolution = value;
                    this.spotTextureDirty = true;
                }
            }
        }

        private ShadowMapSize punctualShadowMapResolution = ShadowMapSize.Size_512;

        /// <summary>
        /// Gets/sets PunctualShadowMaps resolution
        /// </summary>
        public ShadowMapSize PunctualShadowMapResolution
        {
            get
            {
                return this.punctualShadowMapResolution;
            }

            set
            {
                if (this.punctualShadowMapResolution != value)
                {
                    this.punctualShadowMapResolution = value;
                    this.punctualTextureDirty = true;
                }
            }
        }

        private Filter shadowFilter = Filter.PCF3x3;

        /// <summary>
        /// Gets/sets ShadowMap Filtering mode
        /// </summary>
        public Filter ShadowFilter
        {
            get
            {
                return this.shadowFilter;
            }

            set
            {
                // When Application.Current.IsLowProfile is true the requested value is ignored and
                // PCF3x3 is stored instead.
                this.shadowFilter = Application.Current.IsLowProfile ? Filter.PCF3x3 : value;
            }
        }

        /// <summary>
        /// Gets ShadowViewProjection Buffer Size
        /// </summary>
        public uint ShadowViewProjectionBufferSize;

        /// <summary>
        /// Gets RenderPipeline Clock
        /// </summary>
        private Clock Clock { get => this.renderPipeline.Clock; }

        private readonly GraphicsContext graphicsContext;
        private readonly DefaultRenderPipeline renderPipeline;

        /// <summary>
        /// Start address of ShadowViewProjectionBuffer held as a long, which RefreshLightProjection
        /// casts to a Matrix4x4 pointer; ResizeProjectionBuffer updates it every time the buffer is
        /// reallocated.
        /// </summary>
        private long shadowViewProjectionBufferPtr;

        /// <summary>
        /// Next free slice per light type in the current frame; BeginFrame sets them to zero and
        /// ReserveShadowMapSlots advances them.
        /// </summary>
        private uint currentDirectionalSlice;
        private uint currentSpotSlice;
        private uint currentPunctualSlice;

        /// <summary>
        /// shadowSampler is shared by the directional and spot arrays and uses border addressing;
        /// punctualShadowSampler clamps instead.
        /// </summary>
        private SamplerState shadowSampler;
        private SamplerState punctualShadowSampler;

        /// <summary>
        /// ReverseZBuffer value the samplers were last built for, compared against the graphics
        /// context in BeginFrame.
        /// </summary>
        private bool reverseZBuffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShadowMapProvider" /> class.
        /// </summary>
        /// <param name="renderPipeline">The render pipeline.</param>
        public ShadowMapProvider(DefaultRenderPipeline renderPipeline)
        {
            // ReverseZBuffer has to be read before CreateSamplers chooses comparison functions,
            // and the samplers have to exist before CreateDummyTextures assigns them to the
            // textures.
            this.renderPipeline = renderPipeline;
            this.graphicsContext = this.renderPipeline.RenderManager.GraphicsContext;
            this.reverseZBuffer = this.graphicsContext.ReverseZBuffer;

            // Create Samplers
            this.CreateSamplers();

            // Create dummy textures
            this.CreateDummyTextures();
        }

        /// <summary>
        /// Begins the frame.
        /// </summary>
        public void BeginFrame()
        {
            // Slice reservation restarts each frame, so lights get indices again through
            // ReserveShadowMapSlots after this call.
            this.currentDirectionalSlice = 0;
            this.currentSpotSlice = 0;
            this.currentPunctualSlice = 0;

            // Recreate samplers when ReverseZ changes, for direcitonal/spot shadow maps
            bool isReverseZBufferDirty = this.reverseZBuffer != this.graphicsContext.ReverseZBuffer;
            // Samplers are only assigned to textures when an array is created, so a depth
            // direction change marks all three arrays dirty so they are rebuilt with the new
            // samplers.
            this.reverseZBuffer = this.graphicsContext.ReverseZBuffer;
            if (isReverseZBufferDirty)
            {
                this.CreateSamplers();
                this.directionalTextureDirty = true;
                this.spotTextureDirty = true;
                this.punctualTextureDirty = true;
            }

            // Refresh directional shadow map resources
            if (this.directionalTextureDirty && this.maxDirectionalShadowMapSlices > 0)
            {
                // The flag is cleared before the refresh; a refresh reached through
                // ReduceShadowMapSlot does not touch the flag.
                this.directionalTextureDirty = false;
                this.RefreshDirectionalShadowMapArrayResources();
            }

            // Refresh Spot shadow map resources
            if (this.spotTextureDirty && this.maxSpotShadowMapSlices > 0)
            {
                this.spotTextureDirty = false;
                this.RefreshSpotShadowMapArrayResources();
            }

            // Refresh Punctual shadow map resources
            if (this.punctualTextureDirty && this.maxPunctualShadowMapSlices > 0)
            {
                this.punctualTextureDirty = false;
                this.RefreshPunctualShadowMapArrayResources();
            }
        }

        /// <summary>
        /// Create Shadow Map Samplers
        /// </summary>
        private void CreateSamplers()
        {
            // DirectionalLights and SpotLights Shadow Samplers
            SamplerStateDescription description = new SamplerStateDescription
            {
                Filter = TextureFilter.ComparisonMinMagLinearMipPoint,
                AddressU = TextureAddressMode.Border,
                AddressV = TextureAddressMode.Border,
                AddressW = TextureAddressMode.Border,
                MipLODBias = 0,
                MaxAnisotropy = 1,
                ComparisonFunc = this.reverseZBuffer ? ComparisonFunction.GreaterEqual : ComparisonFunction.LessEqual,
                BorderColor = this.reverseZBuffer ? SamplerBorderColor.TransparentBlack : SamplerBorderColor.OpaqueWhite,
                MinLOD = 0.0f,
                MaxLOD = float.MaxValue
            };

            // With reverse Z, depths are compared with GreaterEqual and the border is
            // TransparentBlack (depth 0); otherwise LessEqual with OpaqueWhite (depth 1). In both
            // cases a lookup outside the map passes the comparison and reads as lit.
            this.shadowSampler?.Dispose();
            this.shadowSampler = this.graphicsContext.Factory.CreateSamplerState(ref description);

            // PunctualLights Shadow Samplers
            description = new SamplerStateDescription
            {
                Filter = TextureFilter.ComparisonMinMagLinearMipPoint,
                AddressU = TextureAddressMode.Clamp,
                AddressV = TextureAddressMode.Clamp,
                AddressW = TextureAddressMode.Clamp,
                MipLODBias = 0,
                MaxAnisotropy = 1,
                ComparisonFunc = this.reverseZBuffer ? ComparisonFunction.GreaterEqual : ComparisonFunction.LessEqual,
                BorderColor = this.reverseZBuffer ? SamplerBorderColor.TransparentBlack : SamplerBorderColor.OpaqueWhite,
                MinLOD = 0.0f,
                MaxLOD = float.MaxValue
            };

            // The punctual sampler clamps coordinates to the slice edge instead of using the
            // border color; its comparison function and border setting follow the same reverse Z
            // rule.
            this.punctualShadowSampler?.Dispose();
            this.punctualShadowSampler = this.graphicsContext.Factory.CreateSamplerState(ref description);
        }

        /// <summary>
        /// Creates dummy textures
        /// </summary>
        private void CreateDummyTextures()
        {
            // Builds 1x1 single-slice depth textures so the three public arrays refer to a texture
            // from construction on, before any light has reserved slots.
            var shadowMapTextureDescription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = 1,
                Height = 1,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            // Create texture resources
            this.DirectionalShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref shadowMapTextureDescription, "DirectionalShadowMapArray");
            // Each texture carries its sampler, matching what the refresh methods assign later.
            this.DirectionalShadowMapArray.Sampler = this.shadowSampler;

            shadowMapTextureDescription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = 1,
                Height = 1,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            this.SpotShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref shadowMapTextureDescription, "SpotShadowMapArray");
            this.SpotShadowMapArray.Sampler = this.shadowSampler;

            TextureDescription cubeTextureDesc = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = 1,
                Height = 1,
                Depth = 1,
                ArraySize = 1,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            // The punctual placeholder takes the clamping punctual sampler rather than the shared
            // shadow sampler.
            this.PunctualShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref cubeTextureDesc, "PunctualShadowMapArray");
            this.PunctualShadowMapArray.Sampler = this.punctualShadowSampler;
        }

        /// <summary>
        /// Refreshes the directional ShadowMap array.
        /// </summary>
        private void RefreshDirectionalShadowMapArrayResources()
        {
            // The current array is disposed before the zero check; with no slices left, no new
            // array is created. Marshal.FreeHGlobal does nothing for IntPtr.Zero, so the first
            // free on a never allocated buffer is harmless.
            this.DirectionalShadowMapArray?.Dispose();

            // Early skip if there is not DirectionalLight
            if (this.maxDirectionalShadowMapSlices == 0)
            {
                return;
            }

            // Clean up resources
            Marshal.FreeHGlobal(this.ShadowViewProjectionBuffer);

            // One D32_Float slice per reserved cascade. Example: two directional lights give
            // ArraySize 8 at 2048 x 2048.
            var shadowMapTexDescription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = (uint)this.DirectionalShadowMapResolution,
                Height = (uint)this.DirectionalShadowMapResolution,
                Depth = 1,
                ArraySize = this.maxDirectionalShadowMapSlices,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            // Create texture resources
            this.DirectionalShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref shadowMapTexDescription, "DirectionalShadowMapArray");
            // The array is new, so it receives the current shadowSampler, which may have just been
            // rebuilt by BeginFrame.
            this.DirectionalShadowMapArray.Sampler = this.shadowSampler;

            // Create framebuffers
            for (int i = 0; i < this.DirectionalShadowMapFramebuffers?.Length; ++i)
            {
                // Cached framebuffers attach to slices of the previous texture, so they are
                // disposed rather than reused.
                this.DirectionalShadowMapFramebuffers[i]?.Dispose();
            }

            // A fresh array of nulls lets NextDirectionalShadowMapFramebuffer recreate
            // framebuffers lazily against the new texture.
            this.DirectionalShadowMapFramebuffers = new FrameBuffer[this.maxDirectionalShadowMapSlices];
            // The matrix buffer holds entries for all three light types, so it is reallocated
            // whenever any one type's slice count changes.
            this.ResizeProjectionBuffer();
        }

        /// <summary>
        /// Refreshes the Spot ShadowMap array.
        /// </summary>
        private void RefreshSpotShadowMapArrayResources()
        {
            // Same sequence as the directional refresh: dispose, skip when empty, free the matrix
            // buffer, create one slice per spot light, reset the framebuffer cache and reallocate
            // matrices.
            this.SpotShadowMapArray?.Dispose();

            // Early skip if there are no SpotLights
            if (this.maxSpotShadowMapSlices == 0)
            {
                return;
            }

            // Clean up resources
            Marshal.FreeHGlobal(this.ShadowViewProjectionBuffer);
            var shadowMapTexDescription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = (uint)this.SpotShadowMapResolution,
                Height = (uint)this.SpotShadowMapResolution,
                Depth = 1,
                ArraySize = this.maxSpotShadowMapSlices,
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            this.SpotShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref shadowMapTexDescription, "SpotShadowMapArray");
            this.SpotShadowMapArray.Sampler = this.shadowSampler;

            // Create framebuffers
            for (int i = 0; i < this.SpotShadowMapFramebuffers?.Length; ++i)
            {
                this.SpotShadowMapFramebuffers[i]?.Dispose();
            }

            // One cache entry per spot slice, filled on demand by NextSpotShadowMapFramebuffer.
            this.SpotShadowMapFramebuffers = new FrameBuffer[this.maxSpotShadowMapSlices];
            this.ResizeProjectionBuffer();
        }

        /// <summary>
        /// Allocates one Matrix4x4 per slice of every type; memory from AllocHGlobal is not zeroed,
        /// so entries hold meaningful data only once RefreshLightProjection has written them.
        /// </summary>
        private void ResizeProjectionBuffer()
        {
            // Example: one directional (4), two spot (2) and one point light (6) make 12 matrices;
            // at 64 bytes per Matrix4x4 that is 768 bytes.
            this.ShadowViewProjectionBufferSize = (this.maxDirectionalShadowMapSlices + this.maxSpotShadowMapSlices + this.maxPunctualShadowMapSlices) * (uint)Unsafe.SizeOf<Matrix4x4>();
            this.ShadowViewProjectionBuffer = Marshal.AllocHGlobal((int)this.ShadowViewProjectionBufferSize);
            // Kept in step with the IntPtr so the pointer used by RefreshLightProjection follows
            // each reallocation.
            this.shadowViewProjectionBufferPtr = this.ShadowViewProjectionBuffer.ToInt64();
        }

        /// <summary>
        /// Refreshes PunctualShadowMap resources with current configuration
        /// </summary>
        private void RefreshPunctualShadowMapArrayResources()
        {
            // Punctual lights use six slices of a plain Texture2D array rather than a cube
            // texture, addressed by face index in NextPunctualShadowMapFramebuffer.
            this.PunctualShadowMapArray?.Dispose();

            // Early skip if there are not punctual lights
            if (this.maxPunctualShadowMapSlices == 0)
            {
                return;
            }

            // The buffer is freed here and reallocated by ResizeProjectionBuffer at the end of
            // this method.
            Marshal.FreeHGlobal(this.ShadowViewProjectionBuffer);

            var cubeTextureDesc = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Format = PixelFormat.D32_Float,
                Width = (uint)this.PunctualShadowMapResolution,
                Height = (uint)this.PunctualShadowMapResolution,
                Depth = 1,
                ArraySize = (this.maxPunctualShadowMapSlices),
                Flags = TextureFlags.DepthStencil | TextureFlags.ShaderResource,
                CpuAccess = ResourceCpuAccess.None,
                MipLevels = 1,
                Usage = ResourceUsage.Default,
                SampleCount = TextureSampleCount.None
            };

            // Example: two point lights give ArraySize 12 at 512 x 512.
            this.PunctualShadowMapArray = this.graphicsContext.Factory.CreateTexture(ref cubeTextureDesc, "PunctualShadowMapArray");
            this.PunctualShadowMapArray.Sampler = this.punctualShadowSampler;

            // Create framebuffers
            for (int i = 0; i < this.PunctualShadowMapFramebuffers?.Length; ++i)
            {
                this.PunctualShadowMapFramebuffers[i]?.Dispose();
            }

            this.PunctualShadowMapFramebuffers = new FrameBuffer[this.maxPunctualShadowMapSlices];
            this.ResizeProjectionBuffer();
        }

        /// <summary>
        /// Reset Directional current ShadowMap slice
        /// </summary>
        public void ResetDirectionalCurrentSlice()
        {
            // Only the directional counter restarts, so directional lights can be given slices
            // from 0 again within the same frame while spot and punctual reservations continue.
            this.currentDirectionalSlice = 0;
        }

        /// <summary>
        /// Extends a group of the given type, one texture for each camera
        /// </summary>
        /// <param name="type">The type of the group.</param>
        public void ExtendShadowMapSlot(LightType type)
        {
            // Growth only bumps the count and marks the array dirty; the texture and matrix buffer
            // are rebuilt at the next BeginFrame.
            switch (type)
            {
                case LightType.DirectionalLight:
                    // Four slices, one per cascade, matching NumCascades.
                    this.maxDirectionalShadowMapSlices += NumCascades;
                    this.directionalTextureDirty = true;
                    break;
                case LightType.SpotLight:
                    // One slice per spot light.
                    this.maxSpotShadowMapSlices += 1;
                    this.spotTextureDirty = true;
                    break;
                case LightType.PointLight:
                case LightType.TubeLight:
                case LightType.DiskLight:
                case LightType.SphereLight:
                default:
                    // Point, tube, disk, sphere and any other type share the punctual array, with
                    // six slices per light, one per face index 0 to 5.
                    this.maxPunctualShadowMapSlices += 6;
                    this.punctualTextureDirty = true;
                    break;
            }
        }

        /// <summary>
        /// Reduce a group of the given type
        /// </summary>
        /// <param name="type">The type of the group.</param>
        public void ReduceShadowMapSlot(LightType type)
        {
            // Unlike ExtendShadowMapSlot, shrinking rebuilds the affected array and the matrix
            // buffer immediately rather than waiting for BeginFrame.
            switch (type)
            {
                case LightType.DirectionalLight:
                    this.maxDirectionalShadowMapSlices -= NumCascades;
                    // The counts are unsigned, so callers must only reduce a type they previously
                    // extended.
                    this.RefreshDirectionalShadowMapArrayResources();
                    break;
                case LightType.SpotLight:
                    this.maxSpotShadowMapSlices -= 1;
                    this.RefreshSpotShadowMapArrayResources();
                    break;
                case LightType.PointLight:
                case LightType.TubeLight:
                case LightType.DiskLight:
                case LightType.SphereLight:
                default:
                    this.maxPunctualShadowMapSlices -= 6;
                    this.RefreshPunctualShadowMapArrayResources();
                    break;
            }
        }

        /// <summary>
        /// Picks <paramref name="slots"/> next slots from <paramref name="light"/>
        /// </summary>
        public void ReserveShadowMapSlots(Light light, uint slots)
        {
            // ShadowMapIndex is the first slice in the light type's own texture array, while
            // ShadowProjectionIndex is the entry in the shared matrix buffer, offset by the
            // sections that come before that type.
            switch (light.LightType)
            {
                case LightType.DirectionalLight:
                    // View Dependent
                    light.LightDrawContext.ShadowMapIndex = (int)currentDirectionalSlice;
                    // Directional matrices occupy the start of the buffer, so both indices are
                    // equal.
                    light.LightDrawContext.ShadowProjectionIndex = (int)currentDirectionalSlice;
                    currentDirectionalSlice += slots;
                    break;
                case LightType.SpotLight:
                    // View Dependent
                    light.LightDrawContext.ShadowMapIndex = (int)currentSpotSlice;
                    // Spot matrices follow every directional entry. Example: with maxDirectional
                    // 4, the second spot light gets ShadowMapIndex 1 and ShadowProjectionIndex 5.
                    light.LightDrawContext.ShadowProjectionIndex = (int)(this.maxDirectionalShadowMapSlices+ currentSpotSlice);
                    currentSpotSlice += slots;
                    break;
                case LightType.PointLight:
                case LightType.TubeLight:
                case LightType.DiskLight:
                case LightType.SphereLight:
                default:
                    light.LightDrawContext.ShadowMapIndex = (int)currentPunctualSlice;
                    // Punctual matrices come after the directional and spot sections. Example:
                    // with 4 directional and 2 spot slices, the first point light maps to slice 0
                    // and matrix 6, and the next one to slice 6 and matrix 12.
                    light.LightDrawContext.ShadowProjectionIndex = (int)(this.maxDirectionalShadowMapSlices + this.maxSpotShadowMapSlices + currentPunctualSlice);
                    // Advances by the caller's count, which is expected to match what
                    // ExtendShadowMapSlot reserved for this type (4, 1 or 6).
                    currentPunctualSlice += slots;
                    break;
            }
        }

        /// <summary>
        /// Refreshes the light projection with the light ViewProjection.
        /// </summary>
        /// <param name="lightDrawContext">The light draw context.</param>
        /// <param name="slot">The slot offset.</param>
        /// <remarks>
        /// Note <paramref name="slot"/> is not the array slice for each light, it's the offset from the first
        /// light shadow projection for punctual lights.
        /// </remarks>
        public unsafe void RefreshLightProjection(LightDrawContext lightDrawContext, int slot)
        {
            // The pointer is rebuilt from the cached address on each call, so it always points at
            // the buffer currently allocated.
            Matrix4x4* dataPtr = (Matrix4x4*)shadowViewProjectionBufferPtr;
            // The entry written is ShadowProjectionIndex plus slot; that sum must stay below the
            // total slice count that sized the buffer in ResizeProjectionBuffer.
            dataPtr[lightDrawContext.ShadowProjectionIndex + slot] = lightDrawContext.ViewProjection;
        }

        /// <summary>
        /// Next Directional ShadowMap framebuffer
        /// </summary>
        /// <param name="lightDrawContext">The light draw context.</param>
        /// <param name="cascadeIdx">[0, 1, 2, 3]</param>
        public void NextDirectionalShadowMapFramebuffer(LightDrawContext lightDrawContext, int cascadeIdx)
        {
            // Slice = first slice reserved for the light plus the cascade. Example: ShadowMapIndex
            // 4 with cascade 2 uses slice 6.
            var slice = (uint)(lightDrawContext.ShadowMapIndex + cascadeIdx);
            lightDrawContext.FrameBuffer = this.DirectionalShadowMapFramebuffers[slice];

            // A framebuffer is created the first time a slice is used after the cache was reset by
            // a refresh, and reused on later calls.
            if (lightDrawContext.FrameBuffer == null)
            {
                // The attachment binds a single array slice of the depth texture, so each cascade
                // renders into its own layer.
                FrameBufferAttachment shadowMapAttachment = new FrameBufferAttachment(this.DirectionalShadowMapArray, slice);
                lightDrawContext.FrameBuffer = this.graphicsContext.Factory.CreateFrameBuffer(shadowMapAttachment, null);
                this.DirectionalShadowMapFramebuffers[slice] = lightDrawContext.FrameBuffer;
            }
        }

        /// <summary>
        /// Next Spot ShadowMap framebuffer
        /// </summary>
        /// <param name="lightDrawContext">The light draw context.</param>
        /// <param name="cascadeIdx">[0, 1, 2, 3]</param>
        public void NextSpotShadowMapFramebuffer(LightDrawContext lightDrawContext, int cascadeIdx)
        {
            // Same lazy, per-slice caching as the directional version, applied to the spot array.
            var slice = (uint)(lightDrawContext.ShadowMapIndex + cascadeIdx);
            lightDrawContext.FrameBuffer = this.SpotShadowMapFramebuffers[slice];

            if (lightDrawContext.FrameBuffer == null)
            {
                FrameBufferAttachment shadowMapAttachment = new FrameBufferAttachment(this.SpotShadowMapArray, slice);
                lightDrawContext.FrameBuffer = this.graphicsContext.Factory.CreateFrameBuffer(shadowMapAttachment, null);
                this.SpotShadowMapFramebuffers[slice] = lightDrawContext.FrameBuffer;
            }
        }

        /// <summary>
        /// Next Punctual ShadowMap framebuffer
        /// </summary>
        /// <param name="lightDrawContext">The light draw context.</param>
        /// <param name="faceIdx">[0..5]</param>
        public void NextPunctualShadowMapFramebuffer(LightDrawContext lightDrawContext, int faceIdx)
        {
            // Slice = first slice reserved for the light plus the face index 0 to 5. Example:
            // ShadowMapIndex 6 with face 3 uses slice 9.
            var slice = (uint)(lightDrawContext.ShadowMapIndex + faceIdx);
            lightDrawContext.FrameBuffer = this.PunctualShadowMapFramebuffers[slice];

            if (lightDrawContext.FrameBuffer == null)
            {
                FrameBufferAttachment shadowMapAttachment = new FrameBufferAttachment(this.PunctualShadowMapArray, slice);
                lightDrawContext.FrameBuffer = this.graphicsContext.Factory.CreateFrameBuffer(shadowMapAttachment, null);
                this.PunctualShadowMapFramebuffers[slice] = lightDrawContext.FrameBuffer;
            }
        }
        
        /// <summary>
        /// Destroys the shadow map specific resources.
        /// </summary>
        protected override void Destroy()
        {
            // Framebuffers are disposed before the textures they attach to.
            for (int i = 0; i < this.DirectionalShadowMapFramebuffers?.Length; ++i)
            {
                this.DirectionalShadowMapFramebuffers[i]?.Dispose();
            }

            for (int i = 0; i < this.SpotShadowMapFramebuffers?.Length; ++i)
            {
                this.SpotShadowMapFramebuffers[i]?.Dispose();
            }

            for (int i = 0; i < this.PunctualShadowMapFramebuffers?.Length; ++i)
            {
                this.PunctualShadowMapFramebuffers[i]?.Dispose();
            }

            this.shadowSampler?.Dispose();
            this.punctualShadowSampler?.Dispose();
            this.DirectionalShadowMapArray?.Dispose();
            this.SpotShadowMapArray?.Dispose();
            this.PunctualShadowMapArray?.Dispose();
            // Releases the unmanaged matrix buffer; IntPtr.Zero is accepted if no buffer was ever
            // allocated.
            Marshal.FreeHGlobal(this.ShadowViewProjectionBuffer);
        }
    }
}
