/*
 * Holds imported model content and turns it into an entity tree. The content is a flat node array
 * with root indices, mesh containers, skins, LOD groups, animations and a material table.
 * InstantiateModelHierarchy builds the tree in passes: one entity per node, parent links from the
 * roots through ChildIndices, then material, mesh and renderer components per node, and finally
 * animation and LOD components on the root. RefreshBoundingBox merges per-mesh boxes placed by
 * node transforms. CPU-side BufferData is freed by ReleaseUnusedMemory only while the retain
 * counter is zero, and by Dispose regardless of it.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Common.Helpers;
using Evergine.Framework.Animation;
using Evergine.Framework.Assets;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Model
    /// </summary>
    public class Model : ILoadable, IDisposable, IDependencyObject
    {
        /// <summary>
        /// Counts RetainCPUBuffer calls not yet matched by ReleaseCPUBuffer and is changed only
        /// through Interlocked. Calls must be paired, because only an exact zero lets
        /// ReleaseUnusedMemory free BufferData.
        /// </summary>
        private long retainCounter;
        /// <summary>
        /// CPU copies of buffer contents; DisposeBufferData frees them.
        /// </summary>
        public BufferContent[] BufferData;

        /// <summary>
        /// Gets the unique asset identifier.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets the semantic version of StaticModel.
        /// </summary>
        public System.Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        #region Content
        /// <summary>
        /// RootIndices
        /// </summary>
        public int[] RootNodes { get; set; }

        /// <summary>
        /// AllNodes
        /// </summary>
        public NodeContent[] AllNodes { get; set; }

        /// <summary>
        /// Skins
        /// </summary>
        public SkinContent[] Skins { get; set; }

        /// <summary>
        /// Meshes
        /// </summary>
        public MeshContainer[] MeshContainers { get; set; }

        /// <summary>
        /// VertexBuffers
        /// </summary>
        public Buffer[] Buffers;

        /// <summary>
        /// LOD
        /// </summary>
        public LODContent[] LOD { get; set; }

        /// <summary>
        /// Animations
        /// </summary>
        public Dictionary<string, AnimationClip> Animations { get; set; }

        /// <summary>
        /// Gets or sets if the mesh buffers are owned by this model.
        /// </summary>
        [IgnoreEvergine]
        public bool OwnMeshBuffers { get; set; }
        #endregion

        /// <summary>
        /// Source
        /// </summary>
        public Framework.Assets.ModelSource Source;

        /// <summary>
        /// BoundingBox
        /// </summary>
        public BoundingBox? BoundingBox;

        /// <summary>
        /// Materials
        /// </summary>
        public List<(string AssignedTo, Guid MaterialID)> Materials;

        /// <summary>
        /// Occurs when the StaticModel is modified.
        /// </summary>
        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Gets the dependency collection.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Model"/> class.
        /// </summary>
        public Model()
        {
            // Only Animations is created here; the node, mesh and material arrays stay null until
            // a loader fills them.
            this.Animations = new Dictionary<string, AnimationClip>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Model"/> class.
        /// </summary>
        public Model(string name, Mesh mesh)
        {
            // Builds the smallest complete model: one container, one node at index 0 that is the
            // only root, and one material entry pointing at the default material. A mesh with
            // MaterialIndex 0 therefore resolves in FillNode.
            var meshContainer = new MeshContainer
            {
                Name = name,
                Meshes = new List<Mesh>() { mesh },
            };

            this.MeshContainers = new[] { meshContainer };
            this.Materials = new List<(string AssignedTo, Guid MaterialID)>() { ("Default", DefaultResourcesIDs.DefaultMaterialID) };

            var rootNode = new NodeContent
            {
                Name = name,
                Mesh = meshContainer,
                Children = Array.Empty<NodeContent>(),
                ChildIndices = Array.Empty<int>(),
            };

            this.AllNodes = new[] { rootNode };
            this.RootNodes = new[] { 0 };

            this.RefreshBoundingBox();
        }

        /// <summary>
        /// Release resources.
        /// </summary>
        public void Dispose()
        {
            // GPU Buffers are always disposed. Mesh vertex and index buffers are disposed only
            // when OwnMeshBuffers is set. BufferData is then freed whatever the retain counter
            // says.
            if (this.Buffers != null)
            {
                foreach (var vertexBuffer in this.Buffers)
                {
                    vertexBuffer.Dispose();
                }
            }

            if (this.OwnMeshBuffers)
            {
                for (int c = 0; c < this.MeshContainers?.Length; c++)
                {
                    MeshContainer mc = this.MeshContainers[c];

                    for (int m = 0; m < mc.Meshes?.Count; m++)
                    {
                        var mesh = mc.Meshes[m];
                        if (mesh.VertexBuffers != null)
                        {
                            foreach (var vertexBuffer in mesh.VertexBuffers)
                            {
                                vertexBuffer.Buffer?.Dispose();
                                vertexBuffer?.Dispose();
                            }
                        }

                        mesh.IndexBuffer?.Buffer?.Dispose();
                        mesh.IndexBuffer?.Dispose();
                    }
                }
            }

            this.DisposeBufferData();
        }

        /// <summary>
        /// Refresh the bounding box
        /// </summary>
        public void RefreshBoundingBox()
        {
            // Abort if model data was disposed.
            if (this.MeshContainers == null || this.AllNodes == null)
            {
                return;
            }

            // Cleared first so that, if no mesh has bounds, the model ends with no box rather than
            // the previous one.
            this.BoundingBox = null;

            // refresh mesh bbox
            foreach (var meshContainer in this.MeshContainers)
            {
                meshContainer.RefreshBoundingBox();
            }

            // With several roots, each box uses the node's full AbsoluteTransform, since the roots
            // sit side by side under a new entity. With one root, BBoxAbsoluteTransform leaves out
            // the root node's own transform, so the box is in that root's local space.
            bool hasMultipleRootNodes = this.RootNodes != null && this.RootNodes.Length > 1;

            // calculate total bounding box
            foreach (var node in this.AllNodes)
            {
                MeshContainer mesh = node.Mesh;
                if (mesh != null)
                {
                    if (mesh.BoundingBox.HasValue)
                    {
                        BoundingBox meshBBox = mesh.BoundingBox.Value;
                        // meshBBox is a local copy, so transforming it does not change the
                        // container's stored box.
                        meshBBox.Transform(hasMultipleRootNodes ? node.AbsoluteTransform : node.BBoxAbsoluteTransform);
                        if (!this.BoundingBox.HasValue)
                        {
                            this.BoundingBox = meshBBox;
                        }
                        else
                        {
                            this.BoundingBox = Evergine.Mathematics.BoundingBox.CreateMerged(this.BoundingBox.Value, meshBBox);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find a MeshContainer by name. If name is null or empty it returns the first MeshContainer.
        /// </summary>
        /// <param name="meshName">Mesh name.</param>
        /// <returns>The first MeshContainer that matches with the name.</returns>
        public MeshContainer FindMeshContainerByName(string meshName)
        {
            // A null or empty name returns the first container.
            if (string.IsNullOrEmpty(meshName))
            {
                return this.MeshContainers.FirstOrDefault();
            }

            return this.MeshContainers?.FirstOrDefault(m => m.Name == meshName);
        }

        /// <summary>
        /// Instantiate all entities.
        /// </summary>
        /// <returns>The root Node.</returns>
        public Entity InstantiateModelHierarchy(AssetsService assetsService)
        {
            return this.InstantiateModelHierarchy(null, assetsService);
        }

        /// <summary>
        /// Instantiate all entities.
        /// </summary>
        /// <param name="entityName">The entity name.</param>
        /// <param name="assetsService">The assets service.</param>
        /// <returns>The root Node.</returns>
        public Entity InstantiateModelHierarchy(string entityName, AssetsService assetsService)
        {
            // First pass: one entity per node, carrying only its local transform; array positions
            // match AllNodes indices.
            Entity[] nodeEntities = new Entity[this.AllNodes.Length];
            for (int i = 0; i < this.AllNodes.Length; i++)
            {
                nodeEntities[i] = this.CreateNodeEntity(this.AllNodes[i], assetsService);
            }

            Entity rootEntity;
            // With one root, that node's entity is returned directly. With several, a new entity
            // with an identity Transform3D parents them all.
            if (this.RootNodes.Length == 1)
            {
                int rootNodeId = this.RootNodes[0];
                rootEntity = this.GenerateModelsHierarchy(rootNodeId, nodeEntities, assetsService);
            }
            else
            {
                rootEntity = new Entity().AddComponent(new Transform3D());
                for (int i = 0; i < this.RootNodes.Length; ++i)
                {
                    Entity childEntity = this.GenerateModelsHierarchy(this.RootNodes[i], nodeEntities, assetsService);
                    rootEntity.AddChild(childEntity);
                }
            }

            // Fill all entities
            for (int i = 0; i < this.AllNodes.Length; i++)
            {
                // Third pass covers every node, including any node that no root reaches through
                // ChildIndices; such entities get components but stay unparented.
                this.FillNode(i, nodeEntities, assetsService);
            }

            // The animation component goes on the returned root and refers back to this model.
            if (this.Animations?.Count > 0)
            {
                var animationComponent = new Components.Animation.Animation3D()
                {
                    Model = this,
                };

                rootEntity.AddComponent(animationComponent);
            }

            // Each LOD entry lists node indices. An LODEntry is added only to those node entities
            // that have a Drawable3D component; the others are skipped.
            if (this.LOD?.Length > 0)
            {
                var lodGroup = new LODGroup();
                rootEntity.AddComponent(lodGroup);

                for (int i = 0; i < this.LOD.Length; i++)
                {
                    LODContent lod = this.LOD[i];

                    for (int j = 0; j < lod.Nodes?.Length; j++)
                    {
                        int nodeIndex = lod.Nodes[j];

                        Entity entity = nodeEntities[nodeIndex];
                        if (entity.FindComponent<Drawable3D>(false, null) != null)
                        {
                            entity.AddComponent(new LODEntry()
                            {
                                LOD = lod.LOD,
                            });
                        }
                    }
                }
            }

            // A null or empty name makes the root take Entity.NextDefaultName() instead.
            if (string.IsNullOrEmpty(entityName))
            {
                rootEntity.Name = Entity.NextDefaultName();
            }
            else
            {
                rootEntity.Name = entityName;
            }

            return rootEntity;
        }

        /// <summary>
        /// Instantiates the Node entity without creating hierarchical structure.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The node entity.</returns>
        private Entity CreateNodeEntity(NodeContent node, AssetsService assetsService)
        {
            // Sets only the local TRS; parenting happens later in GenerateModelsHierarchy.
            Transform3D transform3d = new Transform3D();
            transform3d.SetLocalTransform(ref node.Translation, ref node.Orientation, ref node.Scale);

            Entity nodeEntity = new Entity(node.Name);
            nodeEntity.AddComponent(transform3d);

            return nodeEntity;
        }

        /// <summary>
        /// Generates the node hierarchy.
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="nodeEntities">The node entities.</param>
        /// <returns>The root entity.</returns>
        private Entity GenerateModelsHierarchy(int nodeId, Entity[] nodeEntities, AssetsService assetsService)
        {
            // Depth-first: it links children by their indices and returns the node's entity. A
            // child index equal to the node's own index is skipped.
            NodeContent node = this.AllNodes[nodeId];

            Entity entity = nodeEntities[nodeId];

            // Add child nodes
            if (node.Children != null)
            {
                foreach (int childNodeIndex in node.ChildIndices)
                {
                    // Avoid circular references
                    if (childNodeIndex != nodeId)
                    {
                        Entity child = this.GenerateModelsHierarchy(childNodeIndex, nodeEntities, assetsService);
                        entity.AddChild(child);
                    }
                }
            }

            return entity;
        }

        /// <summary>
        /// Adds all components to the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="assetsService">The assets service.</param>
        private void FillNode(int nodeId, Entity[] nodeEntities, AssetsService assetsService)
        {
            // Nodes without a mesh keep only their transform.
            NodeContent node = this.AllNodes[nodeId];
            Entity entity = nodeEntities[nodeId];
            MeshContainer meshContainer = node.Mesh;
            if (meshContainer != null)
            {
                bool hasSkin = meshContainer.Skin != null;
                bool hasMorphTargets = meshContainer.MorphTargetCount > 0;
                // Adds one MaterialComponent per distinct MaterialIndex. Meshes with indices 0, 1,
                // 0 give two components, for 0 and 1. Only the first mesh seen with an index is
                // checked for vertex colors.
                List<int> materials = new List<int>();
                // Add Drawables
                foreach (Mesh mesh in meshContainer.Meshes)
                {
                    if (!materials.Contains(mesh.MaterialIndex))
                    {
                        materials.Add(mesh.MaterialIndex);

                        (string assignedTo, Guid materialID) = this.Materials[mesh.MaterialIndex];
                        Material material = null;

                        // An empty material Guid still adds a MaterialComponent, with a null
                        // Material.
                        if (materialID != Guid.Empty)
                        {
                            material = assetsService.Load<Material>(materialID);

                            // If model has a color buffer then add the directive VCOLOR in material
                            if (mesh.VertexBuffers.Any(v => v.LayoutDescription.Elements.Any(e => e.Semantic == ElementSemanticType.Color))
                                && !material.ActiveDirectivesNames.Contains("VCOLOR"))
                            {
                                string[] newDirectives = material.ActiveDirectivesNames;
                                Array.Resize(ref newDirectives, newDirectives.Length + 1);
                                newDirectives[newDirectives.Length - 1] = "VCOLOR";

                                material.ActiveDirectivesNames = newDirectives;
                            }
                        }

                        entity.AddComponent(new Components.Graphics3D.MaterialComponent()
                        {
                            Material = material,
                            AsignedTo = assignedTo,
                        });
                    }
                }

                entity.AddComponent(new Components.Graphics3D.MeshComponent()
                {
                    Model = this,
                    ModelMeshName = meshContainer.Name,
                });

                // A plain MeshRenderer is used only when the container has neither a skin nor
                // morph targets; either one selects SkinnedMeshRenderer.
                if (!hasSkin && !hasMorphTargets)
                {
                    entity.AddComponent(new Components.Graphics3D.MeshRenderer());
                }
                else
                {
                    var renderer = new Components.Graphics3D.SkinnedMeshRenderer();

                    // Node-level morph weights take precedence over the container's weights.
                    var morphWeights = node.MorphTargetWeights ?? meshContainer.MorphTargetWeights;
                    renderer.MorphTargetWeights = morphWeights != null ? ArrayHelpers.CopyArray(morphWeights) : null;

                    // The skin is read from the node, not the container. Joint node indices map to
                    // entity Ids, which exist because every node entity was created in the first
                    // pass.
                    if (node.Skin != null)
                    {
                        var skin = node.Skin;

                        Entity rootJoint = nodeEntities[skin.RootJoint];
                        Guid[] joints = new Guid[skin.Nodes.Length];
                        for (int i = 0; i < joints.Length; i++)
                        {
                            Entity jointEntity = nodeEntities[skin.Nodes[i]];
                            joints[i] = jointEntity.Id;
                        }

                        renderer.InverseBindPoses = skin.InverseBindPoses != null ? ArrayHelpers.CopyArray(skin.InverseBindPoses) : null;
                        renderer.RootJointId = rootJoint.Id;
                        renderer.JointIds = joints;
                    }

                    entity.AddComponent(renderer);
                }
            }
        }

        /// <summary>
        /// Invalidate this model
        /// </summary>
        public void Invalidate(ILoadable newInstance)
        {
            // Raises Invalidated with this model as sender and the replacement instance as the
            // argument.
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Increments care counter on asset to be aware no remove internal buffer cpu.
        /// </summary>
        public void RetainCPUBuffer()
        {
            Interlocked.Increment(ref this.retainCounter);
        }

        /// <summary>
        /// Release CPU buffer counter. While counter is 0 it can be removed from CPU memory.
        /// </summary>
        public void ReleaseCPUBuffer()
        {
            Interlocked.Decrement(ref this.retainCounter);
        }

        /// <summary>
        /// Release memory if it is not used by any entity.
        /// </summary>
        public void ReleaseUnusedMemory()
        {
            // Frees CPU data only when no retains are outstanding; otherwise the call does
            // nothing.
            if (Interlocked.Read(ref this.retainCounter) == 0)
            {
                this.DisposeBufferData();
            }
        }

        /// <summary>
        /// Clears the buffer data.
        /// </summary>
        private void DisposeBufferData()
        {
            // Entries already disposed are skipped, so this can run from both ReleaseUnusedMemory
            // and Dispose.
            if (this.BufferData != null)
            {
                for (int i = 0; i < this.BufferData.Length; i++)
                {
                    BufferContent bufferContent = this.BufferData[i];

                    if (!bufferContent.Disposed)
                    {
                        bufferContent.Dispose();
                    }
                }
            }
        }
    }
}
