using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Base Material controls agnostic effect features and bindings. 
    /// </summary>
    public abstract class BaseMaterial : DisposableObject
    {
        /// <summary>
        /// The graphics context
        /// </summary>
        protected GraphicsContext graphicsContext;

        /// <summary>
        /// The effect
        /// </summary>
        protected Effect effect;

        /// <summary>
        /// The active directive names
        /// </summary>
        protected string[] activeDirectivesNames;

        /// <summary>
        /// Material parameters for ConstantBuffer.
        /// </summary>
        public ConstantBuffer[] CBuffers;

        /// <summary>
        /// Constant buffers owned by the material.
        /// </summary>
        public ConstantBuffer[] CBuffersPerMaterial;

        /// <summary>
        /// TextureSlots array to save every material texture and properties.
        /// </summary>
        public TextureSlot[] TextureSlots;

        /// <summary>
        /// SamplerSlots array to save every material sampler and properties.
        /// </summary>
        public SamplerSlot[] SamplerSlots;

        /// <summary>
        /// UnorderedAccesSlots array to save every material UAB and properties.
        /// </summary>
        public UnorderedAccessBuffer[] UABuffers;

        /// <summary>
        /// The material resources cache.
        /// </summary>
        public Dictionary<int, MaterialPassResources> MaterialResourcesCache = new Dictionary<int, MaterialPassResources>();


        protected bool isDestroying;
        /// <summary>
        /// Occurs when [material resources changed].
        /// </summary>
        public event EventHandler MaterialStateChanged;

        /// <summary>
        /// Throw the event.
        /// </summary>
        protected void FireMaterialStateChanged() { this.MaterialStateChanged?.Invoke(this, null); }


        /// <summary>
        /// Event throwed when any of its RenderLayers has been changed.
        /// </summary>
        /// <param name="sender">The object which executes the action which has triggered the change.</param>
        /// <param name="e">Additional argument data for the event.</param>
        protected void FireRenderLayerStateChanged(object sender, EventArgs e) { this.MaterialStateChanged?.Invoke(this, null); }
        
        /// <summary>
        /// Gets or sets the active directives names.
        /// </summary>
        /// <value>
        /// The active directives names.
        /// </value>
        public string[] ActiveDirectivesNames
        {
            get
            {
                return this.activeDirectivesNames;
            }

            set
            {
                // Nulls and any name containing "_OFF" are dropped, and the rest are sorted, so
                // the same directives given in any order compare equal. A null value throws here.
                var newValue = value.Where(d => d != null && !d.Contains("_OFF")).OrderBy(x => x).ToArray();

                // The lengths are compared first, so the loop below can index both arrays by the
                // same position without going out of range.
                var hasChanged = this.activeDirectivesNames?.Length != newValue?.Length;
                if (!hasChanged && this.activeDirectivesNames != null && newValue != null)
                {
                    for (int i = 0; i < newValue.Length; i++)
                    {
                        if (this.activeDirectivesNames[i] != newValue[i])
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                }

                // The array is replaced and listeners are told only on a real change; setting the
                // same set again fires nothing.
                if (hasChanged)
                {
                    this.activeDirectivesNames = newValue;
                    this.FireMaterialStateChanged();
                }
            }
        }

        /// <summary>
        /// Gets the effect.
        /// </summary>
        public Effect Effect => this.effect;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseMaterial"/> class.
        /// </summary>
        /// <param name="effect">The effect.</param>
        protected BaseMaterial(Effect effect)
        {
            this.InitilizeEffect(effect);
        }

        /// <summary>
        /// Initialize the effect and its default collection.
        /// </summary>
        /// <param name="effect">Effect instance.</param>
        protected virtual void InitilizeEffect(Effect effect)
        {
            // Once Destroy has started or the object is disposed, a new effect is ignored, so no
            // buffers are created that would never be released.
            if (this.isDestroying || this.Disposed)
            {
                return;
            }

            // Cached pass resources belong to the old effect, so they are disposed before the new
            // effect is bound.
            this.ClearResourcesCache();
            this.effect = effect;
            if (effect != null)
            {
                this.graphicsContext = this.effect.graphicsContext;

                // CBuffers is null only on first use; after that the slot arrays are kept and
                // refilled from the new effect's layout.
                if (this.CBuffers == null)
                {
                    this.Initialize();
                }
                else
                {
                    this.UpdateEffectResources();
                }

                // Both notifications run after the slots are filled, so listeners and cached pass
                // resources see the new bindings.
                this.FireMaterialStateChanged();
                this.ResourceSetDataChanged();
            }
        }

        private void Initialize()
        {
            var graphicResourcesInfo = this.effect.GraphicsResourcesInfo;

            // Initialize slots
            int nCBuffers = graphicResourcesInfo.Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer).Count();
            // CBuffers is indexed by ConstantBufferInfo.Slot, so this assumes constant buffer
            // slots run from zero with no gaps.
            this.CBuffers = new ConstantBuffer[nCBuffers];

            var countCBuffersPerMaterial = graphicResourcesInfo
                .Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                .Cast<ConstantBufferInfo>()
                .Where(cb => cb.UpdatePolicy == UpdatePolicy.None)
                .Count();
            // Only buffers with UpdatePolicy.None get their own copy; the rest are shared from the
            // effect.
            this.CBuffersPerMaterial = new ConstantBuffer[countCBuffersPerMaterial];

            int nStructBuffers = graphicResourcesInfo.Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.StructuredBuffer).Count();
            int nTextures = graphicResourcesInfo.Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.Texture).Count();
            // Structured buffers and textures share TextureSlots and are indexed by their Slot, so
            // the array holds both counts. For example, 3 textures and 1 structured buffer give 4
            // slots.
            this.TextureSlots = new TextureSlot[nStructBuffers + nTextures];

            int nSamplers = graphicResourcesInfo.Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.Sampler).Count();
            this.SamplerSlots = new SamplerSlot[nSamplers];

            int nUABuffers = graphicResourcesInfo.Where(r => r.Type == GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer).Count();
            this.UABuffers = new UnorderedAccessBuffer[nUABuffers];

            this.UpdateEffectResources();
        }

        /// <summary>
        /// Update the material values when the shared effect is recompiled
        /// </summary>
        private unsafe void UpdateEffectResources()
        {
            int counterCBuffersPerMaterial = 0;

            foreach (var graphicResource in this.effect.GraphicsResourcesInfo)
            {
                if (graphicResource.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                {
                    var cbufferInfo = graphicResource as ConstantBufferInfo;

                    if (cbufferInfo.UpdatePolicy == UpdatePolicy.None)
                    {
                        // UpdatePolicy: None
                        var oldMaterialCBuffer = this.CBuffers[cbufferInfo.Slot];
                        // A new buffer is built from the new layout, then the old contents are
                        // copied in. This keeps parameter values when the shared effect is
                        // recompiled.
                        var newMaterialCBuffer = new ConstantBuffer(this.graphicsContext, cbufferInfo, true);
                        this.CBuffers[cbufferInfo.Slot] = newMaterialCBuffer;

                        this.CBuffersPerMaterial[counterCBuffersPerMaterial++] = newMaterialCBuffer;

                        if (oldMaterialCBuffer != null && oldMaterialCBuffer.Data != IntPtr.Zero)
                        {
                            // The copy starts at offset 0 and uses the old capacity, so it assumes
                            // the old parameters keep their offsets in the new layout.
                            newMaterialCBuffer.SetBufferData(oldMaterialCBuffer.Data.ToPointer(), oldMaterialCBuffer.Capacity, 0);
                        }

                        // The old buffer is disposed only after its data has been copied.
                        oldMaterialCBuffer?.Dispose();
                    }
                    else
                    {
                        // UpdatePolicy: PerObject/PerCamera/PerRendering
                        var sharedCBuffer = this.effect.SharedCBufferBySlot[cbufferInfo.Slot];
                        // Shared buffers belong to the effect; Destroy does not dispose them, it
                        // only unsubscribes.
                        this.CBuffers[cbufferInfo.Slot] = sharedCBuffer;
                    }

                    // Any refresh of a bound buffer, shared or owned, marks every cached pass
                    // resource set as changed.
                    this.CBuffers[cbufferInfo.Slot].BufferRefreshed += this.ConstantBufferRefreshed;
                }
                else if (graphicResource.Type == GraphicsResourceInfo.ResourceTypes.Texture)
                {
                    var textureInfo = (graphicResource as TextureInfo);
                    this.TextureSlots[textureInfo.Slot].TextureInfo = textureInfo;
                }
                else if (graphicResource.Type == GraphicsResourceInfo.ResourceTypes.Sampler)
                {
                    var samplerInfo = (graphicResource as SamplerInfo);
                    this.SamplerSlots[samplerInfo.Slot].SamplerInfo = samplerInfo;
                }
                else if (graphicResource.Type == GraphicsResourceInfo.ResourceTypes.StructuredBuffer)
                {
                    var sBufferInfo = (graphicResource as StructuredBufferInfo);
                    this.TextureSlots[sBufferInfo.Slot].StructuredBufferInfo = sBufferInfo;
                }
                else if (graphicResource.Type == GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer)
                {
                    var uaBufferInfo = (graphicResource as UnorderedAccessBufferInfo);
                    this.UABuffers[uaBufferInfo.Slot].UABufferInfo = uaBufferInfo;
                }
            }
        }

        /// <summary>
        /// Gets the material resources
        /// </summary>
        /// <param name="passName">The pass name.</param>
        /// <param name="required">if required is set to <c>true</c> [required].</param>
        /// <returns>MaterialPassresources.</returns>
        public MaterialPassResources GetMaterialPassResources(string passName, bool required = false)
        {
            return this.GetMaterialResources(this.activeDirectivesNames, passName, required);
        }

        /// <summary>
        /// Gets the material resources with the specified name.
        /// </summary>
        /// <param name="activeDirectiveNames">The active directive names.</param>
        /// <param name="passName">Name of the pass.</param>
        /// <returns>Instance of <see cref="MaterialPassResources"/>.</returns>
        /// <param name="required">if set to <c>true</c> [required].</param>
        public MaterialPassResources GetMaterialResources(string[] activeDirectiveNames, string passName, bool required = false)
        {
            if (this.effect != null)
            {
                bool passExists = this.effect.Passes.Contains(passName);

                // With required set, the pass must also be required for the material's current
                // directives; otherwise null is returned. The directives passed in are still used
                // for the cache key.
                if ((passExists && !required) || (passExists && required && this.IsPassRequiredWithActiveDirectives(passName)))
                {
                    // The cache key combines the pass name and the directive set, so each
                    // combination gets one MaterialPassResources, created on first request.
                    var hash = EffectHelper.GetPassAndDirectivesHashCode(passName, activeDirectiveNames);
                    if (!this.MaterialResourcesCache.TryGetValue(hash, out MaterialPassResources materialResources))
                    {
                        materialResources = new MaterialPassResources(this, activeDirectiveNames, passName);
                        this.MaterialResourcesCache.Add(hash, materialResources);
                    }

                    return materialResources;
                }
            }

            return null;
        }

        /// <summary>
        /// Prepare the material (per material) cbuffers.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        public void Prepare(CommandBuffer commandBuffer)
        {
            for (int i = 0; i < this.CBuffers.Length; i++)
            {
                this.CBuffers[i].Prepare(commandBuffer);
            }
        }

        #region property setting methods        
        /// <summary>
        /// Sets the parameter value.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="parameterType">Type of the parameter.</param>
        /// <param name="valueByteArray">The value byte array.</param>
        public unsafe void SetParameterValue(string parameterName, Type parameterType, byte[] valueByteArray)
        {
            for (int i = 0; i < this.CBuffers.Length; i++)
            {
                ConstantBuffer cBuffer = this.CBuffers[i];
                var cBufferInfo = cBuffer.CBufferInfo;

                for (int j = 0; j < cBufferInfo.Parameters.Length; j++)
                {
                    ParameterInfo param = cBufferInfo.Parameters[j];
                    // Both name and type must match. Only the first match is written, at that
                    // parameter's offset, and an unknown name is silently ignored.
                    if (param.Name == parameterName && param.Type == parameterType)
                    {
                        fixed (byte* ptrValueByteArray = valueByteArray)
                        {
                            cBuffer.SetBufferData(ptrValueByteArray, (uint)valueByteArray.Length, param.Offset);
                        }

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the texture value.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="textureName">Name of the texture.</param>
        public void SetTextureValue(Texture texture, string textureName)
        {
            // A null texture gives a null view, which clears the slot.
            this.SetTextureViewValue(texture?.DefaultView, textureName);
        }

        /// <summary>
        /// Sets the texture value.
        /// </summary>
        /// <param name="textureView">The textureView.</param>
        /// <param name="textureName">Name of the texture.</param>
        public void SetTextureViewValue(TextureView textureView, string textureName)
        {
            for (int i = 0; i < this.TextureSlots.Length; i++)
            {
                if (this.TextureSlots[i].TextureInfo != null && this.TextureSlots[i].TextureInfo.Name == textureName)
                {
                    this.SetTextureView(textureView, i);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the sampler value.
        /// </summary>
        /// <param name="samplerValue">The sampler value.</param>
        /// <param name="samplerName">Name of the sampler.</param>
        public void SetSamplerValue(SamplerState samplerValue, string samplerName)
        {
            for (int i = 0; i < this.SamplerSlots.Length; i++)
            {
                if (this.SamplerSlots[i].SamplerInfo.Name == samplerName)
                {
                    this.SetSampler(samplerValue, i);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the UABuffer value.
        /// </summary>
        /// <param name="uaBufferValue">The UABuffer value.</param>
        /// <param name="uaBufferName">Name of the UABuffer.</param>
        public void SetUABufferValue(Common.Graphics.Buffer uaBufferValue, string uaBufferName)
        {
            for (int i = 0; i < this.UABuffers.Length; i++)
            {
                if (this.UABuffers[i].UABufferInfo.Name == uaBufferName)
                {
                    // This loop does not stop at the first match, so every slot with this name
                    // gets the buffer.
                    this.SetUABuffer(uaBufferValue, i);
                }
            }
        }

        /// <summary>
        /// Sets the sBuffer value.
        /// </summary>
        /// <param name="sbufferValue">The sBuffer value.</param>
        /// <param name="sbufferName">Name of the sBuffer.</param>
        public void SetSBufferValue(Common.Graphics.Buffer sbufferValue, string sbufferName)
        {
            for (int i = 0; i < this.TextureSlots.Length; i++)
            {
                if (this.TextureSlots[i].StructuredBufferInfo != null && this.TextureSlots[i].StructuredBufferInfo.Name == sbufferName)
                {
                    this.SetSBuffer(sbufferValue, i);
                    return;
                }
            }
        }

        /// <summary>
        /// Sets the value associated with the specified texture.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="slot">The slot.</param>
        public virtual void SetTexture(Texture texture, int slot = 0)
        {
            this.SetTextureView(texture?.DefaultView, slot);
        }

        /// <summary>
        /// Sets the value associated with the specified texture view.
        /// </summary>
        /// <param name="textureView">The textureView.</param>
        /// <param name="slot">The slot.</param>
        public virtual void SetTextureView(TextureView textureView, int slot)
        {
            // The slot is taken by reference because TextureSlot is written in place; a copy would
            // leave the array unchanged.
            ref var textureSlot = ref this.TextureSlots[slot];

            if (textureSlot.TextureView != textureView)
            {
                textureSlot.Texture = textureView?.Texture;
                textureSlot.TextureView = textureView;

                // The texture's own sampler goes into the sampler slot with the same index,
                // replacing any sampler set before.
                if (textureView?.Texture?.Sampler != null)
                {
                    this.SetSampler(textureView.Texture.Sampler, slot);
                }

                this.ResourceSetDataChanged();
            }
        }

        /// <summary>
        /// Sets the value associated with the specified sampler.
        /// </summary>
        /// <param name="sampler">The sampler.</param>
        /// <param name="slot">The slot.</param>
        public virtual void SetSampler(SamplerState sampler, int slot = 0)
        {
            // Out-of-range slots are ignored instead of throwing, and setting the same sampler
            // again does nothing.
            if (slot < this.SamplerSlots.Length && this.SamplerSlots[slot].Sampler != sampler)
            {
                this.SamplerSlots[slot].Sampler = sampler;
                this.ResourceSetDataChanged();
            }
        }

        /// <summary>
        /// Sets the StructuredBuffer value.
        /// </summary>
        /// <param name="sbuffer">The StructuredBuffer.</param>
        /// <param name="slot">The slot.</param>
        public void SetSBuffer(Common.Graphics.Buffer sbuffer, int slot)
        {
            if (sbuffer == null)
            {
                System.Diagnostics.Trace.TraceError("StructureBuffer is null");
                return;
            }

            // The buffer must have been created with the StructuredBuffer flag, or the call is
            // logged and ignored.
            if ((sbuffer.Description.Flags & Common.Graphics.BufferFlags.Structured) != Common.Graphics.BufferFlags.Structured)
            {
                System.Diagnostics.Trace.TraceError("Buffer arguments is not a Structured Buffer");
                return;
            }

            if (slot < this.TextureSlots.Length && this.TextureSlots[slot].StructuredBuffer != sbuffer)
            {
                this.TextureSlots[slot].StructuredBuffer = sbuffer;
                this.ResourceSetDataChanged();
            }
        }

        /// <summary>
        /// Sets the UnorderedAccessBuffer value.
        /// </summary>
        /// <param name="uabuffer">The UnorderedAccessBuffer.</param>
        /// <param name="slot">The slot.</param>
        public void SetUABuffer(Common.Graphics.Buffer uabuffer, int slot)
        {
            if (uabuffer == null)
            {
                System.Diagnostics.Trace.TraceError("Unordered Access Buffer is null");
                return;
            }

            if ((uabuffer.Description.Flags & Common.Graphics.BufferFlags.UnorderedAccess) != Common.Graphics.BufferFlags.UnorderedAccess)
            {
                System.Diagnostics.Trace.TraceError("Buffer arguments is not a Unordered Access Buffer");
                return;
            }

            if (slot < this.UABuffers.Length && this.UABuffers[slot].UABuffer != uabuffer)
            {
                //Check the UAAcessType
                var uaBufferType = this.UABuffers[slot].UABufferInfo.UAType;
                // A UA slot can hold either a buffer or a texture; only the buffer kinds listed
                // here accept a Buffer.
                if (uaBufferType != UnorderedAccessBufferInfo.UnorderedAccessBufferType.AppendStructuredBuffer &&
                   uaBufferType != UnorderedAccessBufferInfo.UnorderedAccessBufferType.ConsumeStructuredBuffer &&
                   uaBufferType != UnorderedAccessBufferInfo.UnorderedAccessBufferType.RWBuffer &&
                   uaBufferType != UnorderedAccessBufferInfo.UnorderedAccessBufferType.RWByteAddressBuffer &&
                   uaBufferType != UnorderedAccessBufferInfo.UnorderedAccessBufferType.RWStructuredBuffer)
                {
                    System.Diagnostics.Trace.TraceError("Unordered Access slot contains a Texture instead of a Buffer");
                    return;
                }

                this.UABuffers[slot].UABuffer = uabuffer;
                this.ResourceSetDataChanged();
            }
        }

        /// <summary>
        /// Sets the UATexture value.
        /// </summary>
        /// <param name="uaTexture"> The UnorderedAccessTexture. </param>
        /// <param name="slot"> The slot. </param>
        public void SetUATexture(Texture uaTexture, int slot)
        {
            this.SetUATextureView(uaTexture?.DefaultView, slot);
        }

        /// <summary>
        /// Sets the UATexture value.
        /// </summary>
        /// <param name="textureView">The textureView.</param>
        /// <param name="slot">The slot.</param>
        public void SetUATextureView(TextureView textureView, int slot)
        {
            if (textureView == null)
            {
                System.Diagnostics.Trace.TraceError("Unordered Access TextureView is null");
                return;
            }

            var uaTexture = textureView.Texture;
            if ((uaTexture.Description.Flags & Common.Graphics.TextureFlags.UnorderedAccess) != Common.Graphics.TextureFlags.UnorderedAccess)
            {
                System.Diagnostics.Trace.TraceError("Texture arguments is not a Unordered Access Texture");
                return;
            }

            if (slot < this.UABuffers.Length && this.UABuffers[slot].UATextureView != textureView)
            {
                // UABuffers holds structs, so the slot is changed through a reference.
                ref var uaBuffer = ref this.UABuffers[slot];

                if (!uaBuffer.UABufferInfo.IsTexture())
                {
                    System.Diagnostics.Trace.TraceError("Unordered Access slot contains a Buffer instead of a Texture");
                    return;
                }

                uaBuffer.UATexture = uaTexture;
                uaBuffer.UATextureView = textureView;
                this.ResourceSetDataChanged();
            }
        }

        /// <summary>
        /// Checks if is pass required with active directives.
        /// </summary>
        /// <param name="passName">Name of the pass.</param>
        /// <returns>True if pass exists with active directives, false otherwise.</returns>
        protected bool IsPassRequiredWithActiveDirectives(string passName)
        {
            return this.effect.IsPassRequiredWithDirectives(passName, this.activeDirectivesNames);
        }
        #endregion

        /// <summary>
        /// Each cached pass resource set is told to rebuild; nothing is rebuilt here.
        /// </summary>
        private void ResourceSetDataChanged()
        {
            foreach (var mResources in this.MaterialResourcesCache.Values)
            {
                mResources.FireResourceSetchanged();
            }
        }

        private void ConstantBufferRefreshed(object sender, Common.Graphics.Buffer e)
        {
            this.ResourceSetDataChanged();
        }

        /// <summary>
        /// Releases the material resources.
        /// </summary>
        protected override void Destroy()
        {
            // Set first so a later InitilizeEffect call cannot rebuild resources during or after
            // teardown.
            this.isDestroying = true;

            if (this.CBuffers != null)
            {
                for (int i = 0; i < this.CBuffers.Length; i++)
                {
                    this.CBuffers[i].BufferRefreshed -= this.ConstantBufferRefreshed;

                    // Only material-owned buffers are disposed; shared buffers stay alive for the
                    // effect and other materials.
                    if (this.CBuffers[i].UpdatePolicy == UpdatePolicy.None)
                    {
                        this.CBuffers[i].Dispose();
                    }
                }
            }

            this.ClearResourcesCache();
        }

        private void ClearResourcesCache()
        {
            foreach (var mResources in this.MaterialResourcesCache.Values)
            {
                mResources.Dispose();
            }

            this.MaterialResourcesCache.Clear();
        }
    }
}
