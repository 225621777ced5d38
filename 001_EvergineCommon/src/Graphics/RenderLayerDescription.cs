using System;
using System.Collections.Generic;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A render layer: the render states its drawables use, where it draws among the other layers
    /// (by <see cref="Order"/>) and how its drawables are sorted. Layers are loadable assets.
    /// </summary>
    public class RenderLayerDescription : ILoadable, IDependencyObject
    {
        public Guid Id { get; set; }

        private RenderStateDescription renderState;
        private int order;
        private SortMode sortMode;

        /// <summary>
        /// Raised when the render state, order or sort mode of the layer changes.
        /// </summary>
        public event EventHandler RenderLayerStateChanged;

        public RenderStateDescription RenderState
        {
            get => this.renderState;
            set
            {
                this.renderState = value;
                this.RenderLayerStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Order
        {
            get => this.order;
            set
            {
                this.order = value;
                this.RenderLayerStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public SortMode SortMode
        {
            get => this.sortMode;
            set
            {
                this.sortMode = value;
                this.RenderLayerStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Version ReaderVersion => typeof(RenderLayerDescription).Assembly.GetName().Version;

        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>(() => new List<IDependencyLink>());

        public event EventHandler<ILoadable> Invalidated;

        public RenderLayerDescription()
        {
            this.renderState = RenderStateDescription.Default;
        }

        public void Invalidate(ILoadable newInstance)
        {
            this.Invalidated?.Invoke(this, newInstance);
        }

        public void ReleaseUnusedMemory()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Layers hash by identity and render settings, so pipelines cached per layer are found again.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(this.Id, this.RenderState, this.Order, this.SortMode);
        }
    }
}
