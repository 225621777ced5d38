using System;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Framework.XR.SpatialMapping
{
    /// <summary>
    /// Base for one surface reported by a SpatialMappingObserver. A subclass builds updatedMesh,
    /// and SwapMesh promotes it to the exposed mesh under swapLock.
    /// </summary>
    public abstract class SpatialMappingSurface : IDisposable
    {
        internal bool IsProcessing;

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public readonly Guid Id;
        
        private readonly SpatialMappingObserver SpatialMappingObserver;

        /// <summary>
        /// Gets the update time.
        /// </summary>
        /// <value>
        /// The update time.
        /// </value>
        public DateTimeOffset UpdateTime => this.updateTime;

        /// <summary>
        /// Gets the mesh.
        /// </summary>
        /// <value>
        /// The mesh.
        /// </value>
        public Mesh Mesh => this.mesh;

        /// <summary>
        /// Gets the bounds.
        /// </summary>
        /// <value>
        /// The bounds.
        /// </value>
        public BoundingBox Bounds => this.bounds;

        /// <summary>
        /// Gets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Vector3 Position => this.position;

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <value>
        /// The orientation.
        /// </value>
        public Quaternion Orientation => this.orientation;

        /// <summary>
        /// Gets the scale.
        /// </summary>
        /// <value>
        /// The scale.
        /// </value>
        public Vector3 Scale => this.scale;

        protected DateTimeOffset updateTime;
        protected Mesh mesh;
        protected Mesh updatedMesh;
        protected BoundingBox bounds;
        protected Vector3 position;
        protected Vector3 scale;
        protected object swapLock = new object();
        /// <summary>
        /// Starts true, so the first SwapMesh call performs a swap.
        /// </summary>
        protected bool needSwap = true;
        protected Quaternion orientation;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpatialMappingSurface"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="spatialMappingObserver">The spatial mapping observer.</param>
        public SpatialMappingSurface(Guid id, SpatialMappingObserver spatialMappingObserver)
        {
            this.Id = id;
            this.SpatialMappingObserver = spatialMappingObserver;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="SpatialMappingSurface"/> class.
        /// </summary>
        ~SpatialMappingSurface() => this.Dispose(false);

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Updates the surface.
        /// </summary>
        /// <returns>If observer has been updated.</returns>
        public abstract bool UpdateSurface();

        /// <summary>
        /// Swaps the mesh.
        /// </summary>
        public virtual void SwapMesh()
        {
            // The flag is read before the lock is taken. A subclass should assign updatedMesh and
            // set needSwap under swapLock, and only once the new mesh is complete.
            if (this.needSwap)
            {
                lock (this.swapLock)
                {
                    // Frees the outgoing mesh's native memory before replacing it. After the swap,
                    // mesh and updatedMesh refer to the same object, so a fresh updatedMesh must
                    // be assigned before needSwap is set again.
                    this.DestroyMesh(this.mesh);

                    this.needSwap = false;
                    this.mesh = this.updatedMesh;
                }
            }
        }

        /// <summary>
        /// Destroys the mesh.
        /// </summary>
        /// <param name="mesh">The mesh.</param>
        protected void DestroyMesh(Mesh mesh)
        {
            // A null mesh is ignored, so a surface that never received a mesh can still be
            // destroyed.
            if (mesh != null)
            {
                for (int i = 0; i < mesh.VertexBuffers?.Length; i++)
                {
                    var vertexBuffer = mesh.VertexBuffers[i];

                    // Vertex data is native HGlobal memory owned by the surface, so it must have
                    // been allocated with AllocHGlobal. It is freed here along with the GPU
                    // buffer.
                    Marshal.FreeHGlobal(vertexBuffer.Data);
                    vertexBuffer.Buffer.Dispose();
                }

                if (mesh.IndexBuffer != null)
                {
                    Marshal.FreeHGlobal(mesh.IndexBuffer.Data);
                    mesh.IndexBuffer.Buffer?.Dispose();
                }
            }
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

            // Native mesh memory is released only on an explicit Dispose, never from the
            // finalizer.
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
            this.DestroyMesh(this.mesh);
            if (!object.ReferenceEquals(this.updatedMesh, this.mesh))
            {
                this.DestroyMesh(this.updatedMesh);
            }

            // Nulled after freeing, so any later DestroyMesh call on these fields does nothing.
            this.mesh = null;
            this.updatedMesh = null;
        }
    }
}
