using System;
using System.Collections.Generic;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.SpatialAnchors
{
    /// <summary>
    /// Maintains anchors in local or remote storage.
    /// </summary>
    public abstract class SpatialAnchorStore : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Only subclasses can construct a store. Initialize is a separate abstract step and is not
        /// called from here.
        /// </summary>
        protected SpatialAnchorStore()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsSupported
        {
            // Nothing in this base class checks support, so deciding whether to call the other
            // members is left to the caller.
            get;
        }

        /// <summary>
        /// Gets the saved anchors.
        /// </summary>
        /// <value>
        /// The saved anchors.
        /// </value>
        public abstract IReadOnlyDictionary<string, SpatialAnchor> SavedAnchors
        {
            get;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SpatialAnchorStore"/> class.
        /// </summary>
        ~SpatialAnchorStore() => this.Dispose(false);

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public abstract void Initialize();

        /// <summary>
        /// Creates a new <see cref="SpatialAnchor"/> instance with a given position and orientation
        /// </summary>
        /// <param name="position">The anchor position.</param>
        /// <param name="orientation">The anchor orientation.</param>
        /// <returns>A <see cref="SpatialAnchor"/> instance.</returns>
        public abstract SpatialAnchor CreateSpatialAnchor(Vector3 position, Quaternion orientation);

        /// <summary>
        /// Creates a new <see cref="SpatialAnchor"/> instance with a given position
        /// </summary>
        /// <param name="position">The anchor position.</param>
        /// <returns>A <see cref="SpatialAnchor"/> instance.</returns>
        public abstract SpatialAnchor CreateSpatialAnchor(Vector3 position);

        /// <summary>
        /// Removes all anchors from memory and storage.
        /// </summary>
        public abstract void RemoveAllAnchors();

        /// <summary>
        /// Stores an anchor in storage memory so that it can be retrieved later.
        /// </summary>
        /// <param name="id">Identification for the anchor</param>
        /// <param name="spatialAnchor">Anchor instance</param>
        /// <returns>An indication of whether the store was successful.</returns>
        public abstract bool StoreAnchor(string id, SpatialAnchor spatialAnchor);

        /// <summary>
        /// Removes an anchor from storage memory.
        /// </summary>
        /// <param name="id">Identification for the anchor</param>
        public abstract void RemoveAnchor(string id);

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

            // Subclasses release store resources in Destroy, which runs only from Dispose(), never
            // during finalization.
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
