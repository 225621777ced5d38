/*
 * Serializes a render layer's order, sort mode and full render state as one flat binary record.
 * FromRenderLayerDescription copies those three values from a description. Read and Write share
 * one field sequence: Id, order, sort mode, rasterizer fields, two blend flags, eight
 * render-target blend blocks, depth-stencil fields, front and back stencil faces, and finally the
 * stencil reference. Enums are stored as Int32 and cast back without any range check.
 * ReadRenderTarget and ReadFace each read one repeated block in the same order as the loops in
 * Write.
 */
using Evergine.Common.Graphics;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts
{
    public class RenderLayerInfoPart : AssetPart
    {
        /// <summary>
        /// Holds rasterizer, blend and depth-stencil settings plus the stencil reference, all of
        /// which go into the record.
        /// </summary>
        public RenderStateDescription RenderState;
        public int Order;
        public SortMode SortMode;

        public static RenderLayerInfoPart FromRenderLayerDescription(RenderLayerDescription renderLayerDescription)
        {
            // Id is not set here and stays at its default unless it is assigned afterwards.
            return new RenderLayerInfoPart()
            {
                RenderState = renderLayerDescription.RenderState,
                Order = renderLayerDescription.Order,
                SortMode = renderLayerDescription.SortMode,
            };
        }

        public static RenderLayerInfoPart Read(BinaryReader reader)
        {
            // Id is read as 16 raw bytes to match Guid.ToByteArray in Write, followed by order and
            // sort mode.
            var renderLayerInfo = new RenderLayerInfoPart
            {
                Id = new Guid(reader.ReadBytes(16)),
                Order = reader.ReadInt32(),
                SortMode = (SortMode)reader.ReadInt32(),
            };

            // Object initializers run their assignments in textual order, so these nested reads
            // consume the stream in exactly the order Write produces it, and reordering any
            // property here changes the format. Counting field sizes, Read consumes 24 bytes of
            // header, 24 of rasterizer state, 234 of blend state, 9 of depth flags, 32 for the two
            // faces and 4 for the stencil reference: 327 bytes in all.
            renderLayerInfo.RenderState = new RenderStateDescription
            {
                // Rasterizer State
                RasterizerState = new RasterizerStateDescription()
                {
                    FillMode = (FillMode)reader.ReadInt32(),
                    CullMode = (CullMode)reader.ReadInt32(),
                    FrontCounterClockwise = reader.ReadBoolean(),
                    DepthBias = reader.ReadInt32(),
                    DepthBiasClamp = reader.ReadSingle(),
                    SlopeScaledDepthBias = reader.ReadSingle(),
                    DepthClipEnable = reader.ReadBoolean(),
                    ScissorEnable = reader.ReadBoolean(),
                    AntialiasedLineEnable = reader.ReadBoolean(),
                },

                // Blend State
                BlendState = new BlendStateDescription()
                {
                    AlphaToCoverageEnable = reader.ReadBoolean(),
                    IndependentBlendEnable = reader.ReadBoolean(),

                    RenderTarget0 = ReadRenderTarget(reader),
                    RenderTarget1 = ReadRenderTarget(reader),
                    RenderTarget2 = ReadRenderTarget(reader),
                    RenderTarget3 = ReadRenderTarget(reader),
                    RenderTarget4 = ReadRenderTarget(reader),
                    RenderTarget5 = ReadRenderTarget(reader),
                    RenderTarget6 = ReadRenderTarget(reader),
                    RenderTarget7 = ReadRenderTarget(reader),
                },

                // DepthStencil State
                DepthStencilState = new DepthStencilStateDescription()
                {
                    DepthEnable = reader.ReadBoolean(),
                    DepthWriteMask = reader.ReadBoolean(),
                    DepthFunction = (ComparisonFunction)reader.ReadInt32(),

                    StencilEnable = reader.ReadBoolean(),
                    StencilReadMask = reader.ReadByte(),
                    StencilWriteMask = reader.ReadByte(),

                    FrontFace = ReadFace(reader),
                    BackFace = ReadFace(reader),
                },
                StencilReference = reader.ReadInt32(),
            };

            return renderLayerInfo;
        }

        /// <summary>
        /// Reads one stencil face as four Int32 values (fail, depth-fail and pass operations, then
        /// the function), 16 bytes; it is called for the front face first and then the back face.
        /// </summary>
        private static DepthStencilOperationDescription ReadFace(BinaryReader reader)
        {
            return new DepthStencilOperationDescription()
            {
                StencilFailOperation = (StencilOperation)reader.ReadInt32(),
                StencilDepthFailOperation = (StencilOperation)reader.ReadInt32(),
                StencilPassOperation = (StencilOperation)reader.ReadInt32(),
                StencilFunction = (ComparisonFunction)reader.ReadInt32()
            };
        }

        /// <summary>
        /// Reads one render-target blend block as one bool followed by seven Int32 values, 29
        /// bytes; it is called eight times in target order 0 to 7.
        /// </summary>
        private static BlendStateRenderTargetDescription ReadRenderTarget(BinaryReader reader)
        {
            return new BlendStateRenderTargetDescription()
            {
                BlendEnable = reader.ReadBoolean(),
                SourceBlendColor = (Blend)reader.ReadInt32(),
                DestinationBlendColor = (Blend)reader.ReadInt32(),
                BlendOperationColor = (BlendOperation)reader.ReadInt32(),
                SourceBlendAlpha = (Blend)reader.ReadInt32(),
                DestinationBlendAlpha = (Blend)reader.ReadInt32(),
                BlendOperationAlpha = (BlendOperation)reader.ReadInt32(),
                ColorWriteChannels = (ColorWriteChannels)reader.ReadInt32(),
            };
        }

        public override void Write(BinaryWriter writer)
        {
            // Write follows Read's sequence field for field, starting with the 16-byte Id.
            writer.Write(this.Id.ToByteArray());
            writer.Write(this.Order);
            writer.Write((int)this.SortMode);

            // Write RasterizerState
            var rasterizerState = this.RenderState.RasterizerState;
            writer.Write((int)rasterizerState.FillMode);
            writer.Write((int)rasterizerState.CullMode);
            writer.Write(rasterizerState.FrontCounterClockwise);
            writer.Write(rasterizerState.DepthBias);
            writer.Write(rasterizerState.DepthBiasClamp);
            writer.Write(rasterizerState.SlopeScaledDepthBias);
            writer.Write(rasterizerState.DepthClipEnable);
            writer.Write(rasterizerState.ScissorEnable);
            writer.Write(rasterizerState.AntialiasedLineEnable);

            // Write BlendState
            var blendState = this.RenderState.BlendState;
            writer.Write(blendState.AlphaToCoverageEnable);
            writer.Write(blendState.IndependentBlendEnable);

            // Putting the eight targets into an array lets one loop write them in index order,
            // which matches the eight ReadRenderTarget calls.
            var renderTargetList = new[]
                            {
                                blendState.RenderTarget0,
                                blendState.RenderTarget1,
                                blendState.RenderTarget2,
                                blendState.RenderTarget3,
                                blendState.RenderTarget4,
                                blendState.RenderTarget5,
                                blendState.RenderTarget6,
                                blendState.RenderTarget7,
                            };

            foreach (var renderTarget in renderTargetList)
            {
                writer.Write(renderTarget.BlendEnable);
                writer.Write((int)renderTarget.SourceBlendColor);
                writer.Write((int)renderTarget.DestinationBlendColor);
                writer.Write((int)renderTarget.BlendOperationColor);
                writer.Write((int)renderTarget.SourceBlendAlpha);
                writer.Write((int)renderTarget.DestinationBlendAlpha);
                writer.Write((int)renderTarget.BlendOperationAlpha);
                writer.Write((int)renderTarget.ColorWriteChannels);
            }

            // Write DepthStencilState
            var depthStencilState = this.RenderState.DepthStencilState;
            writer.Write(depthStencilState.DepthEnable);
            writer.Write(depthStencilState.DepthWriteMask);
            writer.Write((int)depthStencilState.DepthFunction);

            writer.Write(depthStencilState.StencilEnable);
            writer.Write(depthStencilState.StencilReadMask);
            writer.Write(depthStencilState.StencilWriteMask);

            // Front before back, matching the two ReadFace calls.
            var faceList = new[]
            {
                depthStencilState.FrontFace,
                depthStencilState.BackFace,
            };

            foreach (var face in faceList)
            {
                writer.Write((int)face.StencilFailOperation);
                writer.Write((int)face.StencilDepthFailOperation);
                writer.Write((int)face.StencilPassOperation);
                writer.Write((int)face.StencilFunction);
            }

            // The stencil reference comes last, after both faces, where Read expects it.
            writer.Write(this.RenderState.StencilReference);
        }
    }
}
