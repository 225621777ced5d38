using System;

namespace Evergine.Framework
{
    /// <summary>
    /// Base of the objects that release resources once: <see cref="Dispose()"/> runs
    /// <see cref="Destroy"/> the first time only.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        public bool Disposed { get; private set; }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Releases this instance.
        /// </summary>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    this.Destroy();
                }

                this.Disposed = true;
            }
        }

        /// <summary>
        /// Releases the resources of this instance.
        /// </summary>
        protected virtual void Destroy()
        {
        }
    }
}
