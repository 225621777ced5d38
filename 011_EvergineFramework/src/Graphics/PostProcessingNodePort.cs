/*
 * Base for input and output ports: a name, a type that describes and holds the port's data, a
 * hidden flag and a back-reference to the owning node kept out of YAML. The constructor links the
 * type back to its port, so the type can reach the node and its compute task.
 */
namespace Evergine.Framework.Graphics
{
    using Evergine.Common;
    using Evergine.Common.Attributes;
    using Evergine.Framework.Graphics.Effects.Analyzer;
    using SharpYaml.Serialization;

    public abstract class PostProcessingNodePort : IdentifiableObject
    {
        /// <summary>
        /// Not written to YAML; it is set by AddInputPort, AddOutputPort or IntegrityNodeCheck.
        /// </summary>
        [YamlIgnore]
        public PostProcessingNode OwnerNode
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
        public APostProcessingNodePortType Type
        {
            get;
            set;
        }

        [EvergineMember(2)]
        public bool Hidden
        {
            get;
            set;
        }

        public PostProcessingNodePort()
            :  base()
        {
        }

        public PostProcessingNodePort(string name, APostProcessingNodePortType type)
            : base()
        {
            this.Name = name;
            this.Type = type;

            // A null type is allowed, since the parameterless output port constructor passes null.
            if (this.Type != null)
            {
                this.Type.PortOwner = this;
            }
        }
    }
}
