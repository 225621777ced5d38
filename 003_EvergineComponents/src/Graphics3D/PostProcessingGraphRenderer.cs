/*
 * Registers a post-processing graph with the render manager and keeps that render object in step
 * with the component lifecycle. ppGraphInfo is created disabled in OnLoaded and added to the
 * render manager in OnAttached. OnActivated enables it and fills in the graph, layer order and
 * culling. OnDeactivated disables it, OnDetached removes it, and Draw only copies the world
 * transform into it each frame. Setters write through to ppGraphInfo once it exists; before that
 * they just store the value for OnActivated.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Common.Helpers;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Physics3D;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    public class PostProcessingGraphRenderer : Drawable3D
    {
        [BindService(isRequired: true)]
        protected AssetsService assetsService;

        [BindService(isRequired: true)]
        protected GraphicsContext graphicsContext;

        [BindComponent(isRequired: true)]
        protected Transform3D Transform3D;

        [BindComponent(isRequired: false)]
        protected BoxCollider3D collider;

        private PostProcessingGraphInfo ppGraphInfo;
        private readonly LoadableDependencyLink<PostProcessingGraph> graph;
        private int layerOrder;
        private bool isGlobal;

        public bool IsGlobal
        {
            get
            {
                return this.isGlobal;
            }

            set
            {
                this.isGlobal = value;
                if (this.ppGraphInfo != null)
                {
                    // A global graph has culling turned off; a local one is culled by position, as
                    // set in OnActivated.
                    this.ppGraphInfo.IsCullingEnabled = !this.IsGlobal;
                }
            }
        }

        public PostProcessingGraph ppGraph
        {
            get
            {
                return this.graph.Value;
            }

            set
            {
                if (this.graph.Value != value)
                {
                    this.graph.Value = value;
                    if (this.ppGraphInfo != null)
                    {
                        this.ppGraphInfo.Graph = value;
                    }
                }
            }
        }

        public int LayerOrder
        {
            get
            {
                return this.layerOrder;
            }

            set
            {
                this.layerOrder = value;

                if (this.ppGraphInfo != null)
                {
                    this.ppGraphInfo.LayerOrder = value;
                }
            }
        }

        public PostProcessingGraphRenderer()
        {
            // ppGraphInfo is still null here, so the setter only stores the value.
            this.LayerOrder = 10;
            this.isGlobal = true;

            // The link tracks the graph asset behind the ppGraph property and is unregistered in
            // OnDestroy.
            this.graph = LoadableDependenciesManager.RegisterPropertyDependencyLink<PostProcessingGraph>(this, nameof(this.ppGraph));
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.ppGraphInfo = new PostProcessingGraphInfo()
            {
                IsEnabled = false
            };
        }

        protected override bool OnAttached()
        {
            bool attached = base.OnAttached();

            // Without compute shader support this reports a warning and returns false, so
            // attachment fails before anything is added to the render manager.
            if (!this.graphicsContext.Capabilities.IsComputeShaderSupported)
            {
                this.graphicsContext.ValidationLayer?.Notify(nameof(PostProcessingGraphRenderer), "Platform support compute shaders", ValidationLayer.Severity.Warning);
                return false;
            }

            // Falls back to the default graph asset when none was assigned; the setter forwards a
            // value to ppGraphInfo only if it differs from the current link value.
            this.ppGraph = this.graph.Value ?? this.assetsService.Load<PostProcessingGraph>(DefaultResourcesIDs.DefaultPostProcessingGraphID);

            this.RenderManager.AddRenderObject(this.ppGraphInfo, this);
            if (this.collider != null)
            {
                this.ppGraphInfo.Collider3D = this.collider;
            }

            return attached;
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            this.ppGraphInfo.IsEnabled = true;
            this.ppGraphInfo.Graph = this.ppGraph;
            this.ppGraphInfo.LayerOrder = this.LayerOrder;
            this.ppGraphInfo.CullingType = RenderObjectInfo.CullingTypes.Position;
            this.ppGraphInfo.IsCullingEnabled = !this.isGlobal;
        }

        public override void Draw(DrawContext drawContext)
        {
            this.ppGraphInfo.Transform = this.Transform3D.WorldTransform;
        }

        protected override void OnDeactivated()
        {
            this.ppGraphInfo.IsEnabled = false;
            base.OnDeactivated();
        }

        protected override void OnDetached()
        {
            base.OnDetached();
            this.RenderManager.RemoveRenderObject(this.ppGraphInfo);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the reference means setters called after destruction no longer reach the
            // render object.
            this.ppGraphInfo = null;
            this.graph.Unregister(this);
        }
    }
}
