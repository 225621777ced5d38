/*
 * Builds and caches the GPU resource set that binds one material pass's resources in layout order:
 * constant buffers, structured buffers, textures, samplers, then unordered-access buffers, each
 * only when the pass uses it in some stage. The set is rebuilt lazily on the next ResourceSet read
 * after it is marked dirty by the pass's ResourceSetChanged, by MakeResourceSetDirty or by the
 * effect resources' TexturesChanged. A replaced set goes to a pending list and is disposed only
 * when DisposePendingResources or Destroy runs. Without DrawContextMaterialResources, it binds the
 * material's own buffers and textures.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using System;
using System.Collections.Generic;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents the resource sets associated with a material pass.
    /// </summary>
    public class MaterialPassResourceSet : DisposableObject
    {
        private readonly MaterialPassResources materialPassResources;
        private bool resourceSetDirty;
        private ResourceSet resourceSet;
        private uint referenceCount;

        /// <summary>
        /// Sets replaced by rebuilds, held here until DisposePendingResources runs.
        /// </summary>
        private List<ResourceSet> resourceSetToDelete;
        public readonly DrawContextMaterialResources DrawContextMaterialResources;

        public event EventHandler ResourceSetChanged;

        /// <summary>
        /// Resources are created through the graphics context of the material's effect.
        /// </summary>
        private GraphicsContext graphicsContext => this.materialPassResources.Material.Effect.graphicsContext;
        public uint ReferenceCount => referenceCount;

        /// <summary>
        /// The resource set.
        /// </summary>
        public ResourceSet ResourceSet
        {
            // A set marked dirty several times is rebuilt once, on the next read; two reads with
            // no change in between return the same instance.
            get
            {
                if (resourceSetDirty)
                {
                    this.RefreshResourceSet();
                    // The flag is cleared only after the rebuild returns, so a throw during
                    // creation leaves the set dirty.
                    resourceSetDirty = false;
                }

                return resourceSet;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialPassResourceSet" /> class.
        /// </summary>
        /// <param name="materialPassResources">The material pass resources.</param>
        public MaterialPassResourceSet(MaterialPassResources materialPassResources) : this(null, materialPassResources)
        {
        }

        public MaterialPassResourceSet(DrawContextMaterialResources drawContextMaterialResources, MaterialPassResources materialPassResources)
        {
            this.DrawContextMaterialResources = drawContextMaterialResources;
            this.materialPassResources = materialPassResources;
            // Starts dirty so that the first ResourceSet read builds the set.
            this.resourceSetDirty = true;
            this.resourceSetToDelete = new List<ResourceSet>();

            this.materialPassResources.ResourceSetChanged += this.MaterialPassResources_ResourceSetChanged;
        }

        private void MaterialPassResources_ResourceSetChanged(object sender, EventArgs e)
        {
            // Only sets the flag; unlike MakeResourceSetDirty, it does not raise
            // ResourceSetChanged.
            this.resourceSetDirty = true;
        }

        /// <summary>
        /// Destroy this instance.
        /// </summary>
        protected override void Destroy()
        {
            this.materialPassResources.ResourceSetChanged -= this.MaterialPassResources_ResourceSetChanged;

            // Only a set bound to a draw context can have subscribed to TexturesChanged, so
            // without one the unsubscribe is skipped.
            var effectResources = this.DrawContextMaterialResources?.EffectResources;
            if (effectResources != null)
            {
                effectResources.TexturesChanged -= this.TextureUpdater_TexturesChanged;
            }

            this.DisposePendingResources();

            // Both the pending sets and the current one are disposed, and the field is cleared.
            this.resourceSet?.Dispose();
            this.resourceSet = null;
        }

        public void MakeResourceSetDirty()
        {
            this.resourceSetDirty = true;
            // Raised with null event args so that listeners of this set learn it will be rebuilt.
            this.ResourceSetChanged?.Invoke(this, null);
        }

        public void AddReference() => referenceCount++;

        public void RemoveReference() => referenceCount--;

        private void RefreshResourceSet()
        {
            if (this.resourceSet != null)
            {
                // The previous set is deferred rather than disposed here, because it is still held
                // in the pending list.
                this.resourceSetToDelete.Add(this.resourceSet);
                this.resourceSet = null;
            }

            int position = 0;
            var material = this.materialPassResources.Material;
            var layout = this.materialPassResources.ResourceLayout;
            // Has one slot per layout element. position advances only for resources the pass uses,
            // so the order and count of used resources have to line up with the layout elements.
            // For example, a pass that uses two constant buffers, one texture and its sampler
            // fills slots 0 and 1 with the buffers, 2 with the texture view and 3 with the
            // sampler.
            GraphicsResource[] resources = new GraphicsResource[layout.Description.Elements.Length];

            // CBuffers (First to agree with the shader nomenclature)
            var materialCbuffers = this.DrawContextMaterialResources?.MaterialCBuffers ?? this.materialPassResources.Material.CBuffers;
            // Inside a draw context these are the buffers chosen by DrawContextMaterialResources,
            // some of them shared from the effect; otherwise they are the material's own.
            foreach (var cbuffer in materialCbuffers)
            {
                var cbufferInfo = cbuffer.CBufferInfo;
                if (this.materialPassResources.FindResourceUsage(cbufferInfo).Stages != ResourceUsageStages.None)
                {
                    resources[position++] = cbuffer.Buffer;
                }
            }

            //StructuredBuffers
            for (int i = 0; i < material.TextureSlots.Length; i++)
            {
                // Structured buffers live in texture slots; a slot without structured buffer info
                // is skipped in this loop.
                var structuredBufferInfo = material.TextureSlots[i].StructuredBufferInfo;
                if (structuredBufferInfo is not null)
                {
                    var resourceUsage = this.materialPassResources.FindResourceUsage(structuredBufferInfo);

                    if (structuredBufferInfo != null && resourceUsage.Stages != ResourceUsageStages.None)
                    {
                        resources[position++] = material.TextureSlots[i].StructuredBuffer;
                    }
                }
            }

            // TextureSlots
            bool isSemantic;
            // The texture slots are walked a second time, so every used structured buffer comes
            // before every texture in the array.
            for (int i = 0; i < material.TextureSlots.Length; i++)
            {
                var textureInfo = material.TextureSlots[i].TextureInfo;
                if (textureInfo != null && this.materialPassResources.FindResourceUsage(textureInfo).Stages != ResourceUsageStages.None)
                {
                    var texture = material.TextureSlots[i].TextureView;
                    isSemantic = textureInfo.Semantic != TextureSemantic.None;

                    // Semantic textures come from the effect resources' slot at the same index i,
                    // not from the material.
                    if (isSemantic && DrawContextMaterialResources != null)
                    {
                        texture = this.DrawContextMaterialResources.EffectResources.TextureSlots[i].TextureView;
                    }

                    resources[position++] = texture;
                }
            }

            var resourceSetSource = this.DrawContextMaterialResources?.EffectResources;

            if (resourceSetSource != null)
            {
                // Subscribed again on every rebuild, removing any earlier subscription first so
                // only one remains.
                resourceSetSource.TexturesChanged -= this.TextureUpdater_TexturesChanged;
                resourceSetSource.TexturesChanged += this.TextureUpdater_TexturesChanged;
            }

            //Samplers
            for (int i = 0; i < material.SamplerSlots.Length; i++)
            {
                var samplerInfo = material.SamplerSlots[i].SamplerInfo;
                var resourceUsage = this.materialPassResources.FindResourceUsage(samplerInfo);
                // The sampler is the material's slot sampler, else the sampler of the material
                // texture at index i, else that of the effect resources' texture at index i; it
                // may stay null when none of these has one.
                if (samplerInfo != null && resourceUsage.Stages != ResourceUsageStages.None)
                {
                    var samplerState = material.SamplerSlots[i].Sampler;
                    if (samplerState is null)
                    {
                        if (material.TextureSlots.Length > i)
                        {
                            var texture = material.TextureSlots[i].Texture;
                            samplerState = texture?.Sampler;
                            if (samplerState is null && resourceSetSource != null && resourceSetSource.TextureSlots.Length > i)
                            {
                                texture = resourceSetSource.TextureSlots[i].Texture;
                                samplerState = texture?.Sampler;
                            }
                        }
                    }

                    resources[position++] = samplerState;
                }
            }

            //UABuffers
            for (int i = 0; i < material.UABuffers.Length; i++)
            {
                var UABufferInfo = material.UABuffers[i].UABufferInfo;
                var resourceUsage = this.materialPassResources.FindResourceUsage(UABufferInfo);
                if (UABufferInfo != null && resourceUsage.Stages != ResourceUsageStages.None)
                {
                    // An unordered-access entry binds its texture view when its info describes a
                    // texture, and its buffer otherwise.
                    if (UABufferInfo.IsTexture())
                    {
                        resources[position++] = material.UABuffers[i].UATextureView;
                    }
                    else
                    {
                        resources[position++] = material.UABuffers[i].UABuffer;
                    }
                }
            }

            // Create a new resource set
            ResourceSetDescription resourceSetDescription = new ResourceSetDescription(layout, resources);
            // The new set is created immediately, while the old one waits in the pending list.
            this.resourceSet = this.graphicsContext.Factory.CreateResourceSet(ref resourceSetDescription);
        }

        /// <summary>
        /// Unsubscribes itself on the first notification and marks the set dirty; the next rebuild
        /// subscribes again, so each built set reacts to one texture change.
        /// </summary>
        private void TextureUpdater_TexturesChanged(object sender, EventArgs e)
        {
            (sender as DrawContextEffectResources).TexturesChanged -= this.TextureUpdater_TexturesChanged;
            this.MakeResourceSetDirty();
        }

        /// <summary>
        /// Internal; DrawContextMaterialResources calls it for each of its sets.
        /// </summary>
        internal void DisposePendingResources()
        {
            if (this.resourceSetToDelete.Count > 0)
            {
                foreach (var resourceSet in resourceSetToDelete)
                {
                    resourceSet.Dispose();
                }

                resourceSetToDelete.Clear();
            }
        }
    }
}
