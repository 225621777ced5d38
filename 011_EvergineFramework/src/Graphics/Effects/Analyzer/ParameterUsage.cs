using System;
using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Records whether a parameter at a given offset is referenced by the analysed code.
    /// </summary>
    public class ParameterUsage : ICloneable
    {
        public int Offset;
        public bool IsUsed;

        public ParameterUsage(int offset, bool isUsed)
        {
            this.Offset = offset;
            this.IsUsed = isUsed;
        }

        /// <summary>
        /// Starts unused; the analyser sets IsUsed once it finds a reference.
        /// </summary>
        public ParameterUsage(ParameterInfo info)
        {
            this.Offset = info.Offset;
            this.IsUsed = false;
        }

        /// <summary>
        /// Clones this ParameterUsage.
        /// </summary>
        /// <returns>object.</returns>
        public object Clone()
        {
            return new ParameterUsage(this.Offset, this.IsUsed);
        }

        /// <summary>
        /// Reads a parameter usage from a stream.
        /// </summary>
        /// <param name="reader">.</param>
        public static ParameterUsage Read(BinaryReader reader)
        {
            // Order must match Write: offset, then the used flag.
            int offset = reader.ReadInt32();
            bool isUsed = reader.ReadBoolean();

            return new ParameterUsage(offset, isUsed);
        }

        /// <summary>
        /// Writes this parameter into a stream.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Offset);
            writer.Write(this.IsUsed);
        }
    }
}
