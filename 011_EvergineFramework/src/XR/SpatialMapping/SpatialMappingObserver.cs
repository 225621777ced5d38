using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.SpatialMapping
{
    /// <summary>
    /// An Observer for the spatial mapping of the scene.
    /// </summary>
    public abstract class SpatialMappingObserver : IDisposable
    {
        /// <summary>
        /// Keeps Dispose(bool) idempotent. Destroy runs at most once, however many times Dispose is
        /// called.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The dictionary of spatial surfaces.
        /// </summary>
        protected Dictionary<Guid, SpatialMappingSurface> surfaces;

        /// <summary>
        /// Occurs when [on surface changed].
        /// </summary>
        public event OnSurfaceChangedHandler OnSurfaceChanged;

        /// <summary>
        /// Gets a read-only dictionary wrapping the dictionary of spatial surfaces.
        /// </summary>
        private readonly ReadOnlyDictionary<Guid, SpatialMappingSurface> readOnlySurfaces;

        /// <summary>
        /// Sets the volume size which will be observed around the origin of the coordinate system. Surfaces within the defined
        /// volume will be returned to the caller. This value defines the volume as a perfect cube centered at the origin.
        /// Surfaces are integrated into a unified triangular mesh and returned via the EndObservation task. This integration
        /// process is performed by the Windows system. Because of this, surfaces are not  guaranteed to intersect the cube
        /// centered at the origin, instead they will only intersect a cube with the given size centered at the origin.
        /// </summary>
        /// <value>
        /// The volume extents.
        /// </value>
        public virtual Vector3 Extents { get; set; }

        /// <summary>
        /// Gets or sets the density of the returned triangle mesh in the desired number of triangles per cubic meter.
        /// </summary>
        /// <value>
        /// The desired number of triangles per cubic meter.
        /// </value>
        public virtual float TrianglesPerCubicMeter { get; set; }

        /// <summary>
        /// Sets flag indicating whether the normal buffer should be obtained.
        /// </summary>
        /// <value>
        /// True indicates obtaining normals; false otherwise.
        /// </value>
        public virtual bool ObtainNormals { get; set; }

        /// <summary>
        /// Gets the surfaces.
        /// </summary>
        /// <value>
        /// The surfaces.
        /// </value>
        public IDictionary<Guid, SpatialMappingSurface> Surfaces => this.readOnlySurfaces;

        /// <summary>
        /// Gets a value indicating whether this instance is supported.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is supported; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsSupported
        {
            get;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialMappingObserver "/> class.
        /// </summary>
        public SpatialMappingObserver()
        {
            // Subclasses write to this dictionary, and Surfaces reads through a wrapper over the
            // same instance, so no copy is made. If the surfaces field were replaced after
            // construction, the wrapper would still point at the old dictionary.
            this.surfaces = new Dictionary<Guid, SpatialMappingSurface>();
            this.readOnlySurfaces = new ReadOnlyDictionary<Guid, SpatialMappingSurface>(this.surfaces);
            this.ObtainNormals = true;
            // Defaults are a 6 x 5 x 6 observed volume, 500 triangles per cubic meter and normals
            // on. These setters are virtual, so an override runs here before the subclass
            // constructor body has run.
            this.Extents = new Vector3(6, 5, 6);
            this.TrianglesPerCubicMeter = 500;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SpatialMappingObserver "/> class.
        /// </summary>
        ~SpatialMappingObserver() => this.Dispose(false);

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
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            // On unsupported platforms InternalUpdate is never called, so subclasses need not
            // check IsSupported inside it.
            if (this.IsSupported)
            {
                this.InternalUpdate();
            }
        }

        /// <summary>
        /// Internals the update.
        /// </summary>
        protected abstract void InternalUpdate();

        /// <summary>
        /// Update the surface
        /// </summary>
        public abstract void UpdateSurfaces();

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

            // Destroy runs only on an explicit Dispose. The finalizer passes false, so
            // finalization never reaches Destroy, yet it still marks the instance disposed.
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

        /// <summary>
        /// Fires the on surface changed.
        /// </summary>
        /// <param name="id">Object's Id</param>
        /// <param name="surface">Surface changed</param>
        /// <param name="changeType">Type of change</param>
        protected void FireOnSurfaceChanged(Guid id, SpatialMappingSurface surface, SurfaceChange changeType) => this.OnSurfaceChanged?.Invoke(id, surface, changeType);

        /// <summary>
        /// Signature of OnSurfaceChanged: the surface id, the surface itself and the kind of
        /// change.
        /// </summary>
        public delegate void OnSurfaceChangedHandler(Guid id, SpatialMappingSurface surface, SurfaceChange changeType);
    }
}
