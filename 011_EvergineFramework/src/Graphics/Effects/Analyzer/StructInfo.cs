using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// A struct declared in a shader source, with the size its members take in a constant buffer.
    /// </summary>
    public class StructInfo
    {
        public string Name;
        public int Size;

        /// <summary>
        /// Reads the "type name[n];" members of the struct body. Members may use structs declared
        /// before this one.
        /// </summary>
        public StructInfo(string name, string content, List<StructInfo> structs)
        {
            this.Name = name;
            int offset = 0;
            foreach (Match m in Regex.Matches(content, @"(\w+)\s+(\w+)(\[(\d+)\])?\s*(:\s*\w+\s*)?;"))
            {
                int arrayCount = string.IsNullOrEmpty(m.Groups[4].Value) ? 0 : int.Parse(m.Groups[4].Value);
                int size = ParameterInfo.GetTypeSize(m.Groups[1].Value, arrayCount, structs);

                // HLSL packing: a member that would cross a 16-byte boundary starts a new register.
                if (arrayCount > 0 || (offset % 16) + size > 16)
                {
                    offset = (offset + 15) / 16 * 16;
                }

                offset += size;
            }

            this.Size = offset;
        }
    }
}
