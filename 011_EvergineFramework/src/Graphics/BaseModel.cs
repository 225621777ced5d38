using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Model base class.
    /// </summary>
    public abstract class BaseModel : Component
    {
        /// <summary>
        /// True if custom bouding box has been set by the user; otherwise false.
        /// </summary>
        protected bool customBoundingBoxSet = false;

        private BoundingBox? boundingBox = null;

        /// <summary>
        /// Occurs when the model geometry has been refreshed.
        /// </summary>
        public event EventHandler Refreshed;

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        /// <value>
        /// The bounding box.
        /// </value>
        [DontRenderProperty]
        public virtual BoundingBox? BoundingBox
        {
            get
            {
                return this.boundingBox;
            }

            // Any assigned value, including null, marks the box as user-set and refreshed.
            set
            {
                this.boundingBox = value;
                // Readers are expected to clear this flag after handling the change.
                this.BoundingBoxRefreshed = true;
                this.customBoundingBoxSet = true;
            }
        }

        /// <summary>
        /// if true, then the BoundingBox has been refreshed.
        /// </summary>
        [DontRenderProperty]
        [IgnoreEvergine]
        public bool BoundingBoxRefreshed { get; set; }

        /// <summary>
        /// Gets the meshes count.
        /// </summary>
        /// <value>
        /// The meshes count.
        /// </value>
        public abstract int MeshCount { get; }

        /// <summary>
        /// Gets the model meshes.
        /// </summary>
        /// <value>
        /// The model meshes.
        /// </value>
        public abstract List<Mesh> Meshes { get; }

        /// <summary>
        /// Gets the bone by mesh index.
        /// </summary>
        /// <param name="meshIndex">Mesh index.</param>
        /// <returns>Bone linked to the mesh.</returns>
        public virtual Bone GetBoneByMeshIndex(int meshIndex)
        {
            return null;
        }

        /// <summary>
        /// Throws the refresh event.
        /// </summary>
        protected virtual void ThrowRefreshEvent()
        {
            // Raised with null event args.
            if (this.Refreshed != null)
            {
                this.Refreshed(this, null);
            }
        }
    }
}
