using System;
using System.Collections.Generic;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A GPU texture. Textures are loadable assets, so links to them follow their replacement.
    /// </summary>
    public abstract class Texture : GraphicsResource, ILoadable, IDependencyObject
    {
        public TextureDescription Description;

        /// <summary>
        /// Gets or sets the sampler the texture is used with by default.
        /// </summary>
        public SamplerState Sampler { get; set; }

        public Guid Id { get; set; }

        public Version ReaderVersion { get; protected set; }

        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>(() => new List<IDependencyLink>());

        public event EventHandler<ILoadable> Invalidated;

        protected Texture(GraphicsContext context, ref TextureDescription description)
            : base(context)
        {
            this.Description = description;
        }

        /// <summary>
        /// Gets the view of the whole texture with its own format.
        /// </summary>
        public abstract TextureView DefaultView { get; }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        public virtual void ReleaseUnusedMemory()
        {
        }

        /// <summary>
        /// A transition of a texture between uses, recorded before a pass that reads or writes it.
        /// </summary>
        public struct Barrier
        {
            public Texture Texture;
            public ResourceType Type;
            public ShaderStages Stages;

            public Barrier(Texture texture, ResourceType type, ShaderStages stages)
            {
                this.Texture = texture;
                this.Type = type;
                this.Stages = stages;
            }
        }
    }

    /// <summary>
    /// A view of a range of mips and slices of a texture, optionally with another format.
    /// </summary>
    public abstract class TextureView : GraphicsResource
    {
        public readonly Texture Texture;
        public TextureViewDescription Description;

        protected TextureView(GraphicsContext context, Texture texture, ref TextureViewDescription description)
            : base(context)
        {
            this.Texture = texture;
            this.Description = description;
        }
    }

    /// <summary>
    /// The range of a texture a view covers. A format of Unknown keeps the texture's format.
    /// </summary>
    public struct TextureViewDescription
    {
        public PixelFormat Format;
        public uint FirstMipLevel;
        public uint MipLevels;
        public uint FirstArraySlice;
        public uint ArraySize;

        /// <summary>
        /// The size in pixels of the first mip of the view.
        /// </summary>
        public uint Width;
        public uint Height;

        public TextureViewDescription(PixelFormat format, uint firstMipLevel, uint mipLevels, uint firstArraySlice, uint arraySize, uint width, uint height)
        {
            this.Format = format;
            this.FirstMipLevel = firstMipLevel;
            this.MipLevels = mipLevels;
            this.FirstArraySlice = firstArraySlice;
            this.ArraySize = arraySize;
            this.Width = width;
            this.Height = height;
        }
    }
}
