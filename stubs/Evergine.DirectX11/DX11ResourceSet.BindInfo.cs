// Plain stand-in: the rest of the DirectX 11 resource set (its context and the bind blocks the project's DX11ResourceSet.cs builds).
using Evergine.Common.Graphics;
using Vortice.Direct3D11;

namespace Evergine.DirectX11
{
    public partial class DX11ResourceSet
    {
        private readonly DX11GraphicsContext context;

        /// <summary>
        /// The constant-buffer runs, one block per run of consecutive slots in a stage.
        /// </summary>
        public DXConstantBufferBindInfo[] CBuffersBindInfo;

        public DXShaderResourceBindInfo[] ShaderResourcesBindInfo;

        public DXSamplerStateBindInfo[] SamplerStateBindInfo;

        public DXUnorderedAccessViewBindInfo[] UnorderedAccessViewsBindInfo;
    }

    public struct DXConstantBufferBindInfo
    {
        public uint StageIndex;
        public uint StartSlot;
        public uint SlotCount;
        public ID3D11Buffer[] Buffers;
        public uint[] NumConstants;
        public uint[] Offsets;
        public uint[] OffsetIndex;
    }

    public struct DXShaderResourceBindInfo
    {
        public uint StageIndex;
        public uint StartSlot;
        public uint SlotCount;
        public (uint StartSlot, GraphicsResource Resource)[] ResourcesBlock;
        public ID3D11ShaderResourceView[] ShaderResources;
    }

    public struct DXSamplerStateBindInfo
    {
        public uint StageIndex;
        public uint StartSlot;
        public uint SlotCount;
        public ID3D11SamplerState[] SamplerStates;
    }

    public struct DXUnorderedAccessViewBindInfo
    {
        public uint StageIndex;
        public uint StartSlot;
        public uint SlotCount;
        public (uint StartSlot, GraphicsResource Resource)[] ResourcesBlock;
        public ID3D11UnorderedAccessView[] UnorderedAccessViews;
    }
}
