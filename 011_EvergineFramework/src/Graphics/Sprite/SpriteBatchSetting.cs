using Evergine.Common.Graphics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Sprite
{
    /// <summary>
    /// State of one sprite batch: its range in the shared instance buffer, texture, sampler and the
    /// pipeline and resources it is drawn with.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct SpriteBatchSetting
    {
        public int IndexOffset;

        public int IndexCount;

        public Texture SpriteTexture;

        public SamplerState SpriteSampler;

        public ResourceSet ResourceSet;

        public SpriteBatchRenderUnit RenderUnit;

        public GraphicsPipelineState PipelineState;
    }
}
