/*
 * Rebuilds a Material from a MaterialSource by loading its effect through the AssetsService and
 * then applying the stored render layer, parameter values, textures, samplers, active directives,
 * instancing flag and order bias. The effect is the one hard requirement: if it fails to load, an
 * exception naming its Guid is thrown. A layer, texture or sampler that fails to load is only
 * reported with Trace.TraceError and skipped, so the material is still returned without it.
 */
using System;
using System.Diagnostics;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    public class MaterialSourceLoader : AssetSourceLoadableConverter<MaterialSource, Material>
    {
        private AssetsService assetService;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialSourceLoader" /> class.
        /// </summary>
        /// <param name="assetsService">The assets service.</param>
        public MaterialSourceLoader(AssetsService assetsService)
        {
            this.assetService = assetsService;
        }

        public override string ExportedExtension => EvergineAssetFileExtensions.MaterialFileExtension;

        public override Material Convert(MaterialSource source)
        {
            var materialInfo = source.MaterialInfo;

            var effectID = materialInfo.EffectID;
            Effect effect;
            try
            {
                effect = this.assetService.Load<Effect>(effectID);
            }
            catch (Exception e)
            {
                // The original exception is kept as the inner exception, so the cause of the
                // effect load failure is not lost.
                throw new Exception($"Effect with Guid {effectID} not found", e);
            }

            Material material = new Material(effect)
            {
                Id = source.Id,
                LoadedFromAssetsService = true,
            };

            var layerID = materialInfo.Layer;
            // Guid.Empty means no layer was stored, and this loader then leaves LayerDescription
            // untouched.
            if (layerID != Guid.Empty)
            {
                try
                {
                    material.LayerDescription = this.assetService.Load<RenderLayerDescription>(layerID);
                }
                catch (Exception e)
                {
                    Trace.TraceError($"The layer with Id '{layerID}' can not be loaded.", e);
                }
            }

            // Constant buffers and parameters
            for (int i = 0; materialInfo.Parameters != null && i < materialInfo.Parameters.Length; i++)
            {
                // The null check in the loop condition makes a null Parameters array behave like
                // an empty one; the same pattern guards Textures and Samplers below.
                var param = materialInfo.Parameters[i];
                // The parameter's type is resolved from its stored type name string and passed to
                // SetParameterValue together with the raw value bytes.
                Type type = Type.GetType(param.Type);

                material.SetParameterValue(param.Name, type, param.ValueByteArray);
            }

            // Textures
            for (int i = 0; materialInfo.Textures != null && i < materialInfo.Textures.Length; i++)
            {
                var textureInfo = materialInfo.Textures[i];

                // Texture slots whose ID is Guid.Empty are not loaded, and this loader sets no
                // texture for them.
                if (textureInfo.ID != Guid.Empty)
                {
                    try
                    {
                        var texture = this.assetService.Load<Texture>(textureInfo.ID);
                        material.SetTextureValue(texture, textureInfo.Name);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError($"The texture with Id '{textureInfo.ID}' and name '{textureInfo.Name}' can not be loaded.", e);
                    }
                }
            }

            // samplers
            for (int i = 0; materialInfo.Samplers != null && i < materialInfo.Samplers.Length; i++)
            {
                var samplerInfo = materialInfo.Samplers[i];

                // Samplers follow the same rule as textures: empty Guids are skipped, and load
                // failures are only traced.
                if (samplerInfo.ID != Guid.Empty)
                {
                    try
                    {
                        var sampler = this.assetService.Load<SamplerState>(samplerInfo.ID);
                        material.SetSamplerValue(sampler, samplerInfo.Name);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError($"The sampler with Id '{samplerInfo.ID}' and name '{samplerInfo.Name}' can not be loaded.", e);
                    }
                }
            }

            // Active directives
            material.ActiveDirectivesNames = materialInfo.ActiveDirectives;
            material.AllowInstancing = materialInfo.AllowInstancing;
            material.OrderBias = materialInfo.OrderBias;

            return material;
        }
    }
}
