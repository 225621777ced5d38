/*
 * Wraps a post-processing graph description as a loadable object so it can take part in dependency
 * tracking. The description is fixed at construction. Invalidate raises Invalidated with a
 * replacement instance so listeners can move to it. Dispose unregisters this instance from the
 * loadable dependencies manager.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Evergine.Common;
    using Evergine.Common.Attributes;
    using Evergine.Common.Dependencies;
    using Evergine.Common.IO;
    using Evergine.Framework.Graphics.Effects.Analyzer;

    public class PostProcessingGraph : ILoadable, IDependencyObject
    {
        /// <summary>
        /// Readonly and assigned once in the constructor, so a changed graph arrives as a new
        /// PostProcessingGraph passed through Invalidate rather than by swapping this field.
        /// </summary>
        public readonly PostProcessingGraphDescription Description;

        /// <inheritdoc/>
        public Guid Id { get; set; }

        /// <inheritdoc/>
        public Version ReaderVersion { get => Assembly.GetExecutingAssembly().GetName().Version; }

        /// <inheritdoc/>
        public event EventHandler<ILoadable> Invalidated;

        /// <inheritdoc/>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        public PostProcessingGraph(PostProcessingGraphDescription description)
        {
            this.Description = description;
        }

        public void Invalidate(ILoadable newInstance)
        {
            // The null-conditional invoke makes raising the event with no subscribers a no-op.
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <inheritdoc/>
        public void Dispose() => LoadableDependenciesManager.Unregister(this);

        /// <inheritdoc/>
        public void ReleaseUnusedMemory()
        {
        }
    }
}
