using Evergine.Common;
using Evergine.Common.Dependencies;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// The data of a billboard (texture, tint, origin, flip and orientation) that
    /// <see cref="BillboardRenderer"/> draws facing the camera.
    /// </summary>
    public class Billboard : Component
    {
        private readonly LoadableDependencyLink<Texture> texture;
        private readonly LoadableDependencyLink<SamplerState> sampler;

        public Billboard()
        {
            this.texture = LoadableDependenciesManager.RegisterPropertyDependencyLink<Texture>(this, nameof(this.Texture));
            this.sampler = LoadableDependenciesManager.RegisterPropertyDependencyLink<SamplerState>(this, nameof(this.Sampler));
            this.TintColor = Color.White;
            this.Origin = new Vector2(0.5f);
        }

        /// <summary>
        /// Gets or sets the texture.
        /// </summary>
        public Texture Texture
        {
            get => this.texture.Value;
            set => this.texture.Value = value;
        }

        /// <summary>
        /// Gets or sets the sampler; null uses the texture's own sampler.
        /// </summary>
        public SamplerState Sampler
        {
            get => this.sampler.Value;
            set => this.sampler.Value = value;
        }

        /// <summary>
        /// Gets or sets the tint color.
        /// </summary>
        public Color TintColor { get; set; }

        /// <summary>
        /// Gets or sets the origin, as a fraction of the quad (0.5, 0.5 is the center).
        /// </summary>
        public Vector2 Origin { get; set; }

        /// <summary>
        /// Gets or sets the flip mode.
        /// </summary>
        public FlipMode FlipMode { get; set; }

        /// <summary>
        /// Gets or sets how the billboard turns to the camera.
        /// </summary>
        public BillboardType BillboardType { get; set; }

        /// <summary>
        /// Gets or sets the rotation in radians.
        /// </summary>
        public float Rotation { get; set; }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.texture.Unregister(this);
            this.sampler.Unregister(this);
        }
    }
}
