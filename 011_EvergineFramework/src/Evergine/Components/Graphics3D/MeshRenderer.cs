/*
 * Renders the meshes of a bound mesh component by creating one render-mesh entry per mesh. Each
 * entry gets a material from the attached material components and is registered with the render
 * manager. Attaching subscribes to mesh and material change events and builds the entries;
 * detaching unsubscribes and disposes them. A mesh change rebuilds every entry, while a material
 * change only swaps the material on entries that match. Each draw copies the current world
 * transform, flags and owner tag into the entries and recomputes winding, which flips when the
 * world matrix has a negative determinant.
 */
using Evergine.Common.Attributes;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using EvergineMath = Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Class to render a Mesh Renderer.
    /// </summary>
    public class MeshRenderer : Drawable3D
    {
        #region Private properties
        /// <summary>
        /// Transform update counter seen at the last determinant check; the starting value of -1
        /// makes the first check run.
        /// </summary>
        private int cachedUpdateCounter = -1;
        /// <summary>
        /// True when the world matrix mirrors geometry, so the triangle winding must be inverted.
        /// </summary>
        private bool flipNegativeScale;
        #endregion

        /// <summary>
        /// The mesh component to render.
        /// </summary>
        [BindComponent(isExactType: false)]
        public MeshComponent MeshComponent;

        /// <summary>
        /// The managed renderer meshes.
        /// </summary>
        protected RenderMeshInfo[] renderMeshes;

        /// <summary>
        /// The material components applied to the meshes.
        /// </summary>
        [BindComponent(isRequired: true)]
        [DontRenderProperty]
        public List<MaterialComponent> Materials;

        /// <inheritdoc/>
        protected override bool OnAttached()
        {
            this.MeshComponent.ChangedMesh += this.OnChangedMesh;

            for (int i = 0; i < this.Materials.Count; i++)
            {
                this.Materials[i].ChangedMaterial += this.OnChangeMaterial;
            }

            // Builds the entries now; if the mesh component has no meshes yet, none are built and
            // the ChangedMesh handler builds them later.
            this.RefreshMeshes();

            return base.OnAttached();
        }

        /// <inheritdoc/>
        protected override void OnActivated()
        {
            base.OnActivated();

            // renderMeshes stays null until meshes have been built, hence the null test in the
            // loop condition.
            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = true;
            }
        }

        /// <inheritdoc/>
        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            for (int i = 0; this.renderMeshes != null && i < this.renderMeshes.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = false;
            }
        }

        /// <inheritdoc/>
        protected override void OnDetached()
        {
            base.OnDetached();

            this.MeshComponent.ChangedMesh -= this.OnChangedMesh;

            for (int i = 0; i < this.Materials.Count; i++)
            {
                this.Materials[i].ChangedMaterial -= this.OnChangeMaterial;
            }

            this.DestroyMeshes();
        }

        private void OnChangedMesh(object sender, MeshContainer e)
        {
            this.RefreshMeshes();
        }

        private void OnChangeMaterial(object sender, Material m)
        {
            MaterialComponent mat = sender as MaterialComponent;
            this.RefreshMaterial(mat);
        }

        /// <summary>
        /// Create the managed meshes.
        /// </summary>
        protected virtual void RefreshMeshes()
        {
            // Old entries are unregistered and disposed first; the array itself is kept, resized
            // below, and every slot is then overwritten.
            this.DestroyMeshes();

            // There are no meshes loaded yet from the model
            if (this.MeshComponent.Meshes == null)
            {
                return;
            }

            this.CheckNegativeScale();
            // Array.Resize allocates the array when renderMeshes is null, and otherwise makes its
            // length match the current mesh count.
            System.Array.Resize(ref this.renderMeshes, this.MeshComponent.Meshes.Count);
            for (int i = 0; i < this.renderMeshes.Length; i++)
            {
                var mesh = this.MeshComponent.Meshes[i];
                Material material = null;

                // The mesh's MaterialIndex picks a name from the model's material list, and the
                // component whose AsignedTo equals that name wins; if none matches, the first
                // component is used. With no components, or an index outside the list, material
                // stays null. For example, with components assigned to A then B and a mesh whose
                // file material is C, A's material is used.
                if (this.Materials != null && this.Materials.Count > 0 &&
                    this.MeshComponent.Model.Materials != null &&
                    this.MeshComponent.Model.Materials.Count > mesh.MaterialIndex)
                {
                    var fileMaterialName = this.MeshComponent.Model.Materials[mesh.MaterialIndex].Item1;

                    MaterialComponent materialComponent =
                        this.Materials.Where(m => m.AsignedTo == fileMaterialName).FirstOrDefault();

                    if (materialComponent != null)
                    {
                        material = materialComponent.Material;
                    }
                    else
                    {
                        // If the file material is not present, it is assigned to the first material of the material list.
                        material = this.Materials[0].Material;
                    }
                }

                this.renderMeshes[i] = new RenderMeshInfo(mesh, material)
                {
                    MeshOrderBias = this.OrderBias,
                    IsEnabled = this.IsActivated,
                    FlipWinding = (mesh.IndexBuffer != null ? mesh.IndexBuffer.FlipWinding : false) ^ this.flipNegativeScale,
                };

                RenderManager.AddRenderObject(this.renderMeshes[i], this);
            }
        }

        /// <summary>
        /// Refresh the material of the managed meshes.
        /// </summary>
        /// <param name="materialComponent">Material component.</param>
        protected void RefreshMaterial(MaterialComponent materialComponent)
        {
            if (this.MeshComponent == null)
            {
                return;
            }

            // The first component also replaces the material on meshes whose file material name is
            // null or empty.
            bool isFirst = this.Materials.Count > 0 && materialComponent == this.Materials[0];
            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                var mesh = this.MeshComponent.Meshes[i];
                // Meshes whose material index falls outside the model's material list keep their
                // current material.
                if (this.MeshComponent.Model.Materials == null ||
                    this.MeshComponent.Model.Materials.Count <= mesh.MaterialIndex)
                {
                    continue;
                }

                var fileMaterialName = this.MeshComponent.Model.Materials[mesh.MaterialIndex].Item1;

                // The new material can replace all materials, when fileMaterialName is not set
                // or can replace any material (fileMaterialName string consistent)
                if (materialComponent.AsignedTo == fileMaterialName ||
                    (string.IsNullOrEmpty(fileMaterialName) && isFirst))
                {
                    this.renderMeshes[i].SetMaterial(materialComponent.Material);
                }
            }
        }

        /// <summary>
        /// Destroy the managed meshes.
        /// </summary>
        protected void DestroyMeshes()
        {
            if (this.renderMeshes != null)
            {
                for (int i = 0; i < this.renderMeshes?.Length; i++)
                {
                    RenderManager.RemoveRenderObject(this.renderMeshes[i]);
                    this.renderMeshes[i].Dispose();
                }
            }
        }

        /// <inheritdoc/>
        public override void Draw(DrawContext drawContext)
        {
            // Nothing is updated until the mesh component has a model.
            if (this.MeshComponent.Model == null)
            {
                return;
            }

            // Checked on every draw because the transform may have changed since the meshes were
            // built.
            this.CheckNegativeScale();

            // Set Owner Tag for use in filter component.
            var ownerTag = Owner.Tag;
            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                RenderMeshInfo rmi = this.renderMeshes[i];
                rmi.IsCullingEnabled = this.IsCullingEnabled;
                rmi.Transform = this.Transform.WorldTransform;
                rmi.preTransform = this.Transform.PreWorldTransform;
                rmi.MeshOrderBias = this.OrderBias;
                rmi.Tag = ownerTag;
                rmi.RenderFlags = this.RenderFlags;
                rmi.FlipWinding = (rmi.Mesh.IndexBuffer != null ? rmi.Mesh.IndexBuffer.FlipWinding : false) ^ this.flipNegativeScale;
            }
        }

        private void CheckNegativeScale()
        {
            // The determinant is recomputed only when the transform's update counter has moved. A
            // mirrored scale such as (-1, 1, 1) gives a negative determinant and sets the flip
            // flag; (-1, -1, 1) gives a positive one and clears it.
            if (this.Transform.UpdateCounter != this.cachedUpdateCounter)
            {
                this.cachedUpdateCounter = this.Transform.UpdateCounter;
                EvergineMath.Matrix4x4 worldTransform = this.Transform.WorldTransform;
                this.flipNegativeScale = worldTransform.Determinant() < 0;
            }
        }
    }
}
