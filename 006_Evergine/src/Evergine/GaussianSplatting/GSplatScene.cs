/*
 * Turns splat data loaded by a subclass into GPU resources and draws it as Gaussian splats, with
 * optional point rendering, cursor picking and export. CreateResources sizes a near-square texture
 * grid from NumSplats, builds the main material and meshes, then asks the subclass to fill color,
 * transform and SH arrays. Those arrays go either into per-splat textures or into
 * GSplatGpuSourceData, which a compute view-data preprocessor reads. A sorter attached through
 * SetupSorter pushes new draw orders into the order texture through OrderUpdated, and Update feeds
 * viewport, cursor and per-frame view parameters. Flag properties rebuild the shader directive
 * lists on change, and exports read a staging copy of the selection texture made by
 * SetupExportResources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Services;
using Evergine.Framework.Threading;
using Evergine.GaussianSplatting.Effects;
using Evergine.GaussianSplatting.GSplat.Formats;
using Evergine.GaussianSplatting.GSplat.Formats.CompressedPLY;
using Evergine.GaussianSplatting.GSplat.Formats.Splat;
using Evergine.GaussianSplatting.Sorter;
using Evergine.Mathematics;
using SplatRender.Render;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Base for format-specific splat scenes: subclasses supply NumSplats, SceneSHBands and the
    /// data hooks through the abstract members, and this class owns the GPU resources built from
    /// them until Destroy runs.
    /// </summary>
    public abstract class GSplatScene : DisposableObject
    {
        /// <summary>
        /// Both services are resolved from the application container in the constructor, so a scene
        /// can only be built once Application.Current is set up.
        /// </summary>
        protected GraphicsContext graphicsContext;
        protected AssetsService assetsService;

        private Model model;

        protected Mesh mesh;
        protected Mesh pointMesh;
        private GSplatEffect gaussianSplattingMaterial;
        private GSplatPointEffect gaussianSplattingPointMaterial;
        private LinearColor pointColor = new LinearColor(0, 0, 1, 1);
        private LinearColor selectionColor = new LinearColor(1, 0, 0, 1);
        private LinearColor previewSelectionColor = new LinearColor(1, 0.7f, 0, 1);
        private float pointSize = 1;
        /// <summary>
        /// Holds one R32_UInt index per texture pixel. It starts as the identity order and is then
        /// overwritten with sorter results, either through UpdateSplatOrderTexture or directly by a
        /// GPU sorter.
        /// </summary>
        private Texture splatOrderTexture;
        private Texture colorTexture;
        private Texture transformATexture;
        private Texture transformBTexture;
        private Texture selectionTexture;
        private Texture selectionTextureStaging;
        private Texture splatSHTexture;
        /// <summary>
        /// Non-null only when the backend supports it and the scene either has no SH or uses all
        /// four SH layers; while it is set, the per-splat color, transform and SH textures are not
        /// created.
        /// </summary>
        private GSplatGpuSourceData gpuSourceData;
        /// <summary>
        /// Exists only when compute shaders are supported and gpuSourceData exists; its presence
        /// switches the main material to the VIEW_DATA directive.
        /// </summary>
        private GSplatViewDataPreprocessor viewDataPreprocessor;
        /// <summary>
        /// A 1x1 CPU-readable staging texture that receives the render-target pixel under the
        /// cursor, so its encoded depth can be decoded on the CPU.
        /// </summary>
        private Texture copy1x1Texture;
        protected IGSplatSorter splatSorter;
        /// <summary>
        /// Cursor in render-target pixels, with Y already flipped on backends that need it; written
        /// in Update and read by ExtractWorldPositionFromCursorPixel.
        /// </summary>
        private UInt2 cursorPosition = new UInt2(0, 0);
        private Vector3 cursorWorldPosition = Vector3.Zero;
        private RenderLayerDescription layer = null;
        /// <summary>
        /// Alternates the cursor readback. True means the next call records a copy into
        /// copy1x1Texture; false means a copy is pending and the next call maps it.
        /// DecodeDepthFromPixel sets it back to true.
        /// </summary>
        private bool canUseCopyTexture = true;
        private uint sHBands = 0;
        private float cursorDepth = 0;
        private bool renderDepth = false;
        private bool encodeDepthInCursorPixel = false;
        private bool renderSelection = false;
        /// <summary>
        /// Kept within 2..127 by the CurrentSelectionID setter; the initial value 3 also lies in
        /// that range.
        /// </summary>
        private uint currentSelectionID = 3;
        private List<string> comments = [];

        /// <summary>
        /// Gets or sets alpha threshold.
        /// </summary>
        public float AlphaThreshold { get; set; } = 0.02f;

        /// <summary>
        /// Gets the simulated amount of SH bands based in the gaussian splatting source data
        /// </summary>
        public abstract uint SceneSHBands { get; }

        /// <summary>
        /// Gets or sets the RenderLayer used to render gaussian splatting effect.
        /// </summary>
        public RenderLayerDescription Layer
        {
            get => this.layer;
            set
            {
                if (this.layer != value)
                {
                    this.layer = value;
                    // The material may not exist yet. CreateResources passes this layer when it
                    // builds the material, so a value set earlier is still applied.
                    if (this.gaussianSplattingMaterial != null)
                    {
                        this.gaussianSplattingMaterial.LayerDescription = value;
                    }
                }
            }
        }

        public LinearColor PointColor
        {
            get => this.pointColor;
            set
            {
                if (this.pointColor != value && this.gaussianSplattingPointMaterial != null)
                {
                    this.pointColor = value;
                    // Only the RGB part reaches the shader through AsVector3.
                    this.gaussianSplattingPointMaterial.Properties_Color = value.AsVector3;
                }
            }
        }

        public float PointSize
        {
            get => this.pointSize;
            set
            {
                if (this.pointSize != value)
                {
                    this.pointSize = value;
                    // The value is stored even when there is no point material, and
                    // CreatePointRendererResources reads it when it builds one.
                    if (this.gaussianSplattingPointMaterial != null)
                    {
                        this.gaussianSplattingPointMaterial.Properties_PointSize = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the count of splats in the scene.
        /// </summary>
        public int NumSplats { get; protected set; }

        public uint NumInstances { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether gets if we have valid information
        /// </summary>
        public bool IsValid => this.NumSplats > 0;

        /// <summary>
        /// Gets a value indicating whether gets if the file contains SH information
        /// </summary>
        public bool HasSHInformation => this.SceneSHBands != 0;

        /// <summary>
        /// Requested band count. Both the shader and the preprocessor use min(SceneSHBands,
        /// SHBands), so asking for 3 on a scene with 1 band still yields USE_SH1.
        /// </summary>
        public virtual uint SHBands
        {
            get => this.sHBands;
            set
            {
                if (this.sHBands != value)
                {
                    this.sHBands = value;
                    // Directives are rebuilt only on a real change, which swaps the shader
                    // variant; assigning the same value skips the rebuild.
                    this.UpdateMaterialDirectives();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets whether the scene is rendered as depth
        /// </summary>
        public bool RenderDepth
        {
            get => this.renderDepth;
            set
            {
                if (this.renderDepth != value)
                {
                    this.renderDepth = value;
                    this.UpdateMaterialDirectives();
                }
            }
        }

        /// <summary>
        /// Takes effect only once a selection texture exists, because both the RENDER_SELECTION
        /// directive and the preprocessor's selection flag also require selectionTexture.
        /// </summary>
        public bool RenderSelection
        {
            get => this.renderSelection;
            set
            {
                if (this.renderSelection != value)
                {
                    this.renderSelection = value;
                    this.UpdateMaterialDirectives();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether gets or sets whether the cursor pixel depth is encoded
        /// </summary>
        public bool EncodeDepthInCursorPixel
        {
            get => this.encodeDepthInCursorPixel;
            set
            {
                if (this.encodeDepthInCursorPixel != value)
                {
                    this.encodeDepthInCursorPixel = value;
                    this.UpdateMaterialDirectives();
                }
            }
        }

        /// <summary>
        /// Forwarded each frame to the view-data preprocessor in Update; the texture upload path
        /// does not use it.
        /// </summary>
        public float MinContribution { get; set; }

        public LinearColor SelectionColor
        {
            get => this.selectionColor;
            set
            {
                if (this.selectionColor != value && this.gaussianSplattingMaterial != null)
                {
                    this.selectionColor = value;
                    this.gaussianSplattingMaterial.ViewportParams_SelectionColor = value.AsVector3;
                }
            }
        }

        public LinearColor PreviewSelectionColor
        {
            get => this.previewSelectionColor;
            set
            {
                if (this.previewSelectionColor != value && this.gaussianSplattingMaterial != null)
                {
                    this.previewSelectionColor = value;
                    this.gaussianSplattingMaterial.ViewportParams_PreviewSelectionColor = value.AsVector3;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current value for the selection ID within the 2..127 range
        /// </summary>
        public uint CurrentSelectionID
        {
            get => this.currentSelectionID;
            set
            {
                // Wraps any input into 2..127 as 2 + value % 126. For example, 0 gives 2, 125
                // gives 127, 126 wraps back to 2, and 130 gives 6.
                var attemptedValue = 2 + (value % 126);
                if (this.currentSelectionID != attemptedValue)
                {
                    this.currentSelectionID = attemptedValue;

                    // Without a material only the field changes; CreateSplatTextures pushes the
                    // stored ID once a selection texture is bound.
                    if (this.gaussianSplattingMaterial != null)
                    {
                        this.gaussianSplattingMaterial.ViewportParams_CurrentSelectionID = this.currentSelectionID;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the texture size needed to hold all splat data (color, position, etc.)
        /// </summary>
        public Size TextureSize { get; protected set; }

        /// <summary>
        /// Gets the <see cref="Mesh"/> used to render the scene.
        /// </summary>
        public Mesh Mesh => this.mesh;
        public Mesh PointMesh => this.pointMesh;

        /// <summary>
        /// Gets the <see cref="Material"/> used.
        /// </summary>
        public Material GSplatMaterial => this.gaussianSplattingMaterial?.Material;

        public Material GSplatPointMaterial => this.gaussianSplattingPointMaterial?.Material;

        /// <summary>
        /// Gets the <see cref="transformATexture"/> used.
        /// </summary>
        public Texture TransformTexture => this.transformATexture;

        /// <summary>
        /// Gets the <see cref="selectionTexture"/> used.
        /// </summary>
        public Texture SelectionTexture => this.selectionTexture;

        /// <summary>
        /// Gets the <see cref="selectionTextureStaging"/> used.
        /// </summary>
        internal Texture SelectionTextureStaging => this.selectionTextureStaging;

        /// <summary>
        /// Gets the abstraction of the mesh that can be used inside a Evergine entity renderer
        /// </summary>
        public Model Model => this.model;

        /// <summary>
        /// World point under the cursor. ExtractWorldPositionFromCursorPixel refreshes it only
        /// while EncodeDepthInCursorPixel is on; otherwise it keeps its last value.
        /// </summary>
        public Vector3 OnCursorWorldPosition => this.cursorWorldPosition;

        /// <summary>
        /// Selects the decode in DecodeDepthFromPixel: when true, each byte is converted from sRGB
        /// to linear before the bytes are combined.
        /// </summary>
        public bool ApplyGammaFixOnCursorWorldPosition { get; set; }

        /// <summary>
        /// The comments from all the parsed PLY blocks.
        /// </summary>
        public List<string> Comments => this.comments;

        /// <summary>
        /// Null on the texture upload path, where no GSplatGpuSourceData is created.
        /// </summary>
        public Buffer SplatDataBuffer => this.gpuSourceData?.SplatDataBuffer;

        /// <summary>
        /// Only resolves services; no GPU resource exists until CreateResources runs.
        /// </summary>
        public GSplatScene()
        {
            this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();
            this.assetsService = Application.Current.Container.Resolve<AssetsService>();
        }

        /// <summary>
        /// Create the needed texture and materials to render the gaussian splatting scene effect.
        /// </summary>
        public virtual void CreateResources(bool selectionTexture = false)
        {
            // TextureSize must be set first because the meshes, textures and material parameters
            // below all size themselves from it, and NumSplats must already be loaded for it to be
            // right.
            this.TextureSize = this.CalcTextureSize();
            // Goes through the Layer setter, so a layer assigned before this call is kept and only
            // a missing one falls back to the default asset.
            this.Layer ??= this.assetsService.Load<RenderLayerDescription>(GSplatResourceIDs.GSplatLayer);
            Effect gsEffect = this.assetsService.Load<Evergine.Framework.Graphics.Effects.Effect>(GSplatResourceIDs.GSplatEffect);
            this.gaussianSplattingMaterial = new GSplatEffect(gsEffect)
            {
                LayerDescription = this.Layer,
                ViewportParams_SelectionColor = this.selectionColor.AsVector3,
                ViewportParams_PreviewSelectionColor = this.previewSelectionColor.AsVector3,
            };

            // The meshes must exist before CreateSplatTextures, which assigns the loaded bounding
            // box to them.
            this.CreateMeshes();

            // Created before CreateSplatTextures so the selection texture can be bound to the
            // materials and handed to the view-data preprocessor there.
            if (selectionTexture)
            {
                this.selectionTexture = this.CreateSelectionTexture();
            }

            this.CreateSplatTextures();

            // Create Evergine Model
            this.model = new Model("gsMesh", this.mesh);
        }

        /// <summary>
        /// Builds the point material once; later calls do nothing. It binds whatever transform
        /// texture, selection texture and source buffer exist at call time, and on the texture path
        /// CreateSplatTextures also refreshes it if it already exists.
        /// </summary>
        public virtual void CreatePointRendererResources()
        {
            if (this.gaussianSplattingPointMaterial == null)
            {
                var layer = this.assetsService.Load<RenderLayerDescription>(GSplatResourceIDs.GSplatPointLayer);
                var gsPointEffect = this.assetsService.Load<Evergine.Framework.Graphics.Effects.Effect>(GSplatResourceIDs.GSplatPointEffect);
                this.gaussianSplattingPointMaterial = new GSplatPointEffect(gsPointEffect)
                {
                    LayerDescription = layer,

                    TransformA = this.transformATexture,
                    SelectionTexture = this.selectionTexture,
                    SplatData = this.gpuSourceData?.SplatDataBuffer,
                    Properties_Tex_params = new UInt2((uint)this.NumSplats, (uint)this.TextureSize.Width),

                    Properties_Color = this.pointColor.AsVector3,
                    Properties_PointSize = this.pointSize,
                };

                // Rebuilds both directive lists so the new point material gets RENDER_SELECTION
                // and GPU_SOURCE_DATA where they apply.
                this.UpdateMaterialDirectives();
            }
        }

        /// <summary>
        /// Setup the sorter responsible for ordering the gaussians
        /// </summary>
        /// <param name="splatSorter">Implementation of an <see cref="IGSplatSorter"></see> interface. Also derived from it and added to the entity.</param>
        public virtual void SetupSorter(IGSplatSorter splatSorter)
        {
            // The sorter is stored before SetupSorterInternal runs, so the subclass can reach it
            // through the field.
            this.splatSorter = splatSorter;

            // Let inherited classes setup good sorting information in case it is needed
            this.SetupSorterInternal();

            // A GPU sorter also receives the order texture and its size. The OrderUpdated
            // subscription below happens for every sorter.
            if (this.splatSorter is IGSplatGpuSorter gpuSplatSorter)
            {
                gpuSplatSorter.SetOrderTexture(this.splatOrderTexture, this.TextureSize);
            }

            // Subscribe to the new splat change event
            this.splatSorter.OrderUpdated += this.SplatSorter_OrderUpdated;
        }

        /// <summary>
        /// Handle destroy
        /// </summary>
        protected override void Destroy()
        {
            // Cleared first, then the sorter callback is removed so it no longer reaches this
            // scene. UpdateSplatOrderTexture also ignores a callback once the order texture field
            // is null.
            this.TextureSize = default;

            if (this.splatSorter != null)
            {
                this.splatSorter.OrderUpdated -= this.SplatSorter_OrderUpdated;
            }

            this.colorTexture?.Dispose();
            this.splatOrderTexture?.Dispose();
            this.transformATexture?.Dispose();
            this.transformBTexture?.Dispose();
            this.viewDataPreprocessor?.Dispose();
            this.gpuSourceData?.Dispose();
            this.splatSHTexture?.Dispose();
            this.copy1x1Texture?.Dispose();
            this.selectionTexture?.Dispose();

            this.colorTexture = null;
            this.splatOrderTexture = null;
            this.transformATexture = null;
            this.transformBTexture = null;
            this.gpuSourceData = null;
            this.viewDataPreprocessor = null;
            this.splatSHTexture = null;
            this.copy1x1Texture = null;
            this.selectionTexture = null;

            // Materials and the model are disposed after the textures they reference; the mesh is
            // only dropped, not disposed.
            this.gaussianSplattingMaterial?.Dispose();
            this.gaussianSplattingPointMaterial?.Dispose();
            this.mesh = null;
            this.model?.Dispose();
            this.model = null;
        }

        /// <summary>
        /// Update. Call at the beginning of the frame.
        /// </summary>
        /// <param name="drawContext">The current <see cref="DrawContext"/> used to draw the Scene.</param>
        public virtual void Update(DrawContext drawContext)
        {
            // Delegates with an identity world transform, so the splats are treated as already
            // being in world space.
            this.Update(drawContext, Matrix4x4.Identity);
        }

        public virtual void Update(DrawContext drawContext, Matrix4x4 worldTransform)
        {
            // Non-camera draw contexts are ignored, leaving every per-frame parameter as it was in
            // the previous call.
            if (drawContext is CameraDrawContext cameraDrawCtx)
            {
                var display = cameraDrawCtx.Camera.Display;
                var viewportSize = new Vector2(display.Width, display.Height);

                this.gaussianSplattingMaterial.ViewportParams_Viewport = viewportSize;

                // On backends that flip projection, mouse Y is measured from the bottom. For
                // example, on a 720-pixel-high display, mouse Y 100 becomes 620.
                if (this.graphicsContext.Capabilities.FlipProjectionRequired)
                {
                    this.cursorPosition = new UInt2((uint)display.MouseDispatcher.Position.X, (uint)(display.Height - display.MouseDispatcher.Position.Y));
                }
                else
                {
                    this.cursorPosition = new UInt2((uint)display.MouseDispatcher.Position.X, (uint)display.MouseDispatcher.Position.Y);
                }

                this.gaussianSplattingMaterial.ViewportParams_Cursor = this.cursorPosition;

                this.gaussianSplattingMaterial.ViewportParams_AlphaThreshold = this.AlphaThreshold;

                // Rebound every frame, so the material always points at the current order texture.
                this.gaussianSplattingMaterial.SplatOrder = this.splatOrderTexture;

                if (this.viewDataPreprocessor != null)
                {
                    // Uses the same clamp as UpdateMaterialDirectives so the preprocessor and the
                    // shader variant agree. For example, SceneSHBands 3 with SHBands 2 gives 2,
                    // and a scene without SH gives 0.
                    var shBands = (uint)(this.HasSHInformation ? Math.Min(this.SceneSHBands, this.SHBands) : 0);
                    // Selection is requested only when RenderSelection is on and a selection
                    // texture exists, the same rule that adds RENDER_SELECTION.
                    this.viewDataPreprocessor.Update(drawContext, worldTransform, viewportSize, shBands, this.RenderSelection && this.selectionTexture != null, this.currentSelectionID, this.selectionColor.AsVector3, this.previewSelectionColor.AsVector3, this.MinContribution);
                }
            }
        }

        /// <summary>
        /// Manages the extraction of a world 3D position when the user clicks on a pixel of the rendered buffer
        /// </summary>
        internal void ExtractWorldPositionFromCursorPixel(GSRenderInfo owner, DrawContext drawContext, CommandBuffer commandBuffer)
        {
            // Only encode depth in one pixel and if the back-end support copy texture regions
            if (this.EncodeDepthInCursorPixel && drawContext.RenderFramebuffer.ColorTargets != null)
            {
                // The cursor must lie inside the first color target; otherwise nothing is copied
                // and the world position keeps its previous value.
                if (this.cursorPosition.X >= drawContext.FrameBuffer.ColorTargets[0].Texture.Description.Width || this.cursorPosition.X < 0 ||
                    this.cursorPosition.Y >= drawContext.FrameBuffer.ColorTargets[0].Texture.Description.Height || this.cursorPosition.Y < 0)
                {
                    // Not valid position pixel.
                    return;
                }

                // Readback alternates across calls: one call records a GPU copy of the cursor
                // pixel, a later call maps the staging texture, and DecodeDepthFromPixel re-arms
                // the copy. The world position below therefore uses the most recently decoded
                // depth, which can lag behind the current frame.
                if (this.canUseCopyTexture)
                {
                    commandBuffer.CopyTextureDataTo(drawContext.RenderFramebuffer.ColorTargets[0].Texture, this.cursorPosition.X, this.cursorPosition.Y, 0, 0, 0, this.copy1x1Texture, 0, 0, 0, 0, 0, 1, 1, 1, 1);
                    this.canUseCopyTexture = false;
                }
                else
                {
                    this.graphicsContext.MapMemoryWithCallback(this.copy1x1Texture, MapMode.Read, 0, this.DecodeDepthFromPixel);
                }

                // Recomputed on every call that passes the bounds check, even when no new depth
                // has been decoded yet, using the last cursorDepth.
                if (drawContext is CameraDrawContext context)
                {
                    this.cursorWorldPosition = this.ScreenToWorldPosition(context);
                }
            }
        }

        /// <summary>
        /// sRGB byte → linear float using the exact piecewise function.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static float SrgbByteToLinear(byte c)
        {
            // Example: byte 10 gives 0.0392, which is below 0.04045, so the result is 0.0392 /
            // 12.92 ≈ 0.00304; byte 255 gives exactly 1.
            float v = c / 255.0f;
            return v <= 0.04045f
                ? v / 12.92f
                : MathF.Pow((v + 0.055f) / 1.055f, 2.4f);
        }

        /// <summary>
        /// Extract depth from encoded RGB value
        /// This method executed when mapping the render target copy
        /// </summary>
        /// <param name="mappedData">The mapped data with the encoded depth</param>
        private unsafe void DecodeDepthFromPixel(MappedResource mappedData)
        {
            // Reads the four bytes of the single RGBA8 pixel as one uint and unmaps at once, so
            // the next call can record a new copy.
            uint argb = *(uint*)mappedData.Data;
            this.graphicsContext.UnmapMemory(this.copy1x1Texture);

            this.canUseCopyTexture = true;

            // BitConverter returns bytes in machine order, so on little-endian hosts byte 0 is the
            // first channel stored in the pixel.
            var depthInfo = BitConverter.GetBytes(argb);
            if (this.ApplyGammaFixOnCursorWorldPosition)
            {
                // Uses the same base-255 weighting as the other branch, but each byte is already
                // linearized into 0..1, so the weights become 1, 1/255 and 1/65025.
                this.cursorDepth = SrgbByteToLinear(depthInfo[0])
                                 + (SrgbByteToLinear(depthInfo[1]) / 255f)
                                 + (SrgbByteToLinear(depthInfo[2]) / 65025f);
            }
            else
            {
                // The three bytes form a base-255 fraction with weights 1/255, 1/255² and 1/255³.
                // For example, bytes 128, 0, 0 give 128/255 ≈ 0.502, and each following byte adds
                // precision 255 times finer.
                this.cursorDepth = depthInfo[0] / 255f
                                 + (depthInfo[1] / 65025f)
                                 + (depthInfo[2] / 16581375f);
            }
        }

        /// <summary>
        /// Translate a 2D position using the viewport into 3D world position using the current camera
        /// </summary>
        private Vector3 ScreenToWorldPosition(CameraDrawContext drawContext)
        {
            var display = drawContext.Camera.Display;
            // Uses the unflipped mouse position here, not cursorPosition.
            var screenPosition = new Vector2(display.MouseDispatcher.Position.X, display.MouseDispatcher.Position.Y);

            Ray ray = default;
            drawContext.Camera.CalculateRay(ref screenPosition, ref ray);

            // Transform depth from NDC into distance; the result must account for any fog applied to the Gaussian Splatting.
            var depth = this.cursorDepth / MathF.Cos(Vector3.Angle(ray.Direction, drawContext.Camera.Transform.Forward));
            // The decoded depth is divided by the cosine of the ray's angle from the camera
            // forward, then scaled by the near-to-far span. For example, cursorDepth 0.1, cosine
            // 0.8, near 0.1 and far 100.1 give 0.125 × 100 = 12.5 units along the ray from its
            // origin.
            var worldPosition = ray.Position + ray.Direction * (depth * (drawContext.FarPlane - drawContext.NearPlane));

            return worldPosition;
        }

        /// <summary>
        /// Handles a new splat order produced by the sorter and updates the order texture.
        /// </summary>
        private void SplatSorter_OrderUpdated(uint[] newOrder)
        {
            // True only for a WebGL2 browser build whose sorter is single-threaded.
            var isBrowserNonMultithread = this.graphicsContext.BackendType == GraphicsBackend.WebGL2 && OperatingSystem.IsBrowser() && !this.splatSorter.IsMultithread;

            // These conditions must be satisfied for the MapMemoryCallback-based update path to be taken:
            // - True async sorter on wasm builds (non-synchronous behavior)
            // - Any other builds
            if (this.graphicsContext.BackendType == GraphicsBackend.Metal || this.graphicsContext.BackendType == GraphicsBackend.WebGL2 && !isBrowserNonMultithread)
            {
                // Metal, and WebGL2 outside the single-threaded browser case, defer the upload to
                // the foreground task; every other backend, including that case, uploads inline on
                // the calling thread.
                EvergineForegroundTask.Run(() => this.UpdateSplatOrderTexture(newOrder));
            }
            else
            {
                this.UpdateSplatOrderTexture(newOrder);
            }
        }

        private void UpdateSplatOrderTexture(uint[] newOrder)
        {
            // Skips null orders and callbacks that arrive after Destroy has cleared the texture.
            if (this.splatOrderTexture != null && newOrder != null)
            {
                this.graphicsContext.UpdateTextureData(this.splatOrderTexture, newOrder);
            }
        }

        protected virtual void CreateMeshes()
        {
            var vertexCount = this.NumSplats * 2; // To render 2.0 Splat Quad, 2x more vertices
            // Neither mesh has vertex buffers, only counts: 2 × NumSplats vertices as a triangle
            // list, and NumSplats points. Their bounding boxes stay null until CreateSplatTextures
            // assigns the loaded AABB.
            this.mesh = new Mesh(System.Array.Empty<VertexBuffer>(), PrimitiveTopology.TriangleList, vertexCount, 0) { BoundingBox = null };
            this.pointMesh = new Mesh(System.Array.Empty<VertexBuffer>(), PrimitiveTopology.PointList, this.NumSplats, 0) { BoundingBox = null };
        }

        private unsafe void CreateSplatTextures()
        {
            int textureNumPixels = this.TextureSize.Width * this.TextureSize.Height;
            int shTextureLayerCount = this.GetRequiredSHTextureLayerCount();
            var gpuSourceDataSupported = GSplatGpuSourceData.IsSupported(this.graphicsContext);
            var gpuSourceSHTextureLayerCount = this.HasSHInformation ? shTextureLayerCount : 0;
            // GPU source data needs backend support and, when SH exists, all four SH layers. That
            // happens only for SceneSHBands of 3 or more, so scenes with 1 or 2 bands use
            // textures.
            var createGpuSourceData = gpuSourceDataSupported && (!this.HasSHInformation || gpuSourceSHTextureLayerCount == 4);

            // Create Texture data
            this.splatOrderTexture = this.CreateOrderTexture();

            // The arrays cover every texture pixel, including padding beyond NumSplats; for
            // example, 10 splats on a 4×3 texture leave 2 unused entries.
            GSplatHelpers.ColorHalf[] colors = new GSplatHelpers.ColorHalf[textureNumPixels];
            GSplatHelpers.TransformA[] transformAData = new GSplatHelpers.TransformA[textureNumPixels];
            GSplatHelpers.TransformB[] transformBData = new GSplatHelpers.TransformB[textureNumPixels];

            // Let inherited classes manage different binary formats
            this.FillTextureData(colors, transformAData, transformBData, out BoundingBox aabb);

            // Both meshes share the AABB reported by the subclass, which replaces their null
            // bounding boxes.
            this.mesh.BoundingBox = aabb;
            this.pointMesh.BoundingBox = aabb;

            // Fill SH Data
            UInt4[] sh1to3Data = null;
            UInt4[] sh4to7Data = null;
            UInt4[] sh8to11Data = null;
            UInt4[] sh12to15Data = null;

            // Layer arrays are allocated only as far as GetRequiredSHTextureLayerCount asks; the
            // rest stay null and reach FillSHData as null.
            if (this.HasSHInformation)
            {
                sh1to3Data = new UInt4[textureNumPixels];

                if (shTextureLayerCount >= 2)
                {
                    sh4to7Data = new UInt4[textureNumPixels];
                }

                if (shTextureLayerCount >= 3)
                {
                    sh8to11Data = new UInt4[textureNumPixels];
                }

                if (shTextureLayerCount >= 4)
                {
                    sh12to15Data = new UInt4[textureNumPixels];
                }

                this.FillSHData(sh12to15Data, sh8to11Data, sh4to7Data, sh1to3Data);
            }

            this.CreateGpuSourceData(createGpuSourceData, gpuSourceDataSupported, colors, transformAData, transformBData, sh1to3Data, sh4to7Data, sh8to11Data, sh12to15Data);

            // Per-splat textures are built only when no GPU source data was created.
            bool uploadTextureGpuData = this.gpuSourceData == null;

            // Upload texture data
            if (uploadTextureGpuData)
            {
                // Fixed array to get struct data pointer
                fixed (GSplatHelpers.ColorHalf* p = colors)
                {
                    // Row pitch is width × struct size and slice pitch covers the whole texture,
                    // so the array has to be laid out row by row with no padding.
                    uint colorBufferRowPitch = (uint)this.TextureSize.Width * (uint)sizeof(GSplatHelpers.ColorHalf);
                    uint colorBufferSlicePitch = colorBufferRowPitch * (uint)this.TextureSize.Height;
                    var dataBox = new DataBox((nint)p, colorBufferRowPitch, colorBufferSlicePitch);
                    this.colorTexture = this.CreateTexture("splatColor", PixelFormat.R16G16B16A16_Float, this.TextureSize, [dataBox]);
                }

                // Fixed array to get struct data pointer
                fixed (GSplatHelpers.TransformA* p = transformAData)
                {
                    uint transformABufferRowPitch = (uint)this.TextureSize.Width * (uint)Unsafe.SizeOf<GSplatHelpers.TransformA>();
                    uint transformABufferSlicePitch = transformABufferRowPitch * (uint)this.TextureSize.Height;
                    var dataBox = new DataBox((nint)p, transformABufferRowPitch, transformABufferSlicePitch);
                    this.transformATexture = this.CreateTexture("transformA", PixelFormat.R32G32B32A32_UInt, this.TextureSize, [dataBox]);
                }

                // Fixed array to get struct data pointer
                fixed (GSplatHelpers.TransformB* p = transformBData)
                {
                    uint transformBBufferRowPitch = (uint)this.TextureSize.Width * (uint)Unsafe.SizeOf<GSplatHelpers.TransformB>();
                    uint transformBBufferSlicePitch = transformBBufferRowPitch * (uint)this.TextureSize.Height;
                    var dataBox = new DataBox((nint)p, transformBBufferRowPitch, transformBBufferSlicePitch);
                    this.transformBTexture = this.CreateTexture("transformB", PixelFormat.R16G16B16A16_Float, this.TextureSize, [dataBox]);
                }

                if (this.HasSHInformation)
                {
                    this.splatSHTexture = this.CreateSplatSHTexture(sh1to3Data, sh4to7Data, sh8to11Data, sh12to15Data);
                }
            }

            // Created on both paths, because cursor depth readback needs it even when splat data
            // lives in GPU buffers.
            TextureDescription description = new TextureDescription()
            {
                ArraySize = 1,
                Width = 1,
                Height = 1,
                Format = PixelFormat.R8G8B8A8_UNorm,
                Depth = 1,
                MipLevels = 1,
                CpuAccess = ResourceCpuAccess.Read,
                SampleCount = TextureSampleCount.None,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Staging,
                Flags = TextureFlags.None,
            };
            this.copy1x1Texture = this.graphicsContext.Factory.CreateTexture(ref description);

            // Packs the splat count and the texture width into one shader parameter; the point
            // material receives the same pair.
            this.gaussianSplattingMaterial.ViewportParams_Tex_params = new UInt2((uint)this.NumSplats, (uint)this.TextureSize.Width);
            this.gaussianSplattingMaterial.SplatOrder = this.splatOrderTexture;

            // Texture bindings happen only on the texture path; with GPU source data these stay
            // unbound, and CreateViewDataResources binds the view data buffer instead.
            if (uploadTextureGpuData)
            {
                this.gaussianSplattingMaterial.SplatColor = this.colorTexture;
                this.gaussianSplattingMaterial.TransformA = this.transformATexture;
                this.gaussianSplattingMaterial.TransformB = this.transformBTexture;
            }

            if (this.selectionTexture != null)
            {
                this.gaussianSplattingMaterial.SelectionTexture = this.selectionTexture;
                this.gaussianSplattingMaterial.ViewportParams_CurrentSelectionID = this.currentSelectionID;
            }

            // Only matters when the point material was created before this call; it then receives
            // the freshly created textures.
            if (uploadTextureGpuData && this.gaussianSplattingPointMaterial != null)
            {
                this.gaussianSplattingPointMaterial.Properties_Tex_params = new UInt2((uint)this.NumSplats, (uint)this.TextureSize.Width);
                this.gaussianSplattingPointMaterial.TransformA = this.transformATexture;
                if (this.selectionTexture != null)
                {
                    this.gaussianSplattingPointMaterial.SelectionTexture = this.selectionTexture;
                }
            }

            if (uploadTextureGpuData && this.HasSHInformation)
            {
                this.gaussianSplattingMaterial.SplatSH = this.splatSHTexture;
            }

            // Explicit release large temporal texture data
            colors = null;
            transformAData = null;
            transformBData = null;

            // Explicit release large temporal array data
            sh1to3Data = null;
            sh4to7Data = null;
            sh8to11Data = null;
            sh12to15Data = null;

            // Forces a collection only in browser builds, so the arrays released above are
            // reclaimed before more GPU resources are created.
            CollectAfterLargeStagingRelease();
            // Must run after gpuSourceData and selectionTexture exist and before
            // UpdateMaterialDirectives, so VIEW_DATA is included when the preprocessor is built.
            this.CreateViewDataResources();
            this.UpdateMaterialDirectives();
        }

        private void CreateGpuSourceData(bool createGpuSourceData, bool gpuSourceDataSupported, GSplatHelpers.ColorHalf[] colors, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, UInt4[] sh1to3Data, UInt4[] sh4to7Data, UInt4[] sh8to11Data, UInt4[] sh12to15Data)
        {
            // Leaves gpuSourceData null, which sends CreateSplatTextures down the texture upload
            // path.
            if (!gpuSourceDataSupported || !createGpuSourceData)
            {
                return;
            }

            // The filled CPU arrays go in together with any null SH layers, and the count passed
            // is NumSplats rather than the padded texture size.
            this.gpuSourceData = new GSplatGpuSourceData(this.graphicsContext, this.NumSplats, colors, transformAData, transformBData, sh1to3Data, sh4to7Data, sh8to11Data, sh12to15Data);
        }

        private void CreateViewDataResources()
        {
            // Needs compute support as well as gpuSourceData; without them no preprocessor is
            // built and the VIEW_DATA directive stays off.
            if (!this.graphicsContext.Capabilities.IsComputeShaderSupported || this.gpuSourceData == null)
            {
                return;
            }

            this.viewDataPreprocessor = new GSplatViewDataPreprocessor(this.graphicsContext, (uint)this.NumSplats, this.TextureSize, this.selectionTexture, this.gpuSourceData);
            this.gaussianSplattingMaterial.SplatViewData = this.viewDataPreprocessor.ViewDataBuffer;
        }

        private unsafe Texture CreateSplatSHTexture(UInt4[] sh1to3Data, UInt4[] sh4to7Data, UInt4[] sh8to11Data, UInt4[] sh12to15Data)
        {
            // Collects the non-null layers in band order, and each becomes one slice of the
            // texture array; for example, 2 SH bands give 3 slices.
            var dataPtrs = new List<UInt4[]>();
            if (sh1to3Data != null)
            {
                dataPtrs.Add(sh1to3Data);
            }

            if (sh4to7Data != null)
            {
                dataPtrs.Add(sh4to7Data);
            }

            if (sh8to11Data != null)
            {
                dataPtrs.Add(sh8to11Data);
            }

            if (sh12to15Data != null)
            {
                dataPtrs.Add(sh12to15Data);
            }

            GCHandle[] pinnedArrays = new GCHandle[dataPtrs.Count];
            var dataBoxes = new DataBox[dataPtrs.Count];

            uint shBufferRowPitch = (uint)this.TextureSize.Width * (uint)Unsafe.SizeOf<UInt4>();
            uint shBufferSlicePitch = shBufferRowPitch * (uint)this.TextureSize.Height;

            try
            {
                for (int i = 0; i < dataPtrs.Count; i++)
                {
                    // Each array is pinned so its address stays fixed while the factory reads it.
                    // The finally block frees only the handles that were allocated, even if
                    // creation throws.
                    pinnedArrays[i] = GCHandle.Alloc(dataPtrs[i], GCHandleType.Pinned);
                    dataBoxes[i] = new DataBox(pinnedArrays[i].AddrOfPinnedObject(), shBufferRowPitch, shBufferSlicePitch);
                }

                TextureDescription description = new()
                {
                    ArraySize = (uint)dataBoxes.Length,
                    Width = (uint)this.TextureSize.Width,
                    Height = (uint)this.TextureSize.Height,
                    Format = PixelFormat.R32G32B32A32_UInt,
                    Depth = 1,
                    MipLevels = 1,
                    CpuAccess = ResourceCpuAccess.None,
                    SampleCount = TextureSampleCount.None,
                    Type = TextureType.Texture2DArray,
                    Usage = ResourceUsage.Default,
                    Flags = TextureFlags.ShaderResource,
                };

                return this.graphicsContext.Factory.CreateTexture(dataBoxes, ref description, "splatSHTexture");
            }
            finally
            {
                for (int i = 0; i < pinnedArrays.Length; i++)
                {
                    if (pinnedArrays[i].IsAllocated)
                    {
                        pinnedArrays[i].Free();
                    }
                }
            }
        }

        /// <summary>
        /// Maps the clamped band count to a layer count: 0 without SH, 1 for a single band, 3 for
        /// two bands, and 4 for three or more. Each layer stores one UInt4 per pixel.
        /// </summary>
        private int GetRequiredSHTextureLayerCount()
        {
            if (!this.HasSHInformation)
            {
                return 0;
            }

            // SH bands use: 1:3 floats per splat, 2:8 floats per splat, 3:15 floats per splat
            var shBands = Math.Min(this.SceneSHBands, 3);
            if (shBands <= 1)
            {
                return 1;
            }
            else if (shBands == 2)
            {
                return 3;
            }

            return 4;
        }

        private void UpdateMaterialDirectives()
        {
            // Both lists are rebuilt from scratch from the current flags, so the order in which
            // properties change does not matter.
            var shaderDirectives = new List<string>();

            if (this.HasSHInformation)
            {
                var currentSHBands = Math.Min(this.SceneSHBands, this.SHBands);
                if (currentSHBands > 0)
                {
                    // Example: SceneSHBands 3 with SHBands 1 gives USE_SH1, while SHBands 0 adds
                    // no SH directive.
                    shaderDirectives.Add($"USE_SH{currentSHBands}");
                }
            }

            if (this.RenderDepth)
            {
                shaderDirectives.Add("DEPTH_AS_COLOR");
            }

            if (this.EncodeDepthInCursorPixel)
            {
                shaderDirectives.Add("ENCODE_DEPTH");
            }

            if (this.renderSelection && this.selectionTexture != null)
            {
                shaderDirectives.Add("RENDER_SELECTION");
            }

            if (this.viewDataPreprocessor != null)
            {
                shaderDirectives.Add("VIEW_DATA");
            }

            if (this.gaussianSplattingMaterial != null)
            {
                // Before a material exists nothing is applied; CreateSplatTextures and
                // CreatePointRendererResources call this again once their materials exist.
                this.gaussianSplattingMaterial.ActiveDirectivesNames = [.. shaderDirectives];
            }

            if (this.gaussianSplattingPointMaterial != null)
            {
                var pointDirectives = new List<string>();
                // The point material only has selection and source-data variants; the depth, SH
                // and cursor-encoding directives apply to the main material alone.
                if (this.renderSelection && this.selectionTexture != null)
                {
                    pointDirectives.Add("RENDER_SELECTION");
                }

                if (this.gpuSourceData != null)
                {
                    pointDirectives.Add("GPU_SOURCE_DATA");
                }

                this.gaussianSplattingPointMaterial.ActiveDirectivesNames = [.. pointDirectives];
            }
        }

        protected virtual unsafe Texture CreateOrderTexture()
        {
            int textureNumPixels = this.TextureSize.Width * this.TextureSize.Height;

            uint[] orderData = new uint[textureNumPixels];
            // Starts as the identity order 0..N-1 over every pixel, padding included, so the scene
            // draws before any sorter reports.
            for (uint i = 0; i < textureNumPixels; i++)
            {
                orderData[i] = i;
            }

            fixed (uint* p = &orderData[0])
            {
                uint orderBufferRowPitch = (uint)(this.TextureSize.Width * sizeof(uint));
                uint orderBufferSlicePitch = orderBufferRowPitch * (uint)this.TextureSize.Height;
                var dataBox = new DataBox((nint)p, orderBufferRowPitch, orderBufferSlicePitch);

                // Metal and Vulkan get a texture with unordered access and no CPU write access;
                // other backends get a CPU-writable texture through CreateTexture.
                if (this.graphicsContext.BackendType == GraphicsBackend.Metal || this.graphicsContext.BackendType == GraphicsBackend.Vulkan)
                {
                    var staticDescription = new TextureDescription()
                    {
                        ArraySize = 1,
                        Width = (uint)this.TextureSize.Width,
                        Height = (uint)this.TextureSize.Height,
                        Format = PixelFormat.R32_UInt,
                        Depth = 1,
                        MipLevels = 1,
                        CpuAccess = ResourceCpuAccess.None,
                        SampleCount = TextureSampleCount.None,
                        Type = TextureType.Texture2D,
                        Usage = ResourceUsage.Default,
                        Flags = TextureFlags.ShaderResource | TextureFlags.UnorderedAccess,
                    };

                    // Create without the write enable flag
                    return this.graphicsContext.Factory.CreateTexture([dataBox], ref staticDescription, "splatOrderTexture");
                }

                return this.CreateTexture("splatOrderTexture", PixelFormat.R32_UInt, this.TextureSize, [dataBox], true);
            }
        }

        protected virtual unsafe Texture CreateSelectionTexture()
        {
            int textureNumPixels = this.TextureSize.Width * this.TextureSize.Height;
            // One byte per pixel, all zero, so every splat starts with no selection bits set.
            byte[] selectionData = new byte[textureNumPixels];
            for (int i = 0; i < textureNumPixels; i++)
            {
                selectionData[i] = 0;
            }

            fixed (byte* p = &selectionData[0])
            {
                // Row pitch equals the width because R8_UInt uses one byte per pixel.
                uint colorBufferRowPitch = (uint)this.TextureSize.Width;
                uint colorBufferSlicePitch = colorBufferRowPitch * (uint)this.TextureSize.Height;
                DataBox dataBox = new((nint)p, colorBufferRowPitch, colorBufferSlicePitch);

                var desc = new TextureDescription
                {
                    ArraySize = 1,
                    Width = (uint)this.TextureSize.Width,
                    Height = (uint)this.TextureSize.Height,
                    Format = PixelFormat.R8_UInt,
                    Depth = 1,
                    MipLevels = 1,
                    CpuAccess = ResourceCpuAccess.None,
                    SampleCount = TextureSampleCount.None,
                    Type = TextureType.Texture2D,
                    Usage = ResourceUsage.Default,
                    Flags = TextureFlags.ShaderResource | TextureFlags.UnorderedAccess,
                };

                // Create without the write enable flag
                Texture splatSelectionTexture = this.graphicsContext.Factory.CreateTexture([dataBox], ref desc, "SelectionTexture");
                splatSelectionTexture.Name = "SelectionTexture";
                dataBox.Dispose();

                return splatSelectionTexture;
            }
        }

        /// <summary>
        /// Calculate the Size of the splat texture to hold our splat data.
        /// </summary>
        /// <returns><see cref="Size"/> instance.</returns>
        protected Size CalcTextureSize()
        {
            // Near-square layout: 10 splats give width ceil(√10) = 4 and height ceil(10/4) = 3, a
            // 4×3 texture with 2 spare pixels, while 16 splats give exactly 4×4.
            int width = (int)Math.Ceiling(Math.Sqrt(this.NumSplats));
            int height = (int)Math.Ceiling((float)this.NumSplats / width);
            return new Size(
                width,
                height);
        }

        /// <summary>
        /// Basic texture creation method using Size information
        /// </summary>
        /// <param name="name">Texture name</param>
        /// <param name="textureFormat">Pixel format</param>
        /// <param name="size">Width and depth sizes</param>
        /// <param name="dataBoxes">optional data for pre-loaded information</param>
        /// <param name="writeEnabled">Marks the texture is mapped for writing information CPU side. This makes this texture not readable on GPU
        /// but mappeable for writing. Enabling this is a common pattern to do not re-create textures when content is expected to change</param>
        /// <returns>Texture instance</returns>
        protected Texture CreateTexture(string name, PixelFormat textureFormat, Size size, DataBox[] dataBoxes = null, bool writeEnabled = false)
        {
            // writeEnabled only switches CPU access to Write; usage stays Default and the texture
            // keeps its ShaderResource flag.
            var description = new TextureDescription()
            {
                ArraySize = 1,
                Width = (uint)this.TextureSize.Width,
                Height = (uint)this.TextureSize.Height,
                Format = textureFormat,
                Depth = 1,
                MipLevels = 1,
                CpuAccess = writeEnabled ? ResourceCpuAccess.Write : ResourceCpuAccess.None,
                SampleCount = TextureSampleCount.None,
                Type = TextureType.Texture2D,
                Usage = ResourceUsage.Default,
                Flags = TextureFlags.ShaderResource,
            };

            return this.graphicsContext.Factory.CreateTexture(dataBoxes, ref description, name);
        }

        private static void CollectAfterLargeStagingRelease()
        {
            // Does nothing outside the browser.
            if (!OperatingSystem.IsBrowser())
            {
                return;
            }

            GC.Collect();
        }

        public void SetupExportResources(CommandBuffer commandBuffer)
        {
            // OpenGL and DirectX11 get no staging copy, so exports there write every splat without
            // selection filtering.
            if (this.graphicsContext.BackendType != GraphicsBackend.OpenGL && this.graphicsContext.BackendType != GraphicsBackend.DirectX11)
            {
                var selectionTexDescription = this.selectionTexture.Description;
                selectionTexDescription.CpuAccess = ResourceCpuAccess.Read;
                selectionTexDescription.Usage = ResourceUsage.Staging;
                selectionTexDescription.Flags = TextureFlags.None;

                this.selectionTextureStaging = this.graphicsContext.Factory.CreateTexture(ref selectionTexDescription, "SelectionTextureStaging");

                // The copy is only recorded here, so the command buffer has to execute before an
                // export maps the staging texture. Each export disposes the staging texture after
                // reading it.
                commandBuffer.CopyTextureDataTo(this.selectionTexture, 0, 0, 0, 0, 0, this.SelectionTextureStaging, 0, 0, 0, 0, 0, this.selectionTexture.Description.Width, this.selectionTexture.Description.Height, 1, 1);
            }
        }

        /// <summary>
        /// Write the compressed PLY file header
        /// </summary>
        /// <param name="destination">Stream where it writes the information</param>
        private void WriteCompressedPLYHeader(Stream destination, int validSplatCount, int chunkCount)
        {
            using StreamWriter writer = new StreamWriter(destination, Encoding.ASCII, 1024, leaveOpen: true);
            // Forces LF line endings on every platform, and leaveOpen keeps the stream usable for
            // the binary body written after the header.
            writer.NewLine = "\n";
            writer.WriteLine("ply");
            writer.WriteLine("format binary_little_endian 1.0");
            writer.WriteLine("comment Evergine Gaussian Splatting Export");
            // The counts declared here must match what is written later: chunkCount chunk records
            // of 12 floats, then validSplatCount packed vertices.
            writer.WriteLine($"element chunk {chunkCount}");
            writer.WriteLine("property float min_x");
            writer.WriteLine("property float min_y");
            writer.WriteLine("property float min_z");
            writer.WriteLine("property float max_x");
            writer.WriteLine("property float max_y");
            writer.WriteLine("property float max_z");
            writer.WriteLine("property float min_scale_x");
            writer.WriteLine("property float min_scale_y");
            writer.WriteLine("property float min_scale_z");
            writer.WriteLine("property float max_scale_x");
            writer.WriteLine("property float max_scale_y");
            writer.WriteLine("property float max_scale_z");
            writer.WriteLine($"element vertex {validSplatCount}");
            writer.WriteLine("property uint packed_position");
            writer.WriteLine("property uint packed_rotation");
            writer.WriteLine("property uint packed_scale");
            writer.WriteLine("property uint packed_color");
            // Declares 45 single-byte properties per splat, matching the 45-byte slices copied
            // from GetSHData.
            if (this.HasSHInformation)
            {
                writer.WriteLine($"element sh {validSplatCount}");
                for (int i = 0; i < 45; i++)
                {
                    writer.WriteLine($"property uchar f_rest_{i}");
                }
            }

            writer.WriteLine("end_header");
            // Flushes so the header bytes reach the stream before the binary data that is written
            // to it directly.
            writer.Flush();
        }

        /// <summary>
        /// Exports all the gaussians in the scene as a .splat
        /// </summary>
        /// <param name="destination">Destination stream where this method will write the .splat files</param>
        /// <returns>Number of splats exported.</returns>
        public unsafe int ExportAsSplat(Stream destination)
        {
            // Rejects null or non-writable streams before any GPU memory is mapped.
            if (destination == null || !destination.CanWrite)
            {
                throw new ArgumentException("Destination stream must be writable", nameof(destination));
            }

            // Splats are indexed in the same order as texture pixels, which lets index i address
            // its selection byte below.
            Span<Splat> gaussians = this.GetSplats();
            // Returns 0 without writing anything when the scene or the splat span is empty.
            if (!this.IsValid || gaussians == Span<Splat>.Empty || gaussians.Length == 0)
            {
                return 0; // Nothing to export
            }

            // Without a selection texture or a staging copy, every splat is written as raw Splat
            // structs in one call.
            if (this.SelectionTexture == null || this.SelectionTextureStaging == null)
            {
                Span<byte> bytesSpan = MemoryMarshal.AsBytes<Splat>(gaussians);
                destination.Write(bytesSpan);
                return gaussians.Length;
            }

            MappedResource mapped = this.graphicsContext.MapMemory(this.SelectionTextureStaging, MapMode.Read);
            int textureWidth = (int)this.SelectionTexture.Description.Width;
            byte* src = (byte*)mapped.Data;
            int rowPitch = (int)mapped.RowPitch;
            // Writes in batches from a pooled array of at least min(8192, count) splats; the pool
            // may return a larger array, and a batch is flushed whenever that array fills.
            int chunkCapacity = Math.Min(8192, gaussians.Length);
            var pool = System.Buffers.ArrayPool<Splat>.Shared;
            Splat[] buffer = pool.Rent(chunkCapacity);
            int bufferCount = 0;
            int visibleCount = 0;

            try
            {
                for (int i = 0, iCount = gaussians.Length; i < iCount; i++)
                {
                    // Maps splat index to texel. For example, width 4 and i = 10 give row 2 and
                    // column 2, read at 2 × rowPitch + 2, because the mapped row pitch can exceed
                    // the width.
                    int row = i / textureWidth;
                    int column = i - (row * textureWidth);
                    // Splats whose selection byte has the 0x80 bit set are left out of the file.
                    if ((src[(row * rowPitch) + column] & 0x80) != 0)
                    {
                        continue;
                    }

                    buffer[bufferCount++] = gaussians[i];
                    if (bufferCount == buffer.Length)
                    {
                        Span<byte> bytesSpan = MemoryMarshal.AsBytes<Splat>(buffer.AsSpan(0, bufferCount));
                        destination.Write(bytesSpan);
                        visibleCount += bufferCount;
                        bufferCount = 0;
                    }
                }

                if (bufferCount > 0)
                {
                    Span<byte> bytesSpan = MemoryMarshal.AsBytes<Splat>(buffer.AsSpan(0, bufferCount));
                    destination.Write(bytesSpan);
                    visibleCount += bufferCount;
                }
            }
            finally
            {
                // Runs even if a write throws: it unmaps and disposes the staging texture and
                // returns the pooled buffer.
                this.graphicsContext.UnmapMemory(this.SelectionTextureStaging);
                this.SelectionTextureStaging.Dispose();
                pool.Return(buffer);
            }

            return visibleCount;
        }

        /// <summary>
        /// Writes a compressed PLY in four stages. It filters splats by selection, orders them
        /// along a 3D Hilbert curve within the filtered bounds, and groups them into chunks of 256
        /// with per-chunk position and log-scale bounds. It then writes the header, chunk bounds,
        /// packed vertices and, when present, SH bytes. It returns the number of splats written and
        /// closes the stream.
        /// </summary>
        public unsafe int ExportAsCompressedPLY(Stream destination)
        {
            if (destination == null || !destination.CanWrite)
            {
                throw new ArgumentException("Destination stream must be writable", nameof(destination));
            }

            Span<Splat> gaussians = this.GetSplats();
            if (!this.IsValid || gaussians == Span<Splat>.Empty || gaussians.Length == 0)
            {
                return 0; // Nothing to export
            }

            var pool = System.Buffers.ArrayPool<Splat>.Shared;

            // Portion of the gaussians setup
            var splatFilterPool = pool.Rent(gaussians.Length);
            // Keeps each kept splat's original index, so its SH bytes can still be found after
            // sorting.
            int[] validGaussianIndices = System.Buffers.ArrayPool<int>.Shared.Rent(gaussians.Length);
            int validSplatCount = 0;
            // The bounds start inverted so the first kept splat sets both; they end up spanning
            // only the kept splats.
            Vector3 outMin = new Vector3(float.MaxValue);
            Vector3 outMax = new Vector3(float.MinValue);

            // 1) Filter & gather AABB over only valid splats
            if (this.SelectionTexture == null || this.SelectionTextureStaging == null)
            {
                gaussians.CopyTo(splatFilterPool.AsSpan(0, gaussians.Length));
                for (int i = 0; i < gaussians.Length; i++)
                {
                    validGaussianIndices[i] = i;
                    outMin = Vector3.Min(outMin, gaussians[i].Position);
                    outMax = Vector3.Max(outMax, gaussians[i].Position);
                }

                validSplatCount = gaussians.Length;
            }
            else
            {
                MappedResource mapped = this.graphicsContext.MapMemory(this.SelectionTextureStaging, MapMode.Read);
                int textureWidth = (int)this.SelectionTexture.Description.Width;
                try
                {
                    byte* src = (byte*)mapped.Data;
                    int rowPitch = (int)mapped.RowPitch;

                    for (int i = 0, iCount = gaussians.Length; i < iCount; i++)
                    {
                        int row = i / textureWidth;
                        int column = i - (row * textureWidth);
                        if ((src[(row * rowPitch) + column] & 0x80) != 0)
                        {
                            continue;
                        }

                        splatFilterPool[validSplatCount] = gaussians[i];
                        validGaussianIndices[validSplatCount] = i;
                        validSplatCount++;
                        outMin = Vector3.Min(outMin, gaussians[i].Position);
                        outMax = Vector3.Max(outMax, gaussians[i].Position);
                    }
                }
                finally
                {
                    this.graphicsContext.UnmapMemory(this.SelectionTextureStaging);
                    this.SelectionTextureStaging.Dispose();
                }
            }

            (Splat, int)[] zipGaussian = new (Splat, int)[validSplatCount];
            for (int i = 0; i < validSplatCount; i++)
            {
                zipGaussian[i] = (splatFilterPool[i], validGaussianIndices[i]);
            }

            // 2) Spatial sort along a 3D Hilbert curve
            System.Array.Sort(zipGaussian, 0, validSplatCount,
                Comparer<(Splat, int)>.Create((a, b) =>
                {
                    // The comparer recomputes both Hilbert keys on every comparison, normalizing
                    // positions by the filtered bounds outMin and outMax.
                    return GSplatHelpers.Hilbert3(ref a.Item1.Position, ref outMin, ref outMax)
                           .CompareTo(
                                GSplatHelpers.Hilbert3(ref b.Item1.Position, ref outMin, ref outMax));
                }));

            // Copy back from ZipGaussian
            for (int i = 0; i < validSplatCount; i++)
            {
                splatFilterPool[i] = zipGaussian[i].Item1;
                validGaussianIndices[i] = zipGaussian[i].Item2;
            }

            //------ PLY -----

            // 3) Compute per‑chunk AABBs (256 splats per chunk)
            int chunkSize = 256;
            // Ceiling division: 600 splats give (600 + 255) / 256 = 3 chunks.
            int chunkCount = (validSplatCount + chunkSize - 1) / chunkSize;

            // The header is written only once both counts are known, and before any binary data.
            this.WriteCompressedPLYHeader(destination, validSplatCount, chunkCount);

            // 3b) Pack each splat slot and write
            PLYChunk[] chunks = System.Buffers.ArrayPool<PLYChunk>.Shared.Rent(chunkCount);
            for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
            {
                int baseIdx = chunkIndex * chunkSize;
                // The last chunk takes the remainder: with 600 splats, chunk 2 starts at index 512
                // and holds 88.
                int chunkSplatCount = Math.Min(chunkSize, validSplatCount - (chunkIndex * chunkSize));
                Vector3 chunkMinP = new(float.MaxValue);
                Vector3 chunkMaxP = new(float.MinValue);
                Vector3 chunkMinS = new(float.MaxValue);
                Vector3 chunkMaxS = new(float.MinValue);
                for (int i = baseIdx, iCount = baseIdx + chunkSplatCount; i < iCount; i++)
                {
                    ref readonly var g = ref splatFilterPool[i];
                    chunkMinP = Vector3.Min(chunkMinP, g.Position);
                    chunkMaxP = Vector3.Max(chunkMaxP, g.Position);
                    // Scale bounds are taken in log space after clamping to 1e-6, so zero or
                    // negative scales become log(1e-6) ≈ -13.8 instead of -∞ or NaN.
                    Vector3 ls = new(
                        MathF.Log(MathF.Max(g.Scale.X, 1e-6f)),
                        MathF.Log(MathF.Max(g.Scale.Y, 1e-6f)),
                        MathF.Log(MathF.Max(g.Scale.Z, 1e-6f)));
                    chunkMinS = Vector3.Min(chunkMinS, ls);
                    chunkMaxS = Vector3.Max(chunkMaxS, ls);
                }

                chunks[chunkIndex].MinPosition = chunkMinP;
                chunks[chunkIndex].MaxPosition = chunkMaxP;
                chunks[chunkIndex].MinScale = chunkMinS;
                chunks[chunkIndex].MaxScale = chunkMaxS;
            }

            // The chunk structs are written raw right after the header, in chunk order.
            Span<byte> bytes = MemoryMarshal.AsBytes<PLYChunk>(chunks.AsSpan(0, chunkCount));
            destination.Write(bytes);

            var plyVertices = System.Buffers.ArrayPool<PLYPackedVertex>.Shared.Rent(validSplatCount);
            for (int i = 0, splatIndex = 0; i < validSplatCount; i++, splatIndex++)
            {
                ref var splat = ref splatFilterPool[i];
                ref var outSplat = ref plyVertices[splatIndex];
                // The chunk follows from the sorted position; for example, splat 300 falls in
                // chunk 300 / 256 = 1.
                int cIdx = i / chunkSize;
                ref var chunk = ref chunks[cIdx];

                // Position: normalize into chunk and quantize
                Vector3 np = new(
                    (splat.Position.X - chunk.MinPosition.X) / (chunk.MaxPosition.X - chunk.MinPosition.X),
                    (splat.Position.Y - chunk.MinPosition.Y) / (chunk.MaxPosition.Y - chunk.MinPosition.Y),
                    (splat.Position.Z - chunk.MinPosition.Z) / (chunk.MaxPosition.Z - chunk.MinPosition.Z));
                // Each axis is mapped to 0..1 within the chunk's bounds before Pack111011
                // quantizes the three values into one uint.
                outSplat.PackedPosition = GSplatHelpers.Pack111011(np.X, np.Y, np.Z);

                // Rotation: normalize + pack
                splat.UnpackRotation(out var rotation);
                rotation.Normalize();
                // q and -q describe the same rotation, so flipping the sign leaves the orientation
                // unchanged.
                if (rotation.W < 0)
                {
                    // Keep the quaternion with a non-negative W component
                    rotation *= -1;
                }

                outSplat.PackedRotation = GSplatHelpers.PackQuaternion(rotation.W, rotation.X, rotation.Y, rotation.Z);

                // Scale: log → normalize in chunk → extract xyz → quantize
                Vector3 ls2 = new(
                    MathF.Log(MathF.Max(splat.Scale.X, 1e-6f)),
                    MathF.Log(MathF.Max(splat.Scale.Y, 1e-6f)),
                    MathF.Log(MathF.Max(splat.Scale.Z, 1e-6f)));
                Vector3 ns = new(
                    (ls2.X - chunk.MinScale.X) / (chunk.MaxScale.X - chunk.MinScale.X),
                    (ls2.Y - chunk.MinScale.Y) / (chunk.MaxScale.Y - chunk.MinScale.Y),
                    (ls2.Z - chunk.MinScale.Z) / (chunk.MaxScale.Z - chunk.MinScale.Z));
                // Applies the same clamp and log as the chunk pass, so each value falls within
                // that chunk's 0..1 scale range.
                outSplat.PackedScale = GSplatHelpers.Pack111011(ns.X, ns.Y, ns.Z);

                // Color: RGBA bytes packed little-endian
                outSplat.PackedColor = (uint)(splat.PackedColor.R << 24) |
                           (uint)(splat.PackedColor.G << 16) |
                           (uint)(splat.PackedColor.B << 8) |
                           (uint)(splat.PackedColor.A);
            }

            // Vertices are written in sorted order, matching the chunk assignment above.
            Span<byte> bytesSpan = MemoryMarshal.AsBytes(plyVertices.AsSpan(0, validSplatCount));
            destination.Write(bytesSpan);

            // Now write complete SH data
            if (this.HasSHInformation)
            {
                Span<byte> shData = this.GetSHData();
                for (int i = 0; i < validSplatCount; i++)
                {
                    // SH bytes are fetched by original index, so each written splat gets the bytes
                    // of the splat it came from; for example, original index 7 reads bytes 315 to
                    // 359.
                    int outIdx = validGaussianIndices[i] * 45;
                    destination.Write(shData.Slice(outIdx, 45));
                }
            }

            destination.Flush();
            // Closes the destination, so the caller cannot write to it after this returns.
            destination.Close();

            System.Buffers.ArrayPool<PLYPackedVertex>.Shared.Return(plyVertices);
            System.Buffers.ArrayPool<PLYChunk>.Shared.Return(chunks);
            pool.Return(splatFilterPool);
            System.Buffers.ArrayPool<int>.Shared.Return(validGaussianIndices);

            return validSplatCount;
        }

        /// <summary>
        /// Must set NumSplats before CreateResources runs, because the texture size and mesh vertex
        /// counts are derived from it.
        /// </summary>
        public abstract bool LoadData(Stream stream);

        /// <summary>
        /// Called from SetupSorter after the sorter is stored and before a GPU sorter receives the
        /// order texture.
        /// </summary>
        protected abstract void SetupSorterInternal();

        /// <summary>
        /// Every array has one entry per texture pixel, and the AABB returned here becomes the
        /// bounding box of both meshes.
        /// </summary>
        protected abstract void FillTextureData(GSplatHelpers.ColorHalf[] colorData, GSplatHelpers.TransformA[] transformAData, GSplatHelpers.TransformB[] transformBData, out BoundingBox aabb);

        /// <summary>
        /// Parameters arrive highest layer first. Layers not needed for SceneSHBands are null,
        /// while sh1to3Data is always allocated when SH exists.
        /// </summary>
        protected abstract void FillSHData(UInt4[] sh12to15Data, UInt4[] sh8to11Data, UInt4[] sh4to7Data, UInt4[] sh1to3Data);

        public abstract bool GetCentersData(out IntPtr centersDataPtr, out UInt32 centersDataSize, out LayoutDescription layoutDescription);

        /// <summary>
        /// Index order must match texture pixel order, because the exports use it to read each
        /// splat's selection byte.
        /// </summary>
        public abstract Span<Splat> GetSplats();

        /// <summary>
        /// Compressed PLY export reads 45 bytes per splat from this span, starting at original
        /// index × 45.
        /// </summary>
        public abstract Span<byte> GetSHData();
    }
}
