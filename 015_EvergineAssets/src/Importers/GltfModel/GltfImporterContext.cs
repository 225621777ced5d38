/*
 * Converts a glTF or GLB file into Evergine model parts and writes its materials, samplers and
 * textures as separate asset files. ProcessResource parses the document and fills only the light
 * model info: node paths and hierarchy, material names with empty ids, LOD groups, and animation
 * clip names with end times. EmbeddedAssets extracts images, then samplers, then texture pairs,
 * then materials into a sibling "_Embedded" folder, and patches the material ids in the model
 * info. ProcessData parses again if needed and builds buffers, buffer views, skins, meshes and
 * animation tracks, then copies each binary buffer into unmanaged memory. The parsed document,
 * node array, buffer views and texture tables sit in fields shared by these stages, so later steps
 * rely on earlier ones having filled them, and a stream copied at construction is released in
 * Destroy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Evergine.Assets.Exporters;
using Evergine.Assets.GltfModel;
using Evergine.AssetSources.Nodes;
using Evergine.Common.Extensions;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Common.Serialization;
using Evergine.Exporter.Assets.Model.Animations;
using Evergine.Framework;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources.Nodes;
using Evergine.Framework.Assets.GltfModel;
using Evergine.Framework.Assets.Importers.GltfModel;
using Evergine.Mathematics;
using glTFLoader;
using glTFLoader.Schema;

namespace Evergine.Assets.Importers.GltfModel
{
    /// <summary>
    /// Runtime context that converts a GLTF file in a internal structure able to convert in a Model.
    /// </summary>
    /// <seealso cref="Evergine.Framework.DisposableObject" />
    public partial class GltfImporterContext : DisposableObject
    {
        /// <summary>
        /// Name of the glTF level-of-detail extension. The LOD groups built in this class come from
        /// the node-name suffix convention in ImportLOD_NameConvention.
        /// </summary>
        private const string MSFT_lod_extensionName = "MSFT_lod";

        /// <summary>
        /// Format for morph targets whose accessors carry no name. The placeholder takes the
        /// running morphTargetCount, so the third unnamed target imported during one ProcessData
        /// call becomes "MorphTarget2".
        /// </summary>
        private const string DefaultMorphTargetName = "MorphTarget{0}";

        // Framerate to denominator table
        public static float[] Framerates = new float[]
        {
            30,     // frame/s
            60,     // frame/s
            24,     // frame/s
            29.97f,  // frame/s
            59.94f,  // frame/s
            48,      // frame/s
            50,      // frame/s
            120,     // frame/s
            100,     // frame/s
            96,      // frame/s
            72       // frame/s
        };

        /// <summary>
        /// Matches a trailing "_LOD" or "_lod" suffix followed by digits, such as "Wheel_LOD2".
        /// Mixed case such as "_Lod2", or a suffix that is not at the end of the name, does not
        /// match.
        /// </summary>
        private static Regex lodNameRegex = new Regex(@"_(LOD|lod)\d+$");
        /// <summary>
        /// Pulls the digit run out of a suffix already matched by lodNameRegex, so "_LOD12" yields
        /// "12".
        /// </summary>
        private static Regex lodLevelRegex = new Regex(@"\d+");
        /// <summary>
        /// Characters that MakeSafeName replaces in node and mesh names. It is built once by the
        /// static constructor and shared by every instance.
        /// </summary>
        private static List<char> invalidNameCharacters;

        /// <summary>
        /// Runs once before first use. It starts from the platform's invalid file-name set, which
        /// differs between operating systems, so the cleaned names can differ by platform.
        /// </summary>
        static GltfImporterContext()
        {
            invalidNameCharacters = Path.GetInvalidFileNameChars().ToList();
            // Dots and square brackets are replaced too, in addition to the platform's set, so
            // "Arm.L" becomes "Arm_L".
            invalidNameCharacters.Add('.');
            invalidNameCharacters.Add('[');
            invalidNameCharacters.Add(']');
        }

        /// <summary>
        /// Relative paths (for example "Textures/car_3.png") of images that ImportImage extracted.
        /// An entry is added only after the extraction step finished without an exception.
        /// </summary>
        private List<string> embeddedResources = new List<string>();
        /// <summary>
        /// Model being filled. Each public entry point reassigns it, so all import helpers write
        /// into whichever resource was passed last.
        /// </summary>
        private ModelSource modelSource;

        /// <summary>
        /// Parsed glTF document. ProcessResource loads it, and ProcessData or EmbeddedAssets load
        /// it again only while it is still null.
        /// </summary>
        private Gltf gltf;
        /// <summary>
        /// Source path. It is used for error messages, for resolving external buffers and images,
        /// and for the GLB check.
        /// </summary>
        private string gltfPath;
        /// <summary>
        /// Path that decides where the "_Embedded" folder goes. It falls back to the source path
        /// when the constructor receives null.
        /// </summary>
        private string gltfTargetPath;
        /// <summary>
        /// Stream that holds the whole file. It is always seekable, because the constructor copies
        /// non-seekable input into memory.
        /// </summary>
        private Stream gltfStream;
        /// <summary>
        /// True only when the constructor made its own MemoryStream copy. Destroy disposes the
        /// stream only in that case, and a caller's seekable stream is left to the caller.
        /// </summary>
        private bool streamOwner;
        /// <summary>
        /// Set from the path's extension, not from the file contents. It chooses how SetBufferData
        /// reads binary data.
        /// </summary>
        private bool isGLB;

        /// <summary>
        /// Sampler asset ids by glTF sampler index. A slot is Guid.Empty when the sampler file
        /// already existed or could not be written.
        /// </summary>
        private Guid[] samplers;

        #region Binary Buffer
        /// <summary>
        /// One part per glTF buffer. ImportBuffers fills only the sizes, and SetBufferData adds the
        /// data pointers later.
        /// </summary>
        private List<BufferPart> bufferParts;
        #endregion

        #region BufferViews
        /// <summary>
        /// Buffer views by glTF index. Mesh import ORs vertex and index flags into these shared
        /// objects, so one view can end up with both flags.
        /// </summary>
        private BufferViewModel[] bufferViews;
        #endregion

        #region Nodes
        /// <summary>
        /// Indices of the top-level nodes. When the document names a scene, this is that scene's
        /// own array object, so changes made here also reach the parsed glTF.
        /// </summary>
        private int[] rootNodes;
        /// <summary>
        /// Counter for default morph target names. ProcessData resets it to zero before meshes are
        /// imported.
        /// </summary>
        private int morphTargetCount;
        /// <summary>
        /// Node infos in glTF node order. ImportNode creates them, ComputeWorldTransform links
        /// parents, and ValidateNodes renames them.
        /// </summary>
        private NodeInfo[] nodes;
        /// <summary>
        /// LOD groups indexed by level. The array stays null when no name-based LOD group is found
        /// and grows as higher levels appear.
        /// </summary>
        private LODContent[] lod;
        /// <summary>
        /// World matrix per node. A null slot marks a node not yet visited by
        /// ComputeWorldTransform.
        /// </summary>
        private Matrix4x4?[] nodeWorldTransforms;
        #endregion

        #region Textures
        /// <summary>
        /// Texture asset ids by glTF image index. ImportMaterial reads textures only when this is
        /// non-null, which means ImportTextures has run.
        /// </summary>
        private Guid[] images;
        /// <summary>
        /// Texture and sampler id pairs by glTF texture index. Material texture references are
        /// resolved through this array.
        /// </summary>
        private TextureSamplerPair[] textureSamplerPairs;
        /// <summary>
        /// Folder for extracted assets. EmbeddedAssets sets it from CalculateEmbeddedDirectory
        /// before any image, sampler or material is written.
        /// </summary>
        private string embeddedDir;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="GltfImporterContext"/> class.
        /// </summary>
        /// <param name="gltfFile">The GLTF path.</param>
        /// <param name="gltfTargetPath"></param>
        /// <param name="stream">The stream.</param>
        public GltfImporterContext(string gltfFile, string gltfTargetPath, Stream stream)
        {
            // The path is required because its extension is read right away, and a null path
            // throws here.
            this.gltfPath = gltfFile;
            this.gltfTargetPath = gltfTargetPath ?? gltfFile;
            this.gltfStream = stream;
            // The check lowercases the path first, so "Model.GLB" is also treated as binary glTF.
            this.isGLB = this.gltfPath.ToLower().EndsWith(".glb");

            // Loading and buffer reads seek back to the start several times, so a forward-only
            // stream is copied once into memory and rewound. The copy then belongs to this
            // instance.
            if (!this.gltfStream.CanSeek)
            {
                this.gltfStream = new MemoryStream();
                stream.CopyTo(this.gltfStream);
                this.gltfStream.Seek(0, SeekOrigin.Begin);
                this.streamOwner = true;
            }
        }

        /// <summary>
        /// Creates the model resource.
        /// </summary>
        /// <returns>Model Asset</returns>
        public ModelSource ProcessResource()
        {
            // The stream may already have been read by an earlier call, so it is rewound before
            // parsing.
            this.gltfStream.Seek(0, SeekOrigin.Begin);
            this.gltf = Interface.LoadModel(this.gltfStream);

            this.modelSource = new ModelSource
            {
                ImporterContext = this,
                ModelInfo = new ModelInfoPart(),
            };

            // Process Materials
            if (this.gltf.Materials != null)
            {
                // Each material starts with an empty id. CreateAssetMaterial later replaces the
                // id, and for unnamed materials also the null name, by matching "Material{index}".
                this.modelSource.ModelInfo.Materials = this.gltf.Materials.Select(m => (m.Name, Guid.Empty)).ToList();
            }
            else
            {
                this.modelSource.ModelInfo.Materials = new List<(string, Guid)>();
            }

            // ImportNodes writes node paths into ModelInfo, so it must run after modelSource is
            // created. Track infos need only the animations and accessors.
            this.ImportNodes();
            this.ImportTrackInfos();

            return this.modelSource;
        }

        private void ImportTrackInfos()
        {
            // A null animation array gives a count of zero, which leaves an empty clip list.
            int animCount = this.GetSize(this.gltf.Animations);

            var animClip = new List<AnimationClipModel>(animCount);

            for (int i = 0; i < animCount; i++)
            {
                var gltfAnimation = this.gltf.Animations[i];
                // Unnamed clips get a zero-padded index, so the eighth animation (i = 7) becomes
                // "Track 007". ImportTracks uses the same rule, so the names line up.
                string name = !string.IsNullOrEmpty(gltfAnimation.Name) ? gltfAnimation.Name : $"Track {i:000}";

                AnimationClipModel track = new AnimationClipModel
                {
                    Name = name,
                    EndTime = this.GetTrackDuration(gltfAnimation),
                };
                animClip.Add(track);
            }

            this.modelSource.ModelInfo.AnimationTracks = animClip;
        }

        /// <summary>
        /// The duration is the latest keyframe time across all samplers. For example, samplers
        /// whose input maxima are 1.5 and 2.25 give 2.25.
        /// </summary>
        private float GetTrackDuration(Animation gltfAnimation)
        {
            float duration = 0.0f;
            for (int i = 0; i < gltfAnimation.Samplers.Length; i++)
            {
                var gltfSampler = gltfAnimation.Samplers[i];

                var gltfInput = this.gltf.Accessors[gltfSampler.Input];

                // A sampler's input accessor holds its keyframe times, and its Max array stores
                // the largest time. Taking the largest element covers all of it.
                duration = System.Math.Max(duration, gltfInput.Max.Max());
            }

            return duration;
        }

        /// <summary>
        /// Creates the resource with the data.
        /// </summary>
        /// <param name="resource">The resource.</param>
        public void ProcessData(ModelSource resource)
        {
            // The resource passed in becomes the target for every import step below.
            this.modelSource = resource;
            // The document and nodes may already be loaded if ProcessResource ran on this
            // instance. Only missing pieces are rebuilt.
            if (this.gltf == null)
            {
                this.gltfStream.Seek(0, SeekOrigin.Begin);
                this.gltf = Interface.LoadModel(this.gltfStream);
            }

            if (this.nodes == null)
            {
                this.ImportNodes();
            }

            // Resetting the counter makes default morph target names start at "MorphTarget0" on
            // every call.
            this.morphTargetCount = 0;

            // Buffer parts must exist before buffer views, because each view is checked against
            // its buffer's size and takes the buffer's Id. Views must exist before skins, meshes
            // and tracks, which read accessors through them.
            this.ImportBuffers();
            this.ImportBufferViews();

            this.ImportSkins();
            // ImportMeshes copies each node's skin index onto its mesh, so it depends on the node
            // array from ImportNodes.
            this.ImportMeshes();
            this.ImportTracks();

            // Buffers
            this.modelSource.ModelInfo.BufferViews = this.bufferViews.ToList();

            // Scene
            this.modelSource.NodeHierarchy = new NodeHierarchyPart
            {
                Nodes = this.nodes.ToList(),
                RootNodes = this.rootNodes,
                LOD = this.lod,
            };

            // Binary data
            this.modelSource.Buffers = this.bufferParts;
            // Any list that ImportMaterials put in Materials is replaced here with an empty list.
            // The ids it wrote into ModelInfo.Materials are not touched.
            this.modelSource.Materials = new List<Guid>();

            // This must come last, because it walks modelSource.Buffers, which is assigned just
            // above.
            this.SetBufferData();
        }

        /// <summary>
        /// Save the embedded assets on its own Resource structure.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>No dependencies left</returns>
        public bool EmbeddedAssets(ModelSource resource)
        {
            // The resource passed in becomes the target for material ids and texture links.
            this.modelSource = resource;

            if (this.gltf == null)
            {
                this.gltfStream.Seek(0, SeekOrigin.Begin);
                this.gltf = Interface.LoadModel(this.gltfStream);
            }

            // Images, samplers and materials are all written under this folder, so it must be set
            // before they are imported.
            this.embeddedDir = this.CalculateEmbeddedDirectory();

            // CreateDirectory does nothing when the folder already exists, so a second run writes
            // into the same place.
            Directory.CreateDirectory(this.embeddedDir);

            // Textures must be imported before materials: ImportMaterial resolves texture
            // references through images and textureSamplerPairs, which ImportTextures fills.
            this.ImportTextures();
            this.ImportMaterials();

            return true;
        }

        /// <summary>
        /// Builds the folder path from the target path. "Assets/car.gltf" gives
        /// "Assets/car_Embedded", and a bare "car.gltf" gives the relative "car_Embedded".
        /// </summary>
        public string CalculateEmbeddedDirectory()
        {
            var parentFilename = Path.GetFileNameWithoutExtension(this.gltfTargetPath);

            return Path.Combine(Path.GetDirectoryName(this.gltfTargetPath), parentFilename + "_Embedded");
        }

        #region Accessor
        /// <summary>
        /// Imports the accessor.
        /// </summary>
        /// <param name="accessorIndex">Index of the accessor.</param>
        /// <returns>AccessorModel.</returns>
        private AccessorModel ImportAccessor(int accessorIndex)
        {
            // The accessor must reference a buffer view. BufferView.Value throws
            // InvalidOperationException when it is null, and the view must already be imported by
            // ImportBufferViews.
            var gltfAccessor = this.gltf.Accessors[accessorIndex];
            var buffer = this.bufferViews[gltfAccessor.BufferView.Value];

            AccessorModel accessor = new AccessorModel()
            {
                BufferViewIndex = gltfAccessor.BufferView.Value,
                ByteOffset = gltfAccessor.ByteOffset,
                Count = gltfAccessor.Count,
                Format = GetFormat(gltfAccessor.ComponentType, gltfAccessor.Type, gltfAccessor.Normalized),
                Max = gltfAccessor.Max,
                Min = gltfAccessor.Min,
            };

            // Interleaved views declare a byte stride, and that wins. Otherwise the elements are
            // tightly packed, and the stride is the size of one element of the accessor's format.
            if (buffer.Stride.HasValue)
            {
                accessor.Stride = buffer.Stride.Value;
            }
            else
            {
                accessor.Stride = accessor.GetFormatByteSize();
            }

            return accessor;
        }

        /// <summary>
        /// Same result as ImportAccessor, and it also returns the glTF accessor's name.
        /// ImportMorphTarget uses that name to label morph targets.
        /// </summary>
        private AccessorModel ImportAccessorAndName(int accessorIndex, out string name)
        {
            var gltfAccessor = this.gltf.Accessors[accessorIndex];
            name = gltfAccessor.Name;
            var buffer = this.bufferViews[gltfAccessor.BufferView.Value];

            AccessorModel accessor = new AccessorModel()
            {
                BufferViewIndex = gltfAccessor.BufferView.Value,
                ByteOffset = gltfAccessor.ByteOffset,
                Count = gltfAccessor.Count,
                Format = GetFormat(gltfAccessor.ComponentType, gltfAccessor.Type, gltfAccessor.Normalized),
                Max = gltfAccessor.Max,
                Min = gltfAccessor.Min,
            };

            if (buffer.Stride.HasValue)
            {
                accessor.Stride = buffer.Stride.Value;
            }
            else
            {
                accessor.Stride = accessor.GetFormatByteSize();
            }

            return accessor;
        }

        /// <summary>
        /// Maps a glTF component type and element shape to an AccessorFormat. The normalized flag
        /// first picks the normalized family, then the component picks the row and the shape picks
        /// the column. An unknown shape falls back to scalar, and an unknown component falls back
        /// to float. For example, UNSIGNED_BYTE VEC4 normalized gives UnsignedByteNormalized4, and
        /// SHORT MAT3 not normalized gives Short3x3.
        /// </summary>
        private static AccessorFormat GetFormat(Accessor.ComponentTypeEnum componentType, Accessor.TypeEnum type, bool normalized)
        {
            // Every inner switch has a default that returns, so no case falls through into the
            // unnormalized switch below.
            if (normalized)
            {
                switch (componentType)
                {
                    case Accessor.ComponentTypeEnum.BYTE:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.ByteNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.ByteNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.ByteNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.ByteNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.ByteNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.ByteNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.ByteNormalized4x4;
                        }

                    case Accessor.ComponentTypeEnum.UNSIGNED_BYTE:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.UnsignedByteNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.UnsignedByteNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.UnsignedByteNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.UnsignedByteNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.UnsignedByteNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.UnsignedByteNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.UnsignedByteNormalized4x4;
                        }

                    case Accessor.ComponentTypeEnum.SHORT:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.ShortNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.ShortNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.ShortNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.ShortNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.ShortNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.ShortNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.ShortNormalized4x4;
                        }

                    case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.UnsignedShortNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.UnsignedShortNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.UnsignedShortNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.UnsignedShortNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.UnsignedShortNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.UnsignedShortNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.UnsignedShortNormalized4x4;
                        }

                    case Accessor.ComponentTypeEnum.UNSIGNED_INT:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.UnsignedIntNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.UnsignedIntNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.UnsignedIntNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.UnsignedIntNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.UnsignedIntNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.UnsignedIntNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.UnsignedIntNormalized4x4;
                        }

                    case Accessor.ComponentTypeEnum.FLOAT:
                    default:
                        switch (type)
                        {
                            case Accessor.TypeEnum.SCALAR:
                            default:
                                return AccessorFormat.FloatNormalized;
                            case Accessor.TypeEnum.VEC2:
                                return AccessorFormat.FloatNormalized2;
                            case Accessor.TypeEnum.VEC3:
                                return AccessorFormat.FloatNormalized3;
                            case Accessor.TypeEnum.VEC4:
                                return AccessorFormat.FloatNormalized4;
                            case Accessor.TypeEnum.MAT2:
                                return AccessorFormat.FloatNormalized2x2;
                            case Accessor.TypeEnum.MAT3:
                                return AccessorFormat.FloatNormalized3x3;
                            case Accessor.TypeEnum.MAT4:
                                return AccessorFormat.FloatNormalized4x4;
                        }
                }
            }

            // Reached only when normalized is false. The same row and column scheme applies,
            // without the normalized variants.
            switch (componentType)
            {
                case Accessor.ComponentTypeEnum.BYTE:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.Byte;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.Byte2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.Byte3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.Byte4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.Byte2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.Byte3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.Byte4x4;
                    }

                case Accessor.ComponentTypeEnum.UNSIGNED_BYTE:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.UnsignedByte;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.UnsignedByte2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.UnsignedByte3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.UnsignedByte4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.UnsignedByte2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.UnsignedByte3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.UnsignedByte4x4;
                    }

                case Accessor.ComponentTypeEnum.SHORT:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.Short;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.Short2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.Short3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.Short4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.Short2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.Short3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.Short4x4;
                    }

                case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.UnsignedShort;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.UnsignedShort2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.UnsignedShort3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.UnsignedShort4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.UnsignedShort2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.UnsignedShort3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.UnsignedShort4x4;
                    }

                case Accessor.ComponentTypeEnum.UNSIGNED_INT:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.UnsignedInt;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.UnsignedInt2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.UnsignedInt3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.UnsignedInt4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.UnsignedInt2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.UnsignedInt3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.UnsignedInt4x4;
                    }

                case Accessor.ComponentTypeEnum.FLOAT:
                default:
                    switch (type)
                    {
                        case Accessor.TypeEnum.SCALAR:
                        default:
                            return AccessorFormat.Float;
                        case Accessor.TypeEnum.VEC2:
                            return AccessorFormat.Float2;
                        case Accessor.TypeEnum.VEC3:
                            return AccessorFormat.Float3;
                        case Accessor.TypeEnum.VEC4:
                            return AccessorFormat.Float4;
                        case Accessor.TypeEnum.MAT2:
                            return AccessorFormat.Float2x2;
                        case Accessor.TypeEnum.MAT3:
                            return AccessorFormat.Float3x3;
                        case Accessor.TypeEnum.MAT4:
                            return AccessorFormat.Float4x4;
                    }
            }
        }
        #endregion

        #region Buffers
        /// <summary>
        /// Imports the buffers.
        /// </summary>
        private void ImportBuffers()
        {
            // Only buffer sizes are recorded here. The bytes are loaded later by SetBufferData,
            // after the parts are placed in modelSource.Buffers.
            int bufferSize = this.GetSize(this.gltf.Buffers);
            this.bufferParts = new List<BufferPart>();

            for (int i = 0; i < bufferSize; i++)
            {
                BufferPart bufferPart = this.ImportBuffer(i);
                this.bufferParts.Add(bufferPart);
            }
        }

        /// <summary>
        /// Imports the buffer.
        /// </summary>
        /// <param name="bufferId">The buffer identifier.</param>
        private BufferPart ImportBuffer(int bufferId)
        {
            // ByteLength is the declared size. ImportBufferView checks each view's offset and
            // length against it.
            int bufferSize = this.gltf.Buffers[bufferId].ByteLength;
            var result = new BufferPart
            {
                BufferSize = bufferSize,
            };
            return result;
        }

        /// <summary>
        /// Sets the Evergine buffer datas
        /// </summary>
        private void SetBufferData()
        {
            // Each buffer's bytes are copied into a block from Marshal.AllocHGlobal. Nothing in
            // this class frees these blocks, so whoever releases a BufferPart must call
            // Marshal.FreeHGlobal on its DataPtr.
            for (int i = 0; i < this.modelSource.Buffers.Count; i++)
            {
                BufferPart gltfBufferPart = this.modelSource.Buffers[i];
                int index = i;
                byte[] data;
                // For GLB files the binary chunk is read from the rewound stream. Otherwise the
                // buffer is loaded by index, and relative URIs are resolved against gltfPath.
                if (this.isGLB && this.gltfStream.CanSeek)
                {
                    this.gltfStream.Seek(0, SeekOrigin.Begin);
                    data = Interface.LoadBinaryBuffer(this.gltfStream);
                }
                else
                {
                    data = Interface.LoadBinaryBuffer(this.gltf, index, this.gltfPath);
                }

                IntPtr dataPtr = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, dataPtr, data.Length);
                gltfBufferPart.DataPtr = dataPtr;
            }
        }
        #endregion

        #region BufferViews
        private void ImportBufferViews()
        {
            // A document without bufferViews gives an empty array, so any accessor that references
            // a view then fails to index it.
            int bufferHandleSize = this.GetSize(this.gltf.BufferViews);

            this.bufferViews = new BufferViewModel[bufferHandleSize];

            for (int i = 0; i < bufferHandleSize; i++)
            {
                var bufferModel = this.ImportBufferView(i);
                this.bufferViews[i] = bufferModel;
            }
        }

        /// <summary>
        /// Imports the buffer handle.
        /// </summary>
        /// <param name="bufferViewId"></param>
        private BufferViewModel ImportBufferView(int bufferViewId)
        {
            var gltfBufferView = this.gltf.BufferViews[bufferViewId];
            // The referenced buffer index must fall within the parts built by ImportBuffers, or
            // the import stops with InvalidDataException.
            if (gltfBufferView.Buffer < 0 || gltfBufferView.Buffer >= this.bufferParts.Count)
            {
                throw new InvalidDataException($"GLTF Error {this.gltfPath}: Invalid BufferView #{bufferViewId}: The referenced buffer #{gltfBufferView.Buffer} is out of range");
            }

            var bufferPart = this.bufferParts[gltfBufferView.Buffer];
            // The view must fit inside its buffer. For example, a 100-byte buffer with offset 80
            // and length 30 reaches byte 110, so it is rejected.
            if (gltfBufferView.ByteOffset + gltfBufferView.ByteLength > bufferPart.BufferSize)
            {
                throw new InvalidDataException($"GLTF Error {this.gltfPath}: Invalid BufferView #{bufferViewId}: The offset + size is greather than Buffer #{gltfBufferView.Buffer}");
            }

            // The view points at the buffer part's Id, not at the glTF index. Stride stays null
            // for views without a declared byte stride.
            var bufferViewModel = new BufferViewModel
            {
                BufferId = bufferPart.Id,
                BufferOffset = gltfBufferView.ByteOffset,
                BufferLength = gltfBufferView.ByteLength,
                Stride = gltfBufferView.ByteStride,
            };

            return bufferViewModel;
        }
        #endregion

        #region Nodes
        /// <summary>
        /// Returns zero for a null collection. glTF omits empty arrays, so this stands in for a
        /// null check before every loop.
        /// </summary>
        private int GetSize<T>(IEnumerable<T> collection)
        {
            int size = 0;
            if (collection != null)
            {
                size = collection.Count();
            }

            return size;
        }

        /// <summary>
        /// Imports the nodes.
        /// </summary>
        private void ImportNodes()
        {
            // A file without nodes cannot be converted, so this fails early with the source path
            // in the message.
            if (this.gltf.Nodes == null)
            {
                throw new InvalidDataException("GLTF Error " + this.gltfPath + ": Node array is null");
            }

            // Nodes
            this.nodes = new NodeInfo[this.gltf.Nodes.Length];
            for (int i = 0; i < this.gltf.Nodes.Length; i++)
            {
                var gltfNode = this.gltf.Nodes[i];
                // Nodes keep glTF indices as their positions, so child, skin-joint and
                // animation-target indices stay valid.
                this.nodes[i] = this.ImportNode(gltfNode);
            }

            // Setup world transforms
            this.ComputeWorldTransform();

            // It validates and setups the names
            this.ValidateNodes();

            // Root nodes
            if (this.gltf.Scene.HasValue)
            {
                // The scene's node list is used as it is, without copying.
                var gltfScene = this.gltf.Scenes[this.gltf.Scene.Value];
                this.rootNodes = gltfScene.Nodes;
            }
            else
            {
                // Without a default scene, every node that got no parent while the hierarchy was
                // walked is a root.
                List<int> tempRootNodes = new List<int>();
                for (int i = 0; i < this.gltf.Nodes.Length; i++)
                {
                    NodeInfo gltfNode = this.nodes[i];
                    if (gltfNode.Parent == null)
                    {
                        tempRootNodes.Add(i);
                    }
                }

                this.rootNodes = tempRootNodes.ToArray();
            }

            /*
             * This code replaces: <root> ⇒ Empty node ⇒ Children
             * for           : <root> ⇒ Children
             */
            if (this.rootNodes?.Length == 1)
            {
                var rootNode = this.nodes[this.rootNodes[0]];
                if (rootNode.Name == "RootNode")
                {
                    if (rootNode.ChildIndices?.Length == 1 &&
                        rootNode.Mesh < 0 &&
                        rootNode.Skin < 0 &&
                        rootNode.MorphTargetWeights == null &&
                        rootNode.Transform == Matrix4x4.Identity)
                    {
                        // When rootNodes is the scene's own array, this write also changes the
                        // scene in the parsed glTF.
                        this.rootNodes[0] = rootNode.ChildIndices[0];

                        rootNode.ChildIndices = null;

                        var childNode = this.nodes[this.rootNodes[0]];
                        childNode.Parent = null;
                        // Only the promoted child's translation is reset to zero. Its rotation and
                        // scale are kept.
                        childNode.Translation = Vector3.Zero;
                    }
                }
            }

            // Node paths are read after renaming and root promotion, so they reflect the final
            // names and parents.
            this.modelSource.ModelInfo.Nodes = this.nodes.Select(n => n.NodePath).ToList();

            // LOD grouping runs last, because it walks from rootNodes and groups by the cleaned
            // names.
            this.ImportLOD();
        }

        private void ValidateNodes()
        {
            // Empty name check
            for (int i = 0; i < this.nodes.Length; i++)
            {
                var node = this.nodes[i];

                // Unnamed nodes are named by index, so node 4 becomes "_Node_4". Named ones have
                // invalid characters replaced with underscores.
                if (string.IsNullOrEmpty(node.Name))
                {
                    node.Name = $"_Node_{i}";
                }
                else
                {
                    node.Name = MakeSafeName(node.Name, '_');
                }
            }

            // Child names are unique
            for (int i = 0; i < this.nodes.Length; i++)
            {
                var node = this.nodes[i];
                if (node.ChildIndices != null)
                {
                    string[] childrenNames = node.ChildIndices
                        .Select(childId => this.nodes[childId].Name)
                        .ToArray();

                    string[] uniqueNames = this.SafeName(childrenNames);

                    // uniqueNames matches ChildIndices position for position, so each child gets
                    // its adjusted name back.
                    for (int j = 0; j < uniqueNames.Length; j++)
                    {
                        var childId = node.ChildIndices[j];
                        this.nodes[childId].Name = uniqueNames[j];
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every character in invalidNameCharacters with replaceChar. For example,
        /// "Body[1].mesh" with '_' becomes "Body_1__mesh".
        /// </summary>
        private string MakeSafeName(string name, char replaceChar)
        {
            foreach (var character in invalidNameCharacters)
            {
                name = name.Replace(character, replaceChar);
            }

            return name;
        }

        /// <summary>
        /// Keeps the first occurrence of a name and adds a counter to later ones. ["A","A","B","A"]
        /// gives "A", "A_001", "B", "A_002": the dictionary holds how many times each name has been
        /// seen so far.
        /// </summary>
        private string[] SafeName(string[] names, string format = "{0}_{1:000}")
        {
            Dictionary<string, int> duplicates = new Dictionary<string, int>();
            string[] fixedNames = new string[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];

                int nameCount = 0;
                if (duplicates.TryGetValue(name, out nameCount))
                {
                    fixedNames[i] = string.Format(format, name, nameCount);
                }
                else
                {
                    fixedNames[i] = name;
                }

                // The count is stored after use, so the second "A" reads 1 and the third reads 2.
                duplicates[name] = nameCount + 1;
            }

            return fixedNames;
        }

        /// <summary>
        /// Imports the node.
        /// </summary>
        /// <param name="gltfNode">The gltf node.</param>
        private NodeInfo ImportNode(Node gltfNode)
        {
            NodeInfo nodeInfo = new NodeInfo
            {
                Name = gltfNode.Name,
            };

            // A non-identity matrix takes priority and is split into translation, orientation and
            // scale. Otherwise the separate translation, rotation and scale properties are used.
            var transform = gltfNode.Matrix.ToEvergineMatrix();
            if (transform != Matrix4x4.Identity)
            {
                nodeInfo.Translation = transform.Translation;
                nodeInfo.Orientation = transform.Orientation;
                nodeInfo.Scale = transform.Scale;
            }
            else
            {
                Vector3 translation = gltfNode.Translation.ToEvergineVector3();
                Quaternion orientation = gltfNode.Rotation.ToEvergineQuaternion();
                Vector3 scale = gltfNode.Scale.ToEvergineVector3();

                nodeInfo.Translation = translation;
                nodeInfo.Orientation = orientation;
                nodeInfo.Scale = scale;
            }

            // Skin and morph weights are read only for nodes that carry a mesh. A skin on a
            // mesh-less node is ignored.
            if (gltfNode.Mesh.HasValue)
            {
                nodeInfo.Mesh = gltfNode.Mesh.Value;
                if (gltfNode.Skin.HasValue)
                {
                    nodeInfo.Skin = gltfNode.Skin.Value;
                    // On the first pass the meshes may not exist yet, and ImportMeshes copies the
                    // skin index onto meshes again later.
                    if (this.modelSource.Meshes != null)
                    {
                        this.modelSource.Meshes[nodeInfo.Mesh].Skin = nodeInfo.Skin;
                    }
                }

                nodeInfo.MorphTargetWeights = gltfNode.Weights;
            }

            // The child array is shared with the parsed node, not copied.
            nodeInfo.ChildIndices = gltfNode.Children;

            return nodeInfo;
        }

        /// <summary>
        /// Visits every node as a possible root with an identity parent. Nodes already reached
        /// through a parent are skipped by the null check in the recursive overload.
        /// </summary>
        private void ComputeWorldTransform()
        {
            this.nodeWorldTransforms = new Matrix4x4?[this.nodes.Length];
            for (int i = 0; i < this.nodes.Length; i++)
            {
                this.ComputeWorldTransform(i, Matrix4x4.Identity);
            }
        }

        /// <summary>
        /// Fills the world matrix for a node and then for its subtree. Each node's local transform
        /// is multiplied with the accumulated parent matrix, and a slot that is already filled ends
        /// the recursion for that branch.
        /// </summary>
        private void ComputeWorldTransform(int nodeIdx, Matrix4x4 parentTransform)
        {
            if (this.nodeWorldTransforms[nodeIdx] != null)
            {
                return;
            }

            var nodeInfo = this.nodes[nodeIdx];
            var gltfNode = this.gltf.Nodes[nodeIdx];

            Matrix4x4 worldTransform = nodeInfo.Transform * parentTransform;
            this.nodeWorldTransforms[nodeIdx] = worldTransform;

            for (int i = 0; i < gltfNode.Children?.Length; i++)
            {
                var childId = gltfNode.Children[i];
                // The parent link is assigned for every listed child, even when that child's world
                // transform was already filled.
                this.nodes[childId].Parent = nodeInfo;
                this.ComputeWorldTransform(childId, worldTransform);
            }
        }
        #endregion

        #region Materials
        /// <summary>
        /// Creates one material asset per glTF material, in index order. Materials is indexed like
        /// the glTF array, and a slot is Guid.Empty when the file already existed or creation
        /// failed.
        /// </summary>
        private void ImportMaterials()
        {
            int materialCount = this.GetSize(this.gltf.Materials);
            this.modelSource.Materials = new List<Guid>(materialCount);
            for (int i = 0; i < materialCount; i++)
            {
                Guid assetId = this.CreateAssetMaterial(i);
                this.modelSource.Materials.Add(assetId);
            }
        }

        private Guid CreateAssetMaterial(int gltfMaterialIndex)
        {
            // Load original material
            var material = this.ImportMaterial(gltfMaterialIndex);

            // Prepare file/dir/resource names
            var embeddedDir = this.embeddedDir;
            var materialDir = "Materials";
            // The file name comes from the sanitized material name, so materials with the same
            // sanitized name map to the same file.
            var materialFile = Path.Combine(materialDir, this.SanitizeFileName(material.Name) + MaterialMetaFile.Extension);

            var materialDirFullPath = Path.Combine(embeddedDir, materialDir);
            var materialFullpath = Path.Combine(embeddedDir, materialFile);

            Guid materialId = Guid.Empty;

            // Create and save asset
            try
            {
                Directory.CreateDirectory(materialDirFullPath);

                // An existing material file is left untouched. In that case Guid.Empty is
                // returned, and the ModelInfo entry keeps its previous id.
                if (!File.Exists(materialFullpath))
                {
                    var materialMeta = new MaterialMetaFile();
                    materialId = materialMeta.Id;
                    materialMeta.Name = material.Name;

                    var materialInfo = new MaterialInfoPart
                    {
                        EffectID = DefaultResourcesIDs.StandardEffectID,
                    };

                    // Only BLEND materials go to the alpha layer. MASK and OPAQUE both use the
                    // opaque layer, and MASK relies on the alpha-test directive instead.
                    if (material.AlphaMode == AlphaMode.Alpha)
                    {
                        materialInfo.Layer = DefaultResourcesIDs.AlphaRenderLayerID;
                    }
                    else
                    {
                        materialInfo.Layer = DefaultResourcesIDs.OpaqueRenderLayerID;
                    }

                    List<MaterialParameter> matParams = new List<MaterialParameter>();
                    matParams.Add(MaterialParameter.ReadType<Vector3>("BaseColor", material.BaseColor.AsVector3));
                    matParams.Add(MaterialParameter.ReadType<Vector3>("EmissiveColor", material.EmissiveColor.AsVector3));
                    // Alpha comes from the base color's alpha, which ImportMaterial resets to 1
                    // when a base color texture is present.
                    matParams.Add(MaterialParameter.ReadType<float>("Alpha", material.BaseColor.A));
                    matParams.Add(MaterialParameter.ReadType<float>("Metallic", material.Metallic));
                    matParams.Add(MaterialParameter.ReadType<float>("Roughness", material.Roughness));
                    matParams.Add(MaterialParameter.ReadType<float>("ReferenceAlpha", material.AlphaCutout));

                    materialInfo.Parameters = matParams.ToArray();

                    List<TextureLink> matTexures = new List<TextureLink>();
                    List<SamplerLink> matSamplers = new List<SamplerLink>();
                    // Lighting and image-based lighting are always switched on. Each texture that
                    // is present adds its own directive below.
                    List<string> activeDirectives = new List<string>()
                    {
                        "LIT",
                        "IBL",
                    };

                    this.ProcessMaterialTexture(material.BaseColorTextureFile, "DIFF", activeDirectives, "BaseColorTexture", matTexures, "BaseColorSampler", matSamplers);
                    this.ProcessMaterialTexture(material.NormalTextureFile, "NORMAL", activeDirectives, "NormalTexture", matTexures, "NormalSampler", matSamplers);
                    this.ProcessMaterialTexture(material.EmissiveTextureFile, "EMIS", activeDirectives, "EmissiveTexture", matTexures, "EmissiveSampler", matSamplers);
                    this.ProcessMaterialTexture(material.MetallicRoughnessTextureFile, "MT_RG_TEXTURED", activeDirectives, "MetallicRoughnessTexture", matTexures, "MetallicRoughnessSampler", matSamplers);
                    this.ProcessMaterialTexture(material.OcclusionTextureFile, "AO", activeDirectives, "OcclusionTexture", matTexures, "OcclusionSampler", matSamplers);

                    // Only a cutoff above this tiny threshold turns on alpha testing, so the zero
                    // cutoff that non-MASK materials get never adds ATEST.
                    if (material.AlphaCutout > 1.1920929E-07f)
                    {
                        activeDirectives.Add("ATEST");
                    }

                    materialInfo.Textures = matTexures.ToArray();
                    materialInfo.Samplers = matSamplers.ToArray();

                    materialInfo.ActiveDirectives = activeDirectives.ToArray();

                    materialMeta.MaterialInfo = materialInfo;

                    // OpenWrite does not truncate, but the File.Exists check above guarantees the
                    // file is new here.
                    using (Stream materialStream = File.OpenWrite(materialFullpath))
                    {
                        SerializerYaml.GetSerializer<MaterialMetaFile>().Serialize(materialStream, materialMeta);
                    }

                    // Update ModelInfo with the assigned material id.
                    var materials = this.modelSource.ModelInfo.Materials;
                    for (int i = 0; i < materials.Count; i++)
                    {
                        var mat = materials[i];
                        if (!string.IsNullOrEmpty(mat.Item1))
                        {
                            if (mat.Item1 == material.Name)
                            {
                                mat.Item2 = materialMeta.Id;
                                materials[i] = mat;
                            }
                        }
                        else
                        {
                            string formattedName = $"Material{i}";
                            if (formattedName == material.Name)
                            {
                                mat.Item2 = materialMeta.Id;
                                mat.Item1 = formattedName;
                                materials[i] = mat;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only traced, so one bad material does not stop the rest, and its id
                // stays Guid.Empty.
                System.Diagnostics.Trace.TraceError($"Error creating materials in {this.gltfPath}\n{ex.ToString()}");
            }

            return materialId;
        }

        /// <summary>
        /// A texture link and its directive are added only when the pair has a texture id. The
        /// sampler link is added only when a sampler id is also set, so a texture can be linked
        /// without a sampler.
        /// </summary>
        private void ProcessMaterialTexture(TextureSamplerPair textureSamplerPair, string directive, List<string> directives, string textureName, List<TextureLink> textures, string samplerName, List<SamplerLink> samplers)
        {
            if (textureSamplerPair.TextureID != Guid.Empty)
            {
                var textureLink = new TextureLink(textureSamplerPair.TextureID, textureName);
                textures.Add(textureLink);
                directives.Add(directive);
                if (textureSamplerPair.SamplerID != Guid.Empty)
                {
                    var samplerLink = new SamplerLink(textureSamplerPair.SamplerID, samplerName);
                    samplers.Add(samplerLink);
                }
            }
        }

        /// <summary>
        /// Replaces punctuation in the class with spaces, then turns every run of whitespace into
        /// one underscore. For example, "Mat.001 (Copy)" becomes "Mat_001_Copy_".
        /// </summary>
        private string SanitizeFileName(string filepath)
        {
            string invalidCharsPattern = "[\\.,~#%&*{}@()/:<>?|\"-]";
            string replacement = " ";
            Regex invalidCharsRegex = new Regex(invalidCharsPattern);
            return Regex.Replace(invalidCharsRegex.Replace(filepath, replacement), @"\s+", "_");
        }

        private ModelMaterialModel ImportMaterial(int gltfMaterialIndex)
        {
            var gltfMaterial = this.gltf.Materials[gltfMaterialIndex];

            LinearColor baseColor = new LinearColor(1, 1, 1, 1);
            TextureSamplerPair baseColorTexture = default(TextureSamplerPair);
            TextureSamplerPair metallicRoughnessTexture = default(TextureSamplerPair);
            float metallic = 0;
            float roughness = 0;
            // Unnamed materials are named by index, so material 2 becomes "Material2".
            // CreateAssetMaterial relies on this exact form to match them.
            string name = !string.IsNullOrEmpty(gltfMaterial.Name) ? gltfMaterial.Name : $"Material{gltfMaterialIndex}";

            var pbr = gltfMaterial.PbrMetallicRoughness;
            if (pbr != null)
            {
                if (pbr.BaseColorFactor != null)
                {
                    baseColor = pbr.BaseColorFactor.ToLinearColor();
                }

                // Texture references are resolved only after ImportTextures has filled images. A
                // base color texture also resets the color to opaque white, which drops
                // BaseColorFactor and its alpha.
                if (this.images != null && pbr.BaseColorTexture != null)
                {
                    var texturePair = this.textureSamplerPairs[pbr.BaseColorTexture.Index];
                    baseColor = new LinearColor(1, 1, 1, 1);
                    baseColorTexture = texturePair;
                }

                // Metallic and roughness factors are taken as they are. Without a
                // pbrMetallicRoughness block both stay 0.
                metallic = pbr.MetallicFactor;
                roughness = pbr.RoughnessFactor;

                if (this.images != null && pbr.MetallicRoughnessTexture != null)
                {
                    metallicRoughnessTexture = this.textureSamplerPairs[pbr.MetallicRoughnessTexture.Index];
                }
            }

            TextureSamplerPair normalTexture = default(TextureSamplerPair);
            if (this.images != null && gltfMaterial.NormalTexture != null)
            {
                normalTexture = this.textureSamplerPairs[gltfMaterial.NormalTexture.Index];
            }

            TextureSamplerPair occlusionTexture = default(TextureSamplerPair);
            if (this.images != null && gltfMaterial.OcclusionTexture != null)
            {
                occlusionTexture = this.textureSamplerPairs[gltfMaterial.OcclusionTexture.Index];
            }

            // Emissive defaults to white when no factor is given.
            LinearColor emissiveColor = new LinearColor(1, 1, 1, 1);
            if (gltfMaterial.EmissiveFactor != null)
            {
                emissiveColor = gltfMaterial.EmissiveFactor.ToLinearColor();
            }

            TextureSamplerPair emissiveTexture = default(TextureSamplerPair);
            if (this.images != null && gltfMaterial.EmissiveTexture != null)
            {
                emissiveTexture = this.textureSamplerPairs[gltfMaterial.EmissiveTexture.Index];
            }

            float alphaCutout = 0;
            AlphaMode alphaMode;
            // BLEND maps to alpha blending, and MASK maps to alpha cutout with the glTF cutoff.
            // OPAQUE and any other value are treated as opaque with a cutoff of 0.
            switch (gltfMaterial.AlphaMode)
            {
                case Material.AlphaModeEnum.BLEND:
                    alphaMode = AlphaMode.Alpha;
                    break;
                case Material.AlphaModeEnum.MASK:
                    alphaMode = AlphaMode.AlphaCutout;
                    alphaCutout = gltfMaterial.AlphaCutoff;
                    break;
                case Material.AlphaModeEnum.OPAQUE:
                default:
                    alphaMode = AlphaMode.Opaque;
                    break;
            }

            return new ModelMaterialModel
            {
                Name = name,
                BaseColor = baseColor,
                Metallic = metallic,
                Roughness = roughness,
                EmissiveColor = emissiveColor,
                BaseColorTextureFile = baseColorTexture,
                NormalTextureFile = normalTexture,
                EmissiveTextureFile = emissiveTexture,
                MetallicRoughnessTextureFile = metallicRoughnessTexture,
                OcclusionTextureFile = occlusionTexture,
                AlphaMode = alphaMode,
                AlphaCutout = alphaCutout,
            };
        }
        #endregion

        #region Images
        /// <summary>
        /// The order matters: images, then samplers, then textures. Each texture pairs an image id
        /// with a sampler id from the first two tables.
        /// </summary>
        private void ImportTextures()
        {
            // Load Images
            var imagesCount = this.GetSize(this.gltf.Images);
            this.images = new Guid[imagesCount];
            for (int index = 0; index < imagesCount; index++)
            {
                this.images[index] = this.ImportImage(index);
            }

            // Load Samplers
            int samplerCount = this.GetSize(this.gltf.Samplers);
            this.samplers = new Guid[samplerCount];
            for (int i = 0; i < samplerCount; i++)
            {
                this.samplers[i] = this.ImportSampler(i);
            }

            // Load Textures
            var textureCount = this.GetSize(this.gltf.Textures);
            this.textureSamplerPairs = new TextureSamplerPair[textureCount];
            for (int index = 0; index < textureCount; index++)
            {
                // Each pair is written straight into its array slot through the out parameter.
                this.ImportTexture(index, out this.textureSamplerPairs[index]);
            }
        }

        /// <summary>
        /// Makes an image available as a texture asset and returns its id, or Guid.Empty on
        /// failure. Images held in a buffer view or a data URI are written under the embedded
        /// folder. External images are imported from beside the source file.
        /// </summary>
        private Guid ImportImage(int imageIx)
        {
            var gltfImage = this.gltf.Images[imageIx];

            // A data URI, or a buffer view, means the bytes live inside the model, so they must be
            // written out as a file before they can be imported.
            var isEmbeddedImage = gltfImage.Uri != null && gltfImage.Uri.StartsWith("data:image/");
            var isExtractable = gltfImage.BufferView.HasValue || isEmbeddedImage;

            string imageGltfPath = gltfImage.Uri;
            var parentFilename = Path.GetFileNameWithoutExtension(this.gltfPath);

            string imageDir = null;

            string absolutePath = string.Empty;

            // Images with no URI are placed in "Textures" under the embedded folder. For example,
            // image 3 of "car.gltf" with no name becomes "Textures/car_3" plus the extension that
            // MimeType.ToFileExtension gives.
            if (isEmbeddedImage || string.IsNullOrEmpty(imageGltfPath))
            {
                absolutePath = this.embeddedDir;
                imageDir = "Textures";
                string filename;

                // GetFileName drops any folder part of the image name, so "tex/albedo.png" becomes
                // "albedo.png".
                string imageName = string.IsNullOrEmpty(gltfImage.Name) ? null : Path.GetFileName(gltfImage.Name);

                if (string.IsNullOrEmpty(imageName))
                {
                    filename = parentFilename + "_" + imageIx + gltfImage.MimeType.ToFileExtension();
                }
                else
                {
                    filename = imageName;
                    // A name without an extension gets one from the MIME type, so the importer can
                    // recognize the file.
                    if (Path.GetExtension(filename) == string.Empty)
                    {
                        filename += gltfImage.MimeType.ToFileExtension();
                    }
                }

                imageGltfPath = Path.Combine(imageDir, filename);
            }
            else
            {
                // External images are resolved against the source file's folder. A URI of
                // "tex/a.png" gives the subfolder "tex".
                absolutePath = Path.GetDirectoryName(this.gltfPath);
                imageDir = Path.GetDirectoryName(imageGltfPath);
            }

            var absoluteDirectory = Path.Combine(absolutePath, imageDir);
            var absoluteFile = Path.Combine(absolutePath, imageGltfPath);

            if (isExtractable)
            {
                try
                {
                    // The resolved file must stay under its base folder, so a name that climbs out
                    // of it with ".." is refused before anything is written.
                    if (!IsInsideDirectory(absolutePath, absoluteFile))
                    {
                        throw new InvalidDataException($"GLTF Error {this.gltfPath}: Invalid Image #{imageIx}: The image path is outside of the model directory");
                    }

                    Directory.CreateDirectory(absoluteDirectory);

                    // An image that was already extracted is not written again.
                    if (!File.Exists(absoluteFile))
                    {
                        using (var imageStream = Interface.OpenImageFile(this.gltf, imageIx, this.gltfPath))
                        {
                            using (FileStream fileStream = new FileStream(absoluteFile, FileMode.Create))
                            {
                                imageStream.CopyTo(fileStream);
                                fileStream.Flush();
                            }
                        }
                    }

                    this.embeddedResources.Add(imageGltfPath);
                }
                catch (Exception ex)
                {
                    // An extraction failure is only traced. The import step below still runs and
                    // will trace its own error if the file is missing.
                    System.Diagnostics.Trace.TraceError($"Error extracting image in {this.gltfPath}\n{ex.ToString()}");
                }
            }

            Guid textureId = Guid.Empty;
            TextureSource imageAsset = null;
            try
            {
                Directory.CreateDirectory(absoluteDirectory);

                // Imports the file on disk as a texture source. Its id becomes the texture id, and
                // its meta file is written next to the image with TextureMetaFile.Extension
                // appended.
                imageAsset = AssetImportManager.ImportAssetSource(absoluteFile, false) as TextureSource;

                var texMetaFile = new TextureMetaFile(imageAsset);
                textureId = texMetaFile.Id;

                using (var texMetaStream = File.OpenWrite(absoluteFile + TextureMetaFile.Extension))
                {
                    SerializerYaml.GetSerializer<TextureMetaFile>().Serialize(texMetaStream, texMetaFile);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Error creating sampler in {this.gltfPath}\n{ex.ToString()}");
            }
            finally
            {
                // The texture source is freed in every case, because only its meta file is kept.
                imageAsset?.Free();
            }

            return textureId;
        }

        /// <summary>
        /// Checks whether path resolves inside baseDirectory. The base gets exactly one trailing
        /// separator, so "C:/m" does not accept "C:/m2/x". A rooted path survives Path.Combine
        /// unchanged, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            // An empty base means the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? path : Path.Combine(baseDirectory, path));
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes a sampler asset from the glTF wrap modes. Only AddressU and AddressV change, and
        /// every other setting keeps SamplerStateDescription.Default.
        /// </summary>
        private Guid ImportSampler(int samplerIndex)
        {
            var gltfSampler = this.gltf.Samplers[samplerIndex];
            SamplerStateDescription samplerState = SamplerStateDescription.Default;

            samplerState.AddressU = gltfSampler.WrapS.ToEvergine();
            samplerState.AddressV = gltfSampler.WrapT.ToEvergine();

            var parentDir = this.embeddedDir;
            var samplerDir = "Samplers";
            // Unnamed samplers are named by index, so sampler 1 becomes "Sampler1", and the name
            // is then sanitized into the file name.
            string samplerName = !string.IsNullOrEmpty(gltfSampler.Name) ? gltfSampler.Name : $"Sampler{samplerIndex}";
            var samplerFile = Path.Combine(samplerDir, this.SanitizeFileName(samplerName) + SamplerMetaFile.Extension);

            var samplerDirFullPath = Path.Combine(parentDir, samplerDir);
            var samplerFullpath = Path.Combine(parentDir, samplerFile);

            Guid textureId = Guid.Empty;

            try
            {
                Directory.CreateDirectory(samplerDirFullPath);

                // An existing sampler file is not rewritten, and Guid.Empty is returned for it.
                // Textures that use this sampler then get no sampler link.
                if (!File.Exists(samplerFullpath))
                {
                    var samplerMeta = new SamplerMetaFile(samplerState);
                    textureId = samplerMeta.Id;

                    using (Stream samplerStream = File.OpenWrite(samplerFullpath))
                    {
                        SerializerYaml.GetSerializer<SamplerMetaFile>().Serialize(samplerStream, samplerMeta);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"Error creating sampler in {this.gltfPath}\n{ex.ToString()}");
            }

            return textureId;
        }
        #endregion

        #region Skins
        /// <summary>
        /// Import the skins of the resource
        /// </summary>
        private void ImportSkins()
        {
            // Skins are stored by glTF index, so node skin indices refer straight into this list.
            var skinCount = this.GetSize(this.gltf.Skins);
            this.modelSource.Skins = new List<SkinPart>();
            for (int i = 0; i < skinCount; i++)
            {
                var gltfSkin = this.gltf.Skins[i];
                this.modelSource.Skins.Add(this.ImportSkin(gltfSkin));
            }
        }

        private SkinPart ImportSkin(Skin gltfSkin)
        {
            var skin = new SkinPart
            {
                Name = gltfSkin.Name,
                RootJoint = gltfSkin.Skeleton ?? 0,
            };

            // Without inverse bind matrices, both the joint list and the bind poses are left null.
            if (gltfSkin.InverseBindMatrices == null)
            {
                skin.Nodes = null;
                skin.InverseBindPoses = null;
            }
            else
            {
                int jointCount = gltfSkin.Joints.Length;
                // The bind matrices stay an accessor into the binary data, and the matrices are
                // not read here.
                var gltfBind = this.ImportAccessor(gltfSkin.InverseBindMatrices.Value);

                if (gltfBind.Count != jointCount &&
                    gltfBind.Format != AccessorFormat.Float4x4 &&
                    gltfBind.Format != AccessorFormat.FloatNormalized4x4)
                {
                    throw new InvalidDataException($"GLTF Error {this.gltfPath}: Invalid Skin #{gltfSkin.Name}: Incoherent Joint size #{jointCount} with InverseBindMatrices array size #{gltfBind.Count}");
                }

                // The joint node indices are copied one by one into a new array.
                skin.InverseBindPoses = gltfBind;
                skin.Nodes = new int[jointCount];
                for (int i = 0; i < jointCount; i++)
                {
                    skin.Nodes[i] = gltfSkin.Joints[i];
                }
            }

            return skin;
        }
        #endregion

        #region Textures
        /// <summary>
        /// Builds the id pair for one glTF texture. A missing image source or sampler leaves that
        /// id as Guid.Empty, which ProcessMaterialTexture treats as absent.
        /// </summary>
        private void ImportTexture(int textureIndex, out TextureSamplerPair textureSamplerPair)
        {
            textureSamplerPair = default(TextureSamplerPair);
            var gltfTexture = this.gltf.Textures[textureIndex];
            if (gltfTexture.Source.HasValue)
            {
                textureSamplerPair.TextureID = this.images[gltfTexture.Source.Value];
            }

            if (gltfTexture.Sampler.HasValue)
            {
                textureSamplerPair.SamplerID = this.samplers[gltfTexture.Sampler.Value];
            }
        }
        #endregion

        #region Meshes
        private void ImportMeshes()
        {
            var meshSize = this.GetSize(this.gltf.Meshes);
            // Meshes are stored by glTF index, and a primitive that cannot be converted is dropped
            // from its mesh rather than failing the import.
            this.modelSource.Meshes = new List<MeshPart>();
            for (int i = 0; i < meshSize; i++)
            {
                var gltfMesh = this.gltf.Meshes[i];

                this.modelSource.Meshes.Add(this.ImportMesh(gltfMesh));
            }

            // The skin belongs to the node, but it is recorded on the mesh. A negative index means
            // none, so only nodes with both a mesh and a skin copy it.
            for (int i = 0; i < this.nodes.Length; i++)
            {
                var nodeInfo = this.nodes[i];
                if (nodeInfo.Skin >= 0 && nodeInfo.Mesh >= 0)
                {
                    this.modelSource.Meshes[nodeInfo.Mesh].Skin = nodeInfo.Skin;
                }
            }

            // Runs after all meshes exist, because unique naming compares all mesh names together.
            this.ValidateMeshes();
        }

        private MeshPart ImportMesh(Mesh gltfMesh)
        {
            MeshPart mesh = new MeshPart();
            mesh.MeshPrimitives = new List<MeshPrimitiveContent>();
            mesh.Name = gltfMesh.Name;
            // -1 marks a mesh without a skin until a node assigns one.
            mesh.Skin = -1;

            for (int i = 0; i < gltfMesh.Primitives.Length; i++)
            {
                var primitiveMesh = this.ImportMeshPrimitive(gltfMesh.Primitives[i]);

                if (primitiveMesh != null)
                {
                    mesh.MeshPrimitives.Add(primitiveMesh);
                    // The mesh reserves as many morph target slots as its largest primitive. For
                    // example, primitives with 2 and 3 targets give 3.
                    mesh.MorphTargetCount = System.Math.Max(mesh.MorphTargetCount, primitiveMesh.MorphTargetSlots.Length);
                }
            }

            // Default morph weights come from the mesh. Node-level weights are kept separately on
            // NodeInfo.
            mesh.MorphTargetWeights = gltfMesh.Weights;

            mesh.RefreshBoundingBox();

            return mesh;
        }

        private void ValidateMeshes()
        {
            // Nothing to rename when there are no meshes. The loops below would also do nothing.
            if (this.modelSource.Meshes.Count == 0)
            {
                return;
            }

            // Empty name check
            for (int i = 0; i < this.modelSource.Meshes.Count; i++)
            {
                var mesh = this.modelSource.Meshes[i];

                // Same rules as nodes: unnamed meshes get "_Mesh_{i}", and named ones have invalid
                // characters replaced. Uniqueness covers all meshes, not just siblings.
                if (string.IsNullOrEmpty(mesh.Name))
                {
                    mesh.Name = $"_Mesh_{i}";
                }
                else
                {
                    mesh.Name = MakeSafeName(mesh.Name, '_');
                }
            }

            // Mesh names are unique
            string[] meshNames = this.modelSource.Meshes
                .Select(m => m.Name)
                .ToArray();

            string[] uniqueNames = this.SafeName(meshNames);

            for (int i = 0; i < this.modelSource.Meshes.Count; i++)
            {
                this.modelSource.Meshes[i].Name = uniqueNames[i];
            }
        }

        /// <summary>
        /// Converts one primitive into vertex buffer layouts over the shared buffer views. It
        /// returns null when there are no attributes, the mode is unsupported, the indices are
        /// unusable, or attribute counts differ.
        /// </summary>
        private MeshPrimitiveContent ImportMeshPrimitive(MeshPrimitive gltfMeshPrimitive)
        {
            int vertexAttribSize = this.GetSize(gltfMeshPrimitive.Attributes);
            if (vertexAttribSize == 0)
            {
                return null;
            }

            if (!gltfMeshPrimitive.Mode.ToEverginePrimitive(out PrimitiveTopology topology))
            {
                return null;
            }

            IndexBufferContent indexBuffer = null;
            if (gltfMeshPrimitive.Indices != null)
            {
                // A present index accessor that cannot be used, such as a non-scalar or float
                // type, rejects the whole primitive.
                indexBuffer = this.ImportIndexBuffer(gltfMeshPrimitive.Indices.Value);
                if (indexBuffer == null)
                {
                    return null;
                }
            }

            int targetSize = this.GetSize(gltfMeshPrimitive.Targets);
            MorphTargetDescription[] morphTargets = new MorphTargetDescription[targetSize];
            for (int i = 0; i < targetSize; i++)
            {
                morphTargets[i] = this.ImportMorphTarget(gltfMeshPrimitive.Targets[i]);
            }

            MeshPrimitiveContent primitiveMesh = new MeshPrimitiveContent
            {
                IsSkinned = targetSize > 0,
                Topology = topology,
                MorphTargetSlots = morphTargets,
                IndexBuffer = indexBuffer,
            };

            BoundingBox? bbox = null;
            List<Tuple<string, Accessor>> vertexData = new List<Tuple<string, Accessor>>();
            foreach (var vertexAttrib in gltfMeshPrimitive.Attributes)
            {
                // The raw glTF accessors are read here, not AccessorModel, because the layout
                // needs the original component type, offset and min/max.
                vertexData.Add(new Tuple<string, Accessor>(vertexAttrib.Key, this.gltf.Accessors[vertexAttrib.Value]));
            }

            // We need to create VertexBuffers with a BufferView associated
            vertexData.Sort((Tuple<string, Accessor> a, Tuple<string, Accessor> b) =>
            {
                // Sorting by buffer view and then by byte offset puts the attributes of an
                // interleaved view next to each other, in memory order. An attribute without a
                // buffer view throws InvalidOperationException here.
                var compare = a.Item2.BufferView.Value.CompareTo(b.Item2.BufferView.Value);
                if (compare == 0)
                {
                    compare = a.Item2.ByteOffset.CompareTo(b.Item2.ByteOffset);
                }

                return compare;
            });

            // All attributes of one primitive must describe the same number of vertices. The first
            // attribute after sorting sets that number.
            int expectedCount = vertexData.First().Item2.Count;

            List<VertexBufferContent> vbContents = new List<VertexBufferContent>();

            // Walking state: the view and layout currently being filled, and the byte offset where
            // the current vertex buffer starts. -1 forces a new buffer for the first attribute.
            int currentBufferView = -1;
            BufferViewModel currentBufferViewData = null;
            LayoutDescription currentDescription = null;
            int currentVertexOffset = 0;

            foreach (var vertexInfo in vertexData)
            {
                bool newVertexBuffer = false;

                var vertexAttribute = vertexInfo.Item1;
                var accessor = vertexInfo.Item2;

                // Check accessor count
                if (accessor.Count != expectedCount)
                {
                    return null;
                }

                VertexUsageFromString(vertexAttribute, out ElementSemanticType semantic, out uint index);

                // Only POSITION index 0 sets the bounds, from the accessor's first three min and
                // max values.
                if (semantic == ElementSemanticType.Position && index == 0)
                {
                    bbox = new BoundingBox(
                        new Vector3(accessor.Min[0], accessor.Min[1], accessor.Min[2]),
                        new Vector3(accessor.Max[0], accessor.Max[1], accessor.Max[2]));
                }

                if (semantic == ElementSemanticType.BlendIndices)
                {
                    primitiveMesh.IsSkinned = true;
                }

                // A change of buffer view always starts a new vertex buffer. The view is flagged
                // as vertex data, even when it also serves as an index buffer.
                if (accessor.BufferView != currentBufferView)
                {
                    newVertexBuffer = true;
                    currentBufferView = accessor.BufferView.Value;
                    currentBufferViewData = this.bufferViews[currentBufferView];
                    currentBufferViewData.Flags |= BufferFlags.VertexBuffer;
                    currentVertexOffset = accessor.ByteOffset;
                }

                // The element offset is measured from where the current vertex buffer starts.
                // Interleaved POSITION, NORMAL and TEXCOORD_0 at 0, 12 and 24 in a 32-byte stride
                // give offsets 0, 12 and 24 in one layout.
                int countOffset = accessor.ByteOffset - currentVertexOffset;
                // An offset beyond the stride means a separate block in the same view. With stride
                // 12, normals at byte 1200 start a new buffer at 1200 with element offset 0.
                // Against a null stride the comparison is false, so no split happens.
                if (countOffset > currentBufferViewData.Stride)
                {
                    newVertexBuffer = true;
                    currentVertexOffset = accessor.ByteOffset;
                    countOffset = 0;
                }

                var accessorFormat = GetFormat(accessor.ComponentType, accessor.Type, accessor.Normalized);

                // The element format comes from the unnormalized and normalized scalar and vector
                // formats. Matrix formats fall back to Float in ToElementFormat.
                var description = new ElementDescription(ToElementFormat(accessorFormat), semantic, index, countOffset);

                if (newVertexBuffer)
                {
                    // Each vertex buffer gets its own per-vertex layout. Later attributes are
                    // added to this layout until a new buffer starts.
                    currentDescription = new LayoutDescription(VertexStepFunction.PerVertexData, 0);
                    VertexBufferContent vbContent = new VertexBufferContent
                    {
                        BufferViewIndex = currentBufferView,
                        LayoutDescription = currentDescription,
                        VertexOffsetInBytes = (uint)accessor.ByteOffset,
                        VertexCount = (uint)accessor.Count,
                    };

                    vbContents.Add(vbContent);
                }

                currentDescription.Add(description);
                // A declared view stride overrides the layout stride. Without one, the layout
                // keeps whatever stride it computes from its elements.
                if (currentBufferViewData.Stride.HasValue)
                {
                    currentDescription.Stride = (uint)currentBufferViewData.Stride.Value;
                }
            }

            primitiveMesh.VertexBuffers = vbContents.ToArray();

            // The material index is set only when the primitive names a material. Otherwise
            // MeshPrimitiveContent keeps its own default.
            if (gltfMeshPrimitive.Material != null)
            {
                primitiveMesh.MaterialIndex = gltfMeshPrimitive.Material.Value;
            }

            // The box stays null when the primitive has no POSITION attribute with index 0.
            primitiveMesh.BoundingBox = bbox;

            return primitiveMesh;
        }

        /// <summary>
        /// Builds one morph target from its attribute-to-accessor map, keyed by semantic and index.
        /// Only the accessors are recorded, and the displacement data stays in the buffers.
        /// </summary>
        private MorphTargetDescription ImportMorphTarget(Dictionary<string, int> vertexAttributes)
        {
            MorphTargetDescription morphTarget = new MorphTargetDescription
            {
                VertexElements = new Dictionary<SemanticStruct, AccessorModel>(),
            };

            string targetName = null;
            foreach (var vertexAttrib in vertexAttributes)
            {
                VertexUsageFromString(vertexAttrib.Key, out ElementSemanticType semantic, out uint index);
                var semanticStruct = new SemanticStruct(semantic, index);

                AccessorModel accessorModel;
                // The name comes from the first accessor that has one. While targetName is still
                // null, each attribute tries again, so an unnamed first accessor does not block a
                // named second one.
                if (targetName == null)
                {
                    accessorModel = this.ImportAccessorAndName(vertexAttrib.Value, out targetName);
                }
                else
                {
                    accessorModel = this.ImportAccessor(vertexAttrib.Value);
                }

                morphTarget.VertexElements[semanticStruct] = accessorModel;
            }

            // With no accessor name at all, the shared counter supplies one, so two unnamed
            // targets become "MorphTarget0" and "MorphTarget1".
            morphTarget.Name = targetName ?? string.Format(DefaultMorphTargetName, this.morphTargetCount++);

            return morphTarget;
        }

        /// <summary>
        /// Maps accessor formats to vertex element formats of the same component type and width.
        /// Any format not listed, such as matrices, normalized floats or normalized unsigned ints,
        /// maps to Float.
        /// </summary>
        private static ElementFormat ToElementFormat(AccessorFormat format)
        {
            switch (format)
            {
                case AccessorFormat.Float:
                    return ElementFormat.Float;
                case AccessorFormat.Float2:
                    return ElementFormat.Float2;
                case AccessorFormat.Float3:
                    return ElementFormat.Float3;
                case AccessorFormat.Float4:
                    return ElementFormat.Float4;
                case AccessorFormat.Short:
                    return ElementFormat.Short;
                case AccessorFormat.Short2:
                    return ElementFormat.Short2;
                case AccessorFormat.Short3:
                    return ElementFormat.Short3;
                case AccessorFormat.Short4:
                    return ElementFormat.Short4;
                case AccessorFormat.ShortNormalized:
                    return ElementFormat.ShortNormalized;
                case AccessorFormat.ShortNormalized2:
                    return ElementFormat.Short2Normalized;
                case AccessorFormat.ShortNormalized3:
                    return ElementFormat.Short3Normalized;
                case AccessorFormat.ShortNormalized4:
                    return ElementFormat.Short4Normalized;
                case AccessorFormat.Byte:
                    return ElementFormat.Byte;
                case AccessorFormat.Byte2:
                    return ElementFormat.Byte2;
                case AccessorFormat.Byte3:
                    return ElementFormat.Byte3;
                case AccessorFormat.Byte4:
                    return ElementFormat.Byte4;
                case AccessorFormat.ByteNormalized:
                    return ElementFormat.ByteNormalized;
                case AccessorFormat.ByteNormalized2:
                    return ElementFormat.Byte2Normalized;
                case AccessorFormat.ByteNormalized3:
                    return ElementFormat.Byte3Normalized;
                case AccessorFormat.ByteNormalized4:
                    return ElementFormat.Byte4Normalized;
                case AccessorFormat.UnsignedShort:
                    return ElementFormat.UShort;
                case AccessorFormat.UnsignedShort2:
                    return ElementFormat.UShort2;
                case AccessorFormat.UnsignedShort3:
                    return ElementFormat.UShort3;
                case AccessorFormat.UnsignedShort4:
                    return ElementFormat.UShort4;
                case AccessorFormat.UnsignedShortNormalized:
                    return ElementFormat.UShortNormalized;
                case AccessorFormat.UnsignedShortNormalized2:
                    return ElementFormat.UShort2Normalized;
                case AccessorFormat.UnsignedShortNormalized3:
                    return ElementFormat.UShort3Normalized;
                case AccessorFormat.UnsignedShortNormalized4:
                    return ElementFormat.UShort4Normalized;
                case AccessorFormat.UnsignedByte:
                    return ElementFormat.UByte;
                case AccessorFormat.UnsignedByte2:
                    return ElementFormat.UByte2;
                case AccessorFormat.UnsignedByte3:
                    return ElementFormat.UByte3;
                case AccessorFormat.UnsignedByte4:
                    return ElementFormat.UByte4;
                case AccessorFormat.UnsignedByteNormalized:
                    return ElementFormat.UByteNormalized;
                case AccessorFormat.UnsignedByteNormalized2:
                    return ElementFormat.UByte2Normalized;
                case AccessorFormat.UnsignedByteNormalized3:
                    return ElementFormat.UByte3Normalized;
                case AccessorFormat.UnsignedByteNormalized4:
                    return ElementFormat.UByte4Normalized;
                case AccessorFormat.UnsignedInt:
                    return ElementFormat.UInt;
                case AccessorFormat.UnsignedInt2:
                    return ElementFormat.UInt2;
                case AccessorFormat.UnsignedInt3:
                    return ElementFormat.UInt3;
                case AccessorFormat.UnsignedInt4:
                    return ElementFormat.UInt4;
                default:
                    return ElementFormat.Float;
            }
        }

        /// <summary>
        /// Returns null for anything other than a scalar 16- or 32-bit integer accessor, and
        /// ImportMeshPrimitive then drops the primitive.
        /// </summary>
        private IndexBufferContent ImportIndexBuffer(int accessorId)
        {
            var indexBufferInfo = this.gltf.Accessors[accessorId];
            if (indexBufferInfo.Type != Accessor.TypeEnum.SCALAR)
            {
                return null;
            }

            IndexFormat indexFormat;
            switch (indexBufferInfo.ComponentType)
            {
                case Accessor.ComponentTypeEnum.UNSIGNED_SHORT:
                // Signed shorts are read as 16-bit unsigned indices as well.
                case Accessor.ComponentTypeEnum.SHORT:
                    indexFormat = IndexFormat.UInt16;
                    break;
                case Accessor.ComponentTypeEnum.UNSIGNED_INT:
                    indexFormat = IndexFormat.UInt32;
                    break;
                default:
                    return null;
            }

            // An accessor without a buffer view falls back to view 0. The chosen view is flagged
            // as index data.
            int bufferView = indexBufferInfo.BufferView.HasValue ? indexBufferInfo.BufferView.Value : 0;
            this.bufferViews[bufferView].Flags |= BufferFlags.IndexBuffer;

            return new IndexBufferContent()
            {
                BufferViewIndex = bufferView,
                Offset = (uint)indexBufferInfo.ByteOffset,
                IndexFormat = indexFormat,
                IndicesCount = (uint)indexBufferInfo.Count,
            };
        }
        #endregion

        #region Tracks
        /// <summary>
        /// Animations are stored by glTF index. The default name is written back onto the parsed
        /// animation, matching the clip names from ImportTrackInfos.
        /// </summary>
        private void ImportTracks()
        {
            var animationSize = this.GetSize(this.gltf.Animations);
            this.modelSource.Animations = new List<AnimationInfoPart>();
            for (int i = 0; i < animationSize; i++)
            {
                var gltfAnimation = this.gltf.Animations[i];
                gltfAnimation.Name = !string.IsNullOrEmpty(gltfAnimation.Name) ? gltfAnimation.Name : $"Track {i:000}";

                this.modelSource.Animations.Add(this.ImportTrack(gltfAnimation));
            }
        }

        private AnimationInfoPart ImportTrack(Animation gltfAnimation)
        {
            // An animation without channels gives a null entry, so the Animations list can contain
            // nulls.
            if (gltfAnimation.Channels == null)
            {
                return null;
            }

            AnimationInfoPart track = new AnimationInfoPart();

            int samplersCount = this.GetSize(gltfAnimation.Samplers);
            track.Samplers = new AnimationSamplerModel[samplersCount];
            // Samplers are imported in glTF order, because channels refer to them by index.
            for (int i = 0; i < samplersCount; i++)
            {
                var samplers = gltfAnimation.Samplers[i];
                track.Samplers[i] = this.ImportAnimationSamplers(samplers);
            }

            track.Name = gltfAnimation.Name;

            int channelCount = this.GetSize(gltfAnimation.Channels);
            track.Channels = new AnimationChannelModel[channelCount];
            for (int i = 0; i < channelCount; i++)
            {
                var channel = gltfAnimation.Channels[i];
                AnimationChannelModel channelData = this.ImportAnimationChannel(channel);
                if (channelData != null)
                {
                    // The track duration is the longest duration of its channels.
                    track.Duration = System.Math.Max(track.Duration, channelData.Duration);
                    track.Channels[i] = channelData;
                }
            }

            return track;
        }

        /// <summary>
        /// Wraps the keyframe time accessor and the value accessor. The keyframe count is the
        /// number of time entries.
        /// </summary>
        private AnimationSamplerModel ImportAnimationSamplers(AnimationSampler gltfAnimationSampler)
        {
            var accessorInput = this.ImportAccessor(gltfAnimationSampler.Input);
            var accessorOutput = this.ImportAccessor(gltfAnimationSampler.Output);

            AnimationSamplerModel sampler = new AnimationSamplerModel
            {
                Interpolation = (AnimationSamplerModel.InterpolationTypes)gltfAnimationSampler.Interpolation,
                Count = accessorInput.Count,
                Input = accessorInput,
                Output = accessorOutput,
            };

            return sampler;
        }

        /// <summary>
        /// The target node is required, and Node.Value throws when a channel has none. The target
        /// path is cast by numeric value, the same way as interpolation.
        /// </summary>
        private AnimationChannelModel ImportAnimationChannel(AnimationChannel gltfAnimationChannel)
        {
            return new AnimationChannelModel()
            {
                NodeIndex = gltfAnimationChannel.Target.Node.Value,
                Target = (AnimationChannelModel.AnimationChannelTargets)gltfAnimationChannel.Target.Path,
                Sampler = gltfAnimationChannel.Sampler,
            };
        }
        #endregion

        #region LODS
        /// <summary>
        /// LOD groups are built only from node-name suffixes.
        /// </summary>
        private void ImportLOD()
        {
            this.ImportLOD_NameConvention();
        }

        private void ImportLOD_NameConvention()
        {
            this.ImportLOD_NameConvention(this.rootNodes);
        }

        /// <summary>
        /// Groups sibling nodes by base name and LOD level, starting from the roots and recursing
        /// into each node's children. For example, siblings "Car", "Car_LOD1" and "Car_LOD2" form
        /// one group, with "Car" at level 0.
        /// </summary>
        private void ImportLOD_NameConvention(int[] nodes)
        {
            // Leaf nodes have null ChildIndices, which ends the recursion.
            if (nodes == null)
            {
                return;
            }

            Dictionary<string, Dictionary<int, List<int>>> candidates = new Dictionary<string, Dictionary<int, List<int>>>();

            // select potential candidates
            for (int i = 0; i < nodes.Length; i++)
            {
                int idx = nodes[i];
                var node = this.nodes[idx];

                // A name without a suffix counts as level 0 under its full name, so a plain name
                // can act as the base level for suffixed siblings.
                this.GetLODinfoByName(node.Name, out string realName, out int lodLevel);

                if (!candidates.TryGetValue(realName, out Dictionary<int, List<int>> lodCandidates))
                {
                    lodCandidates = new Dictionary<int, List<int>>();
                    candidates.Add(realName, lodCandidates);
                }

                if (!lodCandidates.TryGetValue(lodLevel, out List<int> nodeIdxs))
                {
                    nodeIdxs = new List<int>();
                    lodCandidates.Add(lodLevel, nodeIdxs);
                }

                nodeIdxs.Add(idx);

                // Children are grouped before this level's groups are stored, so deeper levels may
                // add to lod first.
                this.ImportLOD_NameConvention(node.ChildIndices);
            }

            foreach (var candidate in candidates)
            {
                var lodCandidates = candidate.Value;
                // A group counts only if it has more than one level and includes level 0. A lone
                // "Car_LOD1", or "Car_LOD1" with "Car_LOD2", is not treated as an LOD set.
                if (lodCandidates.Count > 1 && lodCandidates.ContainsKey(0))
                {
                    foreach (var lodCandidate in lodCandidates)
                    {
                        int lodLevel = lodCandidate.Key;
                        var nodeList = lodCandidate.Value;

                        // The array grows to hold the highest level seen. New slots get an empty
                        // node list and a ScreenCoverage of -1, and existing slots are kept.
                        if (this.lod == null || this.lod.Length <= lodLevel)
                        {
                            Array.Resize(ref this.lod, lodLevel + 1);
                            for (int i = 0; i < this.lod.Length; i++)
                            {
                                this.lod[i] = this.lod[i] ?? new LODContent()
                                {
                                    LOD = i,
                                    ScreenCoverage = -1,
                                    Nodes = new int[] { },
                                };
                            }
                        }

                        // Nodes of the same level from different groups are appended into one list
                        // per level.
                        this.lod[lodLevel].Nodes = this.lod[lodLevel].Nodes.Concat(nodeList).ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Splits a name into its base and its LOD level. "Wheel_LOD2" gives "Wheel" and 2, and a
        /// name without a suffix gives itself and 0. The return value says whether the digits
        /// parsed, and ImportLOD_NameConvention ignores it.
        /// </summary>
        private bool GetLODinfoByName(string name, out string realName, out int lodLevel)
        {
            bool isLod = false;

            var match = lodNameRegex.Match(name);
            if (match.Success)
            {
                realName = name.Substring(0, match.Index);
                // If the digits overflow an int, TryParse fails and sets the level to 0.
                isLod = int.TryParse(lodLevelRegex.Match(match.Value).Value, out lodLevel);
            }
            else
            {
                realName = name;
                lodLevel = 0;
            }

            return isLod;
        }
        #endregion

        /// <summary>
        /// Only a stream that this instance created is disposed. A caller's seekable stream stays
        /// open.
        /// </summary>
        protected override void Destroy()
        {
            if (this.streamOwner)
            {
                this.gltfStream.Dispose();
                this.gltfStream = null;
            }
        }
    }
}
