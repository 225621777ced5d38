/*
 * Builds, caches and hands out the compute batches of visible post-processing graphs, one render
 * unit per graph and view. EmitBatch looks up a cached entry by graph info and draw context id,
 * and rebuilds it when the graph or the view's high-resolution intermediate frame buffer object
 * differs. Build orders the nodes depth-first from the end node and creates a texture for each
 * unordered access output. It also records which output the end node reads. Reset clears the
 * per-frame counters and flags that EmitBatch fills; Destroy frees every texture the cache
 * created.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Turns each visible post-processing graph into a batch of compute nodes in run order: the
    /// render node hands on the view's intermediate color and depth textures, each node's unordered
    /// access outputs get their own textures, and the texture read by the screen node is kept as the
    /// batch output. Built batches are cached per graph and view until the view size changes.
    /// </summary>
    public class PostProcessingGraphProcessor : MeshProcessor
    {
        /// <summary>
        /// TAA is matched exactly; the super resolution name is matched as a case-insensitive
        /// substring.
        /// </summary>
        private const string TAANodeName = "TAA";
        private const string SuperResolutionNodeName = "SuperResolution";

        /// <summary>
        /// Keyed by render object and draw context id, so each view gets its own textures sized to
        /// its own frame buffer.
        /// </summary>
        private readonly Dictionary<(PostProcessingGraphInfo, int), CacheEntry> cache = new Dictionary<(PostProcessingGraphInfo, int), CacheEntry>();
        private PostProcessingGraphRenderUnit[] renderUnits = new PostProcessingGraphRenderUnit[4];
        private int batchCount;

        /// <summary>
        /// The batches emitted this frame.
        /// </summary>
        public PostProcessingGraphBatch[] Batches = new PostProcessingGraphBatch[4];

        /// <summary>
        /// Gets a value indicating whether a graph emitted this frame has a TAA node.
        /// </summary>
        public bool AnyTAANode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a graph emitted this frame has a super resolution node.
        /// </summary>
        public bool AnySuperResolutionNode { get; private set; }

        /// <inheritdoc/>
        public override float Priority => 0;

        /// <inheritdoc/>
        public override void Reset()
        {
            // Only the counter is reset; old slots in Batches and renderUnits are reused by later
            // emits.
            this.batchCount = 0;
            this.AnyTAANode = false;
            this.AnySuperResolutionNode = false;
        }

        /// <inheritdoc/>
        public override bool CouldRenderObject(RenderObjectInfo renderObjectInfo) => renderObjectInfo is PostProcessingGraphInfo;

        /// <inheritdoc/>
        public override bool CouldBatch(RenderObjectInfo renderObjectInfo1, RenderObjectInfo renderObjectInfo2) => false;

        /// <inheritdoc/>
        public override RenderUnit EmitBatch(int startIndex, int elementCount, DrawContext drawContext, RenderObjectInfoAccessor renderObjectInfoAccessor)
        {
            var info = renderObjectInfoAccessor(startIndex) as PostProcessingGraphInfo;
            FrameBuffer source = drawContext.HighResolutionIntermediateFrameBuffer;
            // Without a graph description, an intermediate frame buffer or a color target there is
            // nothing to read from, so no unit is emitted.
            if (info?.Graph?.Description == null || source == null || source.ColorTargets.Length == 0)
            {
                return null;
            }

            var key = (info, drawContext.ID);
            if (!this.cache.TryGetValue(key, out CacheEntry entry) || entry.Graph != info.Graph || entry.Source != source)
            {
                // Entry is null when the key was missing; otherwise the stale entry's textures are
                // freed before the rebuild replaces it.
                entry?.Dispose();
                entry = this.Build(info.Graph, source);
                this.cache[key] = entry;
            }

            // Both arrays are indexed by batchCount, so they are grown together.
            ArrayHelpers.EnsureCapacityPo2(ref this.Batches, this.batchCount + 1);
            ArrayHelpers.EnsureCapacityPo2(ref this.renderUnits, this.batchCount + 1);

            this.Batches[this.batchCount] = entry.Batch;
            this.AnyTAANode |= entry.HasTAA;
            this.AnySuperResolutionNode |= entry.HasSuperResolution;

            // Units persist across frames and are built with this processor and their batch index.
            var unit = this.renderUnits[this.batchCount] ??= new PostProcessingGraphRenderUnit(this, this.batchCount);
            this.batchCount++;
            return unit;
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            foreach (var entry in this.cache.Values)
            {
                entry.Dispose();
            }

            this.cache.Clear();
        }

        /// <summary>
        /// Textures produced by each port are tracked by port id in outputs, so later nodes find
        /// what they read by looking up the id of the port they are connected to.
        /// </summary>
        private CacheEntry Build(PostProcessingGraph graph, FrameBuffer source)
        {
            var description = graph.Description;
            var entry = new CacheEntry() { Graph = graph, Source = source };
            var outputs = new Dictionary<Guid, Texture>();

            // The render node hands on the view's targets.
            foreach (var port in description.StartNode.Outputs)
            {
                // A start port named DepthTexture gets the depth target (skipped when there is
                // none); every other start port gets the first color target.
                Texture texture = port.Name == "DepthTexture" ? source.DepthStencilTarget?.Texture : source.ColorTargets[0].Texture;
                if (texture != null)
                {
                    outputs[port.Id] = texture;
                }
            }

            var order = new List<PostProcessingNode>();
            var visited = new HashSet<Guid>();
            // Post-order visit: each node lands after every node that feeds its inputs. Nodes the
            // end node does not depend on are never added.
            this.Visit(description, description.EndNode, order, visited);

            var items = new List<PostProcessingGraphBatchItem>();
            foreach (var node in order)
            {
                // Start and end nodes only stand for the view's targets and the result, so they
                // get no compute item.
                if (node == description.StartNode || node == description.EndNode)
                {
                    continue;
                }

                var item = new PostProcessingGraphBatchItem() { Name = node.Name, ComputeTask = node.ComputeTask };
                // Dispatch size falls back to the view size when the node has no outputs.
                uint width = source.Width;
                uint height = source.Height;

                foreach (var input in node.Inputs)
                {
                    if (input.Type is PostProcessingNodePortLoadableType<Texture> textureType)
                    {
                        // A connected upstream texture wins over the texture loaded into the port
                        // itself.
                        Texture texture = this.GetInputTexture(input, outputs) ?? textureType.Value;
                        if (texture != null)
                        {
                            item.InputTextureViews.Add((textureType.Slot, texture.DefaultView));
                        }
                    }
                }

                bool firstOutput = true;
                foreach (var output in node.Outputs)
                {
                    Texture reference = null;
                    // An output that names an input takes that input's texture size as its base
                    // size.
                    if (!string.IsNullOrEmpty(output.ReferencedInput))
                    {
                        var referenced = node.GetInputPortByName(output.ReferencedInput);
                        reference = referenced != null ? this.GetInputTexture(referenced, outputs) : null;
                    }

                    uint outWidth = reference?.Description.Width ?? source.Width;
                    uint outHeight = reference?.Description.Height ?? source.Height;
                    // A fixed size overrides scaling. With a 1920x1080 base and scale 0.5 the
                    // texture is 960x540. Max keeps tiny scales at least 1 pixel, for example 1920
                    // * 0.0001 gives 0, which becomes 1.
                    if (output.FixedSize.X > 0 && output.FixedSize.Y > 0)
                    {
                        outWidth = (uint)output.FixedSize.X;
                        outHeight = (uint)output.FixedSize.Y;
                    }
                    else if (output.ScaleFactor > 0)
                    {
                        outWidth = Math.Max(1, (uint)(outWidth * output.ScaleFactor));
                        outHeight = Math.Max(1, (uint)(outHeight * output.ScaleFactor));
                    }

                    // Unknown format falls back to the view's color format.
                    var format = output.pixelFormat != PixelFormat.Unknown ? output.pixelFormat : source.ColorTargets[0].Texture.Description.Format;
                    var textureDescription = new TextureDescription()
                    {
                        Type = TextureType.Texture2D,
                        Format = format,
                        Width = outWidth,
                        Height = outHeight,
                        Depth = 1,
                        ArraySize = 1,
                        MipLevels = 1,
                        Flags = TextureFlags.ShaderResource | TextureFlags.UnorderedAccess,
                        Usage = ResourceUsage.Default,
                        SampleCount = TextureSampleCount.None,
                    };
                    Texture texture = source.ColorTargets[0].Texture.Context.Factory.CreateTexture(ref textureDescription, $"{node.Name}_{output.Name}");
                    // Only textures made here are owned; the view's own targets are never freed by
                    // the entry.
                    entry.OwnedTextures.Add(texture);
                    outputs[output.Id] = texture;
                    item.OutputTextures.Add((output.Type.Slot, texture));

                    // The first output's size drives the dispatch.
                    if (firstOutput)
                    {
                        width = outWidth;
                        height = outHeight;
                        firstOutput = false;
                    }
                }

                // Round-up division: 1920 with divisor 8 gives 240 groups, and 1921 gives 241. A
                // divisor of zero or less leaves the size as is. Z is 1 for any divisor.
                item.ThreadGroupX = DivideUp(width, node.ThreadGroupDivisorX);
                item.ThreadGroupY = DivideUp(height, node.ThreadGroupDivisorY);
                item.ThreadGroupZ = DivideUp(1, node.ThreadGroupDivisorZ);

                entry.HasTAA |= node.Name == TAANodeName;
                entry.HasSuperResolution |= node.Name != null && node.Name.IndexOf(SuperResolutionNodeName, StringComparison.OrdinalIgnoreCase) >= 0;
                items.Add(item);
            }

            // The batch output is whatever feeds the end node's first input; it is null when that
            // input is missing or unconnected.
            var endInput = description.EndNode.Inputs.Count > 0 ? description.EndNode.Inputs[0] : null;
            entry.Batch = new PostProcessingGraphBatch()
            {
                items = items.ToArray(),
                lastOutputTexture = endInput != null ? this.GetInputTexture(endInput, outputs) : null,
            };

            return entry;
        }

        private void Visit(PostProcessingGraphDescription description, PostProcessingNode node, List<PostProcessingNode> order, HashSet<Guid> visited)
        {
            // Marking a node before visiting its inputs stops repeats and ends recursion on
            // cycles.
            if (node == null || !visited.Add(node.Id))
            {
                return;
            }

            foreach (var input in node.Inputs)
            {
                this.Visit(description, input.ConnectedWith?.Node, order, visited);
            }

            order.Add(node);
        }

        private Texture GetInputTexture(PostProcessingInputNodePort input, Dictionary<Guid, Texture> outputs)
        {
            // Returns null for unconnected inputs and for ports that produced no texture, such as
            // a missing depth target.
            var port = input.ConnectedWith?.Port;
            return port != null && outputs.TryGetValue(port.Id, out Texture texture) ? texture : null;
        }

        /// <summary>
        /// Operands widen to long, so value plus divisor cannot overflow before the division.
        /// </summary>
        private static uint DivideUp(uint value, int divisor) => divisor > 0 ? (uint)((value + divisor - 1) / divisor) : value;

        /// <summary>
        /// One built graph for one view, holding the textures it must free.
        /// </summary>
        private class CacheEntry : IDisposable
        {
            public PostProcessingGraph Graph;
            public FrameBuffer Source;
            public PostProcessingGraphBatch Batch;
            public bool HasTAA;
            public bool HasSuperResolution;
            public List<Texture> OwnedTextures = new List<Texture>();

            public void Dispose()
            {
                foreach (var texture in this.OwnedTextures)
                {
                    texture.Dispose();
                }

                // Clearing makes a second Dispose free nothing.
                this.OwnedTextures.Clear();
            }
        }
    }
}
