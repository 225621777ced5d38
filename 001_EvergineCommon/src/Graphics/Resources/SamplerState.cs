/*
 * Wraps a sampler description as a graphics resource that is also a loadable asset with an id and
 * dependency links. Invalidate raises Invalidated with the instance that replaces this one.
 */
using System;
using System.Collections.Generic;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A sampler created from a <see cref="SamplerStateDescription"/>. Samplers are loadable assets.
    /// </summary>
    public abstract class SamplerState : GraphicsResource, ILoadable, IDependencyObject
    {
        public SamplerStateDescription Description;

        public Guid Id { get; set; }

        public Version ReaderVersion { get; protected set; }

        /// <summary>
        /// The list is built on first access of Value, so samplers without links allocate none.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>(() => new List<IDependencyLink>());

        public event EventHandler<ILoadable> Invalidated;

        protected SamplerState(GraphicsContext context, ref SamplerStateDescription description)
            : base(context)
        {
            this.Description = description;
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Does nothing here; a derived sampler may override it.
        /// </summary>
        public virtual void ReleaseUnusedMemory()
        {
        }
    }
}
