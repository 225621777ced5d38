/*
 * An input port that holds at most one connection, which points to an output port. Connecting and
 * disconnecting update both sides: this port stores the given connection, and the output's list
 * gains or loses a connection pointing back here.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using System.Linq;
    using Evergine.Common.Attributes;
    using Evergine.Framework.Graphics.Effects.Analyzer;

    public class PostProcessingInputNodePort : PostProcessingNodePort
    {
        [EvergineMember(3)]
        public PostProcessingPortConnection ConnectedWith
        {
            get;
            set;
        }

        public PostProcessingInputNodePort()
            : base()
        {
        }

        public PostProcessingInputNodePort(string name, APostProcessingNodePortType type)
            : base(name, type)
        {
        }

        public PostProcessingInputNodePort AddConnection(PostProcessingPortConnection connection)
        {
            // connection.Port is resolved through the connection's graph by id, so the target node
            // must be findable there; a target that is not an output throws.
            if (!(connection.Port is PostProcessingOutputNodePort outputPort))
            {
                throw new Exception("Input port only can connect with output ports.");
            }

            // The back-link is built from this port, so OwnerNode and its Graph must already be
            // set. Any earlier ConnectedWith is simply overwritten.
            outputPort.ConnectedWith.Add(new PostProcessingPortConnection(this));
            this.ConnectedWith = connection;

            return this;
        }

        public PostProcessingInputNodePort RemoveConnection(PostProcessingPortConnection connection)
        {
            if (!(connection.Port is PostProcessingOutputNodePort outputPort))
            {
                return this;
            }

            // The call has no effect unless the given connection names the same node and port ids
            // as the stored one.
            if (this.ConnectedWith.nodeId != connection.nodeId ||
                this.ConnectedWith.portId != connection.portId)
            {
                return this;
            }

            // The back-link is found by this port's node id and port id, because the output stores
            // its own connection instance, not the one passed in.
            var thisConnection = outputPort.ConnectedWith.FirstOrDefault(c => c.nodeId == this.OwnerNode.Id && c.portId == this.Id);
            outputPort.ConnectedWith.Remove(thisConnection);
            this.ConnectedWith = null;
            return this;
        }
    }
}
