/*
 * Turns a ModelMetaFile's source into an ordered list of asset parts: model info, node hierarchy,
 * buffers, and then skins and meshes. When tangent space is requested, it first adds a tangent
 * buffer for each primitive that gets one and replaces those primitives in new mesh parts. The
 * buffer and view indexes for the new data continue from the source's counts. Animation parts come
 * last, receiving events from the metafile's clips with matching names. The class also holds
 * pointer-based readers for vertex and index data, plus helpers that build sub-clips and make clip
 * names filename-safe and unique.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Framework.Assets.Importers;
using Evergine.Mathematics;
using static Evergine.Framework.Assets.ModelSource;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Model profile exporter
    /// </summary>
    public partial class ModelExporter : AssetExporter<ModelMetaFile, ModelProfile>
    {
        /// <summary>
        /// Size in bytes of four 4-byte floats.
        /// </summary>
        private const int Vector4Size = 16;
        /// <summary>
        /// Filled once in the static constructor; MakeSafeName replaces each of these characters.
        /// </summary>
        private static readonly List<char> invalidNameCharacters;

        public override string Extension { get; } = EvergineAssetFileExtensions.ModelFileExtension;

        /// <summary>
        /// Part order matters: tangent buffers are added right after the source buffers, matching
        /// the buffer index counter that GenerateTangentSpace starts at source.Buffers.Count.
        /// </summary>
        protected override async Task<List<AssetPart>> GenerateAssetParts(ModelMetaFile asset, ModelProfile profile, ExportContext exportContext)
        {
            var source = asset.Source;
            List<AssetPart> assetParts = new List<AssetPart>();

            await Task.Run(() =>
            {
                //// ModelInfoPart
                var modelInfo = new ModelInfoPart()
                {
                    Id = source.ModelInfo.Id,
                    AnimationTracks = new List<Exporter.Assets.Model.Animations.AnimationClipModel>(source.ModelInfo.AnimationTracks),
                    BufferViews = new List<Framework.Assets.GltfModel.BufferViewModel>(source.ModelInfo.BufferViews),
                    Materials = new List<(string Name, Guid Id)>(source.ModelInfo.Materials),
                    Nodes = new List<string>(source.ModelInfo.Nodes)
                };

                // The lists are new copies, so later changes to modelInfo's lists leave
                // source.ModelInfo's lists as they were.
                assetParts.Add(modelInfo);

                //// NodeHierarchy
                assetParts.Add(source.NodeHierarchy);

                //// Buffers
                assetParts.AddRange(source.Buffers);

                //// Tangent Space
                if (asset.GenerateTangentSpace)
                {
                    // Produces new mesh parts; source.Meshes itself is not modified, and only the
                    // tangent meshes are exported on this path.
                    this.GenerateTangentSpace(source, modelInfo, out var tangentBuffers, out var tangentMeshes);

                    assetParts.AddRange(tangentBuffers);

                    //// Skins
                    assetParts.AddRange(source.Skins);

                    ////Meshes
                    assetParts.AddRange(tangentMeshes);
                }
                else
                {
                    //// Skins
                    assetParts.AddRange(source.Skins);

                    //// Meshes
                    assetParts.AddRange(source.Meshes);
                }

                //// Animations
                assetParts.AddRange(this.ImportClips(source.Animations, asset));
            });

            return assetParts;
        }

        /// <summary>
        /// Primitives for which GeneratePrimitiveTangentSpace returns false are kept as the
        /// original object. Mesh-level fields are copied onto a new MeshPart, so each output mesh
        /// matches one source mesh.
        /// </summary>
        private void GenerateTangentSpace(ModelSource source, ModelInfoPart modelInfo, out List<BufferPart> tangentBuffers, out List<MeshPart> tangentMeshes)
        {
            tangentBuffers = new List<BufferPart>();
            tangentMeshes = new List<MeshPart>();
            // Both counters start at the existing counts and are passed by ref, so every primitive
            // across all meshes shares and advances the same running positions.
            var modelViewStartIndex = source.ModelInfo.BufferViews.Count;
            var bufferStartIndex = source.Buffers.Count;
            foreach (var sampleMesh in source.Meshes)
            {
                var tangentSampleMesh = new MeshPart
                {
                    BoundingBox = sampleMesh.BoundingBox,
                    Id = sampleMesh.Id,
                    MorphTargetCount = sampleMesh.MorphTargetCount,
                    MorphTargetWeights = sampleMesh.MorphTargetWeights,
                    Name = sampleMesh.Name,
                    Skin = sampleMesh.Skin,
                    MeshPrimitives = new List<MeshPrimitiveContent>()
                };

                foreach (var sampleMeshPrimitive in sampleMesh.MeshPrimitives)
                {
                    // On success, both the new buffer and the replacement primitive are collected;
                    // the buffer list order follows primitive order.
                    if (this.GeneratePrimitiveTangentSpace(sampleMeshPrimitive, source, modelInfo, ref modelViewStartIndex, ref bufferStartIndex, out var tangentBuffer, out var tangentMeshPrimitive))
                    {
                        tangentBuffers.Add(tangentBuffer);
                        tangentSampleMesh.MeshPrimitives.Add(tangentMeshPrimitive);
                    }
                    else
                    {
                        tangentSampleMesh.MeshPrimitives.Add(sampleMeshPrimitive);
                    }
                }

                tangentMeshes.Add(tangentSampleMesh);
            }
        }

        /// <summary>
        /// Takes the same parameters as the other index readers but ignores pointer and stride,
        /// returning the position itself as the index: index 7 gives 7.
        /// </summary>
        private uint ReadNoIndex(long startPointer, int stride, int index)
        {
            return (uint)index;
        }

        private unsafe uint ReadUInt16(long startPointer, int stride, int index)
        {
            // Reads at startPointer + index * stride; with stride 2 and index 5, the ushort at
            // byte offset 10 is returned, widened to uint.
            return *(ushort*)(startPointer + (index * stride));
        }

        private unsafe uint ReadUInt32(long startPointer, int stride, int index)
        {
            return *(uint*)(startPointer + (index * stride));
        }

        private unsafe Vector3 ReadVector3(long startPointer, uint stride, uint index)
        {
            // No bounds check is made; with stride 12 and index 3, the Vector3 starting at byte
            // offset 36 is read.
            return *(Vector3*)(startPointer + (index * stride));
        }

        private unsafe Vector2 ReadVector2(long startPointer, uint stride, uint index)
        {
            return *(Vector2*)(startPointer + (index * stride));
        }

        static ModelExporter()
        {
            // Adds '.', '[' and ']' to the file-name-invalid characters; for example,
            // "Walk.Cycle[1]" becomes "Walk_Cycle_1_".
            invalidNameCharacters = Path.GetInvalidFileNameChars().ToList();

            // Append invalid characters not including path ones.
            invalidNameCharacters.Add('.');
            invalidNameCharacters.Add('[');
            invalidNameCharacters.Add(']');
        }

        /// <summary>
        /// Updates the given parts in place and returns the same list. A part gets events only when
        /// Clips is non-null and holds a clip with exactly the same name; List.Find takes the first
        /// such clip.
        /// </summary>
        private List<AnimationInfoPart> ImportClips(
            List<AnimationInfoPart> parts,
            ModelMetaFile modelMetafile)
        {
            foreach (var part in parts)
            {
                if (modelMetafile.Clips != null)
                {
                    var clipMetaData = modelMetafile.Clips.Find((c) => c.Name == part.Name);
                    if (clipMetaData != null)
                    {
                        part.Events = clipMetaData.Events.ToArray();
                    }
                }
            }

            return parts;
        }

        /// <summary>
        /// A null collection counts as 0, so callers need no separate null check.
        /// </summary>
        private int GetSize<T>(IEnumerable<T> collection)
        {
            var result = 0;
            if (collection != null)
            {
                result = collection.Count();
            }

            return result;
        }

        /// <summary>
        /// An empty name becomes "_Clip_" plus its position, and other names are sanitized; only
        /// after that are duplicates made unique, so names that collide after sanitizing are also
        /// caught.
        /// </summary>
        private void ValidateClips(List<AnimationInfoPart> clips)
        {
            if (this.GetSize(clips) == 0)
            {
                return;
            }

            for (int i = 0; i < clips.Count; i++)
            {
                AnimationInfoPart clip = clips[i];
                if (string.IsNullOrEmpty(clip.Name))
                {
                    clip.Name = $"_Clip_{i}";
                }
                else
                {
                    clip.Name = this.MakeSafeName(clip.Name, '_');
                }
            }

            // Valid clip names are unique.
            string[] originalNames = clips.Select(m => m.Name).ToArray();
            string[] safeClipNames = this.SafeName(originalNames);
            for (int i = 0; i < clips.Count; i++)
            {
                clips[i].Name = safeClipNames[i];
            }
        }

        /// <summary>
        /// A name's first occurrence stays unchanged and later ones get a counter suffix; with the
        /// default format, ["Run","Run","Walk","Run"] becomes ["Run","Run_001","Walk","Run_002"].
        /// </summary>
        private string[] SafeName(string[] names, string format = "{0}_{1:000}")
        {
            Dictionary<string, int> nameCounts = new Dictionary<string, int>();
            string[] safeNames = new string[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                string inputName = names[i];
                if (nameCounts.TryGetValue(inputName, out int count))
                {
                    safeNames[i] = string.Format(format, inputName, count);
                }
                else
                {
                    safeNames[i] = inputName;
                }

                // When TryGetValue fails, count is 0, so a first-seen name is stored with 1.
                nameCounts[inputName] = count + 1;
            }

            return safeNames;
        }

        /// <summary>
        /// Replaces characters one invalid character at a time across the whole string; an empty
        /// string is returned unchanged.
        /// </summary>
        private string MakeSafeName(string name, char replaceChar)
        {
            foreach (char invalidChar in invalidNameCharacters)
            {
                name = name.Replace(invalidChar, replaceChar);
            }

            return name;
        }

        /// <summary>
        /// Returns null when no source animation has the name given in SourceTrack. Otherwise the
        /// sub-animation spans StartTime to EndTime and takes the clip's events, type and in-place
        /// mode.
        /// </summary>
        private AnimationInfoPart ImportClip(
            Exporter.Assets.Model.Animations.AnimationClipModel clipModel,
            ModelMetaFile model)
        {
            var source = model.Source;
            AnimationInfoPart animationPart = null;
            AnimationInfoPart sourcePart = source.Animations.FirstOrDefault((t) => t.Name == clipModel.SourceTrack);
            if (sourcePart != null)
            {
                animationPart = sourcePart.GetSubAnimation(clipModel.Name, clipModel.StartTime, clipModel.EndTime);

                // The events are copied element by element into a new array sized to the clip's
                // event count, so the sub-animation's previous Events value is replaced.
                animationPart.Events = new Framework.Animation.AnimationKeyframeEvent[clipModel.Events.Count];
                for (int i = 0; i < clipModel.Events.Count; i++)
                {
                    animationPart.Events[i] = clipModel.Events[i];
                }

                animationPart.Type = clipModel.Type;
                animationPart.InPlaceMode = clipModel.InPlaceMode;
            }

            return animationPart;
        }
    }
}
