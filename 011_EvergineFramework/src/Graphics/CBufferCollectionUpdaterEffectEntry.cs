/*
 * Holds the constant buffers that one effect needs for one update policy, and fills them from
 * engine shader parameters. The constructor takes a buffer per slot from the effect's pool and
 * grows it when a block multiplier above one is given. It keeps the buffers both by slot and as an
 * array in the same order. UpdateCBufferSetters registers the parameters to fill against each
 * buffer's position, Collect writes values into the buffers at those positions, and Prepare hands
 * every buffer the command buffer. Destroy returns the buffers to the effect's pool unless the
 * effect is already disposed.
 */
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    public class CBufferCollectionUpdaterEffectEntry : DisposableObject
    {
        private readonly CBufferCollectionUpdater cbufferCollection;
        private readonly Effect effect;
        private readonly UpdatePolicy updatePolicy;
        private int sizeBlockMultiplier;
        /// <summary>
        /// Snapshot of ConstantBuffersBySlot.Values taken in the constructor; Collect and Prepare
        /// index it by position, and that position order matches the enumeration order
        /// UpdateCBufferSetters walks.
        /// </summary>
        private ConstantBuffer[] constantBuffers;
        /// <summary>
        /// Created empty in the constructor, filled by UpdateCBufferSetters and read by Collect.
        /// </summary>
        private MaterialResourceSetters MaterialResourceSetters;

        /// <summary>
        /// Gets the reference count.
        /// </summary>
        /// <value>
        /// The reference count.
        /// </value>
        public uint ReferenceCount
        {
            get { return this.referenceCount; }
        }

        // Instance variables
        private uint referenceCount;

        /// <summary>
        /// Gets map that binds constant buffer with his slot value.
        /// </summary>
        /// <remarks>[Key] => Slow index, [Value] => ConstantBuffer(instance).</remarks>
        public readonly Dictionary<int, ConstantBuffer> ConstantBuffersBySlot = new Dictionary<int, ConstantBuffer>();

        internal CBufferCollectionUpdaterEffectEntry(CBufferCollectionUpdater cbufferCollection, Effect effect, UpdatePolicy updatePolicy, int sizeBlockMultiplier)
        {
            this.cbufferCollection = cbufferCollection;
            this.effect = effect;
            this.updatePolicy = updatePolicy;
            this.sizeBlockMultiplier = sizeBlockMultiplier;

            // Initialize constant buffers
            IEnumerable<ConstantBufferInfo> cbuffers = effect.GraphicsResourcesInfo
                .Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                .Cast<ConstantBufferInfo>()
                .Where(c => c.UpdatePolicy == this.updatePolicy);

            foreach (ConstantBufferInfo cbufferInfo in cbuffers)
            {
                // Each slot's buffer comes from the effect's pool; Destroy hands it back under the
                // same slot key.
                ConstantBuffer cb = this.effect.ConstantBufferPool.RetrieveCBuffer(cbufferInfo.Slot);

                // A multiplier of 1 or less keeps the pooled buffer's size. Example: an aligned
                // size of 256 with multiplier 4 asks for a capacity of 1024.
                if (this.sizeBlockMultiplier > 1)
                {
                    uint newSize = Common.Graphics.Helpers.AlignUp(cbufferInfo.Size) * (uint)this.sizeBlockMultiplier;
                    cb.EnsureBufferCapacity(newSize);
                }

                // Dictionary.Add throws if two buffer infos share a slot.
                this.ConstantBuffersBySlot.Add(cbufferInfo.Slot, cb);
            }

            // Taken after the loop so the array holds exactly the buffers added above, in
            // dictionary enumeration order.
            this.constantBuffers = this.ConstantBuffersBySlot.Values.ToArray();

            this.MaterialResourceSetters = new MaterialResourceSetters();
        }

        public void Collect(IEngineShaderParameters engineShaderParameters)
        {
            // Nothing is written until setters exist; null entries in the setter array are
            // skipped.
            if (this.MaterialResourceSetters.cBufferSetters != null)
            {
                for (int i = 0; i < this.MaterialResourceSetters.cBufferSetters.Length; i++)
                {
                    CBufferEngineData cBufferEngineData = this.MaterialResourceSetters.cBufferSetters[i];
                    if (cBufferEngineData == null)
                    {
                        continue;
                    }

                    // Slot here indexes constantBuffers by position, so it must be below
                    // constantBuffers.Length rather than being a shader slot number.
                    this.constantBuffers[cBufferEngineData.Slot].Update(cBufferEngineData, engineShaderParameters);
                }
            }
        }

        /// <summary>
        /// Called when this instance was disposed.
        /// </summary>
        protected override void Destroy()
        {
            // When the effect is already disposed, its pool is not touched and the buffers are not
            // handed back.
            if (this.effect.Disposed)
            {
                return;
            }

            foreach (var kvp in this.ConstantBuffersBySlot)
            {
                this.effect.ConstantBufferPool.ReleaseConstantBuffer(kvp.Key, kvp.Value);
            }
        }

        public void AddReference()
        {
            this.referenceCount++;
        }

        public void RemoveReference()
        {
            this.referenceCount--;
        }

        public void UpdateCBufferSetters(MaterialPassResources materialPassResources)
        {
            // i counts matching buffers in enumeration order and is the position passed to
            // SetCBufferParameter, matching the constantBuffers array built in the constructor.
            int i = 0;
            foreach (var kvp in this.ConstantBuffersBySlot)
            {
                int slot = kvp.Key;

                ConstantBuffer cbuffer = kvp.Value;
                ConstantBufferInfo cbufferInfo = cbuffer.CBufferInfo;

                if (cbufferInfo.UpdatePolicy == this.updatePolicy)
                {
                    GraphicsResourceUsage cbufferUsage = materialPassResources.FindResourceUsage(cbufferInfo);
                    // Undefined stages means the pass uses no part of this buffer, so none of its
                    // parameters are registered, yet i still advances below to keep positions
                    // aligned.
                    if (cbufferUsage.Stages != ShaderStages.Undefined)
                    {
                        for (int paramInx = 0; paramInx < cbufferInfo.Parameters.Length; paramInx++)
                        {
                            ParameterInfo parameterInfo = cbufferInfo.Parameters[paramInx];
                            ParameterUsage parameterUsage = MaterialPassResources.FindParameterUsage(cbufferUsage as ConstantBufferUsage, parameterInfo);

                            // Unused parameters are dropped only for Constant and PerDrawCall
                            // buffers; under any other policy they are still registered.
                            if (!parameterUsage.IsUsed && (cbufferInfo.UpdatePolicy == UpdatePolicy.Constant || cbufferInfo.UpdatePolicy == UpdatePolicy.PerDrawCall))
                            {
                                continue;
                            }

                            // Parameters whose semantic is None are never registered, whatever
                            // their usage.
                            if (parameterInfo.Semantic == ParameterSemantic.None)
                            {
                                continue;
                            }

                            this.MaterialResourceSetters.SetCBufferParameter(parameterInfo, i);
                        }
                    }

                    i++;
                }
            }
        }

        /// <summary>
        /// Calls Prepare on every buffer, in array order, with the given command buffer.
        /// </summary>
        public void Prepare(CommandBuffer commandBuffer)
        {
            for (int i = 0; i < this.constantBuffers.Length; i++)
            {
                this.constantBuffers[i].Prepare(commandBuffer);
            }
        }
    }
}
