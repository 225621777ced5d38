/*
 * Converts a loaded ModelSource into a runtime Model in a fixed order: raw buffer parts are
 * wrapped as buffer content and each flagged buffer view is uploaded as a GPU buffer, then skins,
 * meshes, nodes and animation clips are built from the source descriptions. The steps share state
 * through the Model and through pointers written into the source's buffer views and accessors.
 * Buffer views get their start pointer during buffer conversion, and InitAccessor later points
 * accessors into those views, so buffers must be converted before any accessor or view data is
 * read. Skins are built before meshes and nodes, which look skins up by index, and meshes before
 * nodes and animations, which reach mesh containers by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.AssetSources.Nodes;
using Evergine.Common.Graphics;
using Evergine.Components.Graphics3D;
using Evergine.Framework.Animation;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Assets.Importers.GltfModel;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Asset converter for the model file extension; every GPU buffer the resulting model uses is
    /// created through the graphics context passed in.
    /// </summary>
    public class ModelSourceLoader : AssetSourceLoadableConverter<ModelSource, Model>
    {
        /// <summary>
        /// Used only through its Factory, to create GPU buffers for buffer views and for morph
        /// target data.
        /// </summary>
        private GraphicsContext graphicsContext;

        public override string ExportedExtension => EvergineAssetFileExtensions.ModelFileExtension;

        public ModelSourceLoader(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        /// <summary>
        /// Builds the Model with OwnMeshBuffers set and the source's material list, adding one
        /// entry named default with the default material ID when that list is empty, so the model
        /// always has at least one material before meshes refer to material indices.
        /// </summary>
        public override Model Convert(ModelSource source)
        {
            // Materials
            var model = new Model()
            {
                Id = source.Id,
                Source = source,
                OwnMeshBuffers = true,
            };

            model.Materials = source.ModelInfo.Materials;
            if (model.Materials.Count == 0)
            {
                model.Materials.Add(new ValueTuple<string, Guid>("default", DefaultResourcesIDs.DefaultMaterialID));
            }

            // bufferIndices maps each buffer view index to its slot in model.Buffers and is handed
            // to ConvertMeshes; this call also sets every view's StartPtr, which skins, meshes and
            // animations read later.
            this.ConvertBuffers(source, model, out int[] bufferIndices);
            this.ConvertSkins(source, model);
            this.ConvertMeshes(source, model, bufferIndices);
            this.ConvertNodes(source, model);
            this.ConvertAnimations(source, model);
            // Runs as the final step, after meshes and nodes have been attached to the model.
            model.RefreshBoundingBox();

            return model;
        }

        /// <summary>
        /// Works in two passes: the first wraps every raw buffer part as BufferContent in source
        /// order and indexes the parts by Id, the second gives each buffer view its start pointer
        /// and creates a GPU buffer only for views whose Flags are not None. Views with no flags
        /// get a pointer but no GPU buffer, so their entry in bufferIndices keeps the default 0 and
        /// does not name a buffer of their own.
        /// </summary>
        private void ConvertBuffers(ModelSource source, Model model, out int[] bufferIndices)
        {
            Dictionary<Guid, BufferPart> buffersPart = new Dictionary<Guid, BufferPart>();

            model.BufferData = new BufferContent[source.Buffers.Count];
            for (int i = 0; i < source.Buffers.Count; i++)
            {
                var bufferPart = source.Buffers[i];
                // Dictionary.Add throws on a duplicate key, so every buffer part needs a distinct
                // Id.
                buffersPart.Add(bufferPart.Id, bufferPart);
                model.BufferData[i] = new BufferContent(bufferPart.Id, bufferPart.DataPtr, (uint)bufferPart.BufferSize);
            }

            var bufferViewModels = source.ModelInfo.BufferViews;
            bufferIndices = new int[bufferViewModels.Count];
            // Only flagged views get a GPU buffer, so model.Buffers is sized to their count rather
            // than to all views. Example: views flagged [VertexBuffer, None, IndexBuffer] give two
            // GPU buffers, and bufferIndices becomes [0, 0, 1].
            int nonVirtualBufferViews = bufferViewModels.Where(b => b.Flags != BufferFlags.None).Count();

            model.Buffers = new Evergine.Common.Graphics.Buffer[nonVirtualBufferViews];
            int bufferIndex = 0;
            for (int i = 0; i < bufferViewModels.Count; i++)
            {
                var bufferViewModel = bufferViewModels[i];
                // Throws KeyNotFoundException when a view names a buffer Id that is not among the
                // source's buffers.
                var bufferPart = buffersPart[bufferViewModel.BufferId];

                // Pointer arithmetic on the part's data pointer: a view at offset 256 into a
                // buffer starting at address P begins at P + 256. The pointer is set for every
                // view, flagged or not, because accessors and mesh wrappers offset from it later.
                bufferViewModel.StartPtr = bufferPart.DataPtr + bufferViewModel.BufferOffset;

                if (bufferViewModel.Flags != BufferFlags.None)
                {
                    // The GPU buffer is sized to the view's byte length, gets ShaderResource on
                    // top of the view's own flags, has no CPU access, and is filled from the
                    // view's start pointer.
                    var bufferDescription = new BufferDescription(
                    size: (uint)bufferViewModel.BufferLength,
                    bufferFlags: BufferFlags.ShaderResource | bufferViewModel.Flags,
                    resourceUsage: ResourceUsage.Default,
                    cpuAccess: ResourceCpuAccess.None,
                    structureByteStride: 0);
                    model.Buffers[bufferIndex] = this.graphicsContext.Factory.CreateBuffer(bufferViewModel.StartPtr, ref bufferDescription);
                    // bufferIndex advances only for flagged views, so GPU buffer slots stay packed
                    // with no gaps.
                    bufferIndices[i] = bufferIndex;
                    bufferIndex++;
                }
            }
        }

        /// <summary>
        /// Leaves model.Skins untouched when the source has no skins. Otherwise each skin's name,
        /// root joint and node list are carried over, and when inverse bind poses exist their
        /// accessor is pointed into its buffer view and read as one Matrix4x4 per element.
        /// </summary>
        private void ConvertSkins(ModelSource source, Model model)
        {
            if (source.Skins == null)
            {
                return;
            }

            model.Skins = new SkinContent[source.Skins.Count];
            for (int i = 0; i < source.Skins.Count; i++)
            {
                var skinPart = source.Skins[i];

                var skinContent = new SkinContent()
                {
                    Name = skinPart.Name,
                    RootJoint = skinPart.RootJoint,
                    Nodes = skinPart.Nodes,
                };

                var inverseBindPoses = skinPart.InverseBindPoses;
                if (inverseBindPoses != null)
                {
                    // Sets the accessor's StartPtr from its buffer view before any matrix is read
                    // from it.
                    this.InitAccessor(source, model, inverseBindPoses);

                    int inverseBindPosesCount = inverseBindPoses.Count;
                    Matrix4x4[] matrices = new Matrix4x4[inverseBindPosesCount];
                    for (int j = 0; j < inverseBindPosesCount; j++)
                    {
                        matrices[j] = inverseBindPoses.GetMatrix4x4(j);
                    }

                    skinContent.InverseBindPoses = matrices;
                }

                model.Skins[i] = skinContent;
            }
        }

        /// <summary>
        /// Each converted clip is stored in model.Animations under the clip's own name.
        /// </summary>
        private void ConvertAnimations(ModelSource source, Model model)
        {
            if (source.Animations == null)
            {
                return;
            }

            for (int i = 0; i < source.Animations.Count; i++)
            {
                var asset = this.ConvertAnimation(source, model, source.Animations[i]);
                model.Animations[asset.Name] = asset;
            }
        }

        /// <summary>
        /// Starts the clip with the source duration and grows it to the longest channel, where a
        /// channel's Duration is the largest time in its sampler input. Example: a source duration
        /// of 2 and channels ending at 1.5 and 3 give a clip duration of 3. Keyframe events are
        /// then collected into a list sorted by time.
        /// </summary>
        private AnimationClip ConvertAnimation(ModelSource source, Model model, AnimationInfoPart animationPart)
        {
            var track = new AnimationClip();
            track.Name = animationPart.Name;
            track.Duration = animationPart.Duration;

            foreach (var channelModel in animationPart.Channels)
            {
                var channel = this.ConvertChannel(source, model, channelModel, animationPart.Samplers);
                if (channel != null)
                {
                    channel.Track = track;

                    // Set before the Max on the next line, so each curve gets the clip duration as
                    // it stood before this channel was counted, not one that already includes it.
                    channel.Curve.Duration = track.Duration;
                    track.Duration = Math.Max(track.Duration, channel.Duration);

                    track.AddChannel(channel);
                }
            }

            // SortedList.Add throws on a duplicate key, so two events with the same Time cannot
            // both be stored.
            track.Events = new SortedList<float, AnimationKeyframeEvent>();
            if (animationPart.Events != null)
            {
                for (int i = 0; i < animationPart.Events.Length; i++)
                {
                    var channelEvent = animationPart.Events[i];
                    track.Events.Add(channelEvent.Time, channelEvent);
                }
            }

            return track;
        }

        /// <summary>
        /// Points the sampler's input and output accessors into their buffer views, then builds one
        /// keyframe curve for the channel target: translation, rotation and scale drive
        /// LocalPosition, LocalOrientation and LocalScale of Transform3D, and weights drive
        /// MorphTargetWeights of SkinnedMeshRenderer. Keyframe i takes its time from input element
        /// i and its value from output element i, for animationSampler.Count keys.
        /// </summary>
        private AnimationChannel ConvertChannel(ModelSource source, Model model, AnimationChannelModel channelModel, AnimationSamplerModel[] animationSamplers)
        {
            // channelModel.Sampler is an index into this animation's own sampler array.
            var animationSampler = animationSamplers[channelModel.Sampler];

            // Input
            this.InitAccessor(source, model, animationSampler.Input);

            // Output
            this.InitAccessor(source, model, animationSampler.Output);

            var animationChannel = new AnimationChannel();
            animationChannel.NodeIndex = channelModel.NodeIndex;
            // The largest input time becomes the channel's duration, which ConvertAnimation uses
            // to extend the clip.
            animationChannel.Duration = animationSampler.Input.GetMaxFloat().Value;
            switch (channelModel.Target)
            {
                case AnimationChannelModel.AnimationChannelTargets.Translation:
                    {
                        var curveVector3 = new AnimationCurveVector3();
                        curveVector3.KeyCount = animationSampler.Count;
                        curveVector3.Keyframes = new AnimationKeyframe<Vector3>[animationSampler.Count];

                        for (int i = 0; i < animationSampler.Count; i++)
                        {
                            curveVector3.Keyframes[i].Time = animationSampler.Input!.GetFloat(i);
                            curveVector3.Keyframes[i].Value = animationSampler.Output!.GetVector3(i);
                        }

                        // Start and end times are the first and last key times, so the keys are
                        // taken in input order.
                        curveVector3.StartTime = curveVector3.Keyframes[0].Time;
                        curveVector3.EndTime = curveVector3.Keyframes[animationSampler.Count - 1].Time;

                        animationChannel.ComponentType = typeof(Transform3D);
                        animationChannel.PropertyName = nameof(Transform3D.LocalPosition);
                        animationChannel.Curve = curveVector3;
                        break;
                    }

                case AnimationChannelModel.AnimationChannelTargets.Rotation:
                    {
                        var curveQuaternion = new AnimationCurveQuaternion();
                        curveQuaternion.KeyCount = animationSampler.Count;
                        curveQuaternion.Keyframes = new AnimationKeyframe<Evergine.Mathematics.Quaternion>[animationSampler.Count];

                        for (int i = 0; i < animationSampler.Count; i++)
                        {
                            curveQuaternion.Keyframes[i].Time = animationSampler.Input!.GetFloat(i);
                            curveQuaternion.Keyframes[i].Value = animationSampler.Output!.GetQuaternion(i);
                        }

                        animationChannel.ComponentType = typeof(Transform3D);
                        animationChannel.PropertyName = nameof(Transform3D.LocalOrientation);
                        animationChannel.Curve = curveQuaternion;

                        curveQuaternion.StartTime = curveQuaternion.Keyframes[0].Time;
                        curveQuaternion.EndTime = curveQuaternion.Keyframes[animationSampler.Count - 1].Time;
                        break;
                    }

                case AnimationChannelModel.AnimationChannelTargets.Scale:
                    {
                        var curveVector3 = new AnimationCurveVector3();
                        curveVector3.KeyCount = animationSampler.Count;
                        curveVector3.Keyframes = new AnimationKeyframe<Vector3>[animationSampler.Count];

                        for (int i = 0; i < animationSampler.Count; i++)
                        {
                            curveVector3.Keyframes[i].Time = animationSampler.Input!.GetFloat(i);
                            curveVector3.Keyframes[i].Value = animationSampler.Output!.GetVector3(i);
                        }

                        curveVector3.StartTime = curveVector3.Keyframes[0].Time;
                        curveVector3.EndTime = curveVector3.Keyframes[animationSampler.Count - 1].Time;

                        animationChannel.ComponentType = typeof(Transform3D);
                        animationChannel.PropertyName = nameof(Transform3D.LocalScale);
                        animationChannel.Curve = curveVector3;
                        break;
                    }

                case AnimationChannelModel.AnimationChannelTargets.Weights:
                    {
                        // Output holds the weights of all keyframes one after another, so dividing
                        // by the input count gives the weights per key. Example: 3 keyframes and
                        // 12 output values give 4 morph weights per keyframe, and keyframe i reads
                        // its own group of 4 floats.
                        int weightsPerKeyframe = animationSampler.Output.Count / animationSampler.Input.Count;
                        var curveArray = new AnimationCurveFloatArray(weightsPerKeyframe);
                        curveArray.KeyCount = animationSampler.Count;
                        curveArray.Keyframes = new AnimationKeyframe<float[]>[animationSampler.Count];

                        for (int i = 0; i < animationSampler.Count; i++)
                        {
                            curveArray.Keyframes[i].Time = animationSampler.Input.GetFloat(i);
                            curveArray.Keyframes[i].Value = animationSampler.Output.GetFloatArray(i, weightsPerKeyframe);
                        }

                        curveArray.StartTime = curveArray.Keyframes[0].Time;
                        curveArray.EndTime = curveArray.Keyframes[animationSampler.Count - 1].Time;

                        animationChannel.ComponentType = typeof(SkinnedMeshRenderer);
                        animationChannel.PropertyName = nameof(SkinnedMeshRenderer.MorphTargetWeights);
                        animationChannel.Curve = curveArray;

                        // Node data comes from the source hierarchy, while mesh containers come
                        // from the model, which ConvertMeshes has filled because Convert runs it
                        // before animations.
                        var nodesList = source.NodeHierarchy.Nodes;
                        var meshContainers = model.MeshContainers;

                        // Takes the node's own morph target weights, falling back to the weights
                        // of the mesh the node refers to when the node has none.
                        float[] weights = nodesList?[animationChannel.NodeIndex].MorphTargetWeights;
                        if (nodesList != null && weights == null && meshContainers != null)
                        {
                            var meshIndex = nodesList[animationChannel.NodeIndex].Mesh;
                            weights = meshContainers[meshIndex].MorphTargetWeights;
                        }

                        break;
                    }
            }

            return animationChannel;
        }

        /// <summary>
        /// Points an accessor at its data: the buffer view's StartPtr plus the accessor's byte
        /// offset, e.g. a view at P and an offset of 64 give P + 64. Only meaningful after
        /// ConvertBuffers has set the view pointers; calling it again on the same accessor writes
        /// the same value.
        /// </summary>
        private void InitAccessor(ModelSource source, Model model, AccessorModel accessor)
        {
            // Get buffer view
            var bufferView = source.ModelInfo.BufferViews[accessor.BufferViewIndex];

            accessor.StartPtr = bufferView.StartPtr + accessor.ByteOffset;
        }

        /// <summary>
        /// Creates one MeshContainer per source mesh in source order, so node indices line up with
        /// model.MeshContainers, then turns each primitive into a Mesh and, when the mesh declares
        /// morph targets, collects one morph target list per primitive. Morph weights are cloned,
        /// so the container gets its own array rather than the source's.
        /// </summary>
        private void ConvertMeshes(ModelSource source, Model model, int[] bufferIndices)
        {
            model.MeshContainers = new MeshContainer[source.Meshes.Count];

            for (int i = 0; i < source.Meshes.Count; i++)
            {
                var meshPart = source.Meshes[i];
                var meshContainer = new MeshContainer()
                {
                    Name = meshPart.Name,
                    MorphTargetCount = meshPart.MorphTargetCount,
                    MorphTargetWeights = (float[])meshPart.MorphTargetWeights?.Clone(),
                    MorphTargets = meshPart.MorphTargetCount > 0 ? new List<List<MorphTargetContent>>() : null,
                };

                int skin = meshPart.Skin;
                // Negative or out-of-range skin indices leave the container without a skin;
                // model.Skins was filled by ConvertSkins, which runs earlier.
                if (skin >= 0 && skin < source.Skins.Count)
                {
                    meshContainer.Skin = model.Skins[skin];
                }

                model.MeshContainers[i] = meshContainer;

                // Mesh Primitives
                for (int j = 0; j < meshPart.MeshPrimitives.Count; j++)
                {
                    var primitive = meshPart.MeshPrimitives[j];
                    this.ConvertMeshPrimitive(source, model, primitive, bufferIndices, out Mesh mesh, out List<MorphTargetContent> morphTargets);
                    meshContainer.Meshes.Add(mesh);

                    // MorphTargets exists only when MorphTargetCount is above zero; a primitive
                    // without morph slots then adds a null entry, which keeps list positions
                    // aligned with Meshes.
                    if (meshContainer.MorphTargets != null)
                    {
                        meshContainer.MorphTargets.Add(morphTargets);
                    }
                }

                // Refresh mesh container bounding box
                meshContainer.RefreshBoundingBox();
            }
        }

        /// <summary>
        /// Wraps slices of the model's GPU buffers as an optional index buffer and one vertex
        /// buffer per vertex stream of the primitive, builds the Mesh, then uploads each morph
        /// target's per-semantic data as a new GPU vertex buffer. bufferIndices turns a buffer view
        /// index into a slot in model.Buffers, and each wrapper also receives the view's CPU
        /// pointer.
        /// </summary>
        private void ConvertMeshPrimitive(ModelSource source, Model model, MeshPrimitiveContent primitive, int[] bufferIndices, out Mesh mesh, out List<MorphTargetContent> morphTargets)
        {
            morphTargets = null;

            IndexBuffer indexBuffer = null;
            if (primitive.IndexBuffer != null)
            {
                var bufferViewIndexBuffer = source.ModelInfo.BufferViews[primitive.IndexBuffer.BufferViewIndex];
                var indexBufferPtr = bufferViewIndexBuffer.StartPtr;
                var indexBufferIndex = bufferIndices[primitive.IndexBuffer.BufferViewIndex];

                indexBuffer = new IndexBuffer(model.Buffers[indexBufferIndex], primitive.IndexBuffer.IndexFormat, (int)primitive.IndexBuffer.Offset, primitive.IndexBuffer.Size, true, indexBufferPtr);
            }

            var vertexBuffers = new VertexBuffer[primitive.VertexBuffers.Length];
            for (int i = 0; i < primitive.VertexBuffers.Length; i++)
            {
                VertexBufferContent vertexBufferContent = primitive.VertexBuffers[i];
                var bufferViewVertexBuffers = source.ModelInfo.BufferViews[vertexBufferContent.BufferViewIndex];
                var vertexBufferPtr = bufferViewVertexBuffers.StartPtr;
                var vertexBufferIndex = bufferIndices[vertexBufferContent.BufferViewIndex];

                var bufferContent = model.Buffers[vertexBufferIndex];
                vertexBuffers[i] = new VertexBuffer(
                    bufferContent,
                    vertexBufferContent.LayoutDescription,
                    (int)vertexBufferContent.VertexOffsetInBytes,
                    (int)(vertexBufferContent.VertexCount * vertexBufferContent.LayoutDescription.Stride),
                    vertexBufferPtr);
            }

            if (indexBuffer != null)
            {
                mesh = new Mesh(vertexBuffers.ToArray(), indexBuffer, primitive.Topology);
            }
            else
            {
                // Without indices the primitive count is derived from the topology and the first
                // vertex buffer's vertex count; First throws if the primitive has no vertex
                // streams.
                var vertexBuffer = vertexBuffers.First();
                var primitivesCount = primitive.Topology.ToPrimitiveCount(vertexBuffer.VertexCount);
                mesh = new Mesh(vertexBuffers.ToArray(), primitive.Topology, primitivesCount, 0);
            }

            mesh.MaterialIndex = primitive.MaterialIndex;

            // Each morph slot becomes a MorphTargetContent with one vertex buffer per semantic it
            // changes, laid out as a single element with that semantic and index and with the
            // accessor format mapped through ToElementFormat.
            if (primitive.MorphTargetSlots != null && primitive.MorphTargetSlots.Length > 0)
            {
                morphTargets = new List<MorphTargetContent>();
                foreach (var morphSlot in primitive.MorphTargetSlots)
                {
                    var morphTargetContent = new MorphTargetContent()
                    {
                        Name = morphSlot.Name,
                        VertexBuffers = new VertexBuffer[morphSlot.VertexElements.Count],
                    };

                    // Position in the slot's VertexBuffers array, advanced once per vertex
                    // element.
                    int vbVariationN = 0;
                    foreach (var vertexElement in morphSlot.VertexElements)
                    {
                        var accessor = vertexElement.Value;
                        var semanticContent = vertexElement.Key;

                        // The accessor must point into its buffer view before its StartPtr is used
                        // as the source of the new GPU buffer.
                        this.InitAccessor(source, model, accessor);

                        var layoutDescription = new LayoutDescription();
                        layoutDescription.Add(new ElementDescription
                        {
                            Semantic = semanticContent.Semantic,
                            SemanticIndex = semanticContent.SemanticIndex,
                            Format = ToElementFormat(accessor.Format),
                        });

                        var pointerLength = accessor.GetFormatByteSize();

                        // Buffer size is element byte size times element count: an accessor whose
                        // elements take 12 bytes with 500 entries gives 6000 bytes.
                        var bufferSize = pointerLength * accessor.Count;
                        var bufferDescription = new BufferDescription()
                        {
                            CpuAccess = ResourceCpuAccess.None,
                            Flags = BufferFlags.VertexBuffer,
                            Usage = ResourceUsage.Default,
                            SizeInBytes = (uint)bufferSize,
                            StructureByteStride = 0,
                        };

                        var vbVariationBuffer = this.graphicsContext.Factory.CreateBuffer(accessor.StartPtr, ref bufferDescription);
                        morphTargetContent.VertexBuffers[vbVariationN++] = new VertexBuffer(vbVariationBuffer, layoutDescription, 0, (int)bufferDescription.SizeInBytes, accessor.StartPtr);
                    }

                    morphTargets.Add(morphTargetContent);
                }
            }

            // When the source gives a box it is set on the mesh; ConvertMeshes then refreshes the
            // container's box after all primitives are added.
            if (primitive.BoundingBox.HasValue)
            {
                mesh.BoundingBox = primitive.BoundingBox.Value;
            }
        }

        /// <summary>
        /// Runs in passes because children are found by index into model.AllNodes: the first pass
        /// creates every NodeContent with its transform and skin, the second attaches meshes and
        /// children and sets each child's Parent, so a child index may point forward or backward in
        /// the list. Root nodes are passed through, and level-of-detail entries are copied with new
        /// node index arrays.
        /// </summary>
        private void ConvertNodes(ModelSource source, Model model)
        {
            model.RootNodes = source.NodeHierarchy.RootNodes;

            var nodesInfo = source.NodeHierarchy.Nodes;

            model.AllNodes = new NodeContent[nodesInfo.Count];
            for (int i = 0; i < nodesInfo.Count; i++)
            {
                var nodeInfo = nodesInfo[i];
                var nodeContent = new NodeContent()
                {
                    Name = nodeInfo.Name,
                    Translation = nodeInfo.Translation,
                    Scale = nodeInfo.Scale,
                    Orientation = nodeInfo.Orientation,
                };

                // Skin
                if (nodeInfo.Skin >= 0 && nodeInfo.Skin < model.Skins.Length)
                {
                    nodeContent.Skin = model.Skins[nodeInfo.Skin];
                }

                model.AllNodes[i] = nodeContent;
            }

            // Relate Nodes to MeshContent
            for (int i = 0; i < nodesInfo.Count; ++i)
            {
                var nodeContent = model.AllNodes[i];
                var nodeInfo = nodesInfo[i];

                // Mesh
                if (nodeInfo.Mesh >= 0 && nodeInfo.Mesh < model.MeshContainers.Length)
                {
                    nodeContent.Mesh = model.MeshContainers[nodeInfo.Mesh];
                }

                // Children
                if (nodeInfo.ChildIndices is not null)
                {
                    nodeContent.ChildIndices = nodeInfo.ChildIndices;
                    // A child index outside AllNodes throws IndexOutOfRangeException; a node
                    // listed as a child by two parents keeps the Parent set by whichever comes
                    // last.
                    nodeContent.Children = nodeInfo.ChildIndices.Select(n => model.AllNodes[n]).ToArray();

                    foreach (var child in nodeContent.Children)
                    {
                        child.Parent = nodeContent;
                    }
                }
            }

            // LOD
            var lod = source.NodeHierarchy.LOD;
            if (lod is not null)
            {
                model.LOD = new LODContent[lod.Length];
                for (int i = 0; i < lod.Length; i++)
                {
                    var sourceLOD = lod[i];
                    var rtLOD = new LODContent()
                    {
                        LOD = sourceLOD.LOD,
                        ScreenCoverage = sourceLOD.ScreenCoverage,
                    };

                    // A null node list stays null on the runtime entry; otherwise the indices are
                    // copied into a new array.
                    if (sourceLOD.Nodes is not null)
                    {
                        rtLOD.Nodes = new int[sourceLOD.Nodes.Length];
                        Array.Copy(sourceLOD.Nodes, rtLOD.Nodes, sourceLOD.Nodes.Length);
                    }

                    model.LOD[i] = rtLOD;
                }
            }
        }

        /// <summary>
        /// Maps each accessor format to the vertex element format with the same component type,
        /// count and normalization; any format not listed falls back to Float.
        /// </summary>
        private static ElementFormat ToElementFormat(AccessorFormat format)
        {
            switch (format)
            {
                    case AccessorFormat.Byte: return ElementFormat.Byte;
                    case AccessorFormat.Byte2: return ElementFormat.Byte2;
                    case AccessorFormat.Byte3: return ElementFormat.Byte3;
                    case AccessorFormat.Byte4: return ElementFormat.Byte4;

                    case AccessorFormat.ByteNormalized: return ElementFormat.ByteNormalized;
                    case AccessorFormat.ByteNormalized2: return ElementFormat.Byte2Normalized;
                    case AccessorFormat.ByteNormalized3: return ElementFormat.Byte3Normalized;
                    case AccessorFormat.ByteNormalized4: return ElementFormat.Byte4Normalized;

                    case AccessorFormat.UnsignedByteNormalized: return ElementFormat.UByteNormalized;
                    case AccessorFormat.UnsignedByteNormalized2: return ElementFormat.UByte2Normalized;
                    case AccessorFormat.UnsignedByteNormalized3: return ElementFormat.UByte3Normalized;
                    case AccessorFormat.UnsignedByteNormalized4: return ElementFormat.UByte4Normalized;

                    case AccessorFormat.UnsignedByte: return ElementFormat.UByte;
                    case AccessorFormat.UnsignedByte2: return ElementFormat.UByte2;
                    case AccessorFormat.UnsignedByte3: return ElementFormat.UByte3;
                    case AccessorFormat.UnsignedByte4: return ElementFormat.UByte4;

                    case AccessorFormat.Short: return ElementFormat.Short;
                    case AccessorFormat.Short2: return ElementFormat.Short2;
                    case AccessorFormat.Short3: return ElementFormat.Short3;
                    case AccessorFormat.Short4: return ElementFormat.Short4;

                    case AccessorFormat.ShortNormalized: return ElementFormat.ShortNormalized;
                    case AccessorFormat.ShortNormalized2: return ElementFormat.Short2Normalized;
                    case AccessorFormat.ShortNormalized3: return ElementFormat.Short3Normalized;
                    case AccessorFormat.ShortNormalized4: return ElementFormat.Short4Normalized;

                    case AccessorFormat.UnsignedShort: return ElementFormat.UShort;
                    case AccessorFormat.UnsignedShort2: return ElementFormat.UShort2;
                    case AccessorFormat.UnsignedShort3: return ElementFormat.UShort3;
                    case AccessorFormat.UnsignedShort4: return ElementFormat.UShort4;

                    case AccessorFormat.UnsignedShortNormalized: return ElementFormat.UShortNormalized;
                    case AccessorFormat.UnsignedShortNormalized2: return ElementFormat.UShort2Normalized;
                    case AccessorFormat.UnsignedShortNormalized3: return ElementFormat.UShort3Normalized;
                    case AccessorFormat.UnsignedShortNormalized4: return ElementFormat.UShort4Normalized;

                    case AccessorFormat.UnsignedInt: return ElementFormat.UInt;
                    case AccessorFormat.UnsignedInt2: return ElementFormat.UInt2;
                    case AccessorFormat.UnsignedInt3: return ElementFormat.UInt3;
                    case AccessorFormat.UnsignedInt4: return ElementFormat.UInt4;

                    case AccessorFormat.Float: return ElementFormat.Float;
                    case AccessorFormat.Float2: return ElementFormat.Float2;
                    case AccessorFormat.Float3: return ElementFormat.Float3;
                    case AccessorFormat.Float4: return ElementFormat.Float4;

                    default: return ElementFormat.Float;
                }
        }
    }
}
