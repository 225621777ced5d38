/*
 * Plain data holder for one mesh's name, vertex count, face count and material index; every
 * property carries DontRenderProperty and has no logic.
 */
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Common.Attributes;

namespace Evergine.Framework.Assets.AssetSources
{
    public class MeshModel
    {
        [DontRenderProperty]
        public string Name { get; set; }

        [DontRenderProperty]
        public int NumVertices { get; set; }

        [DontRenderProperty]
        public int NumFaces { get; set; }

        [DontRenderProperty]
        public int MaterialIndex { get; set; }
    }
}
