/*
 * Describes render targets independently of any backend: a frame buffer takes its size, slice
 * count and sample count from its first attachment, and derives an output description from them.
 * Attachments name a texture range plus an optional resolve texture, and report the format they
 * are written with. Output descriptions compare element by element and cache their hash at
 * creation, so they can serve as dictionary keys. A frame buffer created as managed disposes its
 * attachment textures when it is disposed.
 */
using System;
using System.Collections.Generic;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A set of render targets: colour attachments and an optional depth-stencil attachment.
    /// Frame buffers can be assets, so they are loadable.
    /// </summary>
    public abstract class FrameBuffer : ILoadable, IDependencyObject
    {
        public Guid Id { get; set; }

        public Version ReaderVersion { get; protected set; }

        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>(() => new List<IDependencyLink>());

        public event EventHandler<ILoadable> Invalidated;

        public FrameBufferAttachment? DepthStencilTarget { get; protected set; }

        public FrameBufferAttachment[] ColorTargets { get; protected set; }

        public uint Width { get; protected set; }

        public uint Height { get; protected set; }

        public uint ArraySize { get; protected set; }

        public TextureSampleCount SampleCount { get; protected set; }

        public OutputDescription OutputDescription { get; protected set; }

        /// <summary>
        /// Gets whether the frame buffer is the back buffer of a swap chain.
        /// </summary>
        public bool BelongsToSwapChain { get; set; }

        /// <summary>
        /// Gets or sets whether rendering goes to an intermediate frame buffer that is copied to
        /// this one afterwards.
        /// </summary>
        public bool IntermediateBufferAssociated { get; set; }

        /// <summary>
        /// Gets whether projections must flip Y when rendering into this frame buffer.
        /// </summary>
        public virtual bool RequireFlipProjection { get; protected set; }

        /// <summary>
        /// Gets whether the frame buffer disposes its attachments' textures with itself.
        /// </summary>
        public bool Managed { get; protected set; }

        protected FrameBuffer(FrameBufferAttachment? depthTarget, FrameBufferAttachment[] colorTargets, bool managed = true)
        {
            // Each frame buffer gets a fresh Guid, so two built from the same attachments still
            // have different ids.
            this.Id = Guid.NewGuid();
            this.DepthStencilTarget = depthTarget;
            // A null colour array becomes empty, so later code can read Length and iterate without
            // null checks.
            this.ColorTargets = colorTargets ?? Array.Empty<FrameBufferAttachment>();
            this.Managed = managed;

            // The size comes from the depth target if present, else the first colour target, else
            // nothing; with no attachment or a null texture, Width, Height and ArraySize stay 0.
            var first = depthTarget ?? (this.ColorTargets.Length > 0 ? this.ColorTargets[0] : default(FrameBufferAttachment?));
            if (first.HasValue && first.Value.Texture != null)
            {
                ref var description = ref first.Value.Texture.Description;
                // Sizes are for the attached mip: a 1024x512 texture at MipSlice 2 gives 256x128,
                // and any axis that shifts to 0 is raised to 1.
                this.Width = Math.Max(1, description.Width >> (int)first.Value.MipSlice);
                this.Height = Math.Max(1, description.Height >> (int)first.Value.MipSlice);
                // ArraySize is the attachment's slice count, not the texture's array size.
                this.ArraySize = first.Value.SliceCount;
                this.SampleCount = description.SampleCount;
            }

            // This must run last, because it reads the sample count, slice count and targets set
            // above; it is computed only once, here.
            this.OutputDescription = OutputDescription.CreateFromFrameBuffer(this);
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        public virtual void ReleaseUnusedMemory()
        {
        }

        public virtual void Dispose()
        {
            // Unmanaged frame buffers leave their textures to the caller; managed ones dispose the
            // depth texture and, for each colour target, both its texture and its resolve texture,
            // skipping nulls.
            if (this.Managed)
            {
                this.DepthStencilTarget?.Texture?.Dispose();
                foreach (var target in this.ColorTargets)
                {
                    target.Texture?.Dispose();
                    target.ResolvedTexture?.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// One target of a frame buffer: a texture range, and for multisampled targets the texture it
    /// resolves to.
    /// </summary>
    public struct FrameBufferAttachment
    {
        public Texture Texture;
        public uint FirstSlice;
        public uint SliceCount;
        public uint MipSlice;
        public Texture ResolvedTexture;
        public uint ResolvedFirstSlice;
        public uint ResolvedMipSlice;
        public PixelFormat AttachmentFormat;

        /// <summary>
        /// Covers all array slices of the texture; a null texture gives one slice.
        /// </summary>
        public FrameBufferAttachment(Texture texture)
            : this(texture, 0, texture?.Description.ArraySize ?? 1)
        {
        }

        /// <summary>
        /// Targets just the one slice at firstSlice.
        /// </summary>
        public FrameBufferAttachment(Texture texture, uint firstSlice)
            : this(texture, firstSlice, 1)
        {
        }

        public FrameBufferAttachment(Texture texture, uint firstSlice, uint sliceCount, uint mipSlice = 0)
            : this(texture, firstSlice, sliceCount, null, 0, mipSlice, PixelFormat.Unknown)
        {
        }

        /// <summary>
        /// The resolve target always uses the same mip as the attachment, since ResolvedMipSlice is
        /// copied from mipSlice.
        /// </summary>
        public FrameBufferAttachment(Texture texture, uint firstSlice, uint sliceCount, Texture resolvedTexture, uint resolvedFirstSlice, uint mipSlice, PixelFormat attachmentFormat = PixelFormat.Unknown)
        {
            this.Texture = texture;
            this.FirstSlice = firstSlice;
            this.SliceCount = sliceCount;
            this.MipSlice = mipSlice;
            this.ResolvedTexture = resolvedTexture;
            this.ResolvedFirstSlice = resolvedFirstSlice;
            this.ResolvedMipSlice = mipSlice;
            this.AttachmentFormat = attachmentFormat;
        }

        /// <summary>
        /// Gets the format the target is written with: the attachment format, or the texture's own.
        /// </summary>
        public PixelFormat PixelFormat => this.AttachmentFormat != PixelFormat.Unknown ? this.AttachmentFormat : (this.Texture?.Description.Format ?? PixelFormat.Unknown);
    }

    /// <summary>
    /// The formats and sample count a pipeline renders to, taken from a frame buffer.
    /// </summary>
    public struct OutputDescription : IEquatable<OutputDescription>
    {
        public OutputAttachmentDescription? DepthStencilAttachment;
        public OutputAttachmentDescription[] ColorAttachments;
        public TextureSampleCount SampleCount;
        public uint ArraySliceCount;
        public int CachedHashCode;

        public static OutputDescription CreateFromFrameBuffer(FrameBuffer frameBuffer)
        {
            var result = new OutputDescription
            {
                SampleCount = frameBuffer.SampleCount,
                ArraySliceCount = frameBuffer.ArraySize,
            };

            if (frameBuffer.DepthStencilTarget.HasValue)
            {
                // The depth attachment never carries the resolve flag; only colour attachments
                // can.
                result.DepthStencilAttachment = new OutputAttachmentDescription(frameBuffer.DepthStencilTarget.Value.PixelFormat);
            }

            var colors = frameBuffer.ColorTargets;
            result.ColorAttachments = new OutputAttachmentDescription[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                // A colour attachment is marked for resolve exactly when it has a resolve texture,
                // so a plain target and a resolving target with the same format give different
                // descriptions.
                result.ColorAttachments[i] = new OutputAttachmentDescription(colors[i].PixelFormat, colors[i].ResolvedTexture != null);
            }

            // The hash is fixed here; changing the fields afterwards leaves GetHashCode stale, so
            // instances should be built through this method.
            result.CachedHashCode = result.ComputeHashCode();
            return result;
        }

        public bool Equals(OutputDescription other)
        {
            // Nullable.Equals treats two absent depth attachments as equal, and one absent and one
            // present as unequal.
            if (this.SampleCount != other.SampleCount || this.ArraySliceCount != other.ArraySliceCount || !Nullable.Equals(this.DepthStencilAttachment, other.DepthStencilAttachment))
            {
                return false;
            }

            // A null colour array counts as zero attachments, so it equals an empty array.
            int count = this.ColorAttachments?.Length ?? 0;
            if (count != (other.ColorAttachments?.Length ?? 0))
            {
                return false;
            }

            for (int i = 0; i < count; i++)
            {
                if (!this.ColorAttachments[i].Equals(other.ColorAttachments[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj) => obj is OutputDescription other && this.Equals(other);

        /// <summary>
        /// Returns the value cached at creation instead of rehashing the attachment array on every
        /// lookup.
        /// </summary>
        public override int GetHashCode() => this.CachedHashCode;

        private int ComputeHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.SampleCount);
            hash.Add(this.ArraySliceCount);
            hash.Add(this.DepthStencilAttachment);
            // Null and empty colour arrays add nothing to the hash, keeping their hashes equal
            // just as Equals treats them as equal.
            if (this.ColorAttachments != null)
            {
                foreach (var attachment in this.ColorAttachments)
                {
                    hash.Add(attachment);
                }
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// The format of one output target.
    /// </summary>
    public struct OutputAttachmentDescription : IEquatable<OutputAttachmentDescription>
    {
        public PixelFormat Format;
        /// <summary>
        /// Set when the target resolves multisampled data into another texture; it takes part in
        /// both equality and the hash.
        /// </summary>
        public bool ResolveMSAA;

        public OutputAttachmentDescription(PixelFormat format, bool resolveMSAA = false)
        {
            this.Format = format;
            this.ResolveMSAA = resolveMSAA;
        }

        public bool Equals(OutputAttachmentDescription other) => this.Format == other.Format && this.ResolveMSAA == other.ResolveMSAA;

        public override bool Equals(object obj) => obj is OutputAttachmentDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.Format, this.ResolveMSAA);
    }
}
