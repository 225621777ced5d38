/*
 * Deforms the meshes of the owner's MeshComponent with morph targets and bone joints, then hands
 * the deformed positions, normals and tangents to the render manager as ordinary vertex streams.
 * On attach, joints and the root joint are looked up by Guid and either a compute-shader path or a
 * CPU path is chosen. RefreshMeshes then rebuilds everything in order: ProcessMeshInfos records
 * per-mesh source pointers and offsets, CreateSkinningResources packs all meshes into shared
 * buffers, and AdaptSkinnedMesh points each render mesh at its slice of those buffers. Each
 * UpdateSkinnedMesh call recomputes bone matrices, compacts the positive morph weights and runs
 * morphing before skinning, so the morph result feeds the skinning step. Draw only copies
 * transforms, tags and flags onto the render meshes.
 */
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Managers;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using CommonBuffer = Evergine.Common.Graphics.Buffer;
using Mesh = Evergine.Framework.Graphics.Mesh;

namespace Evergine.Components.Graphics3D
{
    /// <summary>
    /// The renderer for a skinned mesh.
    /// </summary>
    public class SkinnedMeshRenderer : Drawable3D
    {
        /// <summary>
        /// Byte sizes used both for buffer descriptions and for unmanaged pointer arithmetic.
        /// Position, normal and morph-position buffers declare StructSize1 as their structured
        /// stride while being sized at StructSize3 per vertex, so a compute shader addresses them
        /// one float at a time.
        /// </summary>
        private static readonly int StructSize1 = Unsafe.SizeOf<float>();
        private static readonly int StructSize3 = Unsafe.SizeOf<Vector3>();
        private static readonly int StructSize4 = Unsafe.SizeOf<Vector4>();
        private static readonly int StructSize4x4 = Unsafe.SizeOf<Matrix4x4>();

        /// <summary>
        /// The maximum supported blend weights per vertex. This means that number of supported bone index and weights are:
        /// blendWeights / 4
        /// </summary>
        public static readonly byte MaxSupportedBlendWeights = 20;

        /// <summary>
        /// Derived in CreateSkinningResources as velocityEnabled and a Windows platform check; when
        /// true a previous-position buffer, an extra vertex stream and the PREV_POS material
        /// directive are created, and each update copies the last output into it.
        /// </summary>
        private bool computedVelocityEnabled = true;
        private bool velocityEnabled = true;

        /// <summary>
        /// Only a request: the compute path is used when this is true and the skinning scene
        /// manager also reports IsComputeEnabled; otherwise the CPU delegates and native memory are
        /// used.
        /// </summary>
        private bool useComputeSkinning = true;

        /// <summary>
        /// Set from the MeshContainer in CreateSkinningResources and so describe the container as a
        /// whole; per-mesh flags such as IsSkinned and HasMorphTargets are kept separately in each
        /// SkinnedMorphMeshInfo.
        /// </summary>
        private bool isSkinnedMesh;
        private bool isMorphMesh;

        /// <summary>
        /// If scene binding leaves this null, OnAttached creates a SkinningSceneManager and
        /// registers it, so it is non-null after attach.
        /// </summary>
        [BindSceneManager]
        private SkinningSceneManager skinningManager;

        /// <summary>
        /// Used to create every GPU buffer here and, in RefreshSkinMatrices, to read the device's
        /// matrix majorness.
        /// </summary>
        [BindService]
        private GraphicsContext graphicsContext;

        /// <summary>
        /// The mesh component.
        /// </summary>
        [BindComponent(false, true, BindComponentSource.Owner)]
        public MeshComponent MeshComponent;

        /// <summary>
        /// The render meshes.
        /// </summary>
        protected RenderMeshInfo[] renderMeshes;

        /// <summary>
        /// The material component.
        /// </summary>
        [BindComponent(true, true, BindComponentSource.Owner)]
        public List<MaterialComponent> Materials;

        #region Morphing internals

        /// <summary>
        /// The action to apply morphing.
        /// </summary>
        private Action<CommandBuffer> ApplyMorphing;

        /// <summary>
        /// The action to apply skinning.
        /// </summary>
        private Action<CommandBuffer> ApplySkinning;

        #endregion
        #region Skinning internals

        /// <summary>
        /// The root joint counter to detect changes.
        /// </summary>
        private int rootJointCounter;

        /// <summary>
        /// The weight threshold
        /// </summary>
        private const float WeightThreshold = 1.192092896E-07F;

        /// <summary>
        /// The invert bind poses.
        /// </summary>
        public Matrix4x4[] InverseBindPoses;

        /// <summary>
        /// The bones matrices.
        /// </summary>
        private Matrix4x4[] bones;

        /// <summary>
        /// The root joint.
        /// </summary>
        private Transform3D rootJoint;

        /// <summary>
        /// The root joint id.
        /// </summary>
        private Guid rootId;

        #endregion
        #region Shared memory buffers (Compute)

        /// <summary>
        /// The bone matrices buffer.
        /// </summary>
        private CommonBuffer boneBuffer;

        /// <summary>
        /// The output vertex position buffers used at rendering time
        /// </summary>
        private CommonBuffer positionBuffer;

        /// <summary>
        /// The output vertex normal buffers used at rendering time
        /// </summary>
        private CommonBuffer normalBuffer;

        /// <summary>
        /// The output vertex tangents buffers used at rendering time
        /// </summary>
        private CommonBuffer tangentBuffer;

        /// <summary>
        /// The bone index buffers
        /// </summary>
        private CommonBuffer boneIndicesBuffer;

        /// <summary>
        /// The bone weight buffers
        /// </summary>
        private CommonBuffer boneWeightsBuffer;

        /// <summary>
        /// The morph target indices buffer.
        /// </summary>
        private CommonBuffer morphIndicesBuffer;

        /// <summary>
        /// The morph target weights buffer.
        /// </summary>
        private CommonBuffer morphWeightsBuffer;

        /// <summary>
        /// The morph target's positions buffer.
        /// </summary>
        private CommonBuffer morphPositionsBuffer;

        /// <summary>
        /// The morph target's normals buffer.
        /// </summary>
        private CommonBuffer morphNormalsBuffer;

        /// <summary>
        /// The morph target's tangents buffer.
        /// </summary>
        private CommonBuffer morphTangentsBuffer;

        /// <summary>
        /// A buffer with the result of morphing (used as input to the skinning).
        /// </summary>
        private CommonBuffer outputMorphPositionBuffer;

        /// <summary>
        /// A buffer with the result of morphing (used as input to the skinning).
        /// </summary>
        private CommonBuffer outputMorphNormalBuffer;

        /// <summary>
        /// A buffer with the result of morphing (used as input to the skinning).
        /// </summary>
        private CommonBuffer outputMorphTangentBuffer;

        /// <summary>
        /// A buffer for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private CommonBuffer outputPositionBuffer;

        /// <summary>
        /// A buffer for each material that will containt the result of previous morphing+skining of the mesh.
        /// </summary>
        private CommonBuffer outputPositionBufferPrev;

        /// <summary>
        /// A buffer for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private CommonBuffer outputNormalBuffer;

        /// <summary>
        /// A buffer for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private CommonBuffer outputTangentBuffer;

        #endregion
        #region Shared memory buffers (CPU)

        /// <summary>
        /// The sparsed morph weights
        /// </summary>
        private float[] sparsedMorphWeights;

        /// <summary>
        /// The sparsed morph indices
        /// </summary>
        private int[] sparsedMorphIndices;

        /// <summary>
        /// The number of sparsed morph targets
        /// </summary>
        private int sparsedNumMorphTargets;

        /// <summary>
        /// The source vertex position buffers.
        /// </summary>
        private Vector3[] sourcePositions;

        /// <summary>
        /// The output vertex normal buffers.
        /// </summary>
        private Vector3[] sourceNormals;

        /// <summary>
        /// The output vertex tangents buffers.
        /// </summary>
        private Vector4[] sourceTangents;

        /// <summary>
        /// The bone index buffers.
        /// </summary>
        private uint[] sourceBoneIndices;

        /// <summary>
        /// The bone weight buffers.
        /// </summary>
        private Vector4[] sourceBoneWeights;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing of the mesh.
        /// </summary>
        private IntPtr morphResultPositionPtr;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing of the mesh.
        /// </summary>
        private IntPtr morphResultNormalPtr;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing of the mesh.
        /// </summary>
        private IntPtr morphResultTangentPtr;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private IntPtr outputPositionPtr;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private IntPtr outputNormalPtr;

        /// <summary>
        /// A memory area for each material that will containt the result of morphing+skining of the mesh.
        /// </summary>
        private IntPtr outputTangentPtr;

        /// <summary>
        /// The morph result position data
        /// </summary>
        private long morphResultPositionData;

        /// <summary>
        /// The morph result normal data
        /// </summary>
        private long morphResultNormalData;

        /// <summary>
        /// The morph result tangent data
        /// </summary>
        private long morphResultTangentData;

        /// <summary>
        /// The output position data
        /// </summary>
        private long outputPositionData;

        /// <summary>
        /// The output normal data
        /// </summary>
        private long outputNormalData;

        /// <summary>
        /// The output tangent data
        /// </summary>
        private long outputTangentData;

        /// <summary>
        /// The total skinned vertices
        /// </summary>
        private uint numSkinnedVertices;

        #endregion

        /// <summary>
        /// The skinned mesh info for each mesh.
        /// </summary>
        private SkinnedMorphMeshInfo[] skinnedMorphInfos;

        /// <summary>
        /// If velocity compute will be generated.
        /// </summary>
        public bool VelocityEnabled
        {
            get
            {
                return this.velocityEnabled;
            }

            set
            {
                // Unlike UseComputeSkinning there is no equality check, so assigning the same
                // value while attached still rebuilds the resources and render meshes.
                this.velocityEnabled = value;
                if (this.IsAttached)
                {
                    // RefreshMorphSkinning goes on to RefreshMeshes, which destroys the render
                    // meshes, clears the skinning resources and creates them again, so the buffers
                    // created by this first call are replaced by that second build.
                    this.RefreshSkinningResources();
                    this.RefreshMorphSkinning();
                }
            }
        }

        /// <summary>
        /// Gets or sets the morph target weights.
        /// </summary>
        public float[] MorphTargetWeights { get; set; }

        /// <summary>
        /// The joint ids of joints.
        /// </summary>
        private Guid[] jointIds;

        /// <summary>
        /// Gets or sets the joint ids of joints.
        /// </summary>
        public Guid[] JointIds
        {
            get
            {
                return this.jointIds;
            }

            set
            {
                // Only the joints array is re-resolved here; the bones array and the bone buffer
                // are sized from joints.Length in CreateSkinningResources, so a different joint
                // count takes effect on the next resource rebuild.
                this.jointIds = value;
                if (this.IsAttached)
                {
                    this.RefreshJoints();
                }
            }
        }

        /// <summary>
        /// The cached joint transform update counter.
        /// </summary>
        private int[] cachedTransformUpdate;

        /// <summary>
        /// The Joints transform3D.
        /// </summary>
        private Transform3D[] joints;

        /// <summary>
        /// Gets the Joints.
        /// </summary>
        public Transform3D[] Joints => this.joints;

        /// <summary>
        /// The bool to indicates if root joint should be updated.
        /// </summary>
        private bool rootJointChanged;

        /// <summary>
        /// The inverse bind pose of root.
        /// </summary>
        private Matrix4x4 rootInverseBindPose;

        /// <summary>
        /// Gets the RootJoint of skinning.
        /// </summary>
        public Transform3D RootJoint => this.rootJoint;

        /// <summary>
        /// If true, uses ComputeShader to compute skinning. Be default true.
        /// </summary>
        public bool UseComputeSkinning
        {
            get
            {
                return this.useComputeSkinning;
            }

            set
            {
                // Skips the rebuild when the value does not change, because switching paths
                // recreates every buffer and render mesh.
                if (this.useComputeSkinning != value)
                {
                    this.useComputeSkinning = value;
                    if (this.IsAttached)
                    {
                        this.RefreshSkinningResources();
                        this.RefreshMorphSkinning();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the RootJointId of skinning.
        /// </summary>
        public Guid RootJointId
        {
            get
            {
                return this.rootId;
            }

            set
            {
                // The flag makes the next RefreshSkinMatrices recompute every bone matrix, even
                // those whose joint has not moved; UpdateSkinnedMesh clears it at its end.
                this.rootId = value;
                this.rootJointChanged = true;
                if (this.IsAttached)
                {
                    // RefreshRootJoint also picks a new root inverse bind pose, but existing
                    // render meshes keep the value passed to their constructor until RefreshMeshes
                    // builds them again.
                    this.RefreshRootJoint();
                }
            }
        }

        /// <summary>
        /// Gets the skinned position buffer.
        /// </summary>
        public CommonBuffer SkinnedPositionBuffer => this.outputPositionBuffer;

        /// <summary>
        /// Gets the skinned normal buffer.
        /// </summary>
        public CommonBuffer SkinnedNormalBuffer => this.outputNormalBuffer;

        /// <summary>
        /// Gets the skinned tangents buffer.
        /// </summary>
        public CommonBuffer SkinnedTangentBuffer => this.outputTangentBuffer;

        /// <summary>
        /// Gets the skinned position data.
        /// </summary>
        public long SkinnedPositionData => this.outputPositionData;

        /// <summary>
        /// Gets the skinned normal data.
        /// </summary>
        public long SkinnedNormalData => this.outputNormalData;

        /// <summary>
        /// Gets the skinned tangent data.
        /// </summary>
        public long SkinnedTangentData => this.outputTangentData;

        /// <summary>
        /// Gets the number of skinned vertices.
        /// </summary>
        public uint NumSkinnedVertices => this.numSkinnedVertices;

        /// <summary>
        /// Override to attach event handlers and create the skinning resources.
        /// </summary>
        protected override bool OnAttached()
        {
            // A renderer attached to a scene without a SkinningSceneManager creates and registers
            // one, so RefreshMorphSkinning and the activation methods below can use it without
            // null checks.
            if (this.skinningManager == null)
            {
                this.skinningManager = new SkinningSceneManager();
                this.Managers.AddManager(this.skinningManager);
            }

            // Mesh and material changes trigger rebuilds; the same handlers are removed in
            // OnDetached, so both lists must not change between attach and detach or a handler
            // would stay attached.
            this.MeshComponent.ChangedMesh += this.OnChangedMesh;

            for (int i = 0; i < this.Materials.Count; i++)
            {
                this.Materials[i].ChangedMaterial += this.OnChangeMaterial;
            }

            // Order matters: RefreshJoints must fill the joints array before RefreshMorphSkinning
            // reaches CreateSkinningResources, which sizes the bones array from joints.Length, and
            // RefreshRootJoint must run before RefreshMeshes passes rootInverseBindPose into each
            // RenderMeshInfo.
            this.RefreshRootJoint();
            this.RefreshJoints();
            this.RefreshMorphSkinning();

            // The base result is returned after the meshes are built, so render objects already
            // exist when the base attach logic runs.
            return base.OnAttached();
        }

        /// <summary>
        /// Binds the two delegates that UpdateSkinnedMesh invokes to either the compute or the CPU
        /// implementations, then rebuilds meshes so the buffers match the chosen path; the path
        /// check must agree with the one in CreateSkinningResources and ProcessMeshInfos, which
        /// repeat the same condition.
        /// </summary>
        private void RefreshMorphSkinning()
        {
            // Both delegates are always switched together, because the CPU morphing writes into
            // native memory that the CPU skinning reads and the compute morphing writes GPU
            // buffers that the compute skinning reads.
            if (this.UseComputeSkinning && this.skinningManager.IsComputeEnabled)
            {
                this.ApplySkinning = this.ApplyComputeSkinning;
                this.ApplyMorphing = this.ApplyComputeMorphing;
            }
            else
            {
                this.ApplySkinning = this.ApplyCPUSkinning;
                this.ApplyMorphing = this.ApplyCPUMorphing;
            }

            this.RefreshMeshes();
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // When renderMeshes is null, the lifted comparison with a null length is false, so the
            // loop body never runs.
            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = true;
            }

            // Registration with the scene manager is what ties this renderer into per-update
            // skinning; it is undone in OnDeactivated.
            this.skinningManager.RegisterSkinnedRenderer(this);
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                this.renderMeshes[i].IsEnabled = false;
            }

            // The render meshes are disabled rather than removed, so reactivation only needs to
            // set IsEnabled again.
            this.skinningManager?.UnregisterSkinnedRenderer(this);
        }

        /// <summary>
        /// Override to detach event handlers and release the skinning resources.
        /// </summary>
        protected override void OnDetached()
        {
            // Detaching clears resources and then calls DestroyMeshes, which clears them once
            // more; the second clear finds null buffers and zero pointers, and FreeHGlobal does
            // nothing for IntPtr.Zero.
            base.OnDetached();

            this.MeshComponent.ChangedMesh -= this.OnChangedMesh;

            for (int i = 0; i < this.Materials.Count; i++)
            {
                this.Materials[i].ChangedMaterial -= this.OnChangeMaterial;
            }

            this.ClearSkinningResources();
            this.DestroyMeshes();
        }

        /// <summary>
        /// Called when the mesh changes.
        /// </summary>
        /// <param name="sender">The source of event.</param>
        /// <param name="e">The mesh added to the mesh container.</param>
        private void OnChangedMesh(object sender, MeshContainer e)
        {
            // Any mesh change rebuilds all render meshes and all shared buffers, since each mesh's
            // slice offset depends on the vertex counts of the meshes before it.
            this.RefreshMeshes();
        }

        /// <summary>
        /// Called when [changed material].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="m">The material.</param>
        private void OnChangeMaterial(object sender, Material m)
        {
            // The event sender is the material component whose material changed; only render
            // meshes bound to that component are updated.
            var materialComponent = sender as MaterialComponent;
            this.RefreshMaterial(materialComponent);
        }

        private void RefreshRootJoint()
        {
            // Without joint ids the previous rootJoint and rootInverseBindPose are kept, which may
            // be null and identity before the first successful call.
            if (this.Owner.IsDestroyed || this.jointIds == null)
            {
                return;
            }

            // Update root joint:
            if (this.rootId != Guid.Empty)
            {
                // Falls back to the owner's Transform when the entity is not found or has no
                // Transform3D, so rootJoint is non-null whenever jointIds is set.
                this.rootJoint = this.Managers.EntityManager.Find(this.rootId)?.FindComponent<Transform3D>(true) ?? this.Transform;
            }
            else
            {
                this.rootJoint = this.Transform;
            }

            // The root inverse bind pose is the bind pose of the first joint whose id equals
            // rootId, else identity. Example: jointIds [A, R, C] with rootId R selects
            // InverseBindPoses[1]. InverseBindPoses must be at least as long as jointIds.
            Matrix4x4 newRootInverseBindPose = Matrix4x4.Identity;
            for (int i = 0; i < this.jointIds.Length; i++)
            {
                if (this.jointIds[i] == this.rootId)
                {
                    newRootInverseBindPose = this.InverseBindPoses[i];
                    break;
                }
            }

            this.rootInverseBindPose = newRootInverseBindPose;
        }

        /// <summary>
        /// Create Mesh Resources.
        /// </summary>
        protected virtual void RefreshMeshes()
        {
            // DestroyMeshes also releases the skinning buffers, so everything below is built from
            // scratch on every refresh.
            this.DestroyMeshes();

            // With no meshes nothing is rebuilt; the array still holds the render meshes just
            // removed and disposed.
            if ((this.MeshComponent?.Meshes) == null)
            {
                return;
            }

            // Force memory area
            this.MeshComponent.Model?.RetainCPUBuffer();

            // Create compute resources
            this.RefreshSkinningResources();

            // Create render meshes structures
            Array.Resize(ref this.renderMeshes, this.MeshComponent.Meshes.Count);

            // renderMeshes, MeshComponent.Meshes and skinnedMorphInfos all share index i, so the
            // resize keeps one render mesh per source mesh; ProcessMeshInfos must already have
            // sized skinnedMorphInfos to the mesh count.
            for (int i = 0; i < this.renderMeshes.Length; i++)
            {
                var mesh = this.MeshComponent.Meshes[i];

                // The material is chosen by matching a component's AsignedTo with the model's
                // material name for this mesh, falling back to the first component. Example: model
                // name "Skin" and components assigned to "Body" and "Skin" picks the second; with
                // no match the first is used. It stays null when there are no components or the
                // model lacks an entry for the mesh.
                Material material = null;
                if (this.Materials != null &&
                    this.Materials.Count > 0 &&
                    this.MeshComponent.Model.Materials != null &&
                    this.MeshComponent.Model.Materials.Count > mesh.MaterialIndex)
                {
                    var fileMaterialName = this.MeshComponent.Model.Materials[mesh.MaterialIndex].Item1;
                    var materialComponent = this.Materials.Where(m => m.AsignedTo == fileMaterialName).FirstOrDefault();

                    if (materialComponent != null)
                    {
                        material = materialComponent.Material;
                    }
                    else
                    {
                        material = this.Materials[0].Material;
                    }
                }

                // The adapted mesh reads positions, normals and tangents from the shared output
                // buffers, which CreateSkinningResources must have created in the
                // RefreshSkinningResources call above.
                var adaptedMesh = this.AdaptSkinnedMesh(mesh, this.skinnedMorphInfos[i]);

                // Create the render mesh info
                this.renderMeshes[i] = new RenderMeshInfo(adaptedMesh, material, this.rootInverseBindPose)
                {
                    MeshOrderBias = this.OrderBias,
                    IsEnabled = this.IsActivated,
                    FlipWinding = mesh.IndexBuffer.FlipWinding
                };

                // Add to RenderManager
                this.RenderManager.AddRenderObject(this.renderMeshes[i], this);
            }
        }

        /// <summary>
        /// Builds a mesh that keeps the source index buffer and topology but redirects position,
        /// normal and tangent streams to this renderer's output buffers at the mesh's own slice.
        /// Every other element stays in its original buffer under a filtered layout. The bounding
        /// box is copied from the source mesh.
        /// </summary>
        private Mesh AdaptSkinnedMesh(Mesh mesh, SkinnedMorphMeshInfo skinnedMeshInfo)
        {
            var newVertexBuffers = new List<VertexBuffer>();
            for (int bufferIndex = 0; bufferIndex < mesh.VertexBuffers.Length; bufferIndex++)
            {
                var vertexBuffer = mesh.VertexBuffers[bufferIndex];
                // A new buffer for the original data is only needed if it has some element other
                // than position, normal or tangent; a buffer holding only those three is dropped
                // completely.
                bool newBufferIsNeeded = false;
                List<ElementDescription> newElements = new List<ElementDescription>();
                for (int i = 0; i < vertexBuffer.LayoutDescription.Elements.Count; i++)
                {
                    ElementDescription element = vertexBuffer.LayoutDescription.Elements[i];
                    switch (element.Semantic)
                    {
                        // The byte offset into the shared output buffer is the mesh's first vertex
                        // times the per-vertex size. Example: if PositionSize is 3 and the mesh
                        // starts at vertex 1000, the slice starts at byte 12000.
                        case ElementSemanticType.Position:
                            var positionLayout = new LayoutDescription
                            {
                                Stride = sizeof(float) * Constants.PositionSize
                            };

                            // Element offset 0 because the output buffer holds tightly packed
                            // positions with no other data between them.
                            positionLayout.Elements.Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, element.SemanticIndex, 0));

                            var positionBufferGPU = new VertexBuffer(
                                buffer: this.outputPositionBuffer,
                                layoutDescription: positionLayout,
                                offset: (int)skinnedMeshInfo.PositionOffset * sizeof(float) * Constants.PositionSize,
                                size: (int)skinnedMeshInfo.NumVertices * sizeof(float) * Constants.PositionSize,
                                data: 0);

                            newVertexBuffers.Add(positionBufferGPU);

                            // The previous frame's positions are exposed as a second Position
                            // stream with the next semantic index, which is what the PREV_POS
                            // directive added to materials in CreateSkinningResources expects.
                            if (this.computedVelocityEnabled)
                            {
                                var prevPositionLayout = new LayoutDescription
                                {
                                    Stride = sizeof(float) * Constants.PositionSize
                                };

                                prevPositionLayout.Elements.Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Position, element.SemanticIndex + 1, 0));

                                var prevPositionBufferGPU = new VertexBuffer(
                                    buffer: this.outputPositionBufferPrev,
                                    layoutDescription: prevPositionLayout,
                                    offset: (int)skinnedMeshInfo.PositionOffset * sizeof(float) * Constants.PositionSize,
                                    size: (int)skinnedMeshInfo.NumVertices * sizeof(float) * Constants.PositionSize,
                                    data: 0);

                                newVertexBuffers.Add(prevPositionBufferGPU);
                            }

                            break;
                        // Normals use their own offset, which only counts meshes that have
                        // normals, so it can differ from PositionOffset.
                        case ElementSemanticType.Normal:
                            var normalLayout = new LayoutDescription
                            {
                                Stride = sizeof(float) * Constants.NormalSize
                            };

                            normalLayout.Elements.Add(new ElementDescription(ElementFormat.Float3, ElementSemanticType.Normal, element.SemanticIndex, 0));

                            var normalBufferGPU = new VertexBuffer(
                                buffer: this.outputNormalBuffer,
                                layoutDescription: normalLayout,
                                offset: (int)skinnedMeshInfo.NormalOffset * sizeof(float) * Constants.NormalSize,
                                size: (int)skinnedMeshInfo.NumVertices * sizeof(float) * Constants.NormalSize,
                                data: 0);

                            newVertexBuffers.Add(normalBufferGPU);
                            break;
                        // Tangents are four floats, matching the Vector4 data
                        // CreateSkinningResources writes into the output tangent buffer.
                        case ElementSemanticType.Tangent:
                            var tangentLayout = new LayoutDescription
                            {
                                Stride = sizeof(float) * Constants.TangentSize
                            };

                            tangentLayout.Elements.Add(new ElementDescription(ElementFormat.Float4, ElementSemanticType.Tangent, element.SemanticIndex, 0));

                            var tangentBufferGPU = new VertexBuffer(
                                buffer: this.outputTangentBuffer,
                                layoutDescription: tangentLayout,
                                offset: (int)skinnedMeshInfo.TangentOffset * sizeof(float) * Constants.TangentSize,
                                size: (int)skinnedMeshInfo.NumVertices * sizeof(float) * Constants.TangentSize,
                                data: 0);

                            newVertexBuffers.Add(tangentBufferGPU);
                            break;
                        // Any other element keeps its original offset, and the new layout below
                        // keeps the old stride, so the remaining data is read from the same bytes
                        // as before.
                        default:
                            newBufferIsNeeded = true;
                            newElements.Add(element);
                            break;
                    }
                }

                if (newBufferIsNeeded)
                {
                    var oldLayout = vertexBuffer.LayoutDescription;
                    var newLayout = new LayoutDescription
                    {
                        Elements = newElements,
                        StepFunction = oldLayout.StepFunction,
                        StepRate = oldLayout.StepRate,
                        Stride = oldLayout.Stride
                    };

                    // Same buffer, offset and size as the original, only with the filtered layout.
                    var buffer = new VertexBuffer(vertexBuffer.Buffer, newLayout, vertexBuffer.Offset, vertexBuffer.Size, 0);
                    newVertexBuffers.Add(buffer);
                }
            }

            // Material index 0 since the render mesh receives its material directly from
            // RefreshMeshes.
            var newMesh = new Mesh(
                vertexBuffers: newVertexBuffers.ToArray(),
                indexBuffer: mesh.IndexBuffer,
                primitiveTopology: mesh.PrimitiveTopology,
                primitiveCount: mesh.PrimitiveCount,
                vertexOffset: mesh.VertexOffset,
                materialIndex: 0);
            newMesh.AllowBatching = false;

            // Persist the original mesh BoundingBox in order to be able to properly calculate the skinned mesh BoundingBox.
            newMesh.BoundingBox = mesh.BoundingBox;

            return newMesh;
        }

        /// <summary>
        /// Process material change, updating the shader and parameters of the render object root.
        /// </summary>
        /// <param name="materialComponent">Changed material.</param>
        protected void RefreshMaterial(MaterialComponent materialComponent)
        {
            // Returns quietly when not attached because renderMeshes and the mesh list may not
            // match yet.
            if (!this.IsAttached)
            {
                return;
            }

            // The first component also serves meshes whose model material name is empty.
            // RefreshMeshes instead falls back to the first component for any unmatched name, so
            // the two rules differ for non-empty names that match no component.
            bool isRoot = materialComponent == this.Materials[0];

            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                var mesh = this.MeshComponent.Meshes[i];
                // Meshes with no model material entry are skipped, which leaves their material
                // unchanged.
                if (this.MeshComponent.Model.Materials == null ||
                    this.MeshComponent.Model.Materials.Count <= mesh.MaterialIndex)
                {
                    continue;
                }

                var fileMaterialName = this.MeshComponent.Model.Materials[mesh.MaterialIndex].Item1;
                if (materialComponent.AsignedTo == fileMaterialName ||
                    (string.IsNullOrEmpty(fileMaterialName) && isRoot))
                {
                    this.renderMeshes[i].SetMaterial(materialComponent.Material);
                }
            }
        }

        /// <summary>
        /// Destroy the meshes created
        /// </summary>
        protected void DestroyMeshes()
        {
            // Clearing resources here means any caller that rebuilds meshes must recreate the
            // resources afterwards, as RefreshMeshes does.
            this.ClearSkinningResources();

            if (this.renderMeshes != null)
            {
                // Each render mesh is removed from the render manager before being disposed; the
                // array itself is kept and overwritten by the next RefreshMeshes.
                for (int i = 0; i < this.renderMeshes?.Length; i++)
                {
                    this.RenderManager.RemoveRenderObject(this.renderMeshes[i]);
                    this.renderMeshes[i].Dispose();
                }
            }
        }

        /// <inheritdoc/>
        public override void UpdatePreWorldMatrix()
        {
            // Joints are also told to update their previous world matrices; entries are null for
            // ids that RefreshJoints could not resolve, hence the null-conditional call.
            base.UpdatePreWorldMatrix();

            // joints is never null after attach, because RefreshJoints calls Array.Resize, which
            // creates a zero-length array when the ids are null.
            foreach (var joint in this.joints)
            {
                joint?.UpdatedPreWorldMatrix();
            }
        }

        /// <summary>
        /// Do rendering operation.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        public override void Draw(DrawContext drawContext)
        {
            // No model means nothing to update; render meshes keep their last transforms.
            if (this.MeshComponent.Model == null)
            {
                return;
            }

            string tag = this.Owner.Tag;

            for (int i = 0; i < this.renderMeshes?.Length; i++)
            {
                RenderMeshInfo renderMesh = this.renderMeshes[i];
                ref SkinnedMorphMeshInfo skinnedMorphInfo = ref this.skinnedMorphInfos[i];

                renderMesh.Tag = tag;
                renderMesh.IsCullingEnabled = this.IsCullingEnabled;
                // Skinned meshes take the root joint's world transform because RefreshSkinMatrices
                // multiplies each bone matrix by the root joint's inverse world matrix, so the
                // skinned vertices are in root-joint space; unskinned meshes use the owner's
                // transform.
                if (skinnedMorphInfo.IsSkinned)
                {
                    renderMesh.Transform = this.rootJoint.WorldTransform;
                    renderMesh.preTransform = this.rootJoint.PreWorldTransform;
                }
                else
                {
                    renderMesh.Transform = this.Transform.WorldTransform;
                    renderMesh.preTransform = this.Transform.PreWorldTransform;
                }

                renderMesh.MeshOrderBias = this.OrderBias;
                renderMesh.RenderFlags = this.RenderFlags;
            }
        }

        #region Skinning/Morphing

        /// <summary>
        /// Resources are always recreated from scratch, and the result depends on the current mesh
        /// container, joints and path selection.
        /// </summary>
        private void RefreshSkinningResources()
        {
            this.ClearSkinningResources();
            this.CreateSkinningResources();
        }

        /// <summary>
        /// Packs the source data of all meshes into contiguous arrays, creates GPU buffers for the
        /// compute path or native copies for the CPU path, and finally wires the compute objects.
        /// ProcessMeshInfos must run first since it fills skinnedMorphInfos with the offsets every
        /// loop below relies on.
        /// </summary>
        private unsafe void CreateSkinningResources()
        {
            // If compute version is activated
            var useComputeShaderMethod = this.UseComputeSkinning && this.skinningManager.IsComputeEnabled;

            // Velocity data is only produced on Windows, whatever VelocityEnabled is set to.
            this.computedVelocityEnabled = this.velocityEnabled && OperatingSystemHelper.IsOSPlatform(PlatformType.Windows);

            // A container with a skin is treated as skinned as a whole; which meshes really carry
            // blend data is decided per mesh in ProcessMeshInfos.
            this.isSkinnedMesh = this.MeshComponent.MeshContainer.Skin != null;
            this.isMorphMesh = this.MeshComponent.MeshContainer.MorphTargetCount > 0;

            if (this.isSkinnedMesh)
            {
                // Create bones array
                if (this.bones == null || this.bones.Length != this.joints.Length)
                {
                    // The bones array is reused when its length already matches the joint count,
                    // and it is never released by ClearSkinningResources.
                    this.bones = new Matrix4x4[this.joints.Length];
                }

                // Create bones buffer
                if (useComputeShaderMethod)
                {
                    // The bone buffer only exists on the compute path; the CPU path reads the
                    // bones array directly.
                    this.CreateBoneBuffer();
                }
            }

            // Create resources with the maximum size
            this.ProcessMeshInfos(
                out uint totalPositionCount,
                out uint totalNormalCount,
                out uint totalTangentCount,
                out uint totalMaxWeightsCount,
                out uint totalMorphPositionCount,
                out uint totalMorphNormalCount,
                out uint totalMorphTangentCount);

            // Create shared resources
            if (totalPositionCount > 0)
            {
                // Source positions of all meshes packed in mesh order; mesh i occupies entries
                // from its PositionOffset for NumVertices entries.
                Vector3[] positionData = new Vector3[totalPositionCount];
                Vector4[] bonesWeightData = null;
                Vector3[] morphPositionData = null;
                Vector3[] morphNormalData = null;
                Vector4[] morphTangentData = null;
                float[] maxWeightPerVertex = null;
                uint[] bonesIndicesData = null;

                // The check is on the bones array, which persists once created, rather than on
                // isSkinnedMesh.
                if (this.bones != null)
                {
                    // Each vertex has one Vector4 weight entry and one group of JointsPerVertex
                    // indices per blend set, sized for the largest set count of any mesh. Example:
                    // 1000 vertices and 2 sets give 2000 weight entries, and with four joints per
                    // vertex 8000 index entries.
                    bonesIndicesData = new uint[totalPositionCount * Constants.JointsPerVertex * totalMaxWeightsCount];
                    bonesWeightData = new Vector4[totalPositionCount * totalMaxWeightsCount];
                    maxWeightPerVertex = new float[totalPositionCount];
                }

                // The sparse arrays are sized to the full target count because in the worst case
                // every weight is positive.
                if (this.MeshComponent.MeshContainer.MorphTargets != null)
                {
                    morphPositionData = new Vector3[totalMorphPositionCount];
                    morphNormalData = new Vector3[totalMorphNormalCount];
                    morphTangentData = new Vector4[totalMorphTangentCount];

                    // Sparsed
                    var morphTargetCount = this.MeshComponent.MeshContainer.MorphTargetCount;
                    this.sparsedMorphIndices = new int[morphTargetCount];
                    this.sparsedMorphWeights = new float[morphTargetCount];
                }

                // Running write cursors into the packed arrays. In the skinning part,
                // inputNormalsOffset counts bone-weight entries written and inputTangentsOffset
                // counts bone-index entries written.
                int inputPositionsOffset = 0;
                int inputNormalsOffset = 0;
                int inputTangentsOffset = 0;
                int morphPositionsOffset = 0;
                int morphNormalsOffset = 0;
                int morphTangentsOffset = 0;
                for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
                {
                    ref var inputInfo = ref this.skinnedMorphInfos[i];

                    // The start of this mesh in the position and weight arrays, saved so the
                    // skinning passes below can rewind to it.
                    int inputPositionOffset = inputPositionsOffset;
                    int inputNormalOffset = inputNormalsOffset;

                    // positions
                    for (long j = 0; j < inputInfo.NumVertices; j++)
                    {
                        // Reads through the vertex buffer's stride, so interleaved source layouts
                        // are copied into a tightly packed array.
                        positionData[inputPositionsOffset] = Unsafe.Read<Vector3>((void*)(inputInfo.InputPositionData + inputInfo.InputPositionOffset + (j * inputInfo.InputPositionStride)));
                        inputPositionsOffset++;
                    }

                    // Skinning
                    if (inputInfo.IsSkinned)
                    {
                        // For every blend set the position cursor is rewound, so
                        // maxWeightPerVertex gathers the total weight of a vertex across all its
                        // sets. Example: set 0 weights (0.5, 0.3, 0, 0) and set 1 weights (0.4, 0,
                        // 0, 0) add up to 1.2.
                        for (var bId = 0L; bId < inputInfo.BlendInfos.Length; bId++)
                        {
                            // Just reset inputPositionsOffset
                            inputPositionsOffset = inputPositionOffset;

                            var blendInfo = inputInfo.BlendInfos[bId];

                            for (var j = 0L; j < inputInfo.NumVertices; j++)
                            {
                                var weights = Unsafe.Read<Vector4>((void*)(blendInfo.BlendWeightsData + blendInfo.BlendWeightsSourceOffset + (j * blendInfo.BlendWeightsStride)));
                                maxWeightPerVertex[inputPositionsOffset] += weights.X + weights.Y + weights.Z + weights.W;
                                // Weights are stored set by set: all vertices of set 0, then all
                                // vertices of set 1, matching the BlendWeightsOutputOffset of each
                                // set.
                                bonesWeightData[inputNormalsOffset] = weights;
                                inputNormalsOffset++;
                                inputPositionsOffset++;
                            }

                            // Whatever the source index format, every index is widened to a uint;
                            // UShort4 and any unlisted format are read as four ushorts.
                            switch (blendInfo.BlendIndicesFormat)
                            {
                                case ElementFormat.UByte4:
                                    for (var j = 0L; j < inputInfo.NumVertices; j++)
                                    {
                                        var ptr = blendInfo.BlendIndicesData + blendInfo.BlendIndicesSourceOffset + (j * blendInfo.BlendIndicesStride);
                                        bonesIndicesData[inputTangentsOffset] = Unsafe.Read<byte>((void*)ptr);
                                        bonesIndicesData[inputTangentsOffset + 1] = Unsafe.Read<byte>((void*)(ptr + 1));
                                        bonesIndicesData[inputTangentsOffset + 2] = Unsafe.Read<byte>((void*)(ptr + 2));
                                        bonesIndicesData[inputTangentsOffset + 3] = Unsafe.Read<byte>((void*)(ptr + 3));
                                        inputTangentsOffset += Constants.JointsPerVertex;
                                    }

                                    break;
                                case ElementFormat.UInt4:
                                    for (var j = 0L; j < inputInfo.NumVertices; j++)
                                    {
                                        var ptr = blendInfo.BlendIndicesData + blendInfo.BlendIndicesSourceOffset + (j * blendInfo.BlendIndicesStride);
                                        bonesIndicesData[inputTangentsOffset] = Unsafe.Read<uint>((void*)ptr);
                                        bonesIndicesData[inputTangentsOffset + 1] = Unsafe.Read<uint>((void*)(ptr + 4));
                                        bonesIndicesData[inputTangentsOffset + 2] = Unsafe.Read<uint>((void*)(ptr + 8));
                                        bonesIndicesData[inputTangentsOffset + 3] = Unsafe.Read<uint>((void*)(ptr + 12));
                                        inputTangentsOffset += Constants.JointsPerVertex;
                                    }

                                    break;
                                case ElementFormat.UShort4:
                                default:
                                    for (var j = 0L; j < inputInfo.NumVertices; j++)
                                    {
                                        var ptr = blendInfo.BlendIndicesData + blendInfo.BlendIndicesSourceOffset + (j * blendInfo.BlendIndicesStride);

                                        bonesIndicesData[inputTangentsOffset] = Unsafe.Read<ushort>((void*)ptr);
                                        bonesIndicesData[inputTangentsOffset + 1] = Unsafe.Read<ushort>((void*)(ptr + 2));
                                        bonesIndicesData[inputTangentsOffset + 2] = Unsafe.Read<ushort>((void*)(ptr + 4));
                                        bonesIndicesData[inputTangentsOffset + 3] = Unsafe.Read<ushort>((void*)(ptr + 6));
                                        inputTangentsOffset += Constants.JointsPerVertex;
                                    }

                                    break;
                            }
                        }

                        // The second pass divides every weight by its vertex's total so the
                        // weights of one vertex sum to 1. Example: 0.5 / 1.2 is about 0.417. A
                        // vertex whose weights sum to zero divides zero by zero and gets NaN
                        // weights.
                        inputNormalsOffset = inputNormalOffset;
                        for (var bId = 0L; bId < inputInfo.BlendInfos.Length; bId++)
                        {
                            // Just reset inputPositionsOffset
                            inputPositionsOffset = inputPositionOffset;
                            for (var j = 0L; j < inputInfo.NumVertices; j++)
                            {
                                bonesWeightData[inputNormalsOffset] /= maxWeightPerVertex[inputPositionsOffset];
                                inputNormalsOffset++;
                                inputPositionsOffset++;
                            }
                        }
                    }

                    // Morphing
                    if (inputInfo.HasMorphTargets)
                    {
                        // Target k of mesh i is copied to the running morph cursor, which follows
                        // the same order ProcessMeshInfos used when assigning each slot's
                        // PositionOffset.
                        for (int k = 0; k < this.MeshComponent.MeshContainer.MorphTargetCount; k++)
                        {
                            var morph = this.MeshComponent.MeshContainer.MorphTargets[i][k];
                            ref var morphSlotInfo = ref inputInfo.MorphSlotInfos[k];

                            // positions
                            for (long j = 0; j < inputInfo.NumVertices; j++)
                            {
                                // PositionData already includes the element offset, so only the
                                // stride is applied per vertex.
                                var position = Unsafe.Read<Vector3>((void*)(morphSlotInfo.PositionData + (j * morphSlotInfo.PositionStride)));
                                morphPositionData[morphPositionsOffset] = position;
                                morphPositionsOffset++;
                            }

                            // The offsets buffer holds one uint per target, the start of that
                            // target's block in the shared morph position buffer, letting the
                            // shader find target k of this mesh.
                            if (useComputeShaderMethod)
                            {
                                var offsetsBufferDescription = new BufferDescription
                                {
                                    Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                    Usage = ResourceUsage.Default,
                                    CpuAccess = ResourceCpuAccess.None,
                                    StructureByteStride = sizeof(uint),
                                    SizeInBytes = (uint)(sizeof(uint) * inputInfo.MorphSlotInfos.Length),
                                };

                                inputInfo.MorphPositionOffsetsBuffer = this.graphicsContext.Factory.CreateBuffer(inputInfo.MorphSlotInfos.Select(m => m.PositionOffset).ToArray(), ref offsetsBufferDescription);
                            }

                            // normals
                            if (morphSlotInfo.NormalData > 0)
                            {
                                for (long j = 0; j < inputInfo.NumVertices; j++)
                                {
                                    var normal = Unsafe.Read<Vector3>((void*)(morphSlotInfo.NormalData + (j * morphSlotInfo.NormalStride)));
                                    morphNormalData[morphNormalsOffset] = normal;
                                    morphNormalsOffset++;
                                }

                                if (useComputeShaderMethod)
                                {
                                    var offsetsBufferDescription = new BufferDescription
                                    {
                                        Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                        Usage = ResourceUsage.Default,
                                        CpuAccess = ResourceCpuAccess.None,
                                        StructureByteStride = sizeof(uint),
                                        SizeInBytes = (uint)(sizeof(uint) * inputInfo.MorphSlotInfos.Length),
                                    };

                                    inputInfo.MorphNormalOffsetsBuffer = this.graphicsContext.Factory.CreateBuffer(inputInfo.MorphSlotInfos.Select(m => m.NormalOffset).ToArray(), ref offsetsBufferDescription);
                                }
                            }

                            // tangents
                            if (morphSlotInfo.TangentData > 0)
                            {
                                // A 16-byte stride is read as four floats; any other stride is
                                // read as three floats and given a w of 1.
                                if (morphSlotInfo.TangentStride == 16)
                                {
                                    // Read from Vector4
                                    for (long j = 0; j < inputInfo.NumVertices; j++)
                                    {
                                        var tangent = Unsafe.Read<Vector4>((void*)(morphSlotInfo.TangentData + (j * morphSlotInfo.TangentStride)));
                                        morphTangentData[morphTangentsOffset] = tangent;
                                        morphTangentsOffset++;
                                    }
                                }
                                else
                                {
                                    // Read from Vector3
                                    for (long j = 0; j < inputInfo.NumVertices; j++)
                                    {
                                        var tangent3 = Unsafe.Read<Vector3>((void*)(morphSlotInfo.TangentData + (j * morphSlotInfo.TangentStride)));
                                        morphTangentData[morphTangentsOffset] = tangent3.ToVector4(1f);
                                        morphTangentsOffset++;
                                    }
                                }

                                if (useComputeShaderMethod)
                                {
                                    var offsetsBufferDescription = new BufferDescription
                                    {
                                        Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                        Usage = ResourceUsage.Default,
                                        CpuAccess = ResourceCpuAccess.None,
                                        StructureByteStride = sizeof(uint),
                                        SizeInBytes = (uint)(sizeof(uint) * inputInfo.MorphSlotInfos.Length),
                                    };

                                    inputInfo.MorphTangentOffsetsBuffer = this.graphicsContext.Factory.CreateBuffer(inputInfo.MorphSlotInfos.Select(m => m.TangentOffset).ToArray(), ref offsetsBufferDescription);
                                }
                            }
                        }
                    }
                }

                // Allocate vertex position buffers
                var outputPositionBufferDescription = new BufferDescription
                {
                    Flags = useComputeShaderMethod ? BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.VertexBuffer | BufferFlags.Structured : BufferFlags.VertexBuffer,
                    Usage = ResourceUsage.Default,
                    CpuAccess = ResourceCpuAccess.None,
                    StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                    SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalPositionCount),
                };
                // The output buffer starts with the source positions, so vertices that are never
                // deformed still render at their rest positions. On the compute path it is also a
                // structured unordered-access buffer so the shaders can write it.
                this.outputPositionBuffer = this.graphicsContext.Factory.CreateBuffer(positionData, ref outputPositionBufferDescription);

                // The previous-position buffer starts equal to the current one, so the first frame
                // has zero motion.
                if (this.computedVelocityEnabled)
                {
                    this.outputPositionBufferPrev = this.graphicsContext.Factory.CreateBuffer(positionData, ref outputPositionBufferDescription);

                    // Add Velocity semantic to all materials
                    foreach (var materialc in this.Materials)
                    {
                        if (materialc.Material != null)
                        {
                            var activeDirectives = materialc.Material.ActiveDirectivesNames;
                            // The directive is appended only once per material, so repeated
                            // rebuilds do not add duplicates.
                            if (!activeDirectives.Contains("PREV_POS"))
                            {
                                Array.Resize(ref activeDirectives, activeDirectives.Length + 1);
                                activeDirectives[activeDirectives.Length - 1] = "PREV_POS";
                                materialc.Material.ActiveDirectivesNames = activeDirectives;
                            }
                        }
                    }
                }

                if (useComputeShaderMethod)
                {
                    // GPU version
                    var inputPositionBufferDescription = new BufferDescription
                    {
                        Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.Structured,
                        Usage = ResourceUsage.Default,
                        CpuAccess = ResourceCpuAccess.None,
                        StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                        SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalPositionCount),
                    };

                    // On the compute path the packed source positions are kept in a separate
                    // buffer, so deformation always starts from the rest pose rather than from the
                    // last output.
                    this.positionBuffer = this.graphicsContext.Factory.CreateBuffer(positionData, ref inputPositionBufferDescription);

                    if (bonesIndicesData != null)
                    {
                        var boneWeightsInfo = new BufferDescription
                        {
                            Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.Structured,
                            Usage = ResourceUsage.Default,
                            CpuAccess = ResourceCpuAccess.None,
                            StructureByteStride = (SkinnedMeshRenderer.StructSize4),
                            SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize4) * totalPositionCount * totalMaxWeightsCount),
                        };

                        // Indices and weights share one description: one 16-byte entry per vertex
                        // per set, which for the indices holds JointsPerVertex uints when that
                        // count is four.
                        this.boneIndicesBuffer = this.graphicsContext.Factory.CreateBuffer(bonesIndicesData, ref boneWeightsInfo);
                        this.boneWeightsBuffer = this.graphicsContext.Factory.CreateBuffer(bonesWeightData, ref boneWeightsInfo);
                    }

                    // The morph target data, the sparse weights and indices, and the intermediate
                    // morph output all exist only for a container with morph targets.
                    if (this.isMorphMesh)
                    {
                        var morphTargetCount = this.MeshComponent.MeshContainer.MorphTargetCount;

                        if (morphPositionData != null)
                        {
                            // A buffer to read data from (contains all the blend shape positions)
                            var blendShapePositionBufferDescription = new BufferDescription
                            {
                                Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                Usage = ResourceUsage.Default,
                                CpuAccess = ResourceCpuAccess.None,
                                StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                                SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalMorphPositionCount),
                            };

                            this.morphPositionsBuffer = this.graphicsContext.Factory.CreateBuffer(morphPositionData, ref blendShapePositionBufferDescription);

                            // A buffer where we need to output the blend shape deformation in
                            var result3PosBufferDescription = new BufferDescription
                            {
                                Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.VertexBuffer | BufferFlags.Structured,
                                Usage = ResourceUsage.Default,
                                CpuAccess = ResourceCpuAccess.None,
                                StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                                SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalPositionCount),
                            };

                            // The intermediate morph output starts at the rest positions and feeds
                            // the combined morph-then-skin compute when a mesh is both skinned and
                            // morphed.
                            this.outputMorphPositionBuffer = this.graphicsContext.Factory.CreateBuffer(positionData, ref result3PosBufferDescription);
                        }

                        // Normal and tangent target buffers exist only if some target had that
                        // data, and SetupMorphingCompute switches on their presence.
                        if (morphNormalData != null && morphNormalData.Length > 0)
                        {
                            var blendShapeNormalBufferDescription = new BufferDescription
                            {
                                Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                Usage = ResourceUsage.Default,
                                CpuAccess = ResourceCpuAccess.None,
                                StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                                SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalMorphNormalCount),
                            };

                            this.morphNormalsBuffer = this.graphicsContext.Factory.CreateBuffer(morphNormalData, ref blendShapeNormalBufferDescription);
                        }

                        if (morphTangentData != null && morphTangentData.Length > 0)
                        {
                            var blendShapeTangentBufferDescription = new BufferDescription
                            {
                                Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                                Usage = ResourceUsage.Default,
                                CpuAccess = ResourceCpuAccess.None,
                                StructureByteStride = (SkinnedMeshRenderer.StructSize4),
                                SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize4) * totalMorphTangentCount),
                            };

                            this.morphTangentsBuffer = this.graphicsContext.Factory.CreateBuffer(morphTangentData, ref blendShapeTangentBufferDescription);
                        }

                        // Buffer to produce the blend shape weights
                        var blendShapeWeightBufferDescription = new BufferDescription
                        {
                            Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                            Usage = ResourceUsage.Default,
                            CpuAccess = ResourceCpuAccess.None,
                            StructureByteStride = sizeof(float),
                            SizeInBytes = (uint)(sizeof(float) * morphTargetCount),
                        };

                        // Weights and indices buffers are sized to the full target count, matching
                        // the sparse arrays uploaded each frame.
                        this.morphWeightsBuffer = this.graphicsContext.Factory.CreateBuffer(this.sparsedMorphWeights, ref blendShapeWeightBufferDescription);

                        var blendShapeWeightIndicesBufferDescription = new BufferDescription
                        {
                            Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                            Usage = ResourceUsage.Default,
                            CpuAccess = ResourceCpuAccess.None,
                            StructureByteStride = sizeof(int),
                            SizeInBytes = (uint)(sizeof(int) * morphTargetCount),
                        };

                        this.morphIndicesBuffer = this.graphicsContext.Factory.CreateBuffer(this.sparsedMorphIndices, ref blendShapeWeightIndicesBufferDescription);
                    }
                }
                else
                {
                    // CPU version
                    this.sourcePositions = positionData;
                    this.sourceBoneIndices = bonesIndicesData;
                    this.sourceBoneWeights = bonesWeightData;
                    this.numSkinnedVertices = totalPositionCount;

                    this.CreateNativeArray3(positionData, out this.outputPositionPtr, out this.outputPositionData);

                    if (this.isMorphMesh)
                    {
                        // A container with morph targets gets a second native area so morphing can
                        // write there and skinning can read it, leaving the output area for the
                        // final result.
                        this.CreateNativeArray3(positionData, out this.morphResultPositionPtr, out this.morphResultPositionData);
                    }
                }
            }

            if (totalNormalCount > 0)
            {
                // Normals of all meshes are packed in mesh order; the same array seeds the output
                // buffer, the compute input buffer and the native copies.
                Vector3[] outputNormalData = new Vector3[totalNormalCount];
                int offsetNormals = 0;
                for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
                {
                    var mesh = this.skinnedMorphInfos[i];
                    for (long j = 0; j < mesh.NumVertices; j++)
                    {
                        outputNormalData[offsetNormals] = Unsafe.Read<Vector3>((void*)(mesh.InputNormalData + mesh.InputNormalOffset + (j * mesh.InputNormalStride)));
                        offsetNormals++;
                    }
                }

                var outputNormalBufferDescription = new BufferDescription
                {
                    Flags = useComputeShaderMethod ? BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.VertexBuffer | BufferFlags.Structured : BufferFlags.VertexBuffer,
                    Usage = ResourceUsage.Default,
                    CpuAccess = ResourceCpuAccess.None,
                    StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                    SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalNormalCount),
                };

                this.outputNormalBuffer = this.graphicsContext.Factory.CreateBuffer(outputNormalData, ref outputNormalBufferDescription);

                if (useComputeShaderMethod)
                {
                    // GPU version
                    var inputNormalBufferDescription = new BufferDescription
                    {
                        Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.Structured,
                        Usage = ResourceUsage.Default,
                        CpuAccess = ResourceCpuAccess.None,
                        StructureByteStride = (SkinnedMeshRenderer.StructSize1),
                        SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize3) * totalNormalCount),
                    };

                    this.normalBuffer = this.graphicsContext.Factory.CreateBuffer(outputNormalData, ref inputNormalBufferDescription);

                    if (this.isMorphMesh)
                    {
                        // The intermediate morph normal buffer uses the output description so it
                        // can be both written and read by the compute shaders.
                        this.outputMorphNormalBuffer = this.graphicsContext.Factory.CreateBuffer(outputNormalData, ref outputNormalBufferDescription);
                    }
                }
                else
                {
                    // CPU version
                    this.sourceNormals = outputNormalData;
                    this.CreateNativeArray3(outputNormalData, out this.outputNormalPtr, out this.outputNormalData);

                    if (this.isMorphMesh)
                    {
                        this.CreateNativeArray3(outputNormalData, out this.morphResultNormalPtr, out this.morphResultNormalData);
                    }
                }
            }

            if (totalTangentCount > 0)
            {
                // Tangents are read as Vector4 directly from the source buffer, keeping the w
                // component.
                Vector4[] outputData = new Vector4[totalTangentCount];
                int offsetTangents = 0;
                for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
                {
                    var mesh = this.skinnedMorphInfos[i];
                    for (long j = 0; j < mesh.NumVertices; j++)
                    {
                        outputData[offsetTangents] = Unsafe.Read<Vector4>((void*)(mesh.InputTangentData + mesh.InputTangentOffset + (j * mesh.InputTangentStride)));
                        offsetTangents++;
                    }
                }

                var outputTangentBufferDescription = new BufferDescription
                {
                    Flags = useComputeShaderMethod ? BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.VertexBuffer | BufferFlags.Structured : BufferFlags.VertexBuffer,
                    Usage = ResourceUsage.Default,
                    CpuAccess = ResourceCpuAccess.None,
                    StructureByteStride = (SkinnedMeshRenderer.StructSize4),
                    SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize4) * totalTangentCount),
                };

                this.outputTangentBuffer = this.graphicsContext.Factory.CreateBuffer(outputData, ref outputTangentBufferDescription);

                if (useComputeShaderMethod)
                {
                    // GPU version
                    var inputTangentsBufferDescription = new BufferDescription
                    {
                        Flags = BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.Structured,
                        Usage = ResourceUsage.Default,
                        CpuAccess = ResourceCpuAccess.None,
                        StructureByteStride = (SkinnedMeshRenderer.StructSize4),
                        SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize4) * totalTangentCount),
                    };

                    this.tangentBuffer = this.graphicsContext.Factory.CreateBuffer(outputData, ref inputTangentsBufferDescription);

                    if (this.isMorphMesh)
                    {
                        this.outputMorphTangentBuffer = this.graphicsContext.Factory.CreateBuffer(outputData, ref outputTangentBufferDescription);
                    }
                }
                else
                {
                    // CPU version
                    this.sourceTangents = outputData;

                    this.CreateNativeArray4(outputData, out this.outputTangentPtr, out this.outputTangentData);

                    if (this.isMorphMesh)
                    {
                        this.CreateNativeArray4(outputData, out this.morphResultTangentPtr, out this.morphResultTangentData);
                    }
                }
            }

            // Each mesh gets a skinning-only and, if also morphed, a combined skinning
            // configuration, plus a morphing-only and, if also skinned, a combined morphing
            // configuration. These compute objects were created by ProcessMeshInfos.
            if (useComputeShaderMethod)
            {
                foreach (var info in this.skinnedMorphInfos)
                {
                    if (info.IsSkinned)
                    {
                        this.SetupSkinningCompute(info, morphing: false);

                        // Combined skinning+morphing
                        if (info.HasMorphTargets)
                        {
                            this.SetupSkinningCompute(info, morphing: true);
                        }
                    }

                    if (info.HasMorphTargets)
                    {
                        this.SetupMorphingCompute(info, skinning: false);

                        // Combined skinning+morphing
                        if (info.IsSkinned)
                        {
                            this.SetupMorphingCompute(info, skinning: true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Allocates unmanaged memory with AllocHGlobal and copies the array into it;
        /// ClearSkinningResources frees it. The array must not be empty, which callers ensure by
        /// checking the totals first.
        /// </summary>
        private unsafe void CreateNativeArray3(Vector3[] array, out IntPtr ptr, out long data)
        {
            int sizeInBytes = StructSize3 * array.Length;

            ptr = Marshal.AllocHGlobal(sizeInBytes);
            data = ptr.ToInt64();
            fixed (Vector3* arrayPtr = &array[0])
            {
                var destinationPtr = (void*)data;
                Unsafe.CopyBlock(destinationPtr, arrayPtr, (uint)sizeInBytes);
            }

            data = ptr.ToInt64();
        }

        /// <summary>
        /// Same as the Vector3 version but for tangents, with 16 bytes per entry.
        /// </summary>
        private unsafe void CreateNativeArray4(Vector4[] array, out IntPtr ptr, out long data)
        {
            int sizeInBytes = StructSize4 * array.Length;

            ptr = Marshal.AllocHGlobal(sizeInBytes);
            data = ptr.ToInt64();
            fixed (Vector4* arrayPtr = &array[0])
            {
                var destinationPtr = (void*)data;
                Unsafe.CopyBlock(destinationPtr, arrayPtr, (uint)sizeInBytes);
            }
        }

        /// <summary>
        /// Points one skinning compute object at the shared buffers and this mesh's offsets. The
        /// morphing variant reads the intermediate morph outputs, and falls back to the plain
        /// normal and tangent buffers when no morph normals or tangents exist.
        /// </summary>
        private void SetupSkinningCompute(SkinnedMorphMeshInfo info, bool morphing)
        {
            var skinnigCompute = morphing
                ? info.SkinningComputeMorphing
                : info.SkinningComputeNoMorphing;

            skinnigCompute.PositionBuffer = morphing ? this.outputMorphPositionBuffer : this.positionBuffer;
            skinnigCompute.OutputPositionBuffer = this.outputPositionBuffer;
            if (info.HasNormals)
            {
                skinnigCompute.NormalBuffer = morphing && this.outputMorphNormalBuffer != null ? this.outputMorphNormalBuffer : this.normalBuffer;
                skinnigCompute.OutputNormalBuffer = this.outputNormalBuffer;
            }

            if (info.HasTangents)
            {
                skinnigCompute.TangentBuffer = morphing && this.outputMorphTangentBuffer != null ? this.outputMorphTangentBuffer : this.tangentBuffer;
                skinnigCompute.OutputTangentBuffer = this.outputTangentBuffer;
            }

            skinnigCompute.BoneBuffer = this.boneBuffer;

            // At most MaxSupportedBlendWeights / JointsPerVertex sets are passed to the shader, so
            // with four joints per vertex the limit is 5 and any further sets are ignored.
            var maxBlendInfos = Math.Min(info.BlendInfos.Length, SkinnedMeshRenderer.MaxSupportedBlendWeights / Constants.JointsPerVertex);
            skinnigCompute.Params_NumVertices = info.NumVertices;
            skinnigCompute.Params_PositionOffset = (int)info.PositionOffset;
            skinnigCompute.Params_NormalOffset = (int)info.NormalOffset;
            skinnigCompute.Params_TangentOffset = (int)info.TangentOffset;
            // The first set always exists for a skinned mesh. Offsets are counted in vertices, and
            // the same value serves indices and weights because both are stored one entry per
            // vertex per set.
            skinnigCompute.Params_BlendIndicesOffset = (int)info.BlendInfos[0].BlendIndicesOutputOffset;
            skinnigCompute.Params_BlendWeightsOffset = (int)info.BlendInfos[0].BlendWeightsOutputOffset;
            skinnigCompute.BoneIndicesBuffer = this.boneIndicesBuffer;
            skinnigCompute.BoneWeightsBuffer = this.boneWeightsBuffer;

            // Each further set fills the next numbered parameter group; all groups share the same
            // two buffers and differ only in their offsets.
            if (maxBlendInfos > 1)
            {
                skinnigCompute.Params_BlendIndicesOffset2 = (int)info.BlendInfos[1].BlendIndicesOutputOffset;
                skinnigCompute.Params_BlendWeightsOffset2 = (int)info.BlendInfos[1].BlendWeightsOutputOffset;
                skinnigCompute.BoneIndicesBuffer2 = this.boneIndicesBuffer;
                skinnigCompute.BoneWeightsBuffer2 = this.boneWeightsBuffer;

                if (maxBlendInfos > 2)
                {
                    skinnigCompute.Params_BlendIndicesOffset3 = (int)info.BlendInfos[2].BlendIndicesOutputOffset;
                    skinnigCompute.Params_BlendWeightsOffset3 = (int)info.BlendInfos[2].BlendWeightsOutputOffset;
                    skinnigCompute.BoneIndicesBuffer3 = this.boneIndicesBuffer;
                    skinnigCompute.BoneWeightsBuffer3 = this.boneWeightsBuffer;

                    if (maxBlendInfos > 3)
                    {
                        skinnigCompute.Params_BlendIndicesOffset4 = (int)info.BlendInfos[3].BlendIndicesOutputOffset;
                        skinnigCompute.Params_BlendWeightsOffset4 = (int)info.BlendInfos[3].BlendWeightsOutputOffset;
                        skinnigCompute.BoneIndicesBuffer4 = this.boneIndicesBuffer;
                        skinnigCompute.BoneWeightsBuffer4 = this.boneWeightsBuffer;

                        if (maxBlendInfos > 4)
                        {
                            skinnigCompute.Params_BlendIndicesOffset5 = (int)info.BlendInfos[4].BlendIndicesOutputOffset;
                            skinnigCompute.Params_BlendWeightsOffset5 = (int)info.BlendInfos[4].BlendWeightsOutputOffset;
                            skinnigCompute.BoneIndicesBuffer5 = this.boneIndicesBuffer;
                            skinnigCompute.BoneWeightsBuffer5 = this.boneWeightsBuffer;
                        }
                    }
                }
            }

            // The weights directive follows the number of joints used. Example: two sets times
            // four joints is 8, giving WEIGHTS_8; one set falls to WEIGHTS_OFF, as does any
            // unlisted value.
            var maxWeightsDef = maxBlendInfos * Constants.JointsPerVertex;

            var weightsDirective = maxWeightsDef switch
            {
                Constants.JointsPerVertex => "WEIGHTS_OFF",
                Constants.JointsPerVertex * 2 => "WEIGHTS_8",
                Constants.JointsPerVertex * 3 => "WEIGHTS_12",
                Constants.JointsPerVertex * 4 => "WEIGHTS_16",
                Constants.JointsPerVertex * 5 => "WEIGHTS_20",
                _ => "WEIGHTS_OFF",
            };

            skinnigCompute.ActiveDirectivesNames = new string[]
            {
                "LOW_PROFILE_OFF",
                info.HasNormals ? "NORMAL" : "NORMAL_OFF",
                info.HasTangents ? "TANGENT" : "TANGENT_OFF",
                weightsDirective,
            };
        }

        /// <summary>
        /// Points one morphing compute object at the shared buffers. It always reads the rest data;
        /// its output goes to the intermediate morph buffers when skinning follows and straight to
        /// the final output buffers otherwise.
        /// </summary>
        private void SetupMorphingCompute(SkinnedMorphMeshInfo info, bool skinning)
        {
            var morphingCompute = skinning
                ? info.MorphingComputeSkinning
                : info.MorphingComputeNoSkinning;

            morphingCompute.PositionBuffer = this.positionBuffer;
            morphingCompute.MorphPositions = this.morphPositionsBuffer;
            morphingCompute.MorphPositionOffsets = info.MorphPositionOffsetsBuffer;
            morphingCompute.OutputPositionBuffer = skinning ? this.outputMorphPositionBuffer : this.outputPositionBuffer;

            // Normal and tangent morphing depends on the container-wide target buffers, unlike
            // skinning, which checks each mesh's HasNormals and HasTangents.
            if (this.morphNormalsBuffer != null)
            {
                morphingCompute.NormalBuffer = this.normalBuffer;
                morphingCompute.MorphNormals = this.morphNormalsBuffer;
                morphingCompute.MorphNormalOffsets = info.MorphNormalOffsetsBuffer;
                morphingCompute.OutputNormalBuffer = skinning ? this.outputMorphNormalBuffer : this.outputNormalBuffer;
            }

            if (this.morphTangentsBuffer != null)
            {
                morphingCompute.TangentBuffer = this.tangentBuffer;
                morphingCompute.MorphTangents = this.morphTangentsBuffer;
                morphingCompute.MorphTangentOffsets = info.MorphTangentOffsetsBuffer;
                morphingCompute.OutputTangentBuffer = skinning ? this.outputMorphTangentBuffer : this.outputTangentBuffer;
            }

            morphingCompute.MorphIndices = this.morphIndicesBuffer;
            morphingCompute.MorphWeights = this.morphWeightsBuffer;

            // Offsets into the shared source and output buffers, in vertices.
            morphingCompute.ParamsBuffer_NumVertices = (int)info.NumVertices;
            morphingCompute.ParamsBuffer_PositionOffset = (int)info.PositionOffset;
            morphingCompute.ParamsBuffer_NormalOffset = (int)info.NormalOffset;
            morphingCompute.ParamsBuffer_TangentOffset = (int)info.TangentOffset;

            morphingCompute.ActiveDirectivesNames = new string[]
            {
                "LOW_PROFILE_OFF",
                this.morphNormalsBuffer != null ? "NORMAL" : "NORMAL_OFF",
                this.morphTangentsBuffer != null ? "TANGENT" : "TANGENT_OFF",
                "SPARSE_INDEX_OFF",
            };
        }

        /// <summary>
        /// One matrix slot per joint with no initial data; ApplyComputeSkinning uploads the bones
        /// array before each dispatch. Zero joints leave the buffer null.
        /// </summary>
        private void CreateBoneBuffer()
        {
            if (this.bones.Length != 0)
            {
                var bufferDescription = new BufferDescription
                {
                    Flags = BufferFlags.ShaderResource | BufferFlags.Structured,
                    Usage = ResourceUsage.Default,
                    CpuAccess = ResourceCpuAccess.None,
                    StructureByteStride = (SkinnedMeshRenderer.StructSize4x4),
                    SizeInBytes = (uint)((SkinnedMeshRenderer.StructSize4x4) * this.joints.Length),
                };
                this.boneBuffer = this.graphicsContext.Factory.CreateBuffer(ref bufferDescription);
            }
            else
            {
                this.boneBuffer = null;
            }
        }

        /// <summary>
        /// Disposes every shared buffer and each mesh's morph-offset buffers, sets them to null and
        /// frees the native memory. Fields are reset so a second call finds nothing to release;
        /// FreeHGlobal does nothing for IntPtr.Zero.
        /// </summary>
        private void ClearSkinningResources()
        {
            this.boneBuffer?.Dispose();
            this.positionBuffer?.Dispose();
            this.normalBuffer?.Dispose();
            this.tangentBuffer?.Dispose();
            this.boneIndicesBuffer?.Dispose();
            this.boneWeightsBuffer?.Dispose();
            this.outputPositionBuffer?.Dispose();
            this.outputNormalBuffer?.Dispose();
            this.outputTangentBuffer?.Dispose();

            this.outputMorphPositionBuffer?.Dispose();
            this.outputMorphNormalBuffer?.Dispose();
            this.outputMorphTangentBuffer?.Dispose();

            this.outputPositionBufferPrev?.Dispose();
            this.morphPositionsBuffer?.Dispose();
            this.morphNormalsBuffer?.Dispose();
            this.morphTangentsBuffer?.Dispose();
            this.morphIndicesBuffer?.Dispose();
            this.morphWeightsBuffer?.Dispose();

            if (this.skinnedMorphInfos != null)
            {
                for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
                {
                    ref var info = ref this.skinnedMorphInfos[i];
                    info.MorphPositionOffsetsBuffer?.Dispose();
                    info.MorphNormalOffsetsBuffer?.Dispose();
                    info.MorphTangentOffsetsBuffer?.Dispose();
                    // The infos are structs, so the reference to the array element is what lets
                    // these nulls stick.
                    info.MorphPositionOffsetsBuffer = null;
                    info.MorphNormalOffsetsBuffer = null;
                    info.MorphTangentOffsetsBuffer = null;
                }
            }

            this.boneBuffer = null;
            this.positionBuffer = null;
            this.normalBuffer = null;
            this.tangentBuffer = null;
            this.boneIndicesBuffer = null;
            this.boneWeightsBuffer = null;
            this.outputPositionBuffer = null;
            this.outputNormalBuffer = null;
            this.outputTangentBuffer = null;
            this.outputMorphPositionBuffer = null;
            this.outputMorphNormalBuffer = null;
            this.outputMorphTangentBuffer = null;
            this.outputPositionBufferPrev = null;
            this.morphPositionsBuffer = null;
            this.morphNormalsBuffer = null;
            this.morphTangentsBuffer = null;
            this.morphIndicesBuffer = null;
            this.morphWeightsBuffer = null;

            Marshal.FreeHGlobal(this.outputPositionPtr);
            this.outputPositionPtr = IntPtr.Zero;

            Marshal.FreeHGlobal(this.outputNormalPtr);
            this.outputNormalPtr = IntPtr.Zero;

            Marshal.FreeHGlobal(this.outputTangentPtr);
            this.outputTangentPtr = IntPtr.Zero;

            this.outputPositionData = 0;
            this.outputNormalData = 0;
            this.outputTangentData = 0;

            this.morphResultPositionData = 0;
            this.morphResultNormalData = 0;
            this.morphResultTangentData = 0;

            Marshal.FreeHGlobal(this.morphResultPositionPtr);
            this.morphResultPositionPtr = IntPtr.Zero;

            Marshal.FreeHGlobal(this.morphResultNormalPtr);
            this.morphResultNormalPtr = IntPtr.Zero;

            Marshal.FreeHGlobal(this.morphResultTangentPtr);
            this.morphResultTangentPtr = IntPtr.Zero;
        }

        /// <summary>
        /// Per-update entry point: recompute bone matrices, save the last positions for velocity,
        /// compact the morph weights and run morphing, then run skinning if bones moved or the
        /// morph output changed. Morphing has to run first because skinning reads its output on
        /// both paths.
        /// </summary>
        internal void UpdateSkinnedMesh(CommandBuffer commandBuffer)
        {
            // Bone matrices are refreshed first so that the skinning below uses this update's
            // joint transforms.
            var skinMatricesChanged = this.RefreshSkinMatrices();
            var morphUpdate = false;

            // The copy happens before any new results are written, so the previous-position buffer
            // holds the last update's output.
            if (this.computedVelocityEnabled)
            {
                // Copy prev position
                commandBuffer.CopyBufferDataTo(this.outputPositionBuffer, this.outputPositionBufferPrev, this.outputPositionBuffer.Description.SizeInBytes);
            }

            // Update output buffers
            if (this.isMorphMesh)
            {
                // Only positive weights are kept, packed in target order. Example: weights [0,
                // 0.5, 0, 0.2] give sparse weights [0.5, 0.2], indices [1, 3] and a count of 2.
                // Zero and negative weights are dropped.
                int sparsedOffset = 0;
                for (int i = 0; i < this.MorphTargetWeights?.Length; i++)
                {
                    var weight = this.MorphTargetWeights[i];
                    if (weight > 0)
                    {
                        this.sparsedMorphWeights[sparsedOffset] = weight;
                        this.sparsedMorphIndices[sparsedOffset] = i;
                        sparsedOffset++;
                    }
                }

                // Weights can go to 0 between to updates after were incremented to a positive number,
                // so if we done this check (sparsedOffset > 0), the compute is not executed due to this condition is true
                // because MorphTargetWeights has changed, but outputs aren't updated with the new values.
                if (sparsedOffset > 0 || this.sparsedNumMorphTargets > 0)
                {
                    this.sparsedNumMorphTargets = sparsedOffset;

                    // Run morphing
                    this.ApplyMorphing.Invoke(commandBuffer);

                    morphUpdate = true;
                }
                else
                {
                    this.sparsedNumMorphTargets = 0;
                }
            }

            // Run skinning
            if (skinMatricesChanged || (this.isSkinnedMesh && morphUpdate))
            {
                this.ApplySkinning.Invoke(commandBuffer);
            }

            // The flag has now been honoured by RefreshSkinMatrices above.
            this.rootJointChanged = false;
        }

        private void ApplyComputeMorphing(CommandBuffer commandBuffer)
        {
            // No weights means there is nothing to blend, even on a container with morph targets.
            if (this.MorphTargetWeights == null || this.MorphTargetWeights.Length == 0)
            {
                return;
            }

            commandBuffer.BeginDebugMarker($"ComputeMorphing ");

            // The full arrays are uploaded; the shader is told how many leading entries are valid
            // through NumMorphTargets.
            commandBuffer.UpdateBufferData(this.morphIndicesBuffer, this.sparsedMorphIndices);
            commandBuffer.UpdateBufferData(this.morphWeightsBuffer, this.sparsedMorphWeights);

            for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
            {
                // Meshes without a material are skipped, leaving their output slice unchanged.
                if (this.renderMeshes[i].Material != null)
                {
                    var info = this.skinnedMorphInfos[i];

                    // dispatch threads
                    uint x = (uint)Math.Ceiling(info.NumVertices / 256f);

                    // The variant follows whether this mesh is skinned, which decides if the
                    // output goes to the intermediate morph buffers or the final ones.
                    var skinnigCompute = info.IsSkinned
                        ? info.MorphingComputeSkinning
                        : info.MorphingComputeNoSkinning;

                    skinnigCompute.WeightsBuffer_NumMorphTargets = this.sparsedNumMorphTargets;
                    skinnigCompute.Run(commandBuffer, x, 1, 1, profileMarker: "Morphing");
                }
            }

            commandBuffer.EndDebugMarker();
        }

        /// <summary>
        /// Uploads the bones array to the bone buffer and dispatches the skinning compute for every
        /// mesh with a material.
        /// </summary>
        private void ApplyComputeSkinning(CommandBuffer commandBuffer)
        {
            commandBuffer.BeginDebugMarker("ComputeSkinning");

            // Update bones
            commandBuffer.UpdateBufferData(this.boneBuffer, this.bones);

            for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
            {
                if (this.renderMeshes[i].Material != null)
                {
                    var info = this.skinnedMorphInfos[i];

                    // dispatch threads
                    uint x = (uint)Math.Ceiling(info.NumVertices / 256f);

                    // The combined variant reads the morph output only while some target is
                    // active; once the count drops to zero, skinning reads the rest positions
                    // again.
                    var skinnigCompute = this.sparsedNumMorphTargets > 0
                        ? info.SkinningComputeMorphing
                        : info.SkinningComputeNoMorphing;

                    skinnigCompute.Run(commandBuffer, x, 1, 1, profileMarker: "Skinning");
                }
            }

            commandBuffer.EndDebugMarker();
        }

        /// <summary>
        /// Adds each active target's weighted position to the rest position of every vertex and
        /// writes the sum to native memory. The target positions are treated as offsets from the
        /// base shape. Example: base (1, 0, 0) plus 0.5 × (0, 2, 0) gives (1, 1, 0).
        /// </summary>
        private unsafe void ApplyCPUMorphing(CommandBuffer commandBuffer)
        {
            int currentOutputPositionStride = 0;

            for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
            {
                if (this.renderMeshes[i].Material != null)
                {
                    SkinnedMorphMeshInfo info = this.skinnedMorphInfos[i];

                    // For a skinned container the result goes to the morph-result area for
                    // ApplyCPUSkinning to read; otherwise it is written directly to the output
                    // area.
                    long outputMorphPtr = this.isSkinnedMesh ? this.morphResultPositionData : this.outputPositionData;
                    uint inputPositionOffset = info.InputPositionOffset;
                    for (long j = 0; j < info.NumVertices; j++)
                    {
                        var ptrIn = (Vector3*)(info.InputPositionData + inputPositionOffset);

                        float x = ptrIn->X;
                        float y = ptrIn->Y;
                        float z = ptrIn->Z;

                        // Only the compacted targets are visited, so the cost grows with the
                        // number of positive weights, not with the total target count.
                        for (int sparseIdx = 0; sparseIdx < this.sparsedNumMorphTargets; sparseIdx++)
                        {
                            int dataIdx = this.sparsedMorphIndices[sparseIdx];
                            float dataWeight = this.sparsedMorphWeights[sparseIdx];
                            var morphInfo = info.MorphSlotInfos[dataIdx];

                            var ptrMOrph = (Vector3*)(morphInfo.PositionData + (j * morphInfo.PositionStride));
                            x += ptrMOrph->X * dataWeight;
                            y += ptrMOrph->Y * dataWeight;
                            z += ptrMOrph->Z * dataWeight;
                        }

                        var ptrOut = (Vector3*)(outputMorphPtr + currentOutputPositionStride);

                        ptrOut->X = x;
                        ptrOut->Y = y;
                        ptrOut->Z = z;

                        inputPositionOffset += info.InputPositionStride;

                        // The output cursor is packed and runs across all meshes with a material.
                        currentOutputPositionStride += sizeof(float) * Constants.PositionSize;
                    }
                }
            }

            // A skinned container's output is uploaded by ApplyCPUSkinning instead, once skinning
            // has used the morph result.
            if (!this.isSkinnedMesh)
            {
                // Update Output
                commandBuffer.UpdateBufferData(this.outputPositionBuffer, this.outputPositionPtr, this.outputPositionBuffer.Description.SizeInBytes);
            }
        }

        /// <summary>
        /// For each vertex, blends the bone matrices by its weights into one affine matrix and
        /// applies it to position, normal and tangent, writing into native memory that is then
        /// uploaded to the output buffers. Only the first three columns are accumulated, so the
        /// blended matrix is treated as affine.
        /// </summary>
        private unsafe void ApplyCPUSkinning(CommandBuffer commandBuffer)
        {
            int currentOutputPositionStride = 0;

            // The float locals hold the accumulated 4×3 matrix, reset per vertex.
            bool hasBoneMatrices = this.bones != null;
            float m11 = 0, m12 = 0, m13 = 0;
            float m21 = 0, m22 = 0, m23 = 0;
            float m31 = 0, m32 = 0, m33 = 0;
            float m41 = 0, m42 = 0, m43 = 0;
            float x;
            float y;
            float z;
            float w;
            float nx, ny, nz;
            float tx, ty, tz;
            float weight0, weight1, weight2, weight3;
            ushort boneIndex0, boneIndex1, boneIndex2, boneIndex3;
            Matrix4x4* boneMatrix0;
            Matrix4x4* boneMatrix1;
            Matrix4x4* boneMatrix2;
            Matrix4x4* boneMatrix3;
            Vector3* ptrIn = null;
            Vector4* ptrTanIn;

            // Source can be morph result (when there is at least one morph target) or the vertex positions.
            long inputPositionData;
            uint inputPositionOffset = 0;

            uint inputNormalOffset = 0;

            uint inputTangentOffset = 0;
            uint inputPositionStride;

            int currentOffset = 0;
            for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
            {
                if (this.renderMeshes[i].Material != null)
                {
                    var info = this.skinnedMorphInfos[i];

                    // if there are morph targets, the source of skinning is the morph result.
                    if (info.HasMorphTargets)
                    {
                        inputPositionData = this.morphResultPositionData;
                        inputPositionStride = (uint)StructSize3;
                    }
                    else
                    {
                        inputPositionData = info.InputPositionData;
                        inputPositionOffset = info.InputPositionOffset;
                        inputPositionStride = info.InputPositionStride;
                    }

                    inputNormalOffset = info.InputNormalOffset;

                    inputTangentOffset = info.InputTangentOffset;
                    int blends = info.BlendInfos.Length;

                    // The bones array is pinned for the pointer reads below, which requires at
                    // least one bone.
                    fixed (Matrix4x4* ptrBones = &this.bones[0])
                    {
                        for (int j = 0; j < info.NumVertices; j++)
                        {
                            bool skinAnimation = false;

                            if (hasBoneMatrices)
                            {
                                m11 = 0;
                                m12 = 0;
                                m13 = 0;

                                m21 = 0;
                                m22 = 0;
                                m23 = 0;

                                m31 = 0;
                                m32 = 0;
                                m33 = 0;

                                m41 = 0;
                                m42 = 0;
                                m43 = 0;

                                // The first weight entry of vertex j is this mesh's set-0 offset
                                // plus j. Example: a mesh whose sets start at 2000 with 500
                                // vertices reads vertex 7 at 2007, then 2507 for the next set.
                                var inOffset = (int)info.BlendInfos[0].BlendWeightsOutputOffset + j;
                                for (int blendIndex = 0; blendIndex < blends; blendIndex++)
                                {
                                    var blendInfo = info.BlendInfos[blendIndex];
                                    weight0 = this.sourceBoneWeights[inOffset].X;
                                    // Weights are checked in order X, Y, Z, W, and each later
                                    // weight is only used if all earlier ones in the set exceed
                                    // the threshold. Example: (0.6, 0, 0.4, 0) uses only the first
                                    // bone.
                                    if (weight0 > WeightThreshold)
                                    {
                                        skinAnimation = true;

                                        // Bone indices of a weight entry start at that entry times
                                        // JointsPerVertex and are narrowed to ushort before
                                        // indexing the bones.
                                        boneIndex0 = (ushort)this.sourceBoneIndices[inOffset * Constants.JointsPerVertex];
                                        boneMatrix0 = &ptrBones[boneIndex0];
                                        weight1 = this.sourceBoneWeights[inOffset].Y;
                                        if (weight1 > WeightThreshold)
                                        {
                                            boneIndex1 = (ushort)this.sourceBoneIndices[(inOffset * Constants.JointsPerVertex) + 1];
                                            boneMatrix1 = &ptrBones[boneIndex1];
                                            weight2 = this.sourceBoneWeights[inOffset].Z;
                                            if (weight2 > WeightThreshold)
                                            {
                                                boneIndex2 = (ushort)this.sourceBoneIndices[(inOffset * Constants.JointsPerVertex) + 2];
                                                boneMatrix2 = &ptrBones[boneIndex2];
                                                weight3 = this.sourceBoneWeights[inOffset].W;

                                                if (weight3 > WeightThreshold)
                                                {
                                                    boneIndex3 = (ushort)this.sourceBoneIndices[(inOffset * Constants.JointsPerVertex) + 3];
                                                    boneMatrix3 = &ptrBones[boneIndex3];
                                                    // Each term adds the weighted bone matrices into the
                                                    // running sum, so a vertex with several sets
                                                    // accumulates all of them.
                                                    m11 += boneMatrix0->M11 * weight0 + boneMatrix1->M11 * weight1 + boneMatrix2->M11 * weight2 + boneMatrix3->M11 * weight3;
                                                    m12 += boneMatrix0->M12 * weight0 + boneMatrix1->M12 * weight1 + boneMatrix2->M12 * weight2 + boneMatrix3->M12 * weight3;
                                                    m13 += boneMatrix0->M13 * weight0 + boneMatrix1->M13 * weight1 + boneMatrix2->M13 * weight2 + boneMatrix3->M13 * weight3;

                                                    m21 += boneMatrix0->M21 * weight0 + boneMatrix1->M21 * weight1 + boneMatrix2->M21 * weight2 + boneMatrix3->M21 * weight3;
                                                    m22 += boneMatrix0->M22 * weight0 + boneMatrix1->M22 * weight1 + boneMatrix2->M22 * weight2 + boneMatrix3->M22 * weight3;
                                                    m23 += boneMatrix0->M23 * weight0 + boneMatrix1->M23 * weight1 + boneMatrix2->M23 * weight2 + boneMatrix3->M23 * weight3;

                                                    m31 += boneMatrix0->M31 * weight0 + boneMatrix1->M31 * weight1 + boneMatrix2->M31 * weight2 + boneMatrix3->M31 * weight3;
                                                    m32 += boneMatrix0->M32 * weight0 + boneMatrix1->M32 * weight1 + boneMatrix2->M32 * weight2 + boneMatrix3->M32 * weight3;
                                                    m33 += boneMatrix0->M33 * weight0 + boneMatrix1->M33 * weight1 + boneMatrix2->M33 * weight2 + boneMatrix3->M33 * weight3;

                                                    m41 += boneMatrix0->M41 * weight0 + boneMatrix1->M41 * weight1 + boneMatrix2->M41 * weight2 + boneMatrix3->M41 * weight3;
                                                    m42 += boneMatrix0->M42 * weight0 + boneMatrix1->M42 * weight1 + boneMatrix2->M42 * weight2 + boneMatrix3->M42 * weight3;
                                                    m43 += boneMatrix0->M43 * weight0 + boneMatrix1->M43 * weight1 + boneMatrix2->M43 * weight2 + boneMatrix3->M43 * weight3;
                                                }
                                                else
                                                {
                                                    m11 += boneMatrix0->M11 * weight0 + boneMatrix1->M11 * weight1 + boneMatrix2->M11 * weight2;
                                                    m12 += boneMatrix0->M12 * weight0 + boneMatrix1->M12 * weight1 + boneMatrix2->M12 * weight2;
                                                    m13 += boneMatrix0->M13 * weight0 + boneMatrix1->M13 * weight1 + boneMatrix2->M13 * weight2;

                                                    m21 += boneMatrix0->M21 * weight0 + boneMatrix1->M21 * weight1 + boneMatrix2->M21 * weight2;
                                                    m22 += boneMatrix0->M22 * weight0 + boneMatrix1->M22 * weight1 + boneMatrix2->M22 * weight2;
                                                    m23 += boneMatrix0->M23 * weight0 + boneMatrix1->M23 * weight1 + boneMatrix2->M23 * weight2;

                                                    m31 += boneMatrix0->M31 * weight0 + boneMatrix1->M31 * weight1 + boneMatrix2->M31 * weight2;
                                                    m32 += boneMatrix0->M32 * weight0 + boneMatrix1->M32 * weight1 + boneMatrix2->M32 * weight2;
                                                    m33 += boneMatrix0->M33 * weight0 + boneMatrix1->M33 * weight1 + boneMatrix2->M33 * weight2;

                                                    m41 += boneMatrix0->M41 * weight0 + boneMatrix1->M41 * weight1 + boneMatrix2->M41 * weight2;
                                                    m42 += boneMatrix0->M42 * weight0 + boneMatrix1->M42 * weight1 + boneMatrix2->M42 * weight2;
                                                    m43 += boneMatrix0->M43 * weight0 + boneMatrix1->M43 * weight1 + boneMatrix2->M43 * weight2;
                                                }
                                            }
                                            else
                                            {
                                                m11 += boneMatrix0->M11 * weight0 + boneMatrix1->M11 * weight1;
                                                m12 += boneMatrix0->M12 * weight0 + boneMatrix1->M12 * weight1;
                                                m13 += boneMatrix0->M13 * weight0 + boneMatrix1->M13 * weight1;

                                                m21 += boneMatrix0->M21 * weight0 + boneMatrix1->M21 * weight1;
                                                m22 += boneMatrix0->M22 * weight0 + boneMatrix1->M22 * weight1;
                                                m23 += boneMatrix0->M23 * weight0 + boneMatrix1->M23 * weight1;

                                                m31 += boneMatrix0->M31 * weight0 + boneMatrix1->M31 * weight1;
                                                m32 += boneMatrix0->M32 * weight0 + boneMatrix1->M32 * weight1;
                                                m33 += boneMatrix0->M33 * weight0 + boneMatrix1->M33 * weight1;

                                                m41 += boneMatrix0->M41 * weight0 + boneMatrix1->M41 * weight1;
                                                m42 += boneMatrix0->M42 * weight0 + boneMatrix1->M42 * weight1;
                                                m43 += boneMatrix0->M43 * weight0 + boneMatrix1->M43 * weight1;
                                            }
                                        }
                                        else
                                        {
                                            m11 += boneMatrix0->M11 * weight0;
                                            m12 += boneMatrix0->M12 * weight0;
                                            m13 += boneMatrix0->M13 * weight0;

                                            m21 += boneMatrix0->M21 * weight0;
                                            m22 += boneMatrix0->M22 * weight0;
                                            m23 += boneMatrix0->M23 * weight0;

                                            m31 += boneMatrix0->M31 * weight0;
                                            m32 += boneMatrix0->M32 * weight0;
                                            m33 += boneMatrix0->M33 * weight0;

                                            m41 += boneMatrix0->M41 * weight0;
                                            m42 += boneMatrix0->M42 * weight0;
                                            m43 += boneMatrix0->M43 * weight0;
                                        }
                                    }

                                    // The next set's weights for the same vertex sit one block of
                                    // this mesh's vertex count further on.
                                    inOffset += (int)info.NumVertices;
                                }
                            }

                            // A vertex with no weight above the threshold is not written, so its
                            // output keeps whatever the native memory already held, starting with
                            // the source values copied in CreateSkinningResources.
                            if (skinAnimation)
                            {
                                // positions
                                ptrIn = (Vector3*)(inputPositionData + info.InputPositionOffset + inputPositionOffset);
                                x = ptrIn->X;
                                y = ptrIn->Y;
                                z = ptrIn->Z;

                                var ptrOut = (Vector3*)(this.outputPositionData + currentOutputPositionStride);
                                // Row-vector transform: the position is multiplied by the blended
                                // matrix, with the fourth row supplying the translation.
                                ptrOut->X = (x * m11) + (y * m21) + (z * m31) + m41;
                                ptrOut->Y = (x * m12) + (y * m22) + (z * m32) + m42;
                                ptrOut->Z = (x * m13) + (y * m23) + (z * m33) + m43;

                                // The input offsets advance for every vertex, as the output
                                // counters below do. Unskinned vertices advance them in the else
                                // branch below.
                                inputPositionOffset += inputPositionStride;
                                if (info.HasNormals)
                                {
                                    // normals
                                    ptrIn = (Vector3*)(info.InputNormalData + info.InputNormalOffset + inputNormalOffset);
                                    nx = ptrIn->X;
                                    ny = ptrIn->Y;
                                    nz = ptrIn->Z;

                                    var ptrOutNormal = (Vector3*)(this.outputNormalData + currentOutputPositionStride);
                                    // Normals use only the 3×3 part, so they are not translated,
                                    // and they are written without renormalizing.
                                    ptrOutNormal->X = (nx * m11) + (ny * m21) + (nz * m31);
                                    ptrOutNormal->Y = (nx * m12) + (ny * m22) + (nz * m32);
                                    ptrOutNormal->Z = (nx * m13) + (ny * m23) + (nz * m33);

                                    inputNormalOffset += info.InputNormalStride;

                                    // tangent
                                    if (info.HasTangents)
                                    {
                                        ptrTanIn = (Vector4*)(info.InputTangentData + info.InputTangentOffset + inputTangentOffset);
                                        tx = ptrTanIn->X;
                                        ty = ptrTanIn->Y;
                                        tz = ptrTanIn->Z;
                                        w = ptrTanIn->W;

                                        // The tangent output is addressed by the running vertex
                                        // count times 16 bytes rather than by the position cursor,
                                        // since tangents are Vector4.
                                        var ptrOutTan = (Vector4*)(this.outputTangentData + (currentOffset * SkinnedMeshRenderer.StructSize4));

                                        ptrOutTan->X = (tx * m11) + (ty * m21) + (tz * m31);
                                        ptrOutTan->Y = (tx * m12) + (ty * m22) + (tz * m32);
                                        ptrOutTan->Z = (tx * m13) + (ty * m23) + (tz * m33);
                                        // The w component is copied unchanged.
                                        ptrOutTan->W = w;

                                        inputTangentOffset += info.InputTangentStride;
                                    }
                                }
                            }
                            else
                            {
                                // Unskinned vertices still advance the input offsets so the next
                                // vertex reads its own data.
                                inputPositionOffset += inputPositionStride;
                                if (info.HasNormals)
                                {
                                    inputNormalOffset += info.InputNormalStride;
                                    if (info.HasTangents)
                                    {
                                        inputTangentOffset += info.InputTangentStride;
                                    }
                                }
                            }

                            // Output cursors advance for every vertex, skinned or not, keeping the
                            // output aligned with the packed layout.
                            currentOutputPositionStride += SkinnedMeshRenderer.StructSize3;
                            currentOffset++;
                        }
                    }

                    // Update output buffers
                    commandBuffer.UpdateBufferData(this.outputPositionBuffer, this.outputPositionPtr, this.outputPositionBuffer.Description.SizeInBytes);

                    // These uploads sit inside the per-mesh loop, so the whole buffers are sent
                    // once for each mesh with a material.
                    if (this.outputNormalBuffer != null)
                    {
                        commandBuffer.UpdateBufferData(this.outputNormalBuffer, this.outputNormalPtr, this.outputNormalBuffer.Description.SizeInBytes);
                    }

                    if (this.outputTangentBuffer != null)
                    {
                        commandBuffer.UpdateBufferData(this.outputTangentBuffer, this.outputTangentPtr, this.outputTangentBuffer.Description.SizeInBytes);
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the skin matrices.
        /// </summary>
        private bool RefreshSkinMatrices()
        {
            // Returns whether any bone matrix was rebuilt; false when there are no bones, joints
            // or root joint, or zero joints.
            if (this.bones == null || this.joints == null || this.rootJoint == null)
            {
                return false;
            }

            var length = this.joints.Length;
            if (length == 0)
            {
                return false;
            }

            Matrix4x4 localMatrix, value;
            int jointCounter;
            bool someChange = false;
            // Every bone matrix is multiplied by the root's inverse world matrix, so the skinned
            // result is in root-joint space.
            var rootJointInverse = this.rootJoint.WorldInverseTransform;
            var rootJointWorld = Matrix4x4.Identity;

            int rootJointUpdateCounter = this.rootJoint.UpdateCounter;
            bool isDirtyRoot = false;
            // A change in the root joint's update counter forces every bone to be recomputed,
            // because each matrix depends on the root's transform.
            if (rootJointUpdateCounter != this.rootJointCounter)
            {
                isDirtyRoot = true;
                this.rootJointCounter = rootJointUpdateCounter;
            }

            var useComputeShaderMethod = this.UseComputeSkinning && this.skinningManager.IsComputeEnabled;
            // Matrices are transposed only for the compute path on column-major devices; the CPU
            // path always reads them row-major.
            var toTranspose = this.graphicsContext.Capabilities.MatrixMajorness == MatrixMajorness.ColumnMajor && useComputeShaderMethod;

            for (int i = 0; i < length; i++)
            {
                var currentJoint = this.joints[i];
                if (currentJoint != null)
                {
                    jointCounter = currentJoint.UpdateCounter;
                    localMatrix = currentJoint.WorldTransform;
                    // A bone is rebuilt when the root changed or its joint's counter differs from
                    // the cached one; null joints are skipped and keep their last bone matrix.
                    if (this.rootJointChanged || isDirtyRoot || this.cachedTransformUpdate[i] != jointCounter)
                    {
                        someChange = true;
                        this.cachedTransformUpdate[i] = jointCounter;
                        // Bone = inverse bind pose × joint world × root inverse world, in
                        // row-vector order, which carries a bind-pose vertex to the joint's
                        // current pose in root space.
                        Matrix4x4.Multiply(ref this.InverseBindPoses[i], ref localMatrix, out rootJointWorld);
                        Matrix4x4.Multiply(ref rootJointWorld, ref rootJointInverse, out this.bones[i]);

                        if (toTranspose)
                        {
                            this.bones[i] = Matrix4x4.Transpose(this.bones[i]);
                        }
                    }
                }
            }

            return someChange;
        }

        /// <summary>
        /// Collects the vertex layout information of every mesh and computes the total sizes of the shared buffers.
        /// </summary>
        private void ProcessMeshInfos(
            out uint positionCount,
            out uint normalCount,
            out uint tangentCount,
            out uint weightsCount,
            out uint morphPositionCount,
            out uint morphNormalCount,
            out uint morphTangentCount)
        {
            // Called from CreateSkinningResources on every rebuild, replacing all infos and their
            // compute objects. It assigns each mesh its offset in the shared arrays and returns
            // the totals used to size them.
            this.skinnedMorphInfos = new SkinnedMorphMeshInfo[this.MeshComponent.MeshCount];

            weightsCount = 0;
            uint positionOffset = 0;
            uint normalOffset = 0;
            uint tangentOffset = 0;
            uint morphPositionOffset = 0;
            uint morphNormalOffset = 0;
            uint morphTangentOffset = 0;
            uint blendOutputOffset = 0;

            var morphTargets = this.MeshComponent.MeshContainer.MorphTargets;
            // Morph targets are treated as present for every mesh when the container has any, and
            // MorphTargets is indexed by mesh.
            bool hasMorphTargets = morphTargets != null && morphTargets.Count > 0;

            ElementDescription normalElement = default;
            int normalBufferIndex = 0;
            ElementDescription tangentElement = default;
            int tangentBufferIndex = 0;

            for (int i = 0; i < this.skinnedMorphInfos.Length; i++)
            {
                var mesh = this.MeshComponent.Meshes[i];
                ref var info = ref this.skinnedMorphInfos[i];
                var meshMorphTargets = hasMorphTargets ? morphTargets[i] : null;

                ElementDescription positionElement = default;
                ElementDescription[] blendIndicesElements = null;
                ElementDescription[] blendWeightsElements = null;
                int positionBufferIndex = 0;
                int[] blendIndicesBufferIndices = null;
                int[] blendWeightsBufferIndices = null;

                // A mesh is skinned only when all three lookups return true: position with
                // semantic index 0, and blend indices and blend weights.
                info.IsSkinned = mesh.InputLayouts.FindLayoutElementByUsage(ElementSemanticType.Position, 0, ref positionElement, ref positionBufferIndex)
                    && mesh.InputLayouts.FindLayoutElementsByUsage(ElementSemanticType.BlendIndices, ref blendIndicesElements, ref blendIndicesBufferIndices)
                    && mesh.InputLayouts.FindLayoutElementsByUsage(ElementSemanticType.BlendWeight, ref blendWeightsElements, ref blendWeightsBufferIndices);
                info.HasMorphTargets = hasMorphTargets;
                info.PositionOffset = positionOffset;
                info.NormalOffset = normalOffset;
                info.TangentOffset = tangentOffset;

                var positionVertexBuffer = mesh.VertexBuffers[positionBufferIndex];
                // The vertex count excludes vertices before the mesh's VertexOffset. Example: 1200
                // vertices with an offset of 200 give 1000, and input reading starts at 200
                // strides plus the element's own offset.
                info.NumVertices = (uint)(positionVertexBuffer.VertexCount - mesh.VertexOffset);
                info.InputPositionData = positionVertexBuffer.Data.ToInt64();
                info.InputPositionStride = positionVertexBuffer.LayoutDescription.Stride;
                info.InputPositionOffset = (uint)((mesh.VertexOffset * info.InputPositionStride) + positionElement.Offset);

                if (info.IsSkinned)
                {
                    // The shared arrays are sized to the largest set count seen, while the blend
                    // set array holds only this mesh's own sets.
                    weightsCount = (uint)Math.Max(weightsCount, blendIndicesBufferIndices.Length);
                    info.BlendInfos = new BlendInfo[blendIndicesBufferIndices.Length];
                    for (int j = 0; j < info.BlendInfos.Length; j++)
                    {
                        ref var blendInfo = ref info.BlendInfos[j];
                        blendInfo.BlendIndicesFormat = blendIndicesElements[j].Format;

                        var indicesVertexBuffer = mesh.VertexBuffers[blendIndicesBufferIndices[j]];
                        blendInfo.BlendIndicesData = indicesVertexBuffer.Data.ToInt64();
                        blendInfo.BlendIndicesStride = indicesVertexBuffer.LayoutDescription.Stride;
                        blendInfo.BlendIndicesSourceOffset = (uint)((mesh.VertexOffset * blendInfo.BlendIndicesStride) + blendIndicesElements[j].Offset);
                        // Indices and weights share one output offset, counted in vertices,
                        // because both hold one entry per vertex per set.
                        blendInfo.BlendIndicesOutputOffset = blendOutputOffset;

                        var weightsVertexBuffer = mesh.VertexBuffers[blendWeightsBufferIndices[j]];
                        blendInfo.BlendWeightsData = weightsVertexBuffer.Data.ToInt64();
                        blendInfo.BlendWeightsStride = weightsVertexBuffer.LayoutDescription.Stride;
                        blendInfo.BlendWeightsSourceOffset = (uint)((mesh.VertexOffset * blendInfo.BlendWeightsStride) + blendWeightsElements[j].Offset);
                        blendInfo.BlendWeightsOutputOffset = blendOutputOffset;

                        // Example: a 500-vertex mesh with two sets gets set offsets 0 and 500; a
                        // following 300-vertex mesh with one set starts at 1000.
                        blendOutputOffset += info.NumVertices;
                    }
                }

                // The position offset advances for every mesh, skinned or not, so every mesh has a
                // slice of the position buffers.
                positionOffset += info.NumVertices;

                // Normal and tangent offsets only advance for meshes that have that element.
                if (mesh.InputLayouts.FindLayoutElementByUsage(ElementSemanticType.Normal, 0, ref normalElement, ref normalBufferIndex))
                {
                    info.HasNormals = true;
                    normalOffset += info.NumVertices;
                    var normalVertexBuffer = mesh.VertexBuffers[normalBufferIndex];
                    info.InputNormalData = normalVertexBuffer.Data.ToInt64();
                    info.InputNormalStride = normalVertexBuffer.LayoutDescription.Stride;
                    info.InputNormalOffset = (uint)((mesh.VertexOffset * info.InputNormalStride) + normalElement.Offset);
                }

                if (mesh.InputLayouts.FindLayoutElementByUsage(ElementSemanticType.Tangent, 0, ref tangentElement, ref tangentBufferIndex))
                {
                    info.HasTangents = true;
                    tangentOffset += info.NumVertices;
                    var tangentVertexBuffer = mesh.VertexBuffers[tangentBufferIndex];
                    info.InputTangentData = tangentVertexBuffer.Data.ToInt64();
                    info.InputTangentStride = tangentVertexBuffer.LayoutDescription.Stride;
                    info.InputTangentOffset = (uint)((mesh.VertexOffset * info.InputTangentStride) + tangentElement.Offset);
                }

                // Each target's elements with semantic index 0 are recorded as pointers with their
                // element offsets, plus the start of the target's block in the shared morph
                // arrays, which advances by this mesh's vertex count.
                if (hasMorphTargets)
                {
                    info.MorphSlotInfos = new MorphSlotInfo[meshMorphTargets.Count];
                    for (int k = 0; k < meshMorphTargets.Count; k++)
                    {
                        var morphTarget = meshMorphTargets[k];
                        ref var morphSlotInfo = ref info.MorphSlotInfos[k];

                        foreach (var vertexBuffer in morphTarget.VertexBuffers)
                        {
                            foreach (var element in vertexBuffer.LayoutDescription.Elements)
                            {
                                if (element.SemanticIndex != 0)
                                {
                                    continue;
                                }

                                switch (element.Semantic)
                                {
                                    case ElementSemanticType.Position:
                                        morphSlotInfo.PositionData = vertexBuffer.Data.ToInt64() + element.Offset;
                                        morphSlotInfo.PositionOffset = morphPositionOffset;
                                        morphSlotInfo.PositionStride = vertexBuffer.LayoutDescription.Stride;
                                        morphPositionOffset += info.NumVertices;
                                        break;
                                    case ElementSemanticType.Normal:
                                        morphSlotInfo.NormalData = vertexBuffer.Data.ToInt64() + element.Offset;
                                        morphSlotInfo.NormalOffset = morphNormalOffset;
                                        morphSlotInfo.NormalStride = vertexBuffer.LayoutDescription.Stride;
                                        morphNormalOffset += info.NumVertices;
                                        break;
                                    case ElementSemanticType.Tangent:
                                        morphSlotInfo.TangentData = vertexBuffer.Data.ToInt64() + element.Offset;
                                        morphSlotInfo.TangentOffset = morphTangentOffset;
                                        morphSlotInfo.TangentStride = vertexBuffer.LayoutDescription.Stride;
                                        morphTangentOffset += info.NumVertices;
                                        break;
                                }
                            }
                        }
                    }
                }

                // The compute objects are created here with the scene manager's effects, and
                // CreateSkinningResources later wires them to the buffers.
                if (this.UseComputeSkinning && this.skinningManager.IsComputeEnabled)
                {
                    if (info.IsSkinned)
                    {
                        info.SkinningComputeNoMorphing = new SkinningCompute(this.skinningManager.SkinningComputeEffect);

                        if (info.HasMorphTargets)
                        {
                            info.SkinningComputeMorphing = new SkinningCompute(this.skinningManager.SkinningComputeEffect);
                        }
                    }

                    if (info.HasMorphTargets)
                    {
                        info.MorphingComputeNoSkinning = new MorphingCompute(this.skinningManager.MorphingComputeEffect);

                        if (info.IsSkinned)
                        {
                            info.MorphingComputeSkinning = new MorphingCompute(this.skinningManager.MorphingComputeEffect);
                        }
                    }
                }
            }

            // The final running offsets are the totals used to size the shared arrays.
            positionCount = positionOffset;
            normalCount = normalOffset;
            tangentCount = tangentOffset;
            morphPositionCount = morphPositionOffset;
            morphNormalCount = morphNormalOffset;
            morphTangentCount = morphTangentOffset;
        }

        /// <summary>
        /// Describes one set of blend indices and weights of a mesh: source pointers, strides and
        /// offsets used to read them, the offset of the set in the packed arrays, and the index
        /// format.
        /// </summary>
        private struct BlendInfo
        {
            /// <summary>
            /// The blendIndex data.
            /// </summary>
            public long BlendIndicesData;

            /// <summary>
            /// The weights data
            /// </summary>
            public long BlendWeightsData;

            /// <summary>
            /// The blendIndex source offset.
            /// </summary>
            public uint BlendIndicesSourceOffset;

            /// <summary>
            /// The weights source offset
            /// </summary>
            public uint BlendWeightsSourceOffset;

            /// <summary>
            /// The blendIndex output
            /// </summary>
            public uint BlendIndicesOutputOffset;

            /// <summary>
            /// The weight output
            /// </summary>
            public uint BlendWeightsOutputOffset;

            /// <summary>
            /// The blendIndex stride
            /// </summary>
            public uint BlendIndicesStride;

            /// <summary>
            /// The weights stride
            /// </summary>
            public uint BlendWeightsStride;

            /// <summary>
            /// The blendIndex format
            /// </summary>
            public ElementFormat BlendIndicesFormat;
        }

        /// <summary>
        /// Describes one morph target of one mesh: pointers that already include the element
        /// offset, with zero meaning the element is absent, the strides, and the start of the
        /// target's block in the shared morph arrays.
        /// </summary>
        private struct MorphSlotInfo
        {
            /// <summary>
            /// The position offset.
            /// </summary>
            public uint PositionOffset;

            /// <summary>
            /// The normal offset
            /// </summary>
            public uint NormalOffset;

            /// <summary>
            /// The tangent offset
            /// </summary>
            public uint TangentOffset;

            /// <summary>
            /// The position stride
            /// </summary>
            public uint PositionStride;

            /// <summary>
            /// The normal stride
            /// </summary>
            public uint NormalStride;

            /// <summary>
            /// The tangent stride
            /// </summary>
            public uint TangentStride;

            /// <summary>
            /// The position data
            /// </summary>
            public long PositionData;

            /// <summary>
            /// The normal data
            /// </summary>
            public long NormalData;

            /// <summary>
            /// The tangent data
            /// </summary>
            public long TangentData;
        }

        /// <summary>
        /// Per-mesh record built by ProcessMeshInfos. Since it is a struct, code that must store
        /// into an entry uses ref; copies, such as the foreach over the infos, still reach the same
        /// compute objects and buffers because those fields are references.
        /// </summary>
        private struct SkinnedMorphMeshInfo
        {
            /// <summary>
            /// Gets a value indicating whether this instance has normals.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance has normals; otherwise, <c>false</c>.
            /// </value>
            public bool HasNormals;

            /// <summary>
            /// Gets a value indicating whether this instance has tangets.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance has tangets; otherwise, <c>false</c>.
            /// </value>
            public bool HasTangents;

            /// <summary>
            /// The position offset.
            /// </summary>
            public uint PositionOffset;

            /// <summary>
            /// The normal offset
            /// </summary>
            public uint NormalOffset;

            /// <summary>
            /// The tangent offset
            /// </summary>
            public uint TangentOffset;

            /// <summary>
            /// Gets a value indicating whether this instance is skinned.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is skinned; otherwise, <c>false</c>.
            /// </value>
            public bool IsSkinned;

            /// <summary>
            /// The has morphing
            /// </summary>
            public bool HasMorphTargets;

            /// <summary>
            /// Gets the total num vertices.
            /// </summary>
            /// <value>
            /// The total num vertices.
            /// </value>
            public uint NumVertices;

            /// <summary>
            /// Gets the input position data.
            /// </summary>
            /// <value>
            /// The input position data.
            /// </value>
            public long InputPositionData;

            /// <summary>
            /// Gets the input normal data.
            /// </summary>
            /// <value>
            /// The input normal data.
            /// </value>
            public long InputNormalData;

            /// <summary>
            /// Gets the input tangent data.
            /// </summary>
            /// <value>
            /// The input tangent data.
            /// </value>
            public long InputTangentData;

            /// <summary>
            /// Gets the input position offset.
            /// </summary>
            /// <value>
            /// The input position offset.
            /// </value>
            public uint InputPositionOffset;

            /// <summary>
            /// Gets the input normal offset.
            /// </summary>
            /// <value>
            /// The input normal offset.
            /// </value>
            public uint InputNormalOffset;

            /// <summary>
            /// Gets the input tangent offset.
            /// </summary>
            /// <value>
            /// The input tangent offset.
            /// </value>
            public uint InputTangentOffset;

            /// <summary>
            /// The input position stride
            /// </summary>
            public uint InputPositionStride;

            /// <summary>
            /// The input normal stride
            /// </summary>
            public uint InputNormalStride;

            /// <summary>
            /// The input tangent stride
            /// </summary>
            public uint InputTangentStride;

            /// <summary>
            /// Null for meshes that are not skinned.
            /// </summary>
            public BlendInfo[] BlendInfos;

            /// <summary>
            /// Indexed by target number, which is also what the sparse morph indices refer to.
            /// </summary>
            public MorphSlotInfo[] MorphSlotInfos;

            /// <summary>
            /// The morph offset positions buffer.
            /// </summary>
            public CommonBuffer MorphPositionOffsetsBuffer;

            /// <summary>
            /// The morph offset normals buffer.
            /// </summary>
            public CommonBuffer MorphNormalOffsetsBuffer;

            /// <summary>
            /// The morph offset tangents buffer.
            /// </summary>
            public CommonBuffer MorphTangentOffsetsBuffer;

            /// <summary>
            /// Four compute configurations, each created only when the mesh's skinning and morphing
            /// flags call for it.
            /// </summary>
            public SkinningCompute SkinningComputeMorphing;

            public SkinningCompute SkinningComputeNoMorphing;

            public MorphingCompute MorphingComputeSkinning;

            public MorphingCompute MorphingComputeNoSkinning;
        }

        /// <summary>
        /// Resolves each joint id to a Transform3D and resets the change counters; the joint and
        /// counter arrays are resized to the id count, zero when the ids are null.
        /// </summary>
        private void RefreshJoints()
        {
            int jointCount = this.jointIds?.Length ?? 0;
            Array.Resize(ref this.joints, jointCount);
            Array.Resize(ref this.cachedTransformUpdate, jointCount);

            for (int i = 0; i < jointCount; i++)
            {
                // An id that cannot be resolved leaves a null entry, which RefreshSkinMatrices and
                // UpdatePreWorldMatrix skip.
                this.joints[i] = this.Managers
                    .EntityManager
                    .Find(this.jointIds[i])?
                    .FindComponent<Transform3D>(true);
                // A cached counter of -1 makes the first comparison in RefreshSkinMatrices differ,
                // unless a joint's update counter is itself -1.
                this.cachedTransformUpdate[i] = -1;
            }
        }
        #endregion
    }
}
