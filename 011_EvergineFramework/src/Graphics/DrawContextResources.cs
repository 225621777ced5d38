/*
 * Keeps per-draw-context rendering state: the per-view and per-draw-call constant buffer
 * collections, plus a map from each effect in use to its DrawContextEffectResources. Registering a
 * material pass creates or reuses the effect entry, counts one reference on it and hands the pass
 * to that entry. Unregistering reverses this and disposes the entry once its count is zero.
 * CollectView feeds the draw context's auto-parameters to each live effect and drops entries whose
 * effect has been disposed, while Prepare and Destroy fan out to every entry.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using System.Collections.Generic;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a DrawContext-dependent resources.
    /// </summary>
    public class DrawContextResources : DisposableObject
    {
        public readonly DrawContext DrawContext;

        /// <summary>
        /// Not owned here: the per-frame collection comes from the render pipeline, so every draw
        /// context of that pipeline reads the same instance.
        /// </summary>
        public CBufferCollectionUpdater PerSceneCBufferCollection => this.DrawContext.RenderManager.RenderPipeline.PerSceneCBufferCollection;
        public CBufferCollectionUpdater PerViewCBufferCollection { get; private set; }
        public CBufferCollectionUpdater PerDrawCallCBufferCollection { get; private set; }

        public Dictionary<Effect, DrawContextEffectResources> EffectResources = new Dictionary<Effect, DrawContextEffectResources>();
        /// <summary>
        /// Reused list that holds entries found dead during CollectView until they can be removed.
        /// </summary>
        List<DrawContextEffectResources> pendingToDelete = new List<DrawContextEffectResources>();

        public DrawContextResources(DrawContext drawContext)
        {
            this.DrawContext = drawContext;

            this.PerDrawCallCBufferCollection = new CBufferCollectionUpdater(UpdatePolicy.PerDrawCall, 1);
            // One per-view slot per view of the draw context; for a light context this is its
            // cascade count, which must already be readable when this constructor runs.
            this.PerViewCBufferCollection = new CBufferCollectionUpdater(UpdatePolicy.PerView, drawContext.ViewCount);
        }

        public MaterialPassResourceSet RegisterMaterialPass(MaterialPassResources passResources)
        {
            var effect = passResources.Material.Effect;

            if (!EffectResources.TryGetValue(effect, out var effectResources))
            {
                effectResources = new DrawContextEffectResources(this, effect);
                EffectResources.Add(effect, effectResources);
            }

            // One reference per registered pass, so an effect used by three passes holds 3 and
            // survives until all three are unregistered.
            effectResources.AddReference();

            return effectResources.RegisterMaterialPass(passResources);
        }

        public void UnregisterMaterialPass(MaterialPassResources passResources)
        {
            var material = passResources.Material;
            var effect = material.Effect;
            if (material != null && effect != null)
            {
                if (EffectResources.TryGetValue(effect, out var effectResources))
                {
                    // The pass is released inside the effect entry before the entry's own count
                    // drops, so a disposed entry never receives the unregister call.
                    effectResources.UnregisterMaterialPass(passResources);

                    effectResources.RemoveReference();
                    if (effectResources.ReferenceCount <= 0)
                    {
                        // The entry leaves the map before it is disposed, so later lookups no
                        // longer find it.
                        EffectResources.Remove(effect);
                        effectResources.Dispose();
                    }
                }
            }
        }

        public DrawContextEffectResources GetDrawEffectResources(Effect effect)
        {
            // Returns null when the effect has no entry.
            EffectResources.TryGetValue(effect, out var resource);

            return resource;
        }

        public void CollectView()
        {
            var parameters = this.DrawContext.EffectAutoParamSource;
            foreach (var effectResource in EffectResources.Values)
            {
                if (!effectResource.Effect.Disposed)
                {
                    effectResource.CollectView(parameters);
                }
                else
                {
                    // Dead entries are only recorded here, because removing from EffectResources
                    // while enumerating its Values would throw InvalidOperationException.
                    pendingToDelete.Add(effectResource);
                }
            }

            if (pendingToDelete.Count > 0)
            {
                foreach (var item in pendingToDelete)
                {
                    // Removed regardless of its reference count, since the effect itself is
                    // already disposed.
                    item.Dispose();
                    EffectResources.Remove(item.Effect);
                }

                pendingToDelete.Clear();
            }
        }


        public void Prepare(CommandBuffer commandBuffer)
        {
            foreach (var effectResource in EffectResources.Values)
            {
                effectResource.Prepare(commandBuffer);
            }
        }

        protected override void Destroy()
        {
            foreach (var item in EffectResources.Values)
            {
                item.Dispose();
            }

            EffectResources.Clear();
        }
    }
}
