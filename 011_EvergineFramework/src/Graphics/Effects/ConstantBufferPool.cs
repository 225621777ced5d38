/*
 * Keeps per-slot pools of ConstantBuffer instances for a single effect, so callers can borrow a
 * buffer for a slot and give it back. The constructor scans the effect's resource list and creates
 * a pool only for constant buffers whose update policy is not Static. Each pool builds new buffers
 * from the effect's shared buffer for that slot. Retrieve and release look up the slot's pool.
 * Destroy disposes every pool, after which both calls throw.
 */
using System;
using System.Collections.Generic;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Helpers.Collections;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Constant buffer pool.
    /// </summary>
    public class ConstantBufferPool : DisposableObject
    {
        private readonly Effect effect;
        /// <summary>
        /// Holds only non-Static constant-buffer slots. Any other slot has no entry here.
        /// </summary>
        private readonly Dictionary<int, SimplePool<ConstantBuffer>> cbufferPoolBySlot;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConstantBufferPool"/> class.
        /// </summary>
        /// <param name="effect">Effect related to this pool.</param>
        public ConstantBufferPool(Effect effect)
        {
            // The captured field, not the parameter, is read later by the pool factories.
            this.effect = effect ?? throw new ArgumentNullException(nameof(effect));
            cbufferPoolBySlot = new Dictionary<int, SimplePool<ConstantBuffer>>();

            // Create poll per CBuffer slot.
            for (int i = 0; i < effect.GraphicsResourcesInfo.Length; i++)
            {
                GraphicsResourceInfo info = effect.GraphicsResourcesInfo[i];
                if (info.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                {
                    // ConstantBuffer-typed resource infos are expected to be ConstantBufferInfo,
                    // because Slot and UpdatePolicy are read straight from the cast result.
                    var cbufferInfo = info as ConstantBufferInfo;
                    if (cbufferInfo.UpdatePolicy != UpdatePolicy.Static)
                    {
                        // The factory is invoked by the pool, not here, so SharedCBufferBySlot is
                        // read when a new buffer is needed. cbufferInfo is declared inside the
                        // loop, so each lambda captures its own slot.
                        var cbufferPool = new SimplePool<ConstantBuffer>(() =>
                        {
                            var refCBuffer = this.effect.SharedCBufferBySlot[cbufferInfo.Slot];
                            return new ConstantBuffer(effect.graphicsContext, refCBuffer);
                        });

                        // Dictionary.Add throws ArgumentException if two resource infos report the
                        // same slot.
                        cbufferPoolBySlot.Add(cbufferInfo.Slot, cbufferPool);
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve a new constant buffer.
        /// </summary>
        /// <param name="slot">Constant buffer slot.</param>
        /// <returns>The constant buffer.</returns>
        public ConstantBuffer RetrieveCBuffer(int slot)
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("This pool has been disposed");
            }

            ConstantBuffer constantBuffer = null;
            // A slot with no pool, such as a Static one, leaves constantBuffer as null, so callers
            // must handle a null return.
            if (this.cbufferPoolBySlot.TryGetValue(slot, out SimplePool<ConstantBuffer> slotCBuffers))
            {
                constantBuffer = slotCBuffers.RetrieveItem();
            }

            return constantBuffer;
        }

        /// <summary>
        /// Releases constant buffer.
        /// </summary>
        /// <param name="slot">Constant buffer slot.</param>
        /// <param name="constantBuffer">Constant buffer to release.</param>
        public void ReleaseConstantBuffer(int slot, ConstantBuffer constantBuffer)
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("This pool has been disposed");
            }

            // A release for a slot without a pool is silently ignored.
            if (this.cbufferPoolBySlot.TryGetValue(slot, out SimplePool<ConstantBuffer> slotCBuffers))
            {
                slotCBuffers.ReleaseItem(constantBuffer);
            }
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            foreach (var pool in this.cbufferPoolBySlot.Values)
            {
                pool.Dispose();
            }

            // Clearing the dictionary drops the disposed pools, so no later lookup can reach them.
            this.cbufferPoolBySlot.Clear();
        }
    }
}
