using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// The stages that use a constant buffer, and which of its parameters the code uses.
    /// </summary>
    public class ConstantBufferUsage : GraphicsResourceUsage
    {
        public ParameterUsage[] Parameters;

        /// <summary>
        /// Starts with no stages and every parameter unused.
        /// </summary>
        public ConstantBufferUsage(ConstantBufferInfo info)
            : base(info)
        {
            this.Parameters = new ParameterUsage[info.Parameters.Length];
            for (int i = 0; i < this.Parameters.Length; i++)
            {
                this.Parameters[i] = new ParameterUsage(info.Parameters[i]);
            }
        }

        private ConstantBufferUsage(int slot, ShaderStages stages, ParameterUsage[] parameters)
            : base(slot, GraphicsResourceInfo.ResourceTypes.ConstantBuffer, stages)
        {
            this.Parameters = parameters;
        }

        /// <summary>
        /// Reads the layout that Write produces, except for the leading type int.
        /// </summary>
        public static ConstantBufferUsage Read(BinaryReader reader)
        {
            int slot = reader.ReadInt32();
            var stages = (ShaderStages)reader.ReadInt32();
            var parameters = new ParameterUsage[reader.ReadInt32()];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = ParameterUsage.Read(reader);
            }

            return new ConstantBufferUsage(slot, stages, parameters);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(this.Parameters.Length);
            foreach (var parameter in this.Parameters)
            {
                parameter.Write(writer);
            }
        }
    }
}
