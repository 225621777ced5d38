using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Typed wrapper that forwards common material settings to the wrapped Material.
    /// </summary>
    public abstract class MaterialDecorator : BaseMaterialDecorator
    {
        /// <summary>
        /// Gets the material.
        /// </summary>
        public Material Material => this.material as Material;

        /// <summary>
        /// Gets or sets a value indicating whether the instances can use BaseInstancing.
        /// </summary>
        public bool AllowInstancing
        {
            get
            {
                return this.Material!.AllowInstancing;
            }

            set
            {
                this.Material!.AllowInstancing = value;
            }
        }

        /// <summary>
        /// Gets or sets the material identification.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.Material!.Id;
            }

            set
            {
                this.Material!.Id = value;
            }
        }

        /// <summary>
        /// Gets or sets the order bias used for transparency sorting.
        /// </summary>
        [RenderPropertyAsInput(-512, 511, AsSlider = true, DesiredChange = 1, DesiredLargeChange = 5)]
        public int OrderBias
        {
            get
            {
                return this.Material!.OrderBias;
            }

            set
            {
                this.Material!.OrderBias = value;
            }
        }

        public RenderLayerDescription LayerDescription
        {
            get
            {
                return this.Material!.LayerDescription;
            }

            set
            {
                this.Material!.LayerDescription = value;
            }
        }

        public MaterialDecorator(Effect effect)
            : base(new Material(effect))
        {
        }

        public MaterialDecorator(Material material)
            : base(material)
        {
        }
    }
}
