/*
 * Turns a resource set description into the grouped binding data that Direct3D 11 needs for each
 * shader stage. The constructor pairs each resource with the layout element at the same index and
 * sorts its native object into one list per stage: constant buffers, shader resource views or
 * samplers. Unordered access views go into a single list shared by all stages. The Fill methods
 * then split each list into runs of consecutive slots. Each run becomes one bind-info record
 * through the matching Set method, so a whole run can be bound with one range call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Vortice.Direct3D11;

namespace Evergine.DirectX11
{
    public partial class DX11ResourceSet : ResourceSet
    {
        /// <summary>
        /// Reads and writes the backing field directly; nothing on the native objects changes when
        /// the name changes.
        /// </summary>
        public override string Name
        {
            get => name;
            set => name = value;
        }

        /// <summary>
        /// The description's Resources and Layout Elements arrays are matched by index, so element
        /// i of the layout describes resource i. The Resources array sets how many items are
        /// visited.
        /// </summary>
        public DX11ResourceSet(
            DX11GraphicsContext context,
            ref ResourceSetDescription description)
            : base(ref description)
        {
            // The context is kept for its default sampler and for its per-stage constant buffer
            // offset table, which FillConstantBufferBindingInfo enlarges.
            this.context = context;

            // Each of these arrays has six lists, one per shader stage, indexed by the
            // ShaderStageIndex values. A resource used by several stages is added to several lists
            // with the same slot.
            var cBuffersArray = new List<(LayoutElementDescription Layout, ID3D11Buffer NativeBuffer, uint OffsetIndex)>[6];
            var shaderResourcesArray = new List<(uint StartSlot, GraphicsResource Resource, ID3D11ShaderResourceView ResourceView)>[6];
            var samplerStateArray = new List<(uint StartSlot, ID3D11SamplerState NativeSampler)>[6];
            // Unordered access views are collected in one flat list rather than per stage, because
            // only compute or pixel usage is accepted below.
            var unorderedAccessViews = new List<(uint StartSlot, GraphicsResource Resource, ID3D11UnorderedAccessView ResourceView)>();
            for (var i = 0; i < 6; i++)
            {
                cBuffersArray[i] = new List<(LayoutElementDescription Layout, ID3D11Buffer NativeBuffer, uint OffsetIndex)>();
                shaderResourcesArray[i] = new List<(uint StartSlot, GraphicsResource Resource, ID3D11ShaderResourceView ResourceView)>();
                samplerStateArray[i] = new List<(uint StartSlot, ID3D11SamplerState NativeSampler)>();
            }

            // This counter numbers only the constant buffers that allow a dynamic offset, in
            // layout order. For example, with three buffers where only the first and third allow
            // it, they get 0 and 1 and the middle one gets uint.MaxValue.
            uint offsetIndex = 0;
            for (var i = 0; i < description.Resources.Length; ++i)
            {
                var res = description.Resources[i];
                ref var layout = ref description.Layout.Description.Elements[i];
                // A missing sampler falls back to the context default sampler, so the slot is
                // still filled. Any other missing resource leaves its slot out entirely, which can
                // split a run of slots in two.
                if (res == null)
                {
                    if (layout.Type == ResourceType.Sampler)
                    {
                        res = this.context.DefaultSampler;
                    }
                    else
                    {
                        continue;
                    }
                }

                switch (layout.Type)
                {
                    case ResourceType.ConstantBuffer:
                        var cBuffer = res as DX11Buffer;
                        // uint.MaxValue marks "no dynamic offset"; SetBufferBindingInfo drops
                        // these entries when it builds the OffsetIndex array.
                        var cBufferOffsetIndex = layout.AllowDynamicOffset ? offsetIndex++ : uint.MaxValue;
                        this.AddConstantBuffer(cBuffersArray, ref layout, cBuffer!, cBufferOffsetIndex);
                        break;

                    case ResourceType.Texture:
                        // A full texture is bound through its default view, while a texture view
                        // binds its own view and records the texture it belongs to. Any other
                        // object type adds nothing.
                        if (res is DX11Texture texture2D)
                        {
                            this.AddShaderResource(shaderResourcesArray, ref layout, texture2D, texture2D.DefaultViewDX11.ShaderResourceView);
                        }
                        else if (res is DX11TextureView textureView)
                        {
                            this.AddShaderResource(shaderResourcesArray, ref layout, textureView.Texture, textureView.ShaderResourceView);
                        }

                        break;

                    case ResourceType.StructuredBuffer:
                        var sBuffer = res as DX11Buffer;
                        this.AddShaderResource(shaderResourcesArray, ref layout, sBuffer!, sBuffer!.ShaderResourceView!);
                        break;

                    case ResourceType.Sampler:
                        var sampler = res as DX11SamplerState;
                        this.AddSamplerState(samplerStateArray, ref layout, sampler!.NativeSampler!);
                        break;

                    case ResourceType.StructuredBufferReadWrite:
                        var sBufferRW = res as DX11Buffer;
                        // This is an equality test, not a flag test, so a layout whose Stages mask
                        // combines compute and pixel adds no view here.
                        if (layout.Stages == ShaderStages.Compute || layout.Stages == ShaderStages.Pixel)
                        {
                            unorderedAccessViews.Add((layout.Slot, sBufferRW!, sBufferRW!.UnorderedAccessView!));
                        }

                        break;

                    case ResourceType.TextureReadWrite:
                        if (layout.Stages == ShaderStages.Compute || layout.Stages == ShaderStages.Pixel)
                        {
                            if (res is DX11Texture dx11Texture)
                            {
                                unorderedAccessViews.Add((layout.Slot, dx11Texture!, dx11Texture!.DefaultViewDX11.UnorderedAccessView!));
                            }
                            else if (res is DX11TextureView dx11TextureView)
                            {
                                unorderedAccessViews.Add((layout.Slot, dx11TextureView.Texture, dx11TextureView.UnorderedAccessView));
                            }
                        }

                        break;
                }
            }

            // These calls run after every resource has been sorted, because each one needs the
            // finished per-stage lists to find runs of consecutive slots.
            this.FillConstantBufferBindingInfo(cBuffersArray);
            this.FillShaderResourceBindingInfo(shaderResourcesArray);
            this.FillSamplerStateBindingInfo(samplerStateArray);
            this.FillUnorderedAccessViewBuffers(unorderedAccessViews);
        }

        /// <summary>
        /// Releases nothing; the buffers, views and samplers referenced by the bind infos are not
        /// disposed here.
        /// </summary>
        public override void Dispose()
        {
        }

        /// <summary>
        /// Walks each stage's list in insertion order and starts a new run whenever a slot is not
        /// the previous slot plus one. For slots 0,1,2,5,6 this yields two records: start slot 0
        /// with count 3, and start slot 5 with count 2.
        /// </summary>
        private void FillConstantBufferBindingInfo(List<(LayoutElementDescription Layout, ID3D11Buffer NativeBuffer, uint OffsetIndex)>[] buffersArray)
        {
            if (buffersArray.Length == 0)
            {
                return;
            }

            var bindInfoList = new List<DXConstantBufferBindInfo>();

            for (uint i = 0; i < 6; i++)
            {
                var buffers = buffersArray[i];
                var buffersCount = buffers.Count;
                // Stages with no constant buffers produce no record and do not touch the context
                // offset table.
                if (buffersCount == 0)
                {
                    continue;
                }

                int startIndex = 0;
                uint index = buffers[0].Layout.Slot;
                uint startSlot = index;
                int count = 1;
                uint prev = index;
                for (int j = 1; j < buffersCount; j++)
                {
                    index = buffers[j].Layout.Slot;
                    // When the chain breaks, the finished run is emitted and counting restarts at
                    // zero. The count++ below then makes the new run's first entry count as 1.
                    if (prev + 1 != index)
                    {
                        var list = buffers.AsEnumerable().Skip(startIndex).Take(count);
                        var bindInfo = this.SetBufferBindingInfo(i, list, (uint)startIndex, startSlot, (uint)count);
                        bindInfoList.Add(bindInfo);

                        startIndex = j;
                        startSlot = index;
                        count = 0;
                    }

                    prev = index;
                    count++;
                }

                // The loop emits only runs that a gap closed, so the final run is always emitted
                // here. A single-entry list reaches this point directly with count 1.
                var lastRun = buffers.AsEnumerable().Skip(startIndex).Take(count);
                var lastBindInfo = this.SetBufferBindingInfo(i, lastRun, (uint)startIndex, startSlot, (uint)count);
                bindInfoList.Add(lastBindInfo);

                // After the loop, index holds the slot of the stage's last entry. The table for
                // this stage is therefore sized from that slot plus one, e.g. 6 when the last slot
                // is 5.
                ArrayHelpers.EnsureCapacityPo2(ref context.CBufferSlotOffsetsByStageIndex[i], (int)index + 1);
            }

            this.CBuffersBindInfo = bindInfoList.ToArray();
        }

        /// <summary>
        /// Uses the same run-splitting as the constant buffer version but over shader resource view
        /// slots. Textures and structured buffers share these lists, so their slots join into
        /// common runs.
        /// </summary>
        private void FillShaderResourceBindingInfo(List<(uint StartSlot, GraphicsResource Resource, ID3D11ShaderResourceView ResourceView)>[] shaderResourcesArray)
        {
            if (shaderResourcesArray.Length == 0)
            {
                return;
            }

            var bindInfoList = new List<DXShaderResourceBindInfo>();

            // The stage index loop variable is passed straight through as the record's StageIndex.
            for (uint i = 0; i < 6; i++)
            {
                var shaderResources = shaderResourcesArray[i];
                var shaderResourcesCount = shaderResources.Count;
                if (shaderResourcesCount == 0)
                {
                    continue;
                }

                int startIndex = 0;
                uint index = shaderResources[0].StartSlot;
                uint startSlot = index;
                int count = 1;
                uint prev = index;
                for (int j = 1; j < shaderResourcesCount; j++)
                {
                    index = shaderResources[j].StartSlot;
                    if (prev + 1 != index)
                    {
                        var list = shaderResources.AsEnumerable().Skip(startIndex).Take(count);
                        var bindInfo = this.SetShaderResourceInfo(i, list, (uint)startIndex, startSlot, (uint)count);
                        bindInfoList.Add(bindInfo);

                        startIndex = j;
                        startSlot = index;
                        count = 0;
                    }

                    prev = index;
                    count++;
                }

                // Emits the final run, which the gap check inside the loop never closes.
                var lastRun = shaderResources.AsEnumerable().Skip(startIndex).Take(count);
                var lastBindInfo = this.SetShaderResourceInfo(i, lastRun, (uint)startIndex, startSlot, (uint)count);
                bindInfoList.Add(lastBindInfo);
            }

            this.ShaderResourcesBindInfo = bindInfoList.ToArray();
        }

        /// <summary>
        /// Groups sampler slots per stage into consecutive runs in the same way, and stores the
        /// records in SamplerStateBindInfo.
        /// </summary>
        private void FillSamplerStateBindingInfo(List<(uint StartSlot, ID3D11SamplerState NativeSampler)>[] samplerStateArray)
        {
            if (samplerStateArray.Length == 0)
            {
                return;
            }

            var bindInfoList = new List<DXSamplerStateBindInfo>();

            // A stage with no samplers is skipped. Because null sampler entries were replaced by
            // the default sampler, every layout sampler slot takes part in these runs.
            for (uint i = 0; i < 6; i++)
            {
                var samplerStates = samplerStateArray[i];
                var samplerStatesCount = samplerStates.Count;
                if (samplerStatesCount == 0)
                {
                    continue;
                }

                int startIndex = 0;
                uint index = samplerStates[0].StartSlot;
                uint startSlot = index;
                int count = 1;
                uint prev = index;
                for (int j = 1; j < samplerStatesCount; j++)
                {
                    index = samplerStates[j].StartSlot;
                    if (prev + 1 != index)
                    {
                        var list = samplerStates.AsEnumerable().Skip(startIndex).Take(count);
                        var bindInfo = this.SetSamplerStateInfo(i, list, (uint)startIndex, startSlot, (uint)count);
                        bindInfoList.Add(bindInfo);

                        startIndex = j;
                        startSlot = index;
                        count = 0;
                    }

                    prev = index;
                    count++;
                }

                // Emits the final run of samplers for this stage.
                var lastRun = samplerStates.AsEnumerable().Skip(startIndex).Take(count);
                var lastBindInfo = this.SetSamplerStateInfo(i, lastRun, (uint)startIndex, startSlot, (uint)count);
                bindInfoList.Add(lastBindInfo);
            }

            this.SamplerStateBindInfo = bindInfoList.ToArray();
        }

        /// <summary>
        /// When there are no views the method returns before assigning
        /// UnorderedAccessViewsBindInfo, so the property keeps its earlier value.
        /// </summary>
        private void FillUnorderedAccessViewBuffers(List<(uint StartSlot, GraphicsResource Resource, ID3D11UnorderedAccessView ResourceView)> unorderedAccessViews)
        {
            if (unorderedAccessViews.Count == 0)
            {
                return;
            }

            var bindInfoList = new List<DXUnorderedAccessViewBindInfo>();

            this.UnorderedAccessViewsBindInfo = new DXUnorderedAccessViewBindInfo[6];

            // The run-splitting runs once over the single flat list, in the order the views were
            // added in the constructor.
            int startIndex = 0;
            uint index = unorderedAccessViews[0].StartSlot;
            uint startSlot = index;
            int count = 1;
            uint prev = index;
            for (int j = 1; j < unorderedAccessViews.Count; j++)
            {
                index = unorderedAccessViews[j].StartSlot;
                if (prev + 1 != index)
                {
                    var list = unorderedAccessViews.AsEnumerable().Skip(startIndex).Take(count);
                    // Every run is tagged with the compute stage index, including views accepted
                    // for the pixel stage.
                    var bindInfo = this.SetUnorderedAccessViewInfo((uint)ShaderStageIndex.Compute, list, (uint)startIndex, startSlot, (uint)count);
                    bindInfoList.Add(bindInfo);

                    startIndex = j;
                    startSlot = index;
                    count = 0;
                }

                prev = index;
                count++;
            }

            var lastRun = unorderedAccessViews.AsEnumerable().Skip(startIndex).Take(count);
            // Emits the last run of views under the compute stage index.
            var lastBindInfo = this.SetUnorderedAccessViewInfo((uint)ShaderStageIndex.Compute, lastRun, (uint)startIndex, startSlot, (uint)count);
            bindInfoList.Add(lastBindInfo);

            // This assignment replaces the six-element array created above with one record per
            // run.
            this.UnorderedAccessViewsBindInfo = bindInfoList.ToArray();
        }

        /// <summary>
        /// Adds the buffer once for every stage flag set in the layout, for example twice for a
        /// vertex-and-pixel layout. The layout copy, native buffer and offset index are stored
        /// together so later steps can read Range and slot.
        /// </summary>
        private void AddConstantBuffer(List<(LayoutElementDescription Layout, ID3D11Buffer NativeBuffer, uint OffsetIndex)>[] buffersArray, ref LayoutElementDescription layout, DX11Buffer cBuffer, uint offsetIndex)
        {
            var shaderStages = layout.Stages;
            if ((shaderStages & ShaderStages.Vertex) == ShaderStages.Vertex)
            {
                buffersArray[(uint)ShaderStageIndex.Vertex].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }

            if ((shaderStages & ShaderStages.Hull) == ShaderStages.Hull)
            {
                buffersArray[(uint)ShaderStageIndex.Hull].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }

            if ((shaderStages & ShaderStages.Domain) == ShaderStages.Domain)
            {
                buffersArray[(uint)ShaderStageIndex.Domain].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }

            if ((shaderStages & ShaderStages.Geometry) == ShaderStages.Geometry)
            {
                buffersArray[(uint)ShaderStageIndex.Geometry].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }

            if ((shaderStages & ShaderStages.Pixel) == ShaderStages.Pixel)
            {
                buffersArray[(uint)ShaderStageIndex.Pixel].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }

            if ((shaderStages & ShaderStages.Compute) == ShaderStages.Compute)
            {
                buffersArray[(uint)ShaderStageIndex.Compute].Add((layout, cBuffer.NativeBuffer, offsetIndex));
            }
        }

        /// <summary>
        /// Adds the view under each stage named in the layout's Stages mask, tagged with the layout
        /// slot and the owning resource. The slot stored here is what the run-splitting compares.
        /// </summary>
        private void AddShaderResource(List<(uint StartSlot, GraphicsResource Resource, ID3D11ShaderResourceView ResourceView)>[] shaderResourcesArray, ref LayoutElementDescription info, GraphicsResource resource, ID3D11ShaderResourceView shaderResourceView)
        {
            var shaderStages = info.Stages;
            if ((shaderStages & ShaderStages.Vertex) == ShaderStages.Vertex)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Vertex].Add((info.Slot, resource, shaderResourceView));
            }

            if ((shaderStages & ShaderStages.Hull) == ShaderStages.Hull)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Hull].Add((info.Slot, resource, shaderResourceView));
            }

            if ((shaderStages & ShaderStages.Domain) == ShaderStages.Domain)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Domain].Add((info.Slot, resource, shaderResourceView));
            }

            if ((shaderStages & ShaderStages.Geometry) == ShaderStages.Geometry)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Geometry].Add((info.Slot, resource, shaderResourceView));
            }

            if ((shaderStages & ShaderStages.Pixel) == ShaderStages.Pixel)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Pixel].Add((info.Slot, resource, shaderResourceView));
            }

            if ((shaderStages & ShaderStages.Compute) == ShaderStages.Compute)
            {
                shaderResourcesArray[(int)ShaderStageIndex.Compute].Add((info.Slot, resource, shaderResourceView));
            }
        }

        /// <summary>
        /// Adds the native sampler under each stage flag in the layout, with the layout slot.
        /// </summary>
        private void AddSamplerState(List<(uint StartSlot, ID3D11SamplerState NativeSampler)>[] samplerStatesArray, ref LayoutElementDescription info, ID3D11SamplerState samplerState)
        {
            var shaderStages = info.Stages;
            if ((shaderStages & ShaderStages.Vertex) == ShaderStages.Vertex)
            {
                samplerStatesArray[(int)ShaderStageIndex.Vertex].Add((info.Slot, samplerState));
            }

            if ((shaderStages & ShaderStages.Hull) == ShaderStages.Hull)
            {
                samplerStatesArray[(int)ShaderStageIndex.Hull].Add((info.Slot, samplerState));
            }

            if ((shaderStages & ShaderStages.Domain) == ShaderStages.Domain)
            {
                samplerStatesArray[(int)ShaderStageIndex.Domain].Add((info.Slot, samplerState));
            }

            if ((shaderStages & ShaderStages.Geometry) == ShaderStages.Geometry)
            {
                samplerStatesArray[(int)ShaderStageIndex.Geometry].Add((info.Slot, samplerState));
            }

            if ((shaderStages & ShaderStages.Pixel) == ShaderStages.Pixel)
            {
                samplerStatesArray[(int)ShaderStageIndex.Pixel].Add((info.Slot, samplerState));
            }

            if ((shaderStages & ShaderStages.Compute) == ShaderStages.Compute)
            {
                samplerStatesArray[(int)ShaderStageIndex.Compute].Add((info.Slot, samplerState));
            }
        }

        /// <summary>
        /// Builds one constant buffer record for a run of consecutive slots. Buffers keeps the
        /// run's native buffers in slot order, and NumConstants gives each buffer's size in 16-byte
        /// constants.
        /// </summary>
        private DXConstantBufferBindInfo SetBufferBindingInfo(uint stageIndex, IEnumerable<(LayoutElementDescription Layout, ID3D11Buffer NativeBuffer, uint OffsetIndex)> buffers, uint startIndex, uint startSlot, uint slotCount)
        {
            var dxBindInfo = new DXConstantBufferBindInfo
            {
                StageIndex = stageIndex,
                StartSlot = startSlot,
                SlotCount = slotCount,
                Buffers = buffers.Select(s => s.NativeBuffer).ToArray(),
                NumConstants = new uint[slotCount],
                Offsets = new uint[slotCount],
                OffsetIndex = new uint[slotCount],
            };

            // Counts only the dynamic-offset buffers, so OffsetIndex is filled densely rather than
            // by slot position.
            int index = 0;
            for (var i = 0; i < slotCount; ++i)
            {
                // Each entry is read from the lazily built Skip/Take sequence passed in by the
                // caller.
                var buffer = buffers.ElementAt(i);
                var layout = buffer.Layout;

                // Note that Direct3D10(11)::XXXSetConstantBuffers expresses each constant
                // buffer offset as a multiple of a SIXTEEN-BYTE QUANTITY, different from Direct3D9,
                // which uses a TWO-COMPONENT quantity (a 4D vector element and a DWORD).
                dxBindInfo.NumConstants[i] = layout.Range == 0 ? 4096 : (Helpers.AlignUp(layout.Range) / 16);

                // Only buffers with an index below the uint.MaxValue marker contribute, so a run
                // with one dynamic buffer among three ends with an OffsetIndex of length 1.
                if (buffer.OffsetIndex < uint.MaxValue)
                {
                    dxBindInfo.OffsetIndex[index++] = buffer.OffsetIndex;
                }
            }

            // Shrinks OffsetIndex to the number of dynamic entries written, possibly to zero.
            Array.Resize(ref dxBindInfo.OffsetIndex, index);

            return dxBindInfo;
        }

        /// <summary>
        /// Copies the run into two parallel arrays in the same order: slot with owning resource,
        /// and the native views to bind.
        /// </summary>
        private DXShaderResourceBindInfo SetShaderResourceInfo(uint stageIndex, IEnumerable<(uint StartSlot, GraphicsResource Resource, ID3D11ShaderResourceView ResourceView)> resourceBlock, uint startIndex, uint startSlot, uint slotCount)
        {
            return new DXShaderResourceBindInfo
            {
                StageIndex = stageIndex,
                StartSlot = startSlot,
                SlotCount = slotCount,
                ResourcesBlock = resourceBlock.Select(s => (s.StartSlot, s.Resource)).ToArray(),
                ShaderResources = resourceBlock.Select(s => s.ResourceView).ToArray(),
            };
        }

        /// <summary>
        /// Collects the run's native samplers in slot order for one range bind starting at
        /// startSlot.
        /// </summary>
        private DXSamplerStateBindInfo SetSamplerStateInfo(uint stageIndex, IEnumerable<(uint StartSlot, ID3D11SamplerState NativeSampler)> shaderResources, uint startIndex, uint startSlot, uint slotCount)
        {
            return new DXSamplerStateBindInfo
            {
                StageIndex = stageIndex,
                StartSlot = startSlot,
                SlotCount = slotCount,
                SamplerStates = shaderResources.Select(s => s.NativeSampler).ToArray(),
            };
        }

        /// <summary>
        /// Builds parallel arrays for one run of views: slot with owning resource, and the native
        /// unordered access views, using the stage index given by the caller.
        /// </summary>
        private DXUnorderedAccessViewBindInfo SetUnorderedAccessViewInfo(uint stageIndex, IEnumerable<(uint StartSlot, GraphicsResource Resource, ID3D11UnorderedAccessView ResourceView)> unorderedAccessViews, uint startIndex, uint startSlot, uint slotCount)
        {
            return new DXUnorderedAccessViewBindInfo
            {
                StageIndex = stageIndex,
                StartSlot = startSlot,
                SlotCount = slotCount,
                ResourcesBlock = unorderedAccessViews.Select(s => (s.StartSlot, s.Resource)).ToArray(),
                UnorderedAccessViews = unorderedAccessViews.Select(s => s.ResourceView).ToArray(),
            };
        }
    }
}
