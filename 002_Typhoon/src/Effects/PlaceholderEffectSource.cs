using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.Importers;

namespace Typhoon.Effects
{
    /// <summary>
    /// Hands the asset system an effect of this project from its source code, under the effect's
    /// id. The sources are blank placeholders embedded as Typhoon.Effects.{id}.fx (Content/Effects):
    /// they declare the resource layout the decorators write, and their passes do nothing.
    /// </summary>
    public class PlaceholderEffectSource : IAssetSourceFactory
    {
        private const string ResourcePrefix = "Typhoon.Effects.";
        private readonly string code;

        public PlaceholderEffectSource(Guid id, string code)
        {
            this.AssetId = id;
            this.code = code;
        }

        public Guid? AssetId { get; }

        public string AssetPath => null;

        /// <summary>
        /// One source per placeholder embedded in an assembly.
        /// </summary>
        public static IEnumerable<PlaceholderEffectSource> FromResources(Assembly assembly)
        {
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith(ResourcePrefix) && n.EndsWith(".fx")))
            {
                using var reader = new StreamReader(assembly.GetManifestResourceStream(name));
                var id = Guid.Parse(name.Substring(ResourcePrefix.Length, name.Length - ResourcePrefix.Length - ".fx".Length));
                yield return new PlaceholderEffectSource(id, reader.ReadToEnd());
            }
        }

        public AssetSource Create()
        {
            return new EffectSource
            {
                Header = new AssetHeader(this.AssetId.Value),
                EffectInfo = new EffectInfoPart { EffectType = EffectInfoPart.EffectExportTypes.Source, FileCount = 1 },
                FileDataArray = new[] { new FileInfoPart($"{this.AssetId}.fx", Encoding.UTF8.GetBytes(this.code)) },
            };
        }
    }
}
