using System;
using System.Collections.Generic;
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Dependencies;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Holds the meshes of one mesh container of a model, chosen by name. Renderers on the same
    /// entity bind to it and rebuild their render objects when <see cref="ChangedMesh"/> is raised.
    /// </summary>
    public class MeshComponent : BaseModel
    {
        /// <summary>
        /// The model, tracked as a loadable dependency.
        /// </summary>
        protected LoadableDependencyLink<Model> modelLink;

        /// <summary>
        /// Name of the mesh container; empty or null takes the first container.
        /// </summary>
        protected string modelMeshName;

        private MeshContainer meshContainer;

        /// <summary>
        /// Raised when the mesh container changes.
        /// </summary>
        public event EventHandler<MeshContainer> ChangedMesh;

        public MeshComponent()
        {
            this.modelLink = LoadableDependenciesManager.RegisterPropertyDependencyLink<Model>(this, nameof(this.Model));
        }

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public virtual Model Model
        {
            get => this.modelLink.Value;
            set
            {
                this.modelLink.Value = value;
                this.ThrowRefreshEvent();
            }
        }

        /// <summary>
        /// Gets or sets the name of the mesh container.
        /// </summary>
        public virtual string ModelMeshName
        {
            get => this.modelMeshName;
            set
            {
                this.modelMeshName = value;
                this.ThrowRefreshEvent();
            }
        }

        /// <summary>
        /// Gets the selected mesh container, or null.
        /// </summary>
        [DontRenderProperty]
        public MeshContainer MeshContainer => this.meshContainer;

        /// <summary>
        /// Gets the meshes of the selected container, or null.
        /// </summary>
        [DontRenderProperty]
        public override List<Mesh> Meshes => this.meshContainer?.Meshes;

        /// <summary>
        /// Gets the number of meshes.
        /// </summary>
        [DontRenderProperty]
        public override int MeshCount => this.meshContainer?.Meshes?.Count ?? 0;

        /// <summary>
        /// Gets the local bounds: the ones set by hand, else those of the selected container.
        /// </summary>
        [DontRenderProperty]
        public override BoundingBox? BoundingBox
        {
            get => this.customBoundingBoxSet ? base.BoundingBox : this.meshContainer?.BoundingBox;
            set => base.BoundingBox = value;
        }

        /// <summary>
        /// Selects the mesh container again and tells the listeners.
        /// </summary>
        protected override void ThrowRefreshEvent()
        {
            var model = this.modelLink.Value;
            MeshContainer container = null;
            if (model?.MeshContainers != null && model.MeshContainers.Length > 0)
            {
                container = string.IsNullOrEmpty(this.modelMeshName) ? model.MeshContainers[0] : model.FindMeshContainerByName(this.modelMeshName);
            }

            this.meshContainer = container;
            this.BoundingBoxRefreshed = true;
            this.ChangedMesh?.Invoke(this, container);
            base.ThrowRefreshEvent();
        }

        /// <summary>
        /// Drops the model and its container.
        /// </summary>
        protected void UnloadModel()
        {
            this.modelLink.Value = null;
            this.meshContainer = null;
        }

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            this.ThrowRefreshEvent();
            return true;
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.modelLink?.Unregister(this);
        }
    }
}
