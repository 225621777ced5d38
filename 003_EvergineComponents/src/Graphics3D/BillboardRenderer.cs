/*
 * Feeds a Billboard component into the render manager through a single BillboardInfo render
 * object. OnLoaded creates the info disabled, OnAttached picks the render layer and registers the
 * info with RenderManager, and each Draw refreshes it with the billboard's texture, sampler, tint,
 * origin, flip mode, type and rotation plus the world matrices from Transform3D. Activation and
 * deactivation toggle the info's IsEnabled flag. OnDetached removes the info from the render
 * manager and clears its resource references, and OnDestroy unregisters the layer dependency link
 * and drops the info.
 */
using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// A Billboard renderer is a 3D object always pointing to the camera (used for text, vegetation or damage marks).
    /// </summary>
    public class BillboardRenderer : Drawable3D
    {
        /// <summary>
        /// The billboard.
        /// </summary>
        [BindComponent]
        public Billboard Billboard;

        /// <summary>
        /// The assets service.
        /// </summary>
        [BindService]
        protected AssetsService assetsService;

        /// <summary>
        /// The transform 3d component.
        /// </summary>
        [BindComponent]
        public Transform3D Transform3D;

        /// <summary>
        /// Dependency link behind the Layer property: it is registered in the constructor,
        /// unregistered in OnDestroy, and Layer reads and writes its Value.
        /// </summary>
        private readonly LoadableDependencyLink<RenderLayerDescription> layer;

        private BillboardInfo billboardInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="BillboardRenderer"/> class.
        /// </summary>
        public BillboardRenderer()
        {
            this.layer = LoadableDependenciesManager.RegisterPropertyDependencyLink<RenderLayerDescription>(this, nameof(this.Layer));

            this.RenderFlags = RenderFlags.None;
        }

        /// <summary>
        /// Gets or sets the render layer description.
        /// </summary>
        public RenderLayerDescription Layer
        {
            get => this.layer.Value;
            set => this.layer.Value = value;
        }

        /// <inheritdoc/>
        public override void Draw(DrawContext drawContext)
        {
            // If the billboard is missing, not started or has no texture, the render object is
            // disabled instead of keeping the previous frame's data, so nothing is drawn until
            // these conditions clear.
            if (this.Billboard is null ||
                !this.Billboard.IsStarted ||
                this.Billboard.Texture is null ||
                this.layer is null)
            {
                this.billboardInfo.IsEnabled = false;
                return;
            }

            this.billboardInfo.IsEnabled = true;
            this.billboardInfo.IsCullingEnabled = this.IsCullingEnabled;
            this.billboardInfo.Tag = this.Owner.Tag;
            this.billboardInfo.Texture = this.Billboard.Texture;
            // A sampler set on the billboard wins; otherwise the texture's own sampler is used.
            this.billboardInfo.Sampler = this.Billboard.Sampler ?? this.Billboard.Texture.Sampler;
            this.billboardInfo.TintColor = this.Billboard.TintColor;
            this.billboardInfo.Origin = this.Billboard.Origin;
            this.billboardInfo.BillboardOrderBias = this.OrderBias;
            this.billboardInfo.RenderLayer = this.layer.Value;
            // The world and pre-world matrices are copied on every Draw, so the render object
            // follows the entity as it moves.
            this.billboardInfo.Transform = this.Transform3D.WorldTransform;
            this.billboardInfo.PreTransform = this.Transform3D.PreWorldTransform;
            this.billboardInfo.FlipMode = this.Billboard.FlipMode;
            this.billboardInfo.BillboardType = this.Billboard.BillboardType;
            this.billboardInfo.Rotation = this.Billboard.Rotation;
        }

        /// <inheritdoc />
        protected override void OnLoaded()
        {
            base.OnLoaded();

            this.billboardInfo = new BillboardInfo()
            {
                IsEnabled = false,
            };
        }

        /// <inheritdoc />
        protected override bool OnAttached()
        {
            // Keeps a layer that is already assigned; otherwise it loads the default alpha render
            // layer by its resource id.
            this.Layer = this.layer.Value ?? this.assetsService.Load<RenderLayerDescription>(DefaultResourcesIDs.AlphaRenderLayerID);
            // Relies on billboardInfo having been created in OnLoaded. The info stays disabled
            // until activation, and Draw may turn it off again.
            this.RenderManager.AddRenderObject(this.billboardInfo, this);

            return base.OnAttached();
        }

        /// <inheritdoc />
        protected override void OnActivated()
        {
            base.OnActivated();

            this.billboardInfo.IsEnabled = true;
        }

        /// <inheritdoc />
        protected override void OnDeactivated()
        {
            // The render object is disabled before the base deactivation runs.
            this.billboardInfo.IsEnabled = false;

            base.OnDeactivated();
        }

        /// <inheritdoc />
        protected override void OnDetached()
        {
            base.OnDetached();

            this.RenderManager.RemoveRenderObject(this.billboardInfo);
            // After removal, the texture, sampler and layer references are cleared so the detached
            // info holds no resources. Draw refills them if the component is attached and drawn
            // again.
            this.billboardInfo.Texture = null;
            this.billboardInfo.Sampler = null;
            this.billboardInfo.RenderLayer = null;
        }

        /// <inheritdoc />
        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.layer.Unregister(this);
            this.billboardInfo = null;
        }
    }
}
