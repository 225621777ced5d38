/*
 * Holds the per-draw-context view of one material: its constant buffers, where any buffer whose
 * policy is not per-material can be swapped for a buffer the effect resources share by slot, and
 * one reference-counted MaterialPassResourceSet per registered material pass. When any held
 * constant buffer raises BufferRefreshed, every pass set is marked dirty, so its next ResourceSet
 * read rebuilds with the current buffers. Register and unregister calls have to be paired per
 * pass. Dispose detaches the buffer events and disposes all pass sets.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using System;
using System.Collections.Generic;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents a DrawContext-dependent material.
    /// </summary>
    public class DrawContextMaterialResources : DisposableObject
    {
        public readonly DrawContextEffectResources EffectResources;
        public readonly ConstantBuffer[] MaterialCBuffers;
        public readonly BaseMaterial Material;
        /// <summary>
        /// One set per MaterialPassResources key; each set carries its own count of registrations.
        /// </summary>
        public readonly Dictionary<MaterialPassResources, MaterialPassResourceSet> ResourceSets = new Dictionary<MaterialPassResources, MaterialPassResourceSet>();

        /// <summary>
        /// Counts owners of this instance; only AddReference and RemoveReference change it, and
        /// nothing here disposes the instance when it reaches zero.
        /// </summary>
        private uint referenceCount;
        public uint ReferenceCount => referenceCount;
        public DrawContextMaterialResources(DrawContextEffectResources effectResources, BaseMaterial material)
        {
            this.EffectResources = effectResources;
            this.Material = material;

            this.MaterialCBuffers = new ConstantBuffer[material.CBuffers.Length];
            for (int i = 0; i < material.CBuffers.Length; i++)
            {
                var cbuffer = material.CBuffers[i];

                var cbufferInfo = cbuffer.CBufferInfo;
                UpdatePolicy updatePolicy = cbufferInfo.UpdatePolicy;
                // Per-material buffers stay the material's own. Any other policy looks up the
                // effect-level buffer with the same slot and policy, and falls back to the
                // material buffer when that lookup returns null.
                if (updatePolicy != UpdatePolicy.PerMaterial)
                {
                    cbuffer = this.EffectResources.GetConstantBuffer(cbufferInfo.Slot, updatePolicy) ?? cbuffer;
                }

                this.MaterialCBuffers[i] = cbuffer;
                // Every stored buffer is subscribed, shared ones included, so a refresh of an
                // effect-level buffer also dirties this material's sets; UnregisterCBufferEvents
                // walks the same array to detach.
                cbuffer.BufferRefreshed += this.CBuffer_BufferRefreshed;
            }
        }

        public MaterialPassResourceSet RegisterMaterialPass(MaterialPassResources passResources)
        {
            // The first registration of a pass builds its set and later ones reuse it, so
            // registering the same pass twice yields one set with a count of 2.
            if (!this.ResourceSets.TryGetValue(passResources, out var resourceSet))
            {
                resourceSet = new MaterialPassResourceSet(this, passResources);
                this.ResourceSets.Add(passResources, resourceSet);
            }

            resourceSet.AddReference();
            return resourceSet;
        }

        public void UnregisterMaterialPass(MaterialPassResources passResources)
        {
            if (this.ResourceSets.TryGetValue(passResources, out var resourceSet))
            {
                resourceSet.RemoveReference();

                // The set is disposed and dropped only when its count is back to zero, for example
                // after two registers and two unregisters; an unknown pass is ignored.
                if (resourceSet.ReferenceCount <= 0)
                {
                    resourceSet.Dispose();
                    this.ResourceSets.Remove(passResources);
                }
            }
        }

        public void Prepare(CommandBuffer commandBuffer)
        {
            // Only the material's per-material buffers are prepared here; buffers taken from the
            // effect resources are not touched by this loop.
            foreach (var cbuffer in this.Material.CBuffersPerMaterial)
            {
                cbuffer.Prepare(commandBuffer);
            }
        }

        public void DisposePendingResources()
        {
            // Forwards to each set, which disposes the resource sets it replaced during earlier
            // rebuilds.
            foreach (var resourceSet in ResourceSets.Values)
            {
                resourceSet.DisposePendingResources();
            }
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        protected override void Destroy()
        {
            // Detaching first means no buffer still holds a handler into this object once its sets
            // are disposed.
            UnregisterCBufferEvents();

            foreach (var materialPass in this.ResourceSets.Values)
            {
                materialPass.Dispose();
            }

            this.ResourceSets.Clear();
        }

        public void AddReference() => referenceCount++;

        public void RemoveReference() => referenceCount--;

        private void UnregisterCBufferEvents()
        {
            for (int i = 0; i < this.MaterialCBuffers.Length; i++)
            {
                var cbuffer = this.MaterialCBuffers[i];
                cbuffer.BufferRefreshed -= this.CBuffer_BufferRefreshed;
            }
        }

        private void CBuffer_BufferRefreshed(object sender, Evergine.Common.Graphics.Buffer e) => this.MakeResourceSetDirty();

        /// <summary>
        /// Each set also raises its own ResourceSetChanged when it is marked dirty.
        /// </summary>
        private void MakeResourceSetDirty()
        {
            foreach (var set in this.ResourceSets.Values)
            {
                set.MakeResourceSetDirty();
            }
        }
    }
}
