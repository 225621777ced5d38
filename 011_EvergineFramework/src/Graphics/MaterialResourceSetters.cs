/*
 * Records which engine-supplied constant buffer fields and textures each shader slot needs, then
 * copies their current values from the shader parameters into a material. SetCBufferParameter and
 * SetTexture register entries by slot and grow their arrays to slot + 1. Slots that were never
 * registered stay null or default and are skipped when values are applied.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics
{
    public class MaterialResourceSetters
    {
        public CBufferEngineData[] cBufferSetters;

        public TextureInfo[] textureInfoSetter;

        public void SetAutoTextures(
            IEngineShaderParameters shaderParameters,
            BaseMaterial material)
        {
            // A null array makes the lifted comparison false, so the loop does not run at all.
            for (int i = 0; i < this.textureInfoSetter?.Length; i++)
            {
                var textureInfo = this.textureInfoSetter[i];
                // A default entry marks an unregistered slot that leaves the material's texture
                // untouched.
                if (textureInfo != default(GraphicsResourceInfo))
                {
                    material.SetTexture(
                        shaderParameters.GetTexture(textureInfo.Semantic, textureInfo.SemanticIndex),
                        i);
                }
            }
        }

        public bool SetAutoTextures(
            IEngineShaderParameters shaderParameters,
            TextureSlot[] textureSlots)
        {
            bool hasChanged = false;
            for (int i = 0; i < this.textureInfoSetter?.Length; i++)
            {
                TextureInfo textureInfo = this.textureInfoSetter[i];
                if (textureInfo != default(GraphicsResourceInfo))
                {
                    var texture = shaderParameters.GetTexture(textureInfo.Semantic, textureInfo.SemanticIndex);

                    // Compares references before assigning, so the result is true if any slot
                    // received a different texture object.
                    hasChanged |= textureSlots[i].Texture != texture;

                    textureSlots[i].Texture = texture;
                    // A null texture also clears the view, keeping texture and view consistent.
                    textureSlots[i].TextureView = texture?.DefaultView;
                }
            }

            return hasChanged;
        }

        public void SetCBufferResources(
            IEngineShaderParameters shaderParameters,
            BaseMaterial material,
            uint[] dynamicConstantBufferOffsets = null)
        {
            int limit = 0;
            for (int i = 0; i < this.cBufferSetters?.Length; i++)
            {
                var cBufferSetter = this.cBufferSetters[i];
                if (cBufferSetter != null)
                {
                    // Each setter is stored at its own slot index and addresses the material
                    // cbuffer with that slot.
                    var cBuffer = material.CBuffers[cBufferSetter.Slot];
                    cBuffer.Update(cBufferSetter, shaderParameters, true, true);

                    if (dynamicConstantBufferOffsets != null && cBuffer.AllowDynamicOffset)
                    {
                        // Offsets are packed only for dynamic-offset buffers. Example: if slots 0
                        // and 2 allow dynamic offsets and slot 1 does not, entries 0 and 1 receive
                        // the offsets of slots 0 and 2. The array must have room for each dynamic
                        // buffer.
                        dynamicConstantBufferOffsets[limit++] = cBuffer.StartOffset;
                    }
                }
            }
        }

        public void SetResources(
            IEngineShaderParameters shaderParameters,
            BaseMaterial material,
            uint[] dynamicConstantBufferOffsets = null)
        {
            // Constant buffers are filled before textures are assigned.
            this.SetCBufferResources(shaderParameters, material, dynamicConstantBufferOffsets);
            this.SetAutoTextures(shaderParameters, material);
        }

        public void SetResources(
            UpdatePolicy updatePolicies,
            IEngineShaderParameters shaderParameters,
            BaseMaterial material,
            uint[] dynamicConstantBufferOffsets = null)
        {
            // Runs the same cbuffer-then-texture sequence as the overload above.
            this.SetCBufferResources(shaderParameters, material, dynamicConstantBufferOffsets);
            this.SetAutoTextures(shaderParameters, material);
        }

        internal void SetCBufferParameter(
            ParameterInfo parameterInfo,
            int slot)
        {
            ArrayHelpers.EnsureCapacity(ref this.cBufferSetters, slot + 1);
            var cBufferSetter = this.cBufferSetters[slot];
            // The setter for a slot is created lazily the first time a parameter maps to it.
            if (cBufferSetter == null)
            {
                cBufferSetter = new CBufferEngineData(slot);
                this.cBufferSetters[slot] = cBufferSetter;
            }

            var cBufferFieldSetters = cBufferSetter.FieldsData;
            // A linear scan drops a parameter already registered for this slot, so repeated
            // registration adds no duplicate field.
            for (int i = 0; i < cBufferFieldSetters.Count; i++)
            {
                if (cBufferFieldSetters.Items[i].ParameterInfo == parameterInfo)
                {
                    return;
                }
            }

            var cBufferFieldSetter = new CBufferFieldEngineData(parameterInfo);
            cBufferSetter.FieldsData.Add(cBufferFieldSetter);
        }

        internal void SetTexture(
            TextureInfo textureInfo)
        {
            ArrayHelpers.EnsureCapacity(ref this.textureInfoSetter, textureInfo.Slot + 1);
            // A later texture with the same slot overwrites the earlier entry.
            this.textureInfoSetter[textureInfo.Slot] = textureInfo;
        }
    }
}
