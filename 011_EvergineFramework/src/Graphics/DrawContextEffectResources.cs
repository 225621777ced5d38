using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Per-view, per-effect resources. It registers the effect in the draw context's cbuffer
    /// collections, tracks automatic texture slots and dynamic cbuffers, and keeps one
    /// DrawContextMaterialResources per material, each counted by registered passes.
    /// </summary>
    public class DrawContextEffectResources : DisposableObject
    {
        /// <summary>
        /// Referenced DrawContext.
        /// </summary>
        public readonly DrawContextResources DrawContextResources;

        private readonly MaterialResourceSetters materialResourceSetters;

        private uint referenceCount;

        /// <summary>
        /// Gets the effect.
        /// </summary>
        public readonly Effect Effect;

        /// <summary>
        /// Gets the per scene buffers.
        /// </summary>
        /// <value>
        /// The per scene buffers.
        /// </value>
        public readonly CBufferCollectionUpdaterEffectEntry PerSceneBuffers;

        /// <summary>
        /// Gets the per draw call buffers.
        /// </summary>
        /// <value>
        /// The per draw call buffers.
        /// </value>
        public readonly CBufferCollectionUpdaterEffectEntry PerDrawCallBuffers;

        /// <summary>
        /// Gets the per view buffers.
        /// </summary>
        /// <value>
        /// The per view buffers.
        /// </value>
        public readonly CBufferCollectionUpdaterEffectEntry PerViewBuffers;

        /// <summary>
        /// Contains textures slots that automatically need a different texture for each DrawContext. These
        /// slots are populated depending of the DrawContext that contains this DrawContextEffectResources.
        /// This collection is created while analyzing this effect.
        /// </summary>
        public TextureSlot[] TextureSlots;

        /// <summary>
        /// Gets the dynamic constant buffers.
        /// </summary>
        /// <value>
        /// The dynamic constant buffers.
        /// </value>
        public ConstantBuffer[] DynamicConstantBuffers;

        /// <summary>
        /// Gets the material resources.
        /// </summary>
        /// <value>The material resources.</value>
        public Dictionary<BaseMaterial, DrawContextMaterialResources> MaterialResources = new Dictionary<BaseMaterial, DrawContextMaterialResources>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DrawContextEffectResources" /> class.
        /// </summary>
        /// <param name="drawContextResources">The draw context resources.</param>
        /// <param name="effect">The effect.</param>
        public DrawContextEffectResources(DrawContextResources drawContextResources, Effect effect)
        {
            this.Effect = effect;
            this.DrawContextResources = drawContextResources;
            this.materialResourceSetters = new MaterialResourceSetters();

            // Register in cbuffer collections in drawContextResources
            this.PerSceneBuffers = drawContextResources.PerSceneCBufferCollection.RegisterEffect(effect);
            this.PerDrawCallBuffers = drawContextResources.PerDrawCallCBufferCollection.RegisterEffect(effect);
            this.PerViewBuffers = drawContextResources.PerViewCBufferCollection.RegisterEffect(effect);

            // Initialize constant slots array
            var textures = from resourceInfo in effect.GraphicsResourcesInfo
                           where resourceInfo.Type == GraphicsResourceInfo.ResourceTypes.Texture
                           let textureInfo = (TextureInfo)resourceInfo
                           where textureInfo.Semantic != TextureInfo.TextureSemantic.None
                           select textureInfo;

            int texturesCount = 0;

            // The slot array is sized by the highest slot, not the number of textures. For
            // example, semantic textures at slots 1 and 4 give a length of 5, with slots 0, 2 and
            // 3 left with no TextureInfo. With no semantic textures the array is empty.
            if (textures.Count() > 0)
            {
                texturesCount = textures.Max(t => t.Slot) + 1;
            }

            this.TextureSlots = new TextureSlot[texturesCount];
            foreach (var texture in textures)
            {
                this.TextureSlots[texture.Slot].TextureInfo = texture;
            }

            // Only shared cbuffers that allow a dynamic offset are kept, and only those this
            // context owns under the cbuffer's update policy.
            IEnumerable<KeyValuePair<int, ConstantBuffer>> dynamicConstantBuffers = effect.SharedCBufferBySlot.Where(c => c.Value.AllowDynamicOffset);
            List<ConstantBuffer> dynamicConstantBufferList = new List<ConstantBuffer>();
            foreach (KeyValuePair<int, ConstantBuffer> item in dynamicConstantBuffers)
            {
                var constantBuffer = this.GetConstantBufferBySlot(item.Key);
                if (constantBuffer != null)
                {
                    dynamicConstantBufferList.Add(constantBuffer);
                }
            }

            this.DynamicConstantBuffers = dynamicConstantBufferList.ToArray();
        }

        /// <summary>
        /// Gets the reference count.
        /// </summary>
        /// <value>The reference count.</value>
        public uint ReferenceCount
        {
            get
            {
                return this.referenceCount;
            }
        }

        /// <summary>
        /// Event that will be triggered every time the textures this effect uses are updated.
        /// </summary>
        public event EventHandler TexturesChanged;

        /// <summary>
        /// Registers the material pass.
        /// </summary>
        /// <param name="passResources">The pass resources.</param>
        /// <returns>The associated pass.</returns>
        public MaterialPassResourceSet RegisterMaterialPass(MaterialPassResources passResources)
        {
            this.UpdateTextureSetters(passResources);

            BaseMaterial material = passResources.Material;
            // Material resources are created on the first pass registration of a material and
            // shared by its later passes.
            if (!this.MaterialResources.TryGetValue(material, out DrawContextMaterialResources materialResources))
            {
                materialResources = new DrawContextMaterialResources(this, material);
                this.MaterialResources.Add(material, materialResources);
            }

            this.PerViewBuffers.UpdateCBufferSetters(passResources);

            this.PerSceneBuffers.UpdateCBufferSetters(passResources);

            this.PerDrawCallBuffers.UpdateCBufferSetters(passResources);

            passResources.UpdateMaterialSetters(this.materialResourceSetters, false, true);

            // Every registration adds one reference, which UnregisterMaterialPass removes; the
            // material's resources are disposed when the count reaches zero.
            materialResources.AddReference();
            return materialResources.RegisterMaterialPass(passResources);
        }

        internal void UnregisterMaterialPass(MaterialPassResources passResources)
        {
            BaseMaterial material = passResources.Material;
            // Unregistering a material that was never registered does nothing.
            if (this.MaterialResources.TryGetValue(material, out DrawContextMaterialResources materialResources))
            {
                materialResources.UnregisterMaterialPass(passResources);
                materialResources.RemoveReference();
                if (materialResources.ReferenceCount <= 0)
                {
                    materialResources.Dispose();
                    this.MaterialResources.Remove(material);
                }
            }
        }

        /// <summary>
        /// Collects the view.
        /// </summary>
        /// <param name="effectParams">Parameters that identifies the current draw context.</param>
        public void CollectView(IEngineShaderParameters effectParams)
        {
            foreach (DrawContextMaterialResources materialResource in this.MaterialResources.Values)
            {
                // Deferred disposals are flushed before new per-view data is collected.
                materialResource.DisposePendingResources();
            }

            // Update constant buffers
            this.PerViewBuffers.Collect(effectParams);
            this.PerSceneBuffers.Collect(effectParams);

            // Update texture setters and notify change if any setter changed
            if (this.materialResourceSetters.SetAutoTextures(effectParams, this.TextureSlots))
            {
                this.TexturesChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Collects the drawcall.
        /// </summary>
        /// <param name="effectParams">The parameters that identifies the current drawcall.</param>
        /// <param name="dynamicCBufferOffsets">The dynamic constant buffer offsets.</param>
        public void CollectDrawCall(IEngineShaderParameters effectParams, ref uint[] dynamicCBufferOffsets)
        {
            // Update constant buffers
            this.PerDrawCallBuffers.Collect(effectParams);

            // The caller's array may be enlarged but never shrunk; entries beyond
            // DynamicConstantBuffers.Length are left untouched.
            ArrayHelpers.EnsureCapacity(ref dynamicCBufferOffsets, this.DynamicConstantBuffers.Length);
            for (int i = 0; i < this.DynamicConstantBuffers.Length; i++)
            {
                dynamicCBufferOffsets[i] = this.DynamicConstantBuffers[i].StartOffset;
            }
        }

        /// <summary>
        /// Prepares the resources for usage.
        /// </summary>
        /// <param name="commandBuffer">The command buffer to perform resource preparation.</param>
        public void Prepare(CommandBuffer commandBuffer)
        {
            // Prepare constant buffers
            this.PerViewBuffers.Prepare(commandBuffer);
            this.PerSceneBuffers.Prepare(commandBuffer);
            this.PerDrawCallBuffers.Prepare(commandBuffer);
            foreach (DrawContextMaterialResources materialResource in this.MaterialResources.Values)
            {
                materialResource.Prepare(commandBuffer);
            }
        }

        /// <summary>
        /// Adds a reference.
        /// </summary>
        public void AddReference()
        {
            this.referenceCount++;
        }

        /// <summary>
        /// Removes a reference.
        /// </summary>
        public void RemoveReference()
        {
            // There is no check here, so a call at zero wraps this uint to its maximum value.
            this.referenceCount--;
        }

        /// <summary>
        /// Gets the constant buffer by its slot and update policy.
        /// </summary>
        /// <param name="slot">The cbuffer index.</param>
        /// <param name="updatePolicy">The cbuffer update policy.</param>
        /// <returns>The constant buffer.</returns>
        public ConstantBuffer GetConstantBuffer(int slot, UpdatePolicy updatePolicy)
        {
            ConstantBuffer constantBuffer = null;
            // PerFrame policy maps to the per-scene buffers. Any other policy, or a missing slot,
            // returns null.
            switch (updatePolicy)
            {
                case UpdatePolicy.PerView:
                    this.PerViewBuffers.ConstantBuffersBySlot.TryGetValue(slot, out constantBuffer);
                    break;
                case UpdatePolicy.PerDrawCall:
                    this.PerDrawCallBuffers.ConstantBuffersBySlot.TryGetValue(slot, out constantBuffer);
                    break;
                case UpdatePolicy.PerFrame:
                    this.PerSceneBuffers.ConstantBuffersBySlot.TryGetValue(slot, out constantBuffer);
                    break;
            }

            return constantBuffer;
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        protected override void Destroy()
        {
            // Destroy material passes
            foreach (DrawContextMaterialResources materialResource in this.MaterialResources.Values)
            {
                materialResource.Dispose();
            }

            this.MaterialResources.Clear();

            this.TexturesChanged = null;

            this.TextureSlots = null;

            // Unregister in drawContextResources collections
            this.DrawContextResources.PerSceneCBufferCollection.UnregisterEffect(this.Effect);
            this.DrawContextResources.PerDrawCallCBufferCollection.UnregisterEffect(this.Effect);
            this.DrawContextResources.PerViewCBufferCollection.UnregisterEffect(this.Effect);
        }

        private void UpdateTextureSetters(MaterialPassResources materialPassResources)
        {
            materialPassResources.UpdateMaterialSetters(this.materialResourceSetters, false, true);
        }

        private ConstantBuffer GetConstantBufferBySlot(int slot)
        {
            ConstantBuffer constantBuffer = null;

            if (this.Effect.SharedCBufferBySlot.TryGetValue(slot, out ConstantBuffer dynamicCBuffer))
            {
                constantBuffer = this.GetConstantBuffer(slot, dynamicCBuffer.CBufferInfo.UpdatePolicy);
            }

            return constantBuffer;
        }
    }
}
