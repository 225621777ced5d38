/*
 * Holds the structure of a post-processing graph: a start node, an end node and a list of other
 * nodes, linked by port connections that store node and port ids. Connections turn those ids back
 * into objects through GetNodeByID, so a node reached by a connection must be the start node, the
 * end node or in Nodes. After a graph is read, IntegrityCheck must run to restore the
 * back-references that serialization skips. IsValid then walks input connections backward from the
 * end node to test whether the start node is reachable.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evergine.Common;
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Mathematics;

    public class PostProcessingGraphDescription : IdentifiableObject
    {
        /// <summary>
        /// The start and end nodes live only in these fields, never in Nodes, so every lookup and
        /// check handles them separately.
        /// </summary>
        private PostProcessingNode startNode;
        private PostProcessingNode endNode;

        [EvergineMember(1)]
        public PostProcessingNode StartNode
        {
            get => this.startNode;
            set => this.startNode = value;
        }

        [EvergineMember(2)]
        public PostProcessingNode EndNode
        {
            get => this.endNode;
            set => this.endNode = value;
        }

        [EvergineMember(3)]
        public List<PostProcessingNode> Nodes
        {
            get;
            set;
        }

        public PostProcessingGraphDescription()
        {
            // Nodes starts as an empty list so AddNode works at once; its public setter lets
            // serialization replace the list.
            this.Nodes = new List<PostProcessingNode>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PostProcessingGraphDescription" /> class from the render path description.
        /// </summary>
        /// <param name="renderPath">The <see cref="RenderPath" />.</param>
        /// <param name="startConnectedToEnd">Connect automatically the start node with the end node.</param>
        public PostProcessingGraphDescription(RenderPath renderPath, bool startConnectedToEnd = true)
            : this()
        {
            // The start node's color output is added first and so sits at index 0, which the
            // automatic connection below depends on; depth is index 1.
            var startNode = new PostProcessingNode("Render")
                .AddOutputPort(new PostProcessingOutputNodePort("ColorTexture", new PostProcessingNodePortLoadableType<Texture>()))
                .AddOutputPort(new PostProcessingOutputNodePort("DepthTexture", new PostProcessingNodePortLoadableType<Texture>()));
            startNode.Position = new Vector2(97, 303);
            // Graph must be set before any connection is made from this node's ports, because a
            // connection built from a port copies OwnerNode.Graph.
            startNode.Graph = this;

            this.StartNode = startNode;

            var endNode = new PostProcessingNode("Screen")
                .AddInputPort(new PostProcessingInputNodePort("ColorTexture", new PostProcessingNodePortLoadableType<Texture>()));

            endNode.Position = new Vector2(793, 303);
            endNode.Graph = this;

            this.EndNode = endNode;

            if (startConnectedToEnd)
            {
                // Both nodes must already be assigned: AddConnection resolves the target port
                // through this description by id, then sets the end node's color input to a
                // connection pointing back at the start node's color output.
                this.startNode.Outputs[0].AddConnection(new PostProcessingPortConnection(this, this.endNode.Id, this.endNode.Inputs[0].Id));
            }
        }

        /// <summary>
        /// Check references after read graph and fix it.
        /// </summary>
        public void IntegrityCheck()
        {
            // The start and end nodes are checked separately because they are not in Nodes.
            this.StartNode.IntegrityNodeCheck(this);
            this.EndNode.IntegrityNodeCheck(this);
            foreach (var node in this.Nodes)
            {
                node.IntegrityNodeCheck(this);
            }
        }

        /// <summary>
        /// Check which connections allow flow from start node to end node.
        /// </summary>
        /// <returns>If flow if valid.</returns>
        public bool IsValid()
        {
            return this.IsValidRecursive(this.endNode);
        }

        /// <summary>
        /// Depth-first search backward through inputs that returns true as soon as one chain
        /// reaches the start node. Example: the end input is fed by node A and A's input by the
        /// start node, so the search goes end → A → start and returns true. Unconnected inputs are
        /// skipped, so a node with no connected inputs returns false.
        /// </summary>
        private bool IsValidRecursive(PostProcessingNode node)
        {
            if (node.Id == this.startNode.Id)
            {
                return true;
            }

            foreach (var inputPort in node.Inputs)
            {
                if (inputPort.ConnectedWith != null &&
                   this.IsValidRecursive(inputPort.ConnectedWith.Node))
                {
                    return true;
                }
            }

            return false;
        }

        public PostProcessingGraphDescription AddNode(PostProcessingNode node)
        {
            // Giving the node this Graph lets connections built from its ports resolve through
            // this description; returning this allows chained calls.
            node.Graph = this;

            this.Nodes.Add(node);
            return this;
        }

        public PostProcessingGraphDescription RemoveNode(PostProcessingNode node)
        {
            // Only membership changes; ports on other nodes keep connections to this node's ids,
            // and those connections' Node then resolves to null.
            node.Graph = null;

            this.Nodes.Remove(node);
            return this;
        }

        /// <summary>
        /// The start and end nodes are compared first since Nodes does not contain them; null is
        /// returned when no id matches.
        /// </summary>
        public PostProcessingNode GetNodeByID(Guid nodeId)
        {
            if (this.StartNode.Id == nodeId)
            {
                return this.StartNode;
            }
            else if (this.EndNode.Id == nodeId)
            {
                return this.EndNode;
            }

            return this.Nodes.FirstOrDefault(n => n.Id == nodeId);
        }

        /// <summary>
        /// The first match wins, so when names repeat, the start node, then the end node, then the
        /// earliest entry in Nodes is returned.
        /// </summary>
        public PostProcessingNode GetNodeByName(string name)
        {
           if (this.startNode.Name == name)
            {
                return this.startNode;
            }
            else if (this.endNode.Name == name)
            {
                return this.endNode;
            }

            return this.Nodes.FirstOrDefault(n => n.Name == name);
        }
    }
}
