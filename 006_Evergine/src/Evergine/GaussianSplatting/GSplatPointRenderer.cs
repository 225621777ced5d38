/*
 * Draws a loaded splat scene as a point cloud. Once the sibling GSplatMesh has a scene with
 * splats, it pushes the color and point size into it, asks it to build point resources, and
 * registers a RenderMeshInfo with the render manager. The mesh's loading event disposes that
 * render object. The loaded event rebuilds it only after Start, because before that Start does the
 * setup. Activation toggles the render object's IsEnabled flag, and Draw refreshes its transform
 * every frame.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Provides a Draw3D call in order to draw Points Cloud from a given GSplarScene.
    /// </summary>
    public class GSplatPointRenderer : Drawable3D
    {
        /// <summary>
        /// Created in the constructor. Layer reads and writes go through it.
        /// </summary>
        private readonly Common.LoadableDependencyLink<RenderLayerDescription> layer;

        /// <summary>
        /// Kept locally and applied to the scene during setup, or right away when a scene is
        /// already loaded.
        /// </summary>
        private Color color = Color.Blue;
        private float pointSize = 1f;
        /// <summary>
        /// Used without null checks throughout, so every event hookup and property push depends on
        /// it being bound.
        /// </summary>
        [BindComponent(true)]
        protected GSplatMesh gsMeshComponent = null;

        /// <summary>
        /// Null means no point render object is registered. Setup and the enable/disable paths test
        /// it as their guard.
        /// </summary>
        private RenderMeshInfo renderMeshInfo;

        /// <summary>
        /// Gets or sets color.
        /// </summary>
        public Color Color
        {
            get => this.color;
            set
            {
                if (this.color != value)
                {
                    this.color = value;

                    // While no scene is loaded, the new color is only stored and is applied at the
                    // next setup.
                    if (this.gsMeshComponent.IsGSplatSceneLoaded)
                    {
                        // The scene takes the color in linear form.
                        this.gsMeshComponent.GSplatScene.PointColor = new LinearColor(ref value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets point size.
        /// </summary>
        public float PointSize
        {
            get => this.pointSize;
            set
            {
                if (this.pointSize != value)
                {
                    this.pointSize = value;

                    // The same deferral as Color applies: without a loaded scene, only the stored
                    // value changes until setup.
                    if (this.gsMeshComponent.IsGSplatSceneLoaded)
                    {
                        this.gsMeshComponent.GSplatScene.PointSize = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Render Layer used in rendering.
        /// </summary>
        public RenderLayerDescription Layer
        {
            get => this.layer.Value;
            set
            {
                this.layer.Value = value;

                // Before setup, the layer is just stored and copied onto the point material when
                // the render object is created.
                if (this.renderMeshInfo != null)
                {
                    this.renderMeshInfo.Material.LayerDescription = value;
                }
            }
        }

        public GSplatPointRenderer()
        {
            this.layer = Common.Dependencies.LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            var attached = base.OnAttached();

            // Paired with the unsubscriptions in OnDetached so the mesh component does not keep
            // calling a detached renderer.
            this.gsMeshComponent.OnSplatSceneLoading += this.GsMeshComponent_OnSplatSceneLoading;
            this.gsMeshComponent.OnSplatSceneLoaded += this.GsMeshComponent_OnSplatSceneLoaded;

            return attached;
        }

        /// <inheritdoc />
        protected override void OnActivated()
        {
            base.OnActivated();

            // Covers reactivation after a loading event disposed the render object. Setup still
            // returns early if no scene is loaded, hence the second check.
            if (this.renderMeshInfo == null)
            {
                this.SetupGSplatResources();
            }

            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = true;
            }
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();

            // Both OnActivated and Start call setup, but its null guard keeps it to a single
            // registered render object.
            this.SetupGSplatResources();
        }

        /// <inheritdoc />
        public override void Draw(DrawContext drawContext)
        {
            if (this.renderMeshInfo != null)
            {
                // FixTransform is applied before the entity's world transform, the same product
                // GSplatRenderer and GSplatMesh.BoundingBox use.
                this.renderMeshInfo.Transform = GSplatHelpers.FixTransform * this.Transform.WorldTransform;
            }
        }

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = false;
            }
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();

            this.gsMeshComponent.OnSplatSceneLoading -= this.GsMeshComponent_OnSplatSceneLoading;
            this.gsMeshComponent.OnSplatSceneLoaded -= this.GsMeshComponent_OnSplatSceneLoaded;

            this.DisposeSplatObjectInfo();
        }

        private void GsMeshComponent_OnSplatSceneLoading(object sender, EventArgs e)
        {
            // GSplatMesh raises the loading event before releasing its current scene, so the
            // render object is disposed while that scene still exists.
            this.DisposeSplatObjectInfo();
        }

        private void GsMeshComponent_OnSplatSceneLoaded(object sender, GSplatScene splatScene)
        {
            // Before Start, setup is left to Start itself.
            if (this.IsStarted)
            {
                this.SetupGSplatResources();
            }
        }

        private void SetupGSplatResources()
        {
            // Prevents registering a second render object for the same scene.
            if (this.renderMeshInfo != null)
            {
                return;
            }

            // True only with a scene that has more than zero splats.
            if (!this.gsMeshComponent.IsGSplatSceneLoaded)
            {
                return;
            }

            GSplatScene splat = this.gsMeshComponent.GSplatScene;

            // Color and size are pushed into the scene before it builds its point resources.
            splat.PointColor = new LinearColor(ref this.color);
            splat.PointSize = this.pointSize;
            splat.CreatePointRendererResources();

            Material pointMaterial = splat.GSplatPointMaterial;
            if (this.Layer != null)
            {
                pointMaterial.LayerDescription = this.Layer;
            }

            // Copies the component's current enabled state, so a disabled component registers a
            // disabled render object.
            this.renderMeshInfo = new RenderMeshInfo(splat.PointMesh, pointMaterial)
            {
                IsEnabled = this.IsEnabled,
            };

            this.RenderManager.AddRenderObject(this.renderMeshInfo);
        }

        private void DisposeSplatObjectInfo()
        {
            this.renderMeshInfo?.Dispose();
            this.renderMeshInfo = null;
        }
    }
}
