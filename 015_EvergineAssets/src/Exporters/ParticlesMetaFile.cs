/*
 * Holds a particle system's emitter descriptions, which ParticlesExporter turns into one part per
 * emitter.
 */
using System.Collections.Generic;
using Evergine.Framework.Assets;
using Evergine.Framework.Particles;

namespace Evergine.Assets.Exporters
{
    public class ParticlesMetaFile: AssetMetafile<ParticlesProfile, ParticlesExporter>
    {
        public static readonly string Extension = ".weps";

        /// <inheritdoc/>
        public override string ExtensionMetafile { get; } = Extension;

        /// <summary>
        /// A public field, so it can be set to null after construction; the exporter then returns
        /// null.
        /// </summary>
        public List<ParticleEmitterDescription> Emitters;

        public ParticlesMetaFile()
            : base(new ParticlesProfile())
        {
            Emitters = new List<ParticleEmitterDescription>();
        }

        /// <summary>
        /// Copies the sequence into a new list, so later changes to the caller's collection do not
        /// show here.
        /// </summary>
        public ParticlesMetaFile(IEnumerable<ParticleEmitterDescription> emitters)
            : base(new ParticlesProfile())
        {
            Emitters = new List<ParticleEmitterDescription>(emitters);
        }

        /// <summary>
        /// Lets callers pass descriptions inline; they are copied into a new list in the same
        /// order.
        /// </summary>
        public ParticlesMetaFile(params ParticleEmitterDescription[] emitters)
            : base(new ParticlesProfile())
        {
            Emitters = new List<ParticleEmitterDescription>(emitters);
        }
    }
}
