/*
 * Keeps a mutable list of emitter info parts. On every read, AssetParts casts each one to
 * AssetPart into a new list, keeping the list's order.
 */
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Framework.Assets.AssetSources
{
    public class ParticleSystemSource : AssetSource
    {
        public List<ParticleEmitterInfoPart> EmittersInfo = new List<ParticleEmitterInfoPart>();

        public override List<AssetPart> AssetParts
        {
            get { return this.EmittersInfo.Cast<AssetPart>().ToList(); }
        }
    }
}
