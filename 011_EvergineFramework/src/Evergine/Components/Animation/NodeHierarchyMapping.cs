using Evergine.Framework;
using System;

namespace Evergine.Components.Animation
{
    /// <summary>
    /// Map each model node to each entity. This structure is useful to get actual entity given a model node and vice versa.
    /// This mapping can belongs to more than one entity (in case of different animated models will share a node graph).
    /// </summary>
    public class NodeHierarchyMapping
    {
        private Evergine.Framework.Graphics.Model internalModel;
        private Entity rootEntity;
        private Entity[] entities;

        /// <summary>
        /// Gets the entities.
        /// </summary>
        public Entity[] Entities
        {
            get
            {
                return this.entities;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeHierarchyMapping"/> class.
        /// </summary>
        /// <param name="internalModel">The internal model.</param>
        /// <param name="rootEntity">The root entity.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument can't be null.
        /// </exception>
        public NodeHierarchyMapping(Evergine.Framework.Graphics.Model internalModel, Entity rootEntity)
        {
            if (internalModel == null)
            {
                throw new ArgumentNullException("internalModel");
            }

            if (rootEntity == null)
            {
                throw new ArgumentNullException("rootEntity");
            }

            this.internalModel = internalModel;
            this.rootEntity = rootEntity;
            this.ResolveHierarchy();
        }

        private void ResolveHierarchy()
        {
            // One slot per model node, at the same index as AllNodes; Array.Resize allocates the
            // array when it is still null.
            Array.Resize(ref this.entities, this.internalModel.AllNodes.Length);
            for (int i = 0; i < this.entities.Length; i++)
            {
                var node = this.internalModel.AllNodes[i];
                Entity owner = this.rootEntity;

                var path = node.NodePath.Split(new char[] { '.' });
                // A single-segment path is a root node. With several roots, each is a child of
                // rootEntity looked up by name; with one root, rootEntity itself stands for it.
                if (path.Length == 1)
                {
                    if (this.internalModel.RootNodes.Length > 1)
                    {
                        this.entities[i] = this.rootEntity.FindChild(node.Name, false);
                    }
                    else
                    {
                        this.entities[i] = this.rootEntity;
                    }

                    continue;
                }

                // With one root, the first segment names rootEntity itself and is skipped. For
                // "Root.Arm.Hand" the walk finds Arm, then Hand under it.
                var initPath = (this.internalModel.RootNodes.Length > 1) ? 0 : 1;
                for (int j = initPath; j < path.Length; j++)
                {
                    var nodeName = path[j];
                    owner = owner.FindChild(nodeName, false);
                    // A missing segment stops the walk and leaves null in this node's slot.
                    if (owner == null)
                    {
                        break;
                    }
                }

                this.entities[i] = owner;
            }
        }
    }
}
