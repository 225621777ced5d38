/*
 * Stores a post-processing graph as binary: part id, graph id, start node, end node, then a
 * counted list of further nodes. Each node holds its own scalar fields plus counted lists of input
 * and output ports. Each port stores its type data through the port type's own Write, and stores
 * its connections as node-guid/port-guid pairs. When reading, a type name string picks which
 * port-type class reads the following data, and each connection is rebuilt from its two ids plus a
 * reference to the graph. IntegrityCheck runs once after loading and again on every read of
 * GraphDescription.
 */
using Evergine.Common;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using System;
using System.IO;

namespace Evergine.Framework.Assets.AssetParts;

public class PostProcessingGraphInfoPart : AssetPart
{
    /// <summary>
    /// Null until FromPostProcessingGraph or Read sets it. Write and the getter both dereference
    /// it.
    /// </summary>
    [EvergineMember]
    protected PostProcessingGraphDescription graphDescription = null;

    public PostProcessingGraphDescription GraphDescription
    {
        // Calls IntegrityCheck on every access before handing back the graph, so callers always
        // get a checked graph at the cost of a check per read.
        get
        {
            this.graphDescription.IntegrityCheck();
            return this.graphDescription;
        }
    }

    /// <summary>
    /// Wraps the given description as is, without copying or checking it; the part Id is left at
    /// its default.
    /// </summary>
    public static PostProcessingGraphInfoPart FromPostProcessingGraph(PostProcessingGraphDescription graphDescription)
    {
        return new PostProcessingGraphInfoPart()
        {
            graphDescription = graphDescription,
        };
    }

    /// <summary>
    /// Two 16-byte ids follow each other on disk, because Write emits the part id and then the
    /// graph id. The first read sets the part Id and the second sets the description's Id.
    /// </summary>
    public static PostProcessingGraphInfoPart Read(BinaryReader reader)
    {
        var part = new PostProcessingGraphInfoPart();
        part.Id = new Guid(reader.ReadBytes(16));
        part.graphDescription = new PostProcessingGraphDescription();
        part.graphDescription.Id = new Guid(reader.ReadBytes(16));
        // The start and end nodes are stored ahead of the counted list and are not added to Nodes.
        part.graphDescription.StartNode = ReadNode(part.graphDescription, reader);
        part.graphDescription.EndNode = ReadNode(part.graphDescription, reader);

        // A count of zero leaves Nodes as an empty list rather than null.
        int numNodes = reader.ReadInt32();
        var nodes = new System.Collections.Generic.List<PostProcessingNode>();
        for (int i = 0; i < numNodes; i++)
        {
            PostProcessingNode node = ReadNode(part.graphDescription, reader);
            nodes.Add(node);
        }

        part.graphDescription.Nodes = nodes;

        // The check runs only after every node is in place. Connections are built from ids alone,
        // so a node they name may appear later in the stream than the port that refers to it.
        part.graphDescription.IntegrityCheck();

        return part;
    }

    /// <summary>
    /// Node layout: id, name, X and Y position, effect id, three thread-group divisors, then
    /// counted input ports and counted output ports.
    /// </summary>
    private static PostProcessingNode ReadNode(PostProcessingGraphDescription graphDescription, BinaryReader reader)
    {
        var node = new PostProcessingNode();
        node.Id = new Guid(reader.ReadBytes(16));
        node.Name = reader.ReadString();
        var positionX = reader.ReadSingle();
        var positionY = reader.ReadSingle();
        node.Position = new Vector2(positionX, positionY);
        node.EffectID = new Guid(reader.ReadBytes(16));
        node.ThreadGroupDivisorX = reader.ReadInt32();
        node.ThreadGroupDivisorY = reader.ReadInt32();
        node.ThreadGroupDivisorZ = reader.ReadInt32();

        int numInputs = reader.ReadInt32();
        for (int i = 0; i < numInputs; i++)
        {
            PostProcessingInputNodePort port = ReadInputPort(graphDescription, reader);
            node.Inputs.Add(port);
        }

        int numOutputs = reader.ReadInt32();
        for (int i = 0; i < numOutputs; i++)
        {
            PostProcessingOutputNodePort port = ReadOutputPort(graphDescription, reader);
            node.Outputs.Add(port);
        }

        return node;
    }

    private static PostProcessingInputNodePort ReadInputPort(PostProcessingGraphDescription graphDescription, BinaryReader reader)
    {
        var id = new Guid(reader.ReadBytes(16));
        var name = reader.ReadString();
        var typeName = reader.ReadString();

        APostProcessingNodePortType type = null;
        // Type.GetType resolves the stored name. A string type means a directive port. Texture or
        // SamplerState means a loadable port. Any other type gets a parameter port whose generic
        // class is closed over that type, with its static Read invoked through reflection on the
        // same reader.
        if (System.Type.GetType(typeName) == typeof(string))
        {
            type = PostProcessingNodePortDirectiveType.Read(reader);
        }
        else
        {
            if (System.Type.GetType(typeName) == typeof(Texture) ||
                System.Type.GetType(typeName) == typeof(SamplerState))
            {
                var readType = System.Type.GetType(typeName);
                type = (APostProcessingNodePortType)typeof(PostProcessingNodePortLoadableType<>).MakeGenericType(readType).GetMethod("Read").Invoke(null, new object[] { reader });
            }
            else
            {
                var readType = System.Type.GetType(typeName);
                type = (APostProcessingNodePortType)typeof(PostProcessingNodePortParameterType<>).MakeGenericType(readType).GetMethod("Read").Invoke(null, new object[] { reader });
            }
        }

        // An input port holds at most one connection, so a flag records whether one follows.
        var hidden = reader.ReadBoolean();
        var isConnected = reader.ReadBoolean();

        PostProcessingPortConnection connectedWith = null;
        if (isConnected)
        {
            connectedWith = ReadConnection(graphDescription, reader);
        }

        var port = new PostProcessingInputNodePort(name, type)
        {
            Hidden = hidden,
            Id = id,
            ConnectedWith = connectedWith,
        };
        return port;
    }

    private static PostProcessingOutputNodePort ReadOutputPort(PostProcessingGraphDescription graphDescription, BinaryReader reader)
    {
        var id = new Guid(reader.ReadBytes(16));
        var name = reader.ReadString();
        var typeName = reader.ReadString();

        APostProcessingNodePortType type = null;
        // Output ports have no parameter branch: any type other than string is read as a loadable
        // port type.
        if (System.Type.GetType(typeName) == typeof(string))
        {
            type = PostProcessingNodePortDirectiveType.Read(reader);
        }
        else
        {
            var readType = System.Type.GetType(typeName);
            type = (APostProcessingNodePortType)typeof(PostProcessingNodePortLoadableType<>).MakeGenericType(readType).GetMethod("Read").Invoke(null, new object[] { reader });
        }

        var hidden = reader.ReadBoolean();

        // Object initializers run in source order, so FixedSize, ReferencedInput, ScaleFactor and
        // the pixel format are read in the order WriteOutputPort writes them.
        var port = new PostProcessingOutputNodePort(name, type)
        {
            Id = id,
            Hidden = hidden,
            FixedSize = reader.ReadVector2(),
            ReferencedInput = reader.ReadString(),
            ScaleFactor = reader.ReadSingle(),
            pixelFormat = (PixelFormat)reader.ReadInt32(),
        };

        // Unlike inputs, an output keeps a counted list of connections, each appended to
        // ConnectedWith.
        int numConnections = reader.ReadInt32();
        for (int i = 0; i < numConnections; i++)
        {
            PostProcessingPortConnection connection = ReadConnection(graphDescription, reader);
            port.ConnectedWith.Add(connection);
        }

        return port;
    }

    /// <summary>
    /// A connection is stored as just two guids, the node first and the port second; the graph
    /// reference is passed along so the connection object keeps hold of it.
    /// </summary>
    private static PostProcessingPortConnection ReadConnection(PostProcessingGraphDescription graphDescription, BinaryReader reader)
    {
        var nodeId = new Guid(reader.ReadBytes(16));
        var portId = new Guid(reader.ReadBytes(16));
        return new PostProcessingPortConnection(graphDescription, nodeId, portId);
    }

    /// <summary>
    /// Reads the backing field directly, so writing does not trigger IntegrityCheck.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        writer.Write(this.Id.ToByteArray());
        writer.Write(this.graphDescription.Id.ToByteArray());
        WriteNode(this.graphDescription.StartNode, writer);
        WriteNode(this.graphDescription.EndNode, writer);

        var nodes = this.graphDescription.Nodes;
        writer.Write(nodes.Count);
        for (int i = 0; i < nodes.Count; i++)
        {
            var node = nodes[i];
            WriteNode(node, writer);
        }
    }

    private void WriteNode(PostProcessingNode node, BinaryWriter writer)
    {
        writer.Write(node.Id.ToByteArray());
        // A null name is written as an empty string, so it comes back as "" rather than null; the
        // same applies to ReferencedInput.
        writer.Write(node.Name ?? string.Empty);
        writer.Write(node.Position.X);
        writer.Write(node.Position.Y);
        writer.Write(node.EffectID.ToByteArray());
        writer.Write(node.ThreadGroupDivisorX);
        writer.Write(node.ThreadGroupDivisorY);
        writer.Write(node.ThreadGroupDivisorZ);
        var inputs = node.Inputs;
        writer.Write(inputs.Count);
        for (int i = 0; i < inputs.Count; i++)
        {
            var port = inputs[i];
            this.WriteInputPort(port, writer);
        }

        var outputs = node.Outputs;
        writer.Write(outputs.Count);
        for (int i = 0; i < node.Outputs.Count; i++)
        {
            var port = outputs[i];
            this.WriteOutputPort(port, writer);
        }
    }

    private void WriteInputPort(PostProcessingInputNodePort port, BinaryWriter writer)
    {
        writer.Write(port.Id.ToByteArray());
        writer.Write(port.Name ?? string.Empty);
        port.Type.Write(writer);
        writer.Write(port.Hidden);
        // A null ConnectedWith becomes a false flag with no connection bytes, and ReadInputPort
        // restores it as null.
        var connected = port.ConnectedWith != null;
        writer.Write(connected);
        if (connected)
        {
            this.WriteConnection(port.ConnectedWith, writer);
        }
    }

    private void WriteOutputPort(PostProcessingOutputNodePort port, BinaryWriter writer)
    {
        writer.Write(port.Id.ToByteArray());
        writer.Write(port.Name ?? string.Empty);
        port.Type.Write(writer);
        writer.Write(port.Hidden);
        writer.Write(port.FixedSize);
        writer.Write(port.ReferencedInput ?? string.Empty);
        writer.Write(port.ScaleFactor);
        writer.Write((int)port.pixelFormat);
        var connections = port.ConnectedWith;
        // ConnectedWith must be a non-null list here, because its Count is written without a null
        // check.
        writer.Write(connections.Count);
        for (int i = 0; i < connections.Count; i++)
        {
            var con = connections[i];
            this.WriteConnection(con, writer);
        }
    }

    private void WriteConnection(PostProcessingPortConnection connection, BinaryWriter writer)
    {
        writer.Write(connection.nodeId.ToByteArray());
        writer.Write(connection.portId.ToByteArray());
    }
}
