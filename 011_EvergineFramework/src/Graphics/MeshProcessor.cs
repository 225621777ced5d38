using System;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics.VertexFormats;
using Evergine.Framework.Managers;
using Enumeration = Evergine.Common.Attributes.Enumeration;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Resource represent a MeshProcessor
    /// </summary>
    public abstract class MeshProcessor : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// The graphics context.
        /// </summary>
        protected GraphicsContext GraphicsContext;

        /// <summary>
        /// The render manager.
        /// </summary>
        protected RenderManager RenderManager;

        /// <summary>
        /// Gets the mesh processor priority.
        /// </summary>
        /// <value>
        /// The priority.
        /// </value>
        public abstract float Priority { get; }

        /// <summary>
        /// Quickly determines if the mesh processor can manage a render object
        /// </summary>
        /// <param name="renderObjectInfo">render object info</param>
        /// <returns>true if the mesh processor can manage the renderObject</returns>
        public abstract bool CouldRenderObject(RenderObjectInfo renderObjectInfo);

        /// <summary>
        /// Determines whether the specified item could be batched with other render objects
        /// </summary>
        /// <param name="renderObjectInfo1">First render object info.</param>
        /// <param name="renderObjectInfo2">Second render object info.</param>
        /// <returns>true if the item could be batched with other render objects</returns>
        public abstract bool CouldBatch(RenderObjectInfo renderObjectInfo1, RenderObjectInfo renderObjectInfo2);

        /// <summary>
        /// Emits the batch of objects batched.
        /// </summary>
        /// <param name="startIndex">Index of the start render object info.</param>
        /// <param name="elementCount">The element count of the batch.</param>
        /// <param name="drawContext">The drawContext.</param>
        /// <param name="renderObjectInfoAccessor">The render object info accessor.</param>
        /// <returns>the new "mesh render unit"</returns>
        public abstract RenderUnit EmitBatch(int startIndex, int elementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor);

        /// <summary>
        /// Is activated?
        /// </summary>
        public bool IsActivated;

        /// <summary>
        /// Processors start active. Subclasses may switch this off, as BatcherMeshProcessor does on
        /// UWP.
        /// </summary>
        public MeshProcessor()
        {
            this.IsActivated = true;
        }

        /// <summary>
        /// The Dispose destructor.
        /// </summary>
        ~MeshProcessor()
        {
            // The finalizer passes false, so Destroy is never reached from it. Only an explicit
            // Dispose releases graphics resources.
            this.Dispose(false);
        }

        /// <inheritdoc/>
        protected virtual void Initialize()
        {
        }

        /// <inheritdoc/>
        public virtual void Reset()
        {
        }

        /// <inheritdoc/>
        public virtual void Collect()
        {
        }

        /// <summary>
        /// Destroy all graphics context and device
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already run Destroy, so finalization is not needed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The render manager and graphics context are stored before Initialize runs, so overrides
        /// of Initialize can use them.
        /// </summary>
        internal virtual void BaseInitialize(RenderManager renderManager)
        {
            this.RenderManager = renderManager;
            this.GraphicsContext = renderManager.GraphicsContext;
            this.Initialize();
        }

        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls are ignored after the first, so Destroy runs at most once.
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.Destroy();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Destroy all graphics context and device
        /// </summary>
        protected virtual void Destroy()
        {
        }

        /// <summary>
        /// Resolves an index from the range given to EmitBatch into its render object info.
        /// </summary>
        public delegate RenderObjectInfo RenderObjectInfoAccessor(int renderObjectInfoIndex);
    }
}
