/*
 * Converts a ParticleSystemSource into a ParticleSystem that keeps the source Id and holds one
 * ParticlesEmitter per emitter entry, added in source order; each emitter is built from its
 * description together with the graphics context and assets service given to the loader.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Graphics;
using Evergine.Framework.Particles.Asset;
using Evergine.Framework.Services;
using Evergine.Mathematics;

namespace Evergine.Framework.Assets
{
    public class ParticleSystemSourceLoader : AssetSourceLoadableConverter<ParticleSystemSource, ParticleSystem>
    {
        private GraphicsContext graphicsContext;
        private AssetsService assetsService;

        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.ParticleSystemFileExtension;

        public ParticleSystemSourceLoader(GraphicsContext graphicsContext, AssetsService assetsService)
        {
            this.graphicsContext = graphicsContext;
            this.assetsService = assetsService;
        }

        /// <summary>
        /// An empty emitter list yields a system with no emitters.
        /// </summary>
        public override ParticleSystem Convert(ParticleSystemSource source)
        {
            var system = new ParticleSystem();
            system.Id = source.Id;

            foreach (var emitterInfoPart in source.EmittersInfo)
            {
                var emitter = new ParticlesEmitter(emitterInfoPart.Description, this.graphicsContext, this.assetsService);

                system.AddEmitter(emitter);
            }

            return system;
        }
    }
}
