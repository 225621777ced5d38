/*
 * Groups the meshes of one model part with its name, skin, morph target data and combined bounds.
 * RefreshBoundingBox recomputes those bounds by merging the boxes of its meshes.
 */
using Evergine.Common.Attributes;
using Evergine.Mathematics;
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public class MeshContainer
    {
        public string Name { get; set; }

        public SkinContent Skin { get; set; }

        public int MorphTargetCount { get; set; }

        [IgnoreEvergine]
        public List<List<MorphTargetContent>> MorphTargets;

        public float[] MorphTargetWeights { get; set; }

        [IgnoreEvergine]
        public List<Mesh> Meshes;

        public BoundingBox? BoundingBox { get; set; }

        public MeshContainer()
        {
            this.Name = string.Empty;
            this.Skin = null;
            this.MorphTargetCount = 0;
            this.MorphTargets = null;
            // Meshes starts as an empty list while MorphTargets starts null, so code that reads
            // morph data must check for null.
            this.Meshes = new List<Mesh>();
        }

        public void RefreshBoundingBox()
        {
            // Cleared first, so the result stays null when there are no meshes or no mesh has a
            // box.
            this.BoundingBox = null;

            for (int i = 0; i < this.Meshes.Count; i++)
            {
                var bb = this.Meshes[i].BoundingBox;
                if (bb != null)
                {
                    if (this.BoundingBox == null)
                    {
                        // The first known box seeds the result; each later one is merged into it.
                        this.BoundingBox = bb;
                    }
                    else
                    {
                        this.BoundingBox = Evergine.Mathematics.BoundingBox.CreateMerged(this.BoundingBox.Value, bb.Value);
                    }
                }
            }
        }
    }
}
