using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Components.Primitives
{
    /// <summary>
    /// Per-scene cache of primitive models keyed by the primitive's parameter hash, so primitives
    /// with equal parameters share one model. Each load counts a user; the model is disposed when
    /// its last user unloads it.
    /// </summary>
    public class PrimitiveModelCache : SceneManager
    {
        private readonly Dictionary<int, (Model Model, int Users)> models = new Dictionary<int, (Model Model, int Users)>();

        /// <summary>
        /// Returns the cached model for the hash, or builds it with <paramref name="build"/>.
        /// </summary>
        /// <param name="primitiveHashCode">Hash of the primitive's parameters.</param>
        /// <param name="primitiveTypeName">Name given to a newly built model.</param>
        /// <param name="build">Fills the builder with the primitive's geometry.</param>
        /// <returns>The model.</returns>
        public Model LoadOrCreateModel(int primitiveHashCode, string primitiveTypeName, Action<PrimitiveModelBuilder> build)
        {
            if (this.models.TryGetValue(primitiveHashCode, out var entry))
            {
                this.models[primitiveHashCode] = (entry.Model, entry.Users + 1);
                return entry.Model;
            }

            var builder = new PrimitiveModelBuilder();
            build(builder);
            var model = builder.CreateModel(Application.Current.Container.Resolve<GraphicsContext>(), primitiveTypeName);
            this.models[primitiveHashCode] = (model, 1);
            return model;
        }

        /// <summary>
        /// Releases one user of the model for the hash; unknown hashes are ignored.
        /// </summary>
        /// <param name="primitiveHashCode">Hash of the primitive's parameters.</param>
        public void UnloadModel(int primitiveHashCode)
        {
            if (!this.models.TryGetValue(primitiveHashCode, out var entry))
            {
                return;
            }

            if (entry.Users > 1)
            {
                this.models[primitiveHashCode] = (entry.Model, entry.Users - 1);
            }
            else
            {
                this.models.Remove(primitiveHashCode);
                entry.Model.Dispose();
            }
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            foreach (var entry in this.models.Values)
            {
                entry.Model.Dispose();
            }

            this.models.Clear();
        }
    }
}
