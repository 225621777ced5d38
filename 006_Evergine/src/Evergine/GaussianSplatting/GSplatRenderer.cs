/*
 * Renders a splat scene through a custom render feature and keeps its splats depth-sorted for the
 * active camera. On attach, it registers GSRenderFeature with the render manager if none is there
 * yet. It subscribes to the GSplatMesh load events and, when no sorter service is bound, picks a
 * sorter from backend and platform. Once a scene is loaded, it registers a GSRenderInfo with a
 * post-render hook, gives the sorter to the scene and activates sorting. Activation resubscribes
 * to camera and entity transform changes so the sorter gets the camera in the splats' local space.
 * Draw reactivates sorting when the active camera changes, updates the transform, runs
 * non-threaded sorts at the configured interval and updates the scene.
 */
using System;

using Evergine.Mathematics;
using Evergine.GaussianSplatting.Sorter;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using SplatRender.Render;

namespace Evergine.GaussianSplatting
{
    /// <summary>
    /// Provides a Draw3D call in order to draw Splats from a given GSplatScene.
    /// </summary>
    public class GSplatRenderer : Drawable3D
    {
        private readonly Common.LoadableDependencyLink<RenderLayerDescription> layer;

        [BindSceneManager(false, true)]
        private RenderManager renderManager;

        [BindService(true)]
        private GraphicsContext graphicsContext;

        [BindComponent(true)]
        protected GSplatMesh gsMeshComponent = null;

        /// <summary>
        /// The splat sorter. When no service is registered, a default sorter is selected on attach.
        /// </summary>
        [BindService(false)]
        protected IGSplatSorter splatSorter = null;

        /// <summary>
        /// The camera that sorting was last set up for. Draw compares it with the active camera to
        /// detect a switch.
        /// </summary>
        protected Camera3D camera;
        /// <summary>
        /// Kept so the change handler can be removed from this exact transform after the active
        /// camera changes.
        /// </summary>
        protected Transform3D cameraTransform;

        private GSRenderInfo renderMeshInfo;

        /// <summary>
        /// Set by ActivateSorting and cleared by DeactivateSorting. Draw checks it before comparing
        /// cameras.
        /// </summary>
        private bool isSortingActivated;
        /// <summary>
        /// Time accumulated since the last dispatched sort, used by ShouldDispatchSort.
        /// </summary>
        private TimeSpan sortIntervalElapsed;

        /// <summary>
        /// Gets or sets the Render Layer used in rendering.
        /// </summary>
        public RenderLayerDescription Layer
        {
            get => this.layer.Value;
            set
            {
                this.layer.Value = value;

                // The null-conditional check lets Layer be set before the mesh component is bound.
                // Otherwise the value is applied during setup.
                if (this.gsMeshComponent?.IsGSplatSceneLoaded ?? false)
                {
                    this.gsMeshComponent.GSplatScene.Layer = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GSplatRenderer" /> class.
        /// </summary>
        public GSplatRenderer()
        {
            this.layer = Common.Dependencies.LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            var attached = base.OnAttached();

            // Only one GSRenderFeature is registered per render manager. Through its
            // GSMeshProcessor, GSRenderInfo objects are rendered by GSRenderUnit, which raises
            // OnPostRender.
            if (this.renderManager.FindRenderFeature<GSRenderFeature>() == null)
            {
                var gsRenderFeature = new GSRenderFeature(this.renderManager);
                this.renderManager.RegisterRenderFeature(gsRenderFeature);
            }

            this.gsMeshComponent.OnSplatSceneLoading += this.GsMeshComponent_OnSplatSceneLoading;
            this.gsMeshComponent.OnSplatSceneLoaded += this.GsMeshComponent_OnSplatSceneLoaded;

            // Select the default GPU/native sorter.
            if (this.splatSorter == null)
            {
                // The same condition as GSplatGpuSourceData.IsSupported, so the GPU sorter is
                // chosen only when the GPU source buffers can be used.
                if (this.graphicsContext.BackendType is GraphicsBackend.DirectX11 or GraphicsBackend.WebGPU &&
                    this.graphicsContext.Capabilities.IsComputeShaderSupported)
                {
                    this.splatSorter = new GSplatGpuSorter();
                }
                else if (Application.Current.IsEditor || OperatingSystem.IsAndroid() || OperatingSystem.IsIOS())
                {
                    // The managed sorter is used in the editor, on Android and on iOS. All
                    // remaining cases use the native sorter.
                    this.splatSorter = new GSplatSorter();
                }
                else
                {
                    this.splatSorter = new GSplatNativeSorter();
                }
            }

            return attached;
        }

        /// <inheritdoc />
        protected override void OnActivated()
        {
            base.OnActivated();

            // The camera is refreshed even when there is nothing to render, and ActivateSorting
            // reads it again anyway.
            this.camera = this.RenderManager.ActiveCamera3D;

            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = true;
                // Reactivation resubscribes to transform events and restarts the sorter loop that
                // OnDeactivated stopped.
                this.ActivateSorting();
            }
        }

        /// <inheritdoc />
        protected override void Start()
        {
            base.Start();

            this.SetupGSplatResources();
        }

        /// <inheritdoc />
        public override void Draw(DrawContext drawContext)
        {
            if (this.renderMeshInfo != null)
            {
                // On a camera switch, sorting is deactivated and reactivated to move the transform
                // subscription to the new camera and force a camera update.
                if (this.isSortingActivated && this.camera != this.RenderManager.ActiveCamera3D)
                {
                    // Reactivate sorting depending on active camera.
                    this.DeactivateSorting();
                    this.ActivateSorting();
                }

                this.UpdateSplatTransform();

                // Multithreaded sorters run their own loop started in ActivateSorting, so only
                // other sorters are stepped here. Because of short-circuiting, the interval timer
                // only advances for them.
                if (!this.splatSorter.IsMultithread && this.ShouldDispatchSort(drawContext.ElapsedTime))
                {
                    this.splatSorter.Update();
                }

                this.gsMeshComponent.GSplatScene.Update(drawContext, this.renderMeshInfo.Transform);
            }
        }

        /// <summary>
        /// Decides whether a new sort must be dispatched on this frame, based on the
        /// <see cref="GSplatMesh.SortIntervalMs"/> interval. Always dispatches when no interval is configured.
        /// </summary>
        /// <param name="elapsedTime">The current draw context elapsed time.</param>
        /// <returns><c>true</c> if a new sort should be dispatched; otherwise, <c>false</c>.</returns>
        private bool ShouldDispatchSort(TimeSpan elapsedTime)
        {
            // Example: with 100 ms and 16.7 ms frames, frames one to five return false (83.5 ms),
            // and the sixth reaches 100.2 ms, returns true and resets. Time beyond the interval is
            // discarded.
            float interval = this.gsMeshComponent?.SortIntervalMs ?? 0f;
            if (interval <= 0f)
            {
                return true;
            }

            this.sortIntervalElapsed += elapsedTime;
            if (this.sortIntervalElapsed.TotalMilliseconds < interval)
            {
                return false;
            }

            this.sortIntervalElapsed = TimeSpan.Zero;

            return true;
        }

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            if (this.renderMeshInfo != null)
            {
                this.renderMeshInfo.IsEnabled = false;
                // Stops a sorter thread and drops the transform subscriptions while the component
                // is inactive.
                this.DeactivateSorting();
            }
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();

            this.gsMeshComponent.OnSplatSceneLoading -= this.GsMeshComponent_OnSplatSceneLoading;
            this.gsMeshComponent.OnSplatSceneLoaded -= this.GsMeshComponent_OnSplatSceneLoaded;

            // The render object is disposed before the sorter is destroyed.
            this.DisposeSplatObjectInfo();
            this.splatSorter?.Destroy();
        }

        private void GsMeshComponent_OnSplatSceneLoading(object sender, EventArgs e)
        {
            // Sorting is only ever active while a render object exists, so there is nothing to
            // deactivate otherwise.
            if (this.renderMeshInfo != null)
            {
                this.DeactivateSorting();
            }

            this.DisposeSplatObjectInfo();
        }

        private void GsMeshComponent_OnSplatSceneLoaded(object sender, GSplatScene splatScene)
        {
            // Before Start, the setup is done by Start itself.
            if (this.IsStarted)
            {
                this.SetupGSplatResources();
            }
        }

        private void SetupGSplatResources()
        {
            // Scenes with zero splats are never set up, so the render object stays null.
            if (!this.gsMeshComponent.IsGSplatSceneLoaded)
            {
                return;
            }

            GSplatScene splat = this.gsMeshComponent.GSplatScene;

            // Override properties if they've been changed.
            if (this.Layer != null)
            {
                // The renderer's layer, when set, is applied onto the newly loaded scene.
                splat.Layer = this.Layer;
            }

            this.renderMeshInfo = new GSRenderInfo(splat.Mesh, splat.GSplatMaterial);
            // The handler is bound to this scene's method and must be removed before the scene
            // changes; DisposeSplatObjectInfo removes it.
            this.renderMeshInfo.OnPostRender += this.gsMeshComponent.GSplatScene.ExtractWorldPositionFromCursorPixel;

            // Registered before the sorter is set up and activated, and ActivateSorting relies on
            // the render object existing.
            this.RenderManager.AddRenderObject(this.renderMeshInfo);

            // The sorter must be attached to the scene before ActivateSorting sends it camera data
            // or starts its loop.
            splat.SetupSorter(this.splatSorter);

            this.ActivateSorting();
        }

        private void ActivateSorting()
        {
            // Restarts the interval count, so the first non-threaded sort waits a full
            // SortIntervalMs.
            this.sortIntervalElapsed = TimeSpan.Zero;
            this.camera = this.RenderManager.ActiveCamera3D;
            // Needs a non-null render object, which holds on every path that reaches here.
            this.UpdateSplatTransform();

            this.cameraTransform = this.camera.Transform;
            // Removing before adding leaves exactly one subscription however many times activation
            // runs.
            this.cameraTransform.TransformChanged -= this.OnTransformChanged;
            this.cameraTransform.TransformChanged += this.OnTransformChanged;
            this.Transform.TransformChanged -= this.OnTransformChanged;
            this.Transform.TransformChanged += this.OnTransformChanged;
            // Forces the sorter to take the initial camera state even if nothing has moved.
            this.UpdateSorterCameraProperties(true);

            if (this.splatSorter.IsMultithread)
            {
                this.splatSorter.StartLoop();
            }

            this.isSortingActivated = true;
        }

        private void DeactivateSorting()
        {
            if (this.splatSorter.IsMultithread)
            {
                // Multithreaded sorters' loops are stopped before the subscriptions are dropped.
                this.splatSorter.StopLoop();
            }

            this.Transform.TransformChanged -= this.OnTransformChanged;

            // May be null when deactivation runs without a prior activation.
            if (this.cameraTransform != null)
            {
                this.cameraTransform.TransformChanged -= this.OnTransformChanged;
            }

            this.cameraTransform = null;
            this.camera = null;

            this.isSortingActivated = false;
        }

        private void OnTransformChanged(object sender, EventArgs e)
        {
            // Fires when either the camera or this entity moves, since both change the camera's
            // position relative to the splats.
            this.UpdateSorterCameraProperties();
        }

        private void UpdateSorterCameraProperties(bool forceUpdate = false)
        {
            // Inverts the splat world matrix (FixTransform then entity world) so world-space
            // camera data maps into the splats' local space.
            Matrix4x4 worldMatrixInv = Matrix4x4.Invert(GSplatHelpers.FixTransform * this.Transform.WorldTransform);

            Vector3 cameraPosition = this.camera.Position;
            // The camera's Backward vector is passed as the direction. TransformNormal ignores
            // translation, so only rotation and scale act on it.
            Vector3 cameraDirection = this.camera.Transform.Backward;
            cameraPosition = Vector3.Transform(cameraPosition, worldMatrixInv);
            cameraDirection = Vector3.TransformNormal(cameraDirection, worldMatrixInv);
            this.splatSorter.SetCamera(worldMatrixInv, cameraPosition, cameraDirection, forceUpdate);
        }

        private void UpdateSplatTransform()
        {
            this.renderMeshInfo.Transform = GSplatHelpers.FixTransform * this.Transform.WorldTransform;
        }

        private void DisposeSplatObjectInfo()
        {
            if (this.renderMeshInfo != null)
            {
                // Unsubscribes from the current scene's method. This still works on reload,
                // because the loading event arrives before GSplatMesh releases that scene.
                this.renderMeshInfo.OnPostRender -= this.gsMeshComponent.GSplatScene.ExtractWorldPositionFromCursorPixel;
                this.renderMeshInfo.Dispose();
                this.renderMeshInfo = null;
            }
        }
    }
}
