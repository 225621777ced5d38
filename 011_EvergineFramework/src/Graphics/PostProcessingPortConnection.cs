/*
 * A link to a port stored as a node id and a port id, resolved on demand through a graph
 * description. Only the ids are serialized; graph is restored by IntegrityNodeCheck, and until
 * then Node and Port dereference null.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using Evergine.Common.Attributes;

    public class PostProcessingPortConnection
    {
        [IgnoreEvergine]
        internal PostProcessingGraphDescription graph;

        [EvergineMember]
        internal Guid nodeId;

        [EvergineMember]
        internal Guid portId;

        [IgnoreEvergine]
        public PostProcessingNode Node
        {
            get
            {
                // Returns null when no node has this id, for example after RemoveNode; Port then
                // fails when it calls GetPortByID.
                return this.graph.GetNodeByID(this.nodeId);
            }
        }

        [IgnoreEvergine]
        public PostProcessingNodePort Port
        {
            get
            {
                var node = this.Node;
                return node.GetPortByID(this.portId);
            }
        }

        public PostProcessingPortConnection()
        {
        }

        public PostProcessingPortConnection(PostProcessingNodePort port)
        {
            this.portId = port.Id;
            // The port must already have an OwnerNode, and the graph is copied now, so the node
            // must be in its graph beforehand.
            this.nodeId = port.OwnerNode.Id;
            this.graph = port.OwnerNode.Graph;
        }

        public PostProcessingPortConnection(PostProcessingGraphDescription graph, Guid nodeId, Guid portId)
        {
            this.graph = graph;
            this.nodeId = nodeId;
            this.portId = portId;
        }
    }
}
