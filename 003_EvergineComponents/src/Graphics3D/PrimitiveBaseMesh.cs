/*
 * Shares generated primitive models through a PrimitiveModelCache manager, keyed by a hash of each
 * subclass's parameters. OnAttached finds or adds the cache, then calls NotifyPropertyChange. That
 * call rebuilds only when GetPrimitiveHashCode differs from the stored hash. It releases the old
 * model and cache entry, then asks the cache to load or create a model, passing the subclass Build
 * as the generator. Before attachment the cache is null and property changes are only stored.
 */
using Evergine.Common.Attributes;
using Evergine.Components.Primitives;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// Base class for all the primitive meshes like plane, sphere, etc.. 
    /// </summary>
    public abstract class PrimitiveBaseMesh : MeshComponent
    {
        /// <summary>
        /// Null until OnAttached and again after Destroy; NotifyPropertyChange does nothing while
        /// it is null.
        /// </summary>
        private PrimitiveModelCache primitiveModelCache;
        private int currentPrimitiveHashCode;

        /// <summary>
        /// Runtime type name of the concrete subclass, such as "SphereMesh", passed to the cache
        /// with each model request.
        /// </summary>
        private readonly string primitiveTypeName;

        /// <summary>
        /// Gets or sets a value indicating the model that represents this component.
        /// </summary>
        [DontRenderProperty]
        public new Model Model
        {
            get
            {
                return this.modelLink.Value;
            }

            private set
            {
                this.modelLink.Value = value;
                this.ThrowRefreshEvent();
            }
        }

        [DontRenderProperty]
        public string ModelMeshName
        {
            get
            {
                return this.modelMeshName;
            }
        }

        public PrimitiveBaseMesh()
        {
            this.primitiveTypeName = this.GetType().Name;
        }

        protected abstract int GetPrimitiveHashCode();

        protected abstract void Build(PrimitiveModelBuilder builder);

        protected override bool OnAttached()
        {
            if (!base.OnAttached())
            {
                return false;
            }

            this.primitiveModelCache = this.Managers.FindManager<PrimitiveModelCache>(false);
            if (this.primitiveModelCache == null)
            {
                this.primitiveModelCache = new PrimitiveModelCache();
                this.Managers.AddManager(this.primitiveModelCache);
            }

            this.NotifyPropertyChange();

            return true;
        }

        protected void NotifyPropertyChange()
        {
            if (this.primitiveModelCache == null)
            {
                return;
            }

            int primitiveHashCode = this.GetPrimitiveHashCode();

            // Avoid to recalculate model if parameters are the same
            if (primitiveHashCode != this.currentPrimitiveHashCode)
            {
                this.UnloadModel();

                // Unload previous asset
                this.primitiveModelCache.UnloadModel(this.currentPrimitiveHashCode);

                // Create and assign new asset
                this.currentPrimitiveHashCode = primitiveHashCode;
                this.Model = this.primitiveModelCache.LoadOrCreateModel(this.currentPrimitiveHashCode, this.primitiveTypeName, this.Build);
                
                // The first mesh container's name is what ModelMeshName reports.
                this.modelMeshName = this.Model.MeshContainers[0].Name;
                this.ThrowRefreshEvent();
            }
        }

        public override void Destroy()
        {
            base.Destroy();

            // Releases this component's use of the cached model under its current hash.
            this.primitiveModelCache?.UnloadModel(this.currentPrimitiveHashCode);
            this.primitiveModelCache = null;
        }
    }
}
