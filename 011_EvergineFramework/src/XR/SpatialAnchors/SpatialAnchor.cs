using System;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.SpatialAnchors
{
    /// <summary>
    /// Manages the underlying system resource identifying a position in the physical world.
    /// </summary>
    public abstract class SpatialAnchor : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Nullable, so callers must handle an anchor that has no transform.
        /// </summary>
        public abstract Matrix4x4? Transform
        {
            get;
        }

        /// <summary>
        /// Only subclasses can create anchors; SpatialAnchorStore.CreateSpatialAnchor returns them.
        /// </summary>
        protected SpatialAnchor()
        {
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SpatialAnchor"/> class.
        /// </summary>
        ~SpatialAnchor() => this.Dispose(false);

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            // Destroy runs only on an explicit Dispose, not from the finalizer. The flag is set
            // either way, so a later Dispose does nothing.
            if (disposing)
            {
                this.Destroy();
            }

            this.disposed = true;
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        protected virtual void Destroy()
        {
        }
    }
}
