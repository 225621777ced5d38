/*
 * Builds a PostProcessingGraph from its source asset. The graph is constructed from the stored
 * description, then each node gets a ComputeTask wrapping an effect loaded through the assets
 * service, and each input port writes its stored bytes into that task. Directive ports append
 * their UTF-8 text to the task's active directive names. Constant buffer ports copy raw bytes into
 * the slot's buffer. Texture and sampler ports hold a Guid that is loaded as an asset and bound to
 * the port's slot, while structured and unordered access buffers are left unbound here.
 */
using System;
using System.Linq;
using System.Text;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Analyzer;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// PostProcessing source loader.
    /// </summary>
    public class PostProcessingGraphSourceLoader : AssetSourceLoadableConverter<PostProcessingGraphSource, PostProcessingGraph>
    {
        /// <summary>
        /// Assets service used to load every effect, texture and sampler the graph references; it
        /// is set once in the constructor.
        /// </summary>
        private AssetsService assetService;

        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.PostProcessingGraphFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostProcessingGraphSourceLoader" /> class.
        /// </summary>
        /// <param name="assetsService">Asset service where load internal linked resources</param>
        public PostProcessingGraphSourceLoader(AssetsService assetsService)
        {
            this.assetService = assetsService;
        }

        /// <inheritdoc/>
        public override PostProcessingGraph Convert(PostProcessingGraphSource source)
        {
            // Load description of graph
            PostProcessingGraph postProcessingGraph = new PostProcessingGraph(source.PostProcessingGraphInfo.GraphDescription);
            // Copying the id ties the built graph to the asset id of its source.
            postProcessingGraph.Id = source.Id;

            // Load resource of nodes and configure data-
            foreach (var node in postProcessingGraph.Description.Nodes)
            {
                var effect = this.assetService.Load<Effect>(node.EffectID);
                // The task must exist before the inputs loop, because every branch below writes
                // into node.ComputeTask.
                node.ComputeTask = new ComputeTask(effect);
                foreach (var input in node.Inputs)
                {
                    switch (input.Type)
                    {
                        // Directive ports are matched by their type before anything else; every
                        // other port type falls through to the ResourceType switch in the default
                        // branch.
                        case PostProcessingNodePortDirectiveType directive:
                            {
                                var directiveSearch = node.ComputeTask.Effect.Directives.FirstOrDefault(g => g.Name == input.Name);
                                // A port whose bytes decode to an empty string is skipped, so it
                                // leaves the active directives unchanged.
                                var directiveValue = Encoding.UTF8.GetString(directive.ValueByteArray);
                                if (!string.IsNullOrEmpty(directiveValue))
                                {
                                    if (node.ComputeTask.ActiveDirectivesNames != null)
                                    {
                                        // The array is copied into a list, extended and copied
                                        // back. For example, existing ["A"] plus value "B" gives
                                        // ["A", "B"]; names are not checked, so a repeated value
                                        // appears twice.
                                        var list = node.ComputeTask.ActiveDirectivesNames.ToList();
                                        list.Add(directiveValue);
                                        node.ComputeTask.ActiveDirectivesNames = list.ToArray();
                                    }
                                    else
                                    {
                                        node.ComputeTask.ActiveDirectivesNames = [directiveValue];
                                    }
                                }
                            }

                            break;

                        default:
                            // The unsafe block is needed only for the fixed pointer in the
                            // constant buffer case.
                            unsafe
                            {
                                switch (input.Type.ResourceType)
                                {
                                    case GraphicsResourceInfo.ResourceTypes.StructuredBuffer:
                                        break;

                                    case GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer:
                                        break;

                                    case GraphicsResourceInfo.ResourceTypes.ConstantBuffer:
                                        // Pinning the byte array stops the garbage collector from
                                        // moving it while SetBufferData copies ValueSize bytes
                                        // into the slot's buffer at Offset.
                                        fixed (void* valuePtr = input.Type.ValueByteArray)
                                        {
                                            node.ComputeTask.CBuffers[input.Type.Slot].SetBufferData(valuePtr, input.Type.ValueSize, input.Type.Offset);
                                        }

                                        break;

                                    case GraphicsResourceInfo.ResourceTypes.Texture:
                                        {
                                            // The stored bytes are read as a Guid, and new
                                            // Guid(byte[]) throws unless there are exactly 16 of
                                            // them. Guid.Empty means no texture, so the slot is
                                            // left untouched.
                                            Guid texID = new Guid(input.Type.ValueByteArray);
                                            if (texID != Guid.Empty)
                                            {
                                                var texture = this.assetService.Load<Texture>(texID);
                                                node.ComputeTask.SetTexture(texture, input.Type.Slot);
                                            }
                                        }

                                        break;

                                    case GraphicsResourceInfo.ResourceTypes.Sampler:
                                        // The same rule as textures applies: 16 bytes form the id,
                                        // and an empty id leaves the sampler slot unset.
                                        Guid samplerID = new Guid(input.Type.ValueByteArray);
                                        if (samplerID != Guid.Empty)
                                        {
                                            var sampler = this.assetService.Load<SamplerState>(samplerID);
                                            node.ComputeTask.SetSampler(sampler, input.Type.Slot);
                                        }

                                        break;

                                    default:
                                        break;
                                }
                            }
                            break;
                    }
                }
            }

            return postProcessingGraph;
        }
    }
}
