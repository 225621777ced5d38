using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Sorting;
using Evergine.Framework.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// Render Manager
    /// </summary>
    public class RenderManager : BaseRenderManager
    {
        /// <summary>
        /// The graphics context.
        /// </summary>
        [BindService]
        public GraphicsContext GraphicsContext;

        /// <summary>
        /// The graphics presenter service.
        /// </summary>
        [BindService]
        public GraphicsPresenter GraphicsPresenter;

        private RenderObjectResourcesCache renderObjectResourcesCache;

        /// <summary>
        /// The registered render features.
        /// </summary>
        [IgnoreEvergine]
        [DontRenderProperty]
        public List<RenderFeature> RenderFeatures;
        private Dictionary<Type, RenderFeature> renderFeatureDictionary;

        /// <summary>
        /// Gets or sets a value indicating whether render or not the debug lines.
        /// </summary>
        public bool DebugLines { get; set; }

        /// <summary>
        /// Gets the list of registered cameras
        /// </summary>
        public IEnumerable<Camera> RegisteredCameras => this.Cameras;

        /// <summary>
        /// Gets the current camera3D that is being drawed
        /// </summary>
        public Camera3D CurrentDrawingCamera3D
        {
            get; internal set;
        }

        /// <summary>
        /// Gets or sets the CullingSystem.
        /// </summary>
        [IgnoreEvergineAttribute]
        public CullingSystem CullingSystem
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets the MeshSorting.
        /// </summary>
        [IgnoreEvergine]
        public SortingMesh SortingMesh
        {
            get; set;
        }

        /// <summary>
        /// Gets the render object resources cache.
        /// </summary>
        /// <value>
        /// The render object resources cache.
        /// </value>
        public RenderObjectResourcesCache RenderObjectResourcesCache
        {
            get
            {
                return this.renderObjectResourcesCache;
            }
        }

        /// <summary>
        /// Gets the LineBatch3D instance.
        /// </summary>
        public LineBatch3D LineBatch3D { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RenderManager"/> class.
        /// </summary>
        public RenderManager()
        {
            this.CullingSystem = new FrustumCullingSystem();
            this.SortingMesh = new DistanceSortingMesh();

            this.RenderFeatures = new List<RenderFeature>();
            this.renderFeatureDictionary = new Dictionary<Type, RenderFeature>();

            // Each feature maps its FeatureTypes into a dictionary through Add, so registering a
            // second feature that claims an already mapped type throws.
            this.RegisterRenderFeature(new MeshRenderFeature(this));
            this.RegisterRenderFeature(new BillboardRenderFeature(this));
            this.RegisterRenderFeature(new LineBatchRenderFeature(this));
            this.RegisterRenderFeature(new PostProcessingGraphRenderFeature(this));
        }

        /// <summary>
        /// Draw method
        /// </summary>
        /// <param name="gameTime">The gameTime.</param>
        public override void Draw(TimeSpan gameTime)
        {
            this.FireOnPreRender();

            // Every feature is reset before the pipeline renders, so nothing collected in the
            // previous frame leaks into this one.
            for (int i = 0; i < this.RenderFeatures.Count; ++i)
            {
                var feature = this.RenderFeatures[i];
                feature.Reset();
            }

            this.RenderPipeline.Render(gameTime);

            this.FireOnPostRender();
        }

        /// <summary>
        /// Add a render object
        /// </summary>
        /// <param name="objectInfo">The object.</param>
        /// <param name="drawable">The drawable..</param>
        public override void AddRenderObject(BaseROI objectInfo, Drawable drawable = null)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }
            
            // Only RenderObjectInfo instances are routed, and other BaseROI types are ignored
            // without an error. The drawable is stored before the lookup, and an object whose
            // exact type has no feature is dropped.
            if (objectInfo is RenderObjectInfo renderObjectInfo)
            {
                renderObjectInfo.Drawable = drawable;

                RenderFeature renderFeature = this.FindFeatureByObjectType(renderObjectInfo);
                renderFeature?.Add(renderObjectInfo);
            }
        }

        /// <summary>
        /// Remove a render object
        /// </summary>
        /// <param name="objectInfo">The object.</param>
        public override void RemoveRenderObject(BaseROI objectInfo)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException(nameof(objectInfo));
            }
            
            if (objectInfo is RenderObjectInfo renderObjectInfo)
            {
                RenderFeature renderFeature = this.FindFeatureByObjectType(renderObjectInfo);
                renderFeature?.Remove(renderObjectInfo);
            }
        }

        #region RenderFeatures
        /// <summary>
        /// Registers the render feature.
        /// </summary>
        /// <param name="renderFeature">The render feature.</param>
        public void RegisterRenderFeature(RenderFeature renderFeature)
        {
            this.RenderFeatures.Add(renderFeature);
            foreach (var type in renderFeature.FeatureTypes)
            {
                this.renderFeatureDictionary.Add(type, renderFeature);
            }
        }

        /// <summary>
        /// Unregisters the render feature.
        /// </summary>
        /// <param name="renderFeature">The render feature.</param>
        public void UnregisterRenderFeature(RenderFeature renderFeature)
        {
            foreach (var type in renderFeature.FeatureTypes)
            {
                this.renderFeatureDictionary.Remove(type);
            }

            this.RenderFeatures.Remove(renderFeature);
        }

        /// <summary>
        /// Unregisters the render feature.
        /// </summary>
        /// <param name="renderFeatureType">The render feature type.</param>
        public void UnregisterRenderFeature(Type renderFeatureType)
        {
            // If no feature has exactly this type, null is passed on, and the lookup of
            // FeatureTypes on it fails.
            var renderFeature = this.RenderFeatures.FirstOrDefault(r => r.GetType() == renderFeatureType);
            this.UnregisterRenderFeature(renderFeature);
        }

        /// <summary>
        /// Find the render feature using the ROI type
        /// </summary>
        /// <param name="renderObjectInfo">The object</param>
        /// <returns>The RenderFeature</returns>
        public RenderFeature FindFeatureByObjectType(RenderObjectInfo renderObjectInfo)
        {
            // The lookup uses the exact runtime type, so a subclass of a mapped type finds no
            // feature unless it is mapped itself.
            this.renderFeatureDictionary.TryGetValue(renderObjectInfo.GetType(), out var renderFeature);
            return renderFeature;
        }

        /// <summary>
        /// Finds the render feature using the specified type
        /// </summary>
        /// <typeparam name="T">The RenderFeature type</typeparam>
        /// <returns>The RenderFeature or null</returns>
        public T FindRenderFeature<T>()
            where T : RenderFeature
        {
            var count = this.RenderFeatures.Count;
            for (int i = 0; i < count; i++)
            {
                RenderFeature renderFeature = null;
                renderFeature = this.RenderFeatures[i];

                // This returns the first feature in registration order that is assignable to T,
                // derived types included, while the Type overload below needs an exact type match.
                if (renderFeature is T)
                {
                    return renderFeature as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the render feature using the type.
        /// </summary>
        /// <param name="renderFeatureType">Type of the render feature.</param>
        /// <returns>The RenderFeature or null</returns>
        public RenderFeature FindRenderFeature(Type renderFeatureType)
        {
            var count = this.RenderFeatures.Count;
            for (int i = 0; i < count; i++)
            {
                RenderFeature renderFeature = this.RenderFeatures[i];

                if (renderFeature.GetType() == renderFeatureType)
                {
                    return renderFeature;
                }
            }

            return null;
        }
        #endregion

        #region SceneManager methods

        /// <summary>
        /// Called when [loaded].
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();

            // The pipeline is created on load, so it already exists when OnAttached initializes
            // it.
            this.RenderPipeline = this.CreateRenderPipeline();
        }

        /// <summary>
        /// Creates the render pipeline.
        /// </summary>
        /// <returns>A render pipeline created.</returns>
        protected virtual RenderPipeline CreateRenderPipeline()
        {
            RenderPipeline pipeline = new DefaultRenderPipeline();
            return pipeline;
        }

        /// <summary>
        /// Called when [attached].
        /// </summary>
        /// <returns></returns>
        protected override bool OnAttached()
        {
            this.renderObjectResourcesCache = new RenderObjectResourcesCache(this.GraphicsContext);

            // First initialize the pipeline and then the render features
            this.RenderPipeline.BaseInitialize(this);

            for (int i = 0; i < this.RenderFeatures.Count; i++)
            {
                this.RenderFeatures[i].Initialize();
            }

            // LineBatch 3d
            var renderLayerDescription = new RenderLayerDescription()
            {
                RenderState = new RenderStateDescription()
                {
                    RasterizerState = RasterizerStates.CullBack,
                    BlendState = BlendStates.Opaque,
                    DepthStencilState = DepthStencilStates.ReadWrite
                }
            };

            this.LineBatch3D = new LineBatch3D(this.GraphicsContext, renderLayerDescription);
            // The debug line batch goes through AddRenderObject and needs a feature mapped to its
            // type to be drawn.
            this.AddRenderObject(this.LineBatch3D);

            return base.OnAttached();
        }

        /// <summary>
        /// Called when [detached].
        /// </summary>
        protected override void OnDetached()
        {
            // The line batch leaves its feature before it is disposed, and the resource cache is
            // disposed before the base detach.
            this.RemoveRenderObject(this.LineBatch3D);
            this.LineBatch3D.Dispose();
            this.LineBatch3D = null;

            this.renderObjectResourcesCache.Dispose();

            base.OnDetached();
        }

        /// <summary>
        /// Called when the attachable object is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            // Features and the pipeline are disposed only on destroy, not on detach, so they live
            // through detach and reattach cycles.
            base.OnDestroy();

            // Destroy all features
            for (int i = 0; i < this.RenderFeatures.Count; i++)
            {
                this.RenderFeatures[i].Dispose();
            }

            this.RenderFeatures.Clear();
            this.renderFeatureDictionary.Clear();

            // Destroy the render pipeline
            this.RenderPipeline.Dispose();
            this.RenderPipeline = null;
        }

        /// <summary>
        /// Tries to get the <see cref="Display"/> from a tag or if the tag is null get the first one.
        /// </summary>
        /// <param name="displayTag">Tag of the display to get. Null to get the first one.</param>
        /// <param name="display">Output Display.</param>
        /// <returns>A value indicating if the display has been found.</returns>
        public virtual bool TryGetDisplay(string displayTag, out Display display)
        {
            // The presenter is used only while the manager is attached, and calling this while
            // detached throws.
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            return this.GraphicsPresenter.TryGetDisplay(displayTag, out display);
        }

        /// <summary>
        /// Tries to get the <see cref="Display"/> from a camera.
        /// </summary>
        /// <param name="camera">Camera to get the display from.</param>
        /// <param name="display">Output Display.</param>
        /// <returns>A value indicating if the display has been found.</returns>
        public virtual bool TryGetDisplay(Camera camera, out Display display)
        {
            if (!this.IsAttached)
            {
                throw new InvalidOperationException("RenderManager is detached");
            }

            if (camera == null)
            {
                throw new ArgumentException("camera is null");
            }

            var displayTag = camera.DisplayTag;

            // A camera with no display tag falls back to the first display, and this fails only
            // when no displays exist. A tag that matches no display is not sent to that fallback.
            if (!string.IsNullOrEmpty(displayTag))
            {
                // The camera belongs to a display
                return this.GraphicsPresenter.TryGetDisplay(displayTag, out display);
            }
            else if (this.GraphicsPresenter.Displays.Count > 0)
            {
                // The camera doesn't have a display so we return the first one.
                display = this.GraphicsPresenter.Displays.Values.First();
                return true;
            }
            else
            {
                display = null;
                return false;
            }
        }
        #endregion
    }
}
