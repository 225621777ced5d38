/*
 * A node of the post-processing graph with a name, a position, an optional compute effect and
 * lists of input and output ports. When built from an effect, the constructor turns the effect's
 * directives and resources into ports: directive groups, constant-buffer parameters, textures and
 * samplers become inputs, and texture-backed unordered-access buffers become outputs. The
 * ComputeTask created there is what parameter ports read and write their values through. Lookup
 * helpers find ports by id or name, and IntegrityNodeCheck restores the back-references that
 * serialization skips after a graph is read.
 */
namespace Evergine.Framework.Graphics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Evergine.Common;
    using Evergine.Common.Attributes;
    using Evergine.Common.Graphics;
    using Evergine.Framework.Graphics.Effects.Analyzer;
    using Evergine.Mathematics;

    public class PostProcessingNode : IdentifiableObject
    {
        /// <summary>
        /// Shared by all instances and advanced only when a node gets a generated name, so
        /// generated names keep counting up for the process lifetime.
        /// </summary>
        private static int nodeCount = 0;

        /// <summary>
        /// Excluded from serialization; it is set by AddNode, the graph description constructor or
        /// IntegrityNodeCheck.
        /// </summary>
        [IgnoreEvergine]
        public PostProcessingGraphDescription Graph
        {
            get;
            set;
        }

        [EvergineMember(0)]
        public string Name
        {
            get;
            set;
        }

        [EvergineMember(1)]
        public Vector2 Position
        {
            get;
            set;
        }

        [EvergineMember(2)]
        public System.Guid EffectID
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the effect constructor in this code; while it is null, parameter ports keep
        /// their values in a local field instead of a constant buffer.
        /// </summary>
        [IgnoreEvergine]
        public ComputeTask ComputeTask
        {
            get;
            internal set;
        }

        [EvergineMember]
        public int ThreadGroupDivisorX
        {
            get;
            set;
        }

        [EvergineMember]
        public int ThreadGroupDivisorY
        {
            get;
            set;
        }

        [EvergineMember]
        public int ThreadGroupDivisorZ
        {
            get;
            set;
        }

        [EvergineMember]
        public List<PostProcessingInputNodePort> Inputs
        {
            get;
            protected set;
        }

        [EvergineMember]
        public List<PostProcessingOutputNodePort> Outputs
        {
            get;
            protected set;
        }

        public PostProcessingNode()
            : this(name: null)
        {
        }

        public PostProcessingNode(string name)
        {
            // A null or empty name both trigger a generated one; two unnamed nodes created in a
            // row get "Node0" and "Node1" when the counter starts at zero.
            this.Name = !string.IsNullOrEmpty(name) ? name : $"Node{nodeCount++}";
            // Guid.Empty marks a node that has no effect.
            this.EffectID = Guid.Empty;
            this.Inputs = new List<PostProcessingInputNodePort>();
            this.Outputs = new List<PostProcessingOutputNodePort>();
            this.ThreadGroupDivisorX = 8;
            this.ThreadGroupDivisorY = 8;
            this.ThreadGroupDivisorZ = 1;
        }

        public PostProcessingNode(Effects.Effect effect, string name = null)
        {
            this.EffectID = effect.Id;
            // The ComputeTask is created before any ports because the directive loop reads its
            // Effect and parameter ports reach their values through it.
            this.ComputeTask = new Graphics.ComputeTask(effect);
            this.Name = !string.IsNullOrEmpty(name) ? name : $"Node{nodeCount++}";

            this.Inputs = new List<PostProcessingInputNodePort>();
            this.Outputs = new List<PostProcessingOutputNodePort>();
            this.ThreadGroupDivisorX = 8;
            this.ThreadGroupDivisorY = 8;
            this.ThreadGroupDivisorZ = 1;

            // Input
            foreach (var direcitveGroup in this.ComputeTask.Effect.Directives)
            {
                // Each directive group becomes one input port whose initial value is the group's
                // first directive.
                this.AddInputPort(new PostProcessingInputNodePort(direcitveGroup.Name, new PostProcessingNodePortDirectiveType() { Value = direcitveGroup.Directives[0] }));
            }

            foreach (var g in effect.GraphicsResourcesInfo)
            {
                switch (g.Type)
                {
                    case GraphicsResourceInfo.ResourceTypes.ConstantBuffer:
                        var cBuffer = g as ConstantBufferInfo;
                        foreach (var p in cBuffer.Parameters)
                        {
                            // The parameter type is only known at runtime, so the generic port
                            // type is closed over it by reflection; for example a float parameter
                            // gives PostProcessingNodePortParameterType<float>. Slot and Offset
                            // locate the value in the constant buffer for the Value property.
                            APostProcessingNodePortType data = Activator.CreateInstance(typeof(PostProcessingNodePortParameterType<>).MakeGenericType(p.Type)) as APostProcessingNodePortType;
                            data.ResourceType = g.Type;
                            data.Slot = g.Slot;
                            data.Offset = p.Offset;

                            var port = new PostProcessingInputNodePort(p.Name, data);
                            // A parameter with a semantic other than the default is hidden.
                            port.Hidden = p.Semantic != default;
                            this.AddInputPort(port);
                        }

                        break;
                    case GraphicsResourceInfo.ResourceTypes.Texture:
                        var texture = g as TextureInfo;
                        var textureData = new PostProcessingNodePortLoadableType<Texture>();
                        textureData.ResourceType = texture.Type;
                        textureData.Slot = texture.Slot;
                        var texturePort = new PostProcessingInputNodePort(g.Name, textureData);
                        texturePort.Hidden = texture.Semantic != default;
                        this.AddInputPort(texturePort);
                        break;
                    // Sampler ports take no semantic into account and are never hidden here.
                    case GraphicsResourceInfo.ResourceTypes.Sampler:
                        var samplerData = new PostProcessingNodePortLoadableType<SamplerState>();
                        samplerData.ResourceType = g.Type;
                        samplerData.Slot = g.Slot;
                        var samplerPort = new PostProcessingInputNodePort(g.Name, samplerData);
                        this.AddInputPort(samplerPort);
                        break;
                    case GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer:
                        var unordered = g as UnorderedAccessBufferInfo;
                        // Only unordered-access buffers that are textures produce ports; other
                        // kinds, and resource types with no case, add none.
                        if (unordered.IsTexture())
                        {
                            var outputData = new PostProcessingNodePortLoadableType<Texture>();
                            outputData.ResourceType = unordered.Type;
                            outputData.Slot = unordered.Slot;
                            var outputPort = new PostProcessingOutputNodePort(g.Name, outputData);
                            // Size settings are copied from the effect, replacing the defaults set
                            // by the output port constructor.
                            outputPort.FixedSize = unordered.FixedSize;
                            outputPort.ReferencedInput = unordered.ReferencedInput;
                            outputPort.ScaleFactor = unordered.ScaleFactor;
                            outputPort.pixelFormat = unordered.PixelFormat;
                            this.AddOutputPort(outputPort);
                        }

                        break;
                }
            }
        }

        public PostProcessingNode AddInputPort(PostProcessingInputNodePort inputPort)
        {
            // Setting OwnerNode lets connections built from this port read the node id and graph;
            // returning this allows chained calls.
            inputPort.OwnerNode = this;
            this.Inputs.Add(inputPort);
            return this;
        }

        public PostProcessingNode AddOutputPort(PostProcessingOutputNodePort outputPort)
        {
            outputPort.OwnerNode = this;
            this.Outputs.Add(outputPort);
            return this;
        }

        /// <summary>
        /// Inputs are searched before outputs; null is returned when neither list has the id.
        /// </summary>
        public PostProcessingNodePort GetPortByID(Guid portId)
        {
            PostProcessingNodePort port = this.GetInputPortByID(portId);
            if (port == null)
            {
                port = this.GetOutputPortByID(portId);
            }

            return port;
        }

        public PostProcessingInputNodePort GetInputPortByID(Guid portId)
        {
            return this.Inputs.FirstOrDefault(i => i.Id == portId);
        }

        public PostProcessingOutputNodePort GetOutputPortByID(Guid portId)
        {
            return this.Outputs.FirstOrDefault(o => o.Id == portId);
        }

        /// <summary>
        /// Inputs are searched first, so if an input and an output share a name the input is
        /// returned.
        /// </summary>
        public PostProcessingNodePort GetPortByName(string name)
        {
            PostProcessingNodePort port = this.GetInputPortByName(name);
            if (port == null)
            {
                port = this.GetOutputPortByName(name);
            }

            return port;
        }

        public PostProcessingInputNodePort GetInputPortByName(string name)
        {
            return this.Inputs.FirstOrDefault(i => i.Name == name);
        }

        public PostProcessingOutputNodePort GetOutputPortByName(string name)
        {
            return this.Outputs.FirstOrDefault(o => o.Name == name);
        }

        /// <summary>
        /// Restores every reference that serialization skips: the node's Graph, each port's
        /// OwnerNode, each type's PortOwner and each connection's graph. Without it a connection's
        /// Node would dereference a null graph, and parameter values would fall back to their local
        /// field instead of the compute task.
        /// </summary>
        public void IntegrityNodeCheck(PostProcessingGraphDescription graph)
        {
            this.Graph = graph;
            foreach (var input in this.Inputs)
            {
                input.OwnerNode = this;
                input.Type.PortOwner = input;

                if (input.ConnectedWith != null)
                {
                    input.ConnectedWith.graph = graph;
                }
            }

            foreach (var output in this.Outputs)
            {
                output.OwnerNode = this;
                output.Type.PortOwner = output;
                foreach (var connection in output.ConnectedWith)
                {
                    connection.graph = graph;
                }
            }
        }
    }
}
