/*
 * Holds a material's metadata as a MaterialInfoPart built from a Material, which MaterialExporter
 * exports.
 */
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Graphics;

namespace Evergine.Assets.Exporters
{
    public class MaterialMetaFile : AssetMetafile<MaterialProfile, MaterialExporter>
    {
        public static readonly string Extension = ".wemt";

        /// <inheritdoc/>
        public override string ExtensionMetafile { get; } = Extension;

        public MaterialInfoPart MaterialInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialMetaFile"/> class.
        /// </summary>
        /// <param name="material">Material.</param>
        public MaterialMetaFile(Material material)
            : base(new MaterialProfile())
        {
            this.UpdateFromMaterial(material);
        }

        /// <summary>
        /// Replaces MaterialInfo with a new part built from the given material; the previous part
        /// is dropped.
        /// </summary>
        public void UpdateFromMaterial(Material material)
        {
            this.MaterialInfo = MaterialInfoPart.FromMaterial(material);
        }

        /// <summary>
        /// Leaves MaterialInfo null until UpdateFromMaterial is called.
        /// </summary>
        public MaterialMetaFile()
            : base(new MaterialProfile())
        {
        }
    }
}
