/*
 * Keeps one reference-counted entry per effect. Each entry holds that effect's constant buffers by
 * slot and is built with this updater's update policy and size multiplier. RegisterEffect creates
 * an entry the first time an effect is seen and adds a reference on every call. UnregisterEffect
 * drops a reference, and once the count reaches zero it removes and disposes the entry. Collect
 * and Prepare pass the engine parameters or the command buffer to every registered entry in turn.
 */
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Updates all constant buffer instances used in a collection of registered effects
    /// </summary>
    public class CBufferCollectionUpdater : DisposableObject
    {
        public readonly UpdatePolicy UpdatePolicy;
        /// <summary>
        /// Passed unchanged to each entry that RegisterEffect creates, so changing it here affects
        /// only entries created afterwards.
        /// </summary>
        private int sizeBlockMultiplier;
        private readonly Dictionary<Effect, CBufferCollectionUpdaterEffectEntry> cBufferUpdatersByEffect =
            new Dictionary<Effect, CBufferCollectionUpdaterEffectEntry>();

        public CBufferCollectionUpdater(UpdatePolicy updatePolicy, int sizeBlockMultiplier = 1)
        {
            this.UpdatePolicy = updatePolicy;
            this.sizeBlockMultiplier = sizeBlockMultiplier;
        }

        public CBufferCollectionUpdaterEffectEntry GetCBufferUpdater(Effect effect)
        {
            // Returns null for an effect that was never registered or is already unregistered,
            // because TryGetValue leaves the out value at its default.
            this.cBufferUpdatersByEffect.TryGetValue(effect, out var updaterEffectEntry);
            return updaterEffectEntry;
        }

        public ConstantBuffer GetConstantBuffer(Effect effect, int slot)
        {
            ConstantBuffer cBuffer = null;

            // Null comes back both for an unknown effect and for a registered effect that has no
            // buffer at that slot.
            if (this.cBufferUpdatersByEffect.TryGetValue(effect, out var updaterEffectEntry))
            {
                updaterEffectEntry.ConstantBuffersBySlot.TryGetValue(slot, out cBuffer);
            }

            return cBuffer;
        }

        /// <summary>
        /// Registers the Effect into the CBufferContext
        /// </summary>
        /// <param name="effect">Effect instance</param>
        /// <returns>Returns the entry associated with this effect</returns>
        public CBufferCollectionUpdaterEffectEntry RegisterEffect(Effect effect)
        {
            // Registering the same effect twice reuses one entry and leaves its count at two, so
            // it needs two UnregisterEffect calls before it is disposed.
            if (!this.cBufferUpdatersByEffect.TryGetValue(effect, out var updaterEffectEntry))
            {
                updaterEffectEntry = new CBufferCollectionUpdaterEffectEntry(
                    this, effect, this.UpdatePolicy, this.sizeBlockMultiplier);

                this.cBufferUpdatersByEffect.Add(effect, updaterEffectEntry);
            }

            updaterEffectEntry.AddReference();

            return updaterEffectEntry;
        }

        /// <summary>
        /// Unregisters the effect
        /// </summary>
        /// <param name="effect">Effect instance</param>
        public void UnregisterEffect(Effect effect)
        {
            // Unregistering an effect with no entry does nothing.
            bool found = this.cBufferUpdatersByEffect.TryGetValue(effect, out var updaterEffectEntry);
            if (found)
            {
                updaterEffectEntry.RemoveReference();
                if (updaterEffectEntry.ReferenceCount == 0)
                {
                    // The entry leaves the dictionary before disposal, so later lookups return
                    // null rather than a disposed entry.
                    this.cBufferUpdatersByEffect.Remove(effect);
                    updaterEffectEntry.Dispose();
                }
            }
        }

        /// <summary>
        /// Collects all parameters that needs to be stored in constant buffers
        /// </summary>
        /// <param name="engineShaderParameters">Engine parameters</param>
        public void Collect(IEngineShaderParameters engineShaderParameters)
        {
            foreach (var cBufferUpdaterEffectEntry in this.cBufferUpdatersByEffect.Values)
            {
                cBufferUpdaterEffectEntry.Collect(engineShaderParameters);
            }
        }

        /// <summary>
        /// Prepares all constant buffer to be mapped 
        /// </summary>
        /// <param name="commandBuffer">CommandBuffer instance</param>
        public void Prepare(CommandBuffer commandBuffer)
        {
            foreach (var cBufferUpdaterEffectEntry in this.cBufferUpdatersByEffect.Values)
            {
                cBufferUpdaterEffectEntry.Prepare(commandBuffer);
            }
        }

        protected override void Destroy()
        {
            // Every entry is disposed here whatever its reference count. The dictionary is cleared
            // only after the loop finishes.
            foreach (var cBufferEffectEntry in this.cBufferUpdatersByEffect.Values)
            {
                cBufferEffectEntry.Dispose();
            }

            this.cBufferUpdatersByEffect.Clear();
        }
    }
}
