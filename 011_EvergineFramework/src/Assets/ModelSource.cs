/*
 * Model asset whose parts list is built from the model info, the node hierarchy, then the buffer,
 * skin, mesh and animation lists, in that order. Materials are kept only as ids and never appear
 * among the parts.
 */
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Attributes;
using Evergine.Exporter.Assets.Model.Animations;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// ModelSource.
    /// </summary>
    public class ModelSource : AssetSource
    {
        [IgnoreEvergine]
        public List<BufferPart> Buffers;
        [IgnoreEvergine]
        public List<SkinPart> Skins;
        [IgnoreEvergine]
        public List<MeshPart> Meshes;
        [IgnoreEvergine]
        public List<System.Guid> Materials;
        [IgnoreEvergine]
        public List<AnimationInfoPart> Animations;

        public ModelInfoPart ModelInfo { get; set; }
        [IgnoreEvergine]
        public NodeHierarchyPart NodeHierarchy { get; set; }

        [IgnoreEvergine]
        public override List<AssetPart> AssetParts
        {
            get
            {
                // A fresh list is built on each read, so inserting into it leaves the model's own
                // fields unchanged.
                var parts = new List<AssetPart>
                {
                    this.ModelInfo,
                    this.NodeHierarchy,
                };

                // AddRange throws on a null list, so all four lists must be assigned before
                // AssetParts is read.
                parts.AddRange(this.Buffers);
                parts.AddRange(this.Skins);
                parts.AddRange(this.Meshes);
                parts.AddRange(this.Animations);

                return parts;
            }
        }

        /// <summary>
        /// Returns the first track whose Name matches exactly, or the default value when none does;
        /// ModelInfo must be set.
        /// </summary>
        public AnimationClipModel FindTrack(string name)
        {
            var track = this.ModelInfo.AnimationTracks.Where(
                t => t.Name == name)
                .FirstOrDefault();

            return track;
        }

        /// <summary>
        /// Only buffers are freed, and a null Buffers list is skipped.
        /// </summary>
        public override void Free()
        {
            this.Buffers?.ForEach(
                b =>
                {
                    b.Free();
                });
        }
    }
}
