/*
 * Exports a particle system by wrapping each emitter description from the metafile in its own
 * ParticleEmitterInfoPart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Exporters
{
    public class ParticlesExporter : AssetExporter<ParticlesMetaFile, ParticlesProfile>
    {
        /// <summary>
        /// Uses the platform's particle system extension.
        /// </summary>
        public override string Extension { get; } = EvergineAssetFileExtensions.ParticleSystemFileExtension;

        protected override async Task<List<AssetPart>> GenerateAssetParts(ParticlesMetaFile metafile, ParticlesProfile profile, ExportContext exportContext)
        {
            List<AssetPart> resultParts = null;

            await Task.Run(() =>
            {
                // When Emitters is null, the null-conditional makes the result null; an empty list
                // gives an empty part list. Cast is needed to produce a List of AssetPart.
                var emitters = metafile.Emitters?.Select(e => new ParticleEmitterInfoPart
                {
                    Description = e
                }).Cast<AssetPart>().ToList();

                resultParts = emitters;
            });

            return resultParts;
        }
    }
}
