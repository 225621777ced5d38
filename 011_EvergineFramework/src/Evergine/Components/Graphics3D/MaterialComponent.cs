using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using System;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Defines material component.
    /// </summary>
    [AllowMultipleInstances]
    public class MaterialComponent : Component
    {
        /// <summary>
        /// The link between a material property and a material asset.
        /// </summary>
        private LoadableDependencyLink<Material> materialLink;

        /// <summary>
        /// A copy of the material will be used at runtime.
        /// </summary>
        private Material clonedMaterial;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialComponent"/> class.
        /// </summary>
        public MaterialComponent()
        {
            // Registered in the constructor so the Material property is tracked as a loadable
            // dependency. OnDestroy unregisters it.
            this.materialLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<Material>(this, nameof(this.Material));
            // MeshRenderer matches this name against the material names stored in the model.
            this.AsignedTo = "Default";
        }

        /// <summary>
        /// Occurs when the component has changed the material.
        /// </summary>
        public event EventHandler<Material> ChangedMaterial;

        /// <summary>
        /// Gets or sets a value indicating whether the component will use an individual copy of the material asset, instead of sharing the material instance.
        /// </summary>
        [RenderProperty(Tooltip = "The component will use an individual copy of the material asset, instead of sharing the material instance.")]
        public bool UseCopy { get; set; }

        /// <summary>
        /// Gets or sets the material to use.
        /// </summary>
        public Material Material
        {
            get
            {
                return this.materialLink.Value;
            }

            set
            {
                // Once attached, values go through ProcessMaterial so UseCopy is honored and any
                // previous copy is disposed. Before that, the value is stored as is and processed
                // in OnAttached.
                if (this.IsAttached)
                {
                    // Process asynchronus setter requests
                    this.ProcessMaterial(value);
                }
                else
                {
                    // Use material directly
                    this.materialLink.Value = value;
                    this.ChangedMaterial?.Invoke(this, this.materialLink.Value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of material in model file.
        /// </summary>
        public string AsignedTo { get; set; }

        protected override bool OnAttached()
        {
            // Reprocesses the stored value now that Managers can load a copy if UseCopy is set.
            this.ProcessMaterial(this.Material);

            return base.OnAttached();
        }

        private void ProcessMaterial(Material material)
        {
            // Always remove the previous clonedMaterial, if it's present.
            Material oldCloned = this.clonedMaterial;
            // The field is cleared before Dispose, so it never points at a disposed material.
            this.clonedMaterial = null;
            oldCloned?.Dispose();

            // The material must exist and have been loaded from Assets.
            // Otherwise, the material will be shared.
            if (material != null && material.LoadedFromAssetsService && this.UseCopy)
            {
                // Copies of materials can not be saved in the Assets.
                // They are generated using the material id, but they do not exist
                // in the Assets.
                this.clonedMaterial = this.Managers.AssetSceneManager.Load<Material>(material.Id, true);
                // The link then holds the copy, so the Material getter returns the copy, not the
                // asset.
                this.materialLink.Value = this.clonedMaterial;
            }
            else
            {
                // Use shared instance.
                this.materialLink.Value = material;
            }

            // Raised on every call, even when the material is unchanged, which makes listening
            // renderers reapply it.
            this.ChangedMaterial?.Invoke(this, this.materialLink.Value);
        }

        protected override void OnDetached()
        {
            // Only a copy owned by this component is disposed. A shared material is left alone
            // because other users may still hold it.
            if (this.Material != null && this.clonedMaterial == this.Material)
            {
                // A material copy is in use. Free the used resource.
                this.clonedMaterial.Dispose();
                this.clonedMaterial = null;
                // The materialLink loses the reference to the clonedMaterial.
                this.Material = null;
            }

            base.OnDetached();
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.materialLink?.Unregister(this);
        }
    }
}
