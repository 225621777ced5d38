/*
 * Keeps one render object per mesh of the entity's line mesh and keeps them in step with that
 * mesh. On attach it loads the standard effect, makes an unlit vertex-colored material, settles
 * the layer, subscribes to ChangedMesh and registers the render objects; each rebuild first
 * removes and disposes the previous ones. Activation toggles the objects, and detach unsubscribes
 * and frees them and the material. Each Draw passes the camera position to camera-aligned lines
 * and copies the transform, culling, order bias, tag and flags onto every render object.
 */
using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Components.Primitives;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Materials;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Renders the line mesh of its entity with an unlit, vertex-colored material made from the
    /// line's texture settings, on <see cref="Layer"/> (the alpha layer when none is set).
    /// </summary>
    public class LineMeshRenderer3D : Drawable3D
    {
        /// <summary>
        /// The line mesh to render.
        /// </summary>
        [BindComponent(isExactType: false)]
        public LineMeshBase LineMesh;

        [BindService]
        protected AssetsService assetsService;

        private readonly LoadableDependencyLink<RenderLayerDescription> layer;
        private StandardMaterial material;
        /// <summary>
        /// Null until a rebuild finds meshes and again after DestroyMeshes, so every loop over it
        /// checks for null.
        /// </summary>
        private RenderMeshInfo[] renderMeshes;

        public LineMeshRenderer3D()
        {
            this.layer = LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));
        }

        /// <summary>
        /// Gets or sets the render layer.
        /// </summary>
        public RenderLayerDescription Layer
        {
            get => this.layer.Value;
            // Before attach the material is null and the value is only stored; the attach then
            // applies it to the new material.
            set
            {
                this.layer.Value = value;
                if (this.material != null)
                {
                    this.material.LayerDescription = value;
                }
            }
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            // As the atmosphere does, the attach fails when the effect asset cannot be loaded.
            var effect = this.assetsService.Load<Effect>(DefaultResourcesIDs.StandardEffectID);
            if (effect == null)
            {
                return false;
            }

            this.material = new StandardMaterial(effect)
            {
                LightingEnabled = false,
                IBLEnabled = false,
                VertexColorEnabled = true,
            };
            // Assigning through the property stores the resolved layer on both the link and the
            // material; the alpha layer is used only when nothing was set before attach.
            this.Layer = this.layer.Value ?? this.assetsService.Load<RenderLayerDescription>(DefaultResourcesIDs.AlphaRenderLayerID);

            // Paired with the removal in OnDetached, so a detached renderer gets no rebuild
            // callbacks.
            this.LineMesh.ChangedMesh += this.OnChangedMesh;
            this.RefreshMeshes();
            return true;
        }

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            base.OnActivated();
            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = false;
            }
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            base.OnDetached();
            this.LineMesh.ChangedMesh -= this.OnChangedMesh;
            // Render objects built from the material's Material are removed before the material is
            // disposed.
            this.DestroyMeshes();
            this.material?.Dispose();
            this.material = null;
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The link is created in the constructor, so it is released on destroy rather than on
            // detach.
            this.layer.Unregister(this);
        }

        private void OnChangedMesh(object sender, MeshContainer e)
        {
            this.RefreshMeshes();
        }

        private void RefreshMeshes()
        {
            // Old objects leave the render manager before new ones are added, so a rebuild never
            // leaves two sets registered.
            this.DestroyMeshes();

            // The texture settings live on the line mesh, which raises ChangedMesh when they change.
            this.material.BaseColorTexture = this.LineMesh.DiffuseTexture;
            this.material.BaseColorSampler = this.LineMesh.DiffuseSampler;
            this.material.UVOffset0 = this.LineMesh.TexcoordOffset;
            this.material.TextureTiling = this.LineMesh.TextureTiling;

            var meshes = this.LineMesh.Meshes;
            // Without meshes, renderMeshes stays null, so Draw and activation have nothing to
            // update.
            if (meshes == null)
            {
                return;
            }

            this.renderMeshes = new RenderMeshInfo[meshes.Count];
            for (int i = 0; i < meshes.Count; i++)
            {
                // IsEnabled starts from IsActivated, so objects built while the component is
                // deactivated stay hidden until OnActivated.
                this.renderMeshes[i] = new RenderMeshInfo(meshes[i], this.material.Material)
                {
                    MeshOrderBias = this.OrderBias,
                    IsEnabled = this.IsActivated,
                };

                this.RenderManager.AddRenderObject(this.renderMeshes[i], this);
            }
        }

        private void DestroyMeshes()
        {
            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                this.RenderManager.RemoveRenderObject(this.renderMeshes[i]);
                this.renderMeshes[i].Dispose();
            }

            this.renderMeshes = null;
        }

        /// <inheritdoc/>
        public override void Draw(DrawContext drawContext)
        {
            // World-space points already hold world positions; the identity matrix keeps the
            // entity transform from being applied twice.
            Matrix4x4 world = this.LineMesh.UseWorldSpace ? Matrix4x4.Identity : this.Transform.WorldTransform;

            var camera = this.RenderManager?.ActiveCamera3D;
            if (camera != null && this.LineMesh.IsCameraAligned)
            {
                // Camera-aligned ribbons are built in the space of the points.
                Vector3 cameraPosition = this.LineMesh.UseWorldSpace ? camera.Position : Vector3.Transform(camera.Position, Matrix4x4.Invert(world));
                // The camera is moved into the space of the points by the inverse world matrix,
                // e.g. an entity translated by (10,0,0) turns a camera at (10,0,5) into (0,0,5).
                // The line mesh rebuilds only when this position changes.
                this.LineMesh.UpdateCameraPosition(cameraPosition);
            }

            // Transform, culling, order bias, tag and flags are copied every frame, so changes on
            // the entity or component show up without a rebuild.
            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                RenderMeshInfo rmi = this.renderMeshes[i];
                rmi.IsCullingEnabled = this.IsCullingEnabled;
                rmi.Transform = world;
                rmi.MeshOrderBias = this.OrderBias;
                rmi.Tag = this.Owner.Tag;
                rmi.RenderFlags = this.RenderFlags;
            }
        }
    }
}
