using System.Collections.Generic;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// One node of a post-processing batch: its compute task, bound textures and dispatch size.
    /// </summary>
    public class PostProcessingGraphBatchItem
    {
        public string Name;

        public ComputeTask ComputeTask;

        public MaterialResourceSetters ComputeShaderResourceSetters = new MaterialResourceSetters();

        /// <summary>
        /// Views bound to the texture slots of the task.
        /// </summary>
        public List<(int, TextureView)> InputTextureViews = new List<(int, TextureView)>();

        /// <summary>
        /// Textures bound to the unordered access slots of the task.
        /// </summary>
        public List<(int, Texture)> OutputTextures = new List<(int, Texture)>();

        public uint ThreadGroupX;

        public uint ThreadGroupY;

        public uint ThreadGroupZ;
    }
}
