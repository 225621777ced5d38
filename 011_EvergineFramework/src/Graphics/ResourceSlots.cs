/*
 * Defines slot structs that pair a bound graphics resource with its analyzer description. The
 * texture slot also has fields for a structured buffer. The sampler slot holds a sampler state.
 * The unordered-access slot has fields for both a buffer and a texture with its view.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects.Analyzer;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct TextureSlot
    {
        public Texture Texture;

        public TextureView TextureView;

        public TextureInfo TextureInfo;

        public Buffer StructuredBuffer;

        public StructuredBufferInfo StructuredBufferInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SamplerSlot
    {
        public SamplerState Sampler;

        public SamplerInfo SamplerInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct UnorderedAccessBuffer
    {
        public Buffer UABuffer;

        public Texture UATexture;

        public TextureView UATextureView;

        public UnorderedAccessBufferInfo UABufferInfo;
    }
}
