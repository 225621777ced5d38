/*
 * Records which shader stages use the graphics resource at a given slot and type, and copies or
 * serializes that record. It can be built from raw values, from a GraphicsResourceInfo with no
 * stages yet, or from a BinaryReader. Write and Read share one Int32 layout for slot and stages,
 * but Read leaves the type to its caller.
 */
using System;
using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    public class GraphicsResourceUsage : ICloneable
    {
        public int Slot;
        public GraphicsResourceInfo.ResourceTypes Type;
        public ShaderStages Stages;

        public GraphicsResourceUsage(int slot, GraphicsResourceInfo.ResourceTypes type, ShaderStages stages)
        {
            this.Slot = slot;
            this.Type = type;
            this.Stages = stages;
        }

        /// <summary>
        /// Copies slot and type from the resource but starts Stages at Undefined, the same state
        /// ClearStages restores.
        /// </summary>
        public GraphicsResourceUsage(GraphicsResourceInfo resource)
        {
            this.Slot = resource.Slot;
            this.Type = resource.Type;
            this.Stages = ShaderStages.Undefined;
        }

        /// <summary>
        /// Clear the Stages propertry
        /// </summary>
        public virtual void ClearStages()
        {
            this.Stages = ShaderStages.Undefined;
        }

        /// <summary>
        /// Clones this GraphicsResourceUsage.
        /// </summary>
        /// <returns>object.</returns>
        public virtual object Clone()
        {
            // A new instance with the same three values; all fields are value types, so the clone
            // and the original never share mutable state.
            return new GraphicsResourceUsage(this.Slot, this.Type, this.Stages);
        }

        /// <summary>
        /// Reads a GraphicsResourceUsage from a BinaryReader.
        /// </summary>
        /// <param name="reader">BinaryReader instance</param>
        /// <returns>Return readed GraphicsResourceUsage</returns>
        public static GraphicsResourceUsage Read(BinaryReader reader, GraphicsResourceInfo.ResourceTypes type)
        {
            // Only slot and then stages are read here; the caller must already have consumed the
            // leading type value that Write emits, and passes it in as type.
            int slot = reader.ReadInt32();
            ShaderStages stages = (ShaderStages)reader.ReadInt32();

            return new GraphicsResourceUsage(slot, type, stages);
        }

        /// <summary>
        /// Writes this GraphicsResourceUsage to writer.
        /// </summary>
        /// <param name="writer">BinaryWriter instance</param>
        public virtual void Write(BinaryWriter writer)
        {
            // Layout is three Int32 values in this order: type, slot, stages, with both enums cast
            // to int; Read expects the stream positioned after the first.
            writer.Write((int)this.Type);
            writer.Write(this.Slot);
            writer.Write((int)this.Stages);
        }
    }
}
