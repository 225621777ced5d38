/*
 * Turns one HLSL constant-buffer parameter declaration into a .NET description, and stores it in a
 * binary stream and reads it back. The text constructor first looks up the .NET type. It then uses
 * GetTypeSize and ReadOffset for the byte layout, and scans the annotation for a semantic and a
 * Default(...) value, which ParseValue builds from the type already found. Write stores the fields
 * and the default's float components. Read restores them in the same order and rebuilds the
 * default through ParseValue again. StructInfo also calls GetTypeSize, so struct members and
 * parameters share one packing rule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// One parameter of a constant buffer: name, type, byte offset and size, the engine value it
    /// is bound to (semantic) and its default value.
    /// </summary>
    public class ParameterInfo : IEquatable<ParameterInfo>
    {
        /// <summary>
        /// The .NET type of each HLSL type name a parameter can take.
        /// </summary>
        private static readonly Dictionary<string, Type> HLSLTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
        {
            { "bool", typeof(bool) },
            { "int", typeof(int) },
            { "uint", typeof(uint) },
            { "dword", typeof(uint) },
            { "half", typeof(float) },
            { "float", typeof(float) },
            { "float2", typeof(Vector2) },
            { "float3", typeof(Vector3) },
            { "float4", typeof(Vector4) },
            { "uint2", typeof(UInt2) },
            { "uint3", typeof(UInt3) },
            { "uint4", typeof(UInt4) },
            { "float3x3", typeof(Matrix3x3) },
            { "float4x4", typeof(Matrix4x4) },
            { "matrix", typeof(Matrix4x4) },
        };

        public string Name;
        /// <summary>
        /// Null when the HLSL type name is not in HLSLTypes (struct types, int2 and similar);
        /// ParseValue then gives no default, and Write stores an empty type name.
        /// </summary>
        public Type Type;
        /// <summary>
        /// Byte offset from the start of the buffer: 16 bytes per register plus 4 per component.
        /// </summary>
        public int Offset;
        public int TypeSize;
        /// <summary>
        /// 0 when the declaration has no array size; 0 and 1 give the same TypeSize.
        /// </summary>
        public int ArrayCount;
        public ParameterSemantic Semantic;
        /// <summary>
        /// Null when there is no Default(...) annotation or ParseValue has no branch for the type
        /// (for example Matrix3x3 or UInt2).
        /// </summary>
        public object DefaultValue;

        /// <summary>
        /// The engine values a parameter can be bound to, written as "[Name]" after its
        /// declaration. None (the first) means the value is set by user code.
        /// </summary>
        public enum ParameterSemantic
        {
            /// <summary>
            /// Write stores the member's int value and Read casts it back, so inserting or
            /// reordering members changes what stored parameters mean.
            /// </summary>
            None,
            World,
            PreWorld,
            View,
            ViewInverse,
            Projection,
            UnjitteredProjection,
            ProjectionInverse,
            ViewProjection,
            UnjitteredViewProjection,
            PreviousViewProjection,
            WorldViewProjection,
            WorldViewProjectionInverse,
            UnjitteredWorldViewProjection,
            WorldInverse,
            WorldInverseTranspose,
            Time,
            CameraPosition,
            CameraJitter,
            CameraPreviousJitter,
            CameraFocalDistance,
            CameraFocalLength,
            CameraAperture,
            CameraExposure,
            CameraFieldOfView,
            CameraNearPlane,
            CameraFarPlane,
            ClipDepthMin,
            ClipDepthMax,
            ReverseDepth,
            ReverseDepthFactor,
            CameraRight,
            CameraUp,
            CameraForward,
            ViewProjectionInverse,
            MultiviewCount,
            MultiviewProjection,
            MultiviewView,
            MultiviewViewProjection,
            MultiviewViewProjectionInverse,
            MultiviewPosition,
            ForwardLightMask,
            LightCount,
            LightBuffer,
            ShadowViewProjectionBuffer,
            SunDirection,
            SunColor,
            SunIntensity,
            SkyboxTransform,
            IBLMipMapLevel,
            IBLLuminance,
            IrradianceSH,
            EV100,
            Exposure,
        }

        /// <summary>
        /// Reads a parameter declaration: the HLSL type, the "cN[.xyzw]" packoffset register, the
        /// bracketed annotation (semantic and/or "Default(...)") and the array length.
        /// </summary>
        public ParameterInfo(string name, string type, string offset, string annotation, string arraySize, List<StructInfo> structs)
        {
            this.Name = name;
            // The lookup ignores case, and an unknown name leaves Type null rather than throwing.
            HLSLTypes.TryGetValue(type, out this.Type);
            // No size means not an array (0); a non-numeric size makes int.Parse throw.
            this.ArrayCount = string.IsNullOrEmpty(arraySize) ? 0 : int.Parse(arraySize);
            // The structs list lets a struct-typed parameter take that struct's size instead of
            // the scalar 4.
            this.TypeSize = GetTypeSize(type, this.ArrayCount, structs);
            // Example: "c2.y" gives 2 * 16 + 1 * 4 = 36.
            this.Offset = ReadOffset(offset);

            if (!string.IsNullOrEmpty(annotation))
            {
                // Each match is a word with optional parenthesized arguments, so "World Default(1,
                // 0)" yields World and then Default with group 3 "1, 0"; the lazy .*? stops at the
                // first closing parenthesis.
                foreach (Match m in Regex.Matches(annotation, @"(\w+)(\((.*?)\))?"))
                {
                    // The comparison is case-sensitive, so "default(...)" is not read as a default
                    // and falls through to the enum parse below.
                    if (m.Groups[1].Value == "Default")
                    {
                        // Needs Type to be set above; with a null Type, ParseValue returns null.
                        this.DefaultValue = ParseValue(this.Type, m.Groups[3].Value);
                    }
                    else if (Enum.TryParse(m.Groups[1].Value, out ParameterSemantic semantic))
                    {
                        this.Semantic = semantic;
                    }
                }
            }
        }

        /// <summary>
        /// Takes values that are already resolved, without parsing; Read uses it to rebuild a
        /// stored parameter.
        /// </summary>
        public ParameterInfo(string name, Type type, int offset, int typeSize, int arrayCount, ParameterSemantic semantic, object defaultValue)
        {
            this.Name = name;
            this.Type = type;
            this.Offset = offset;
            this.TypeSize = typeSize;
            this.ArrayCount = arrayCount;
            this.Semantic = semantic;
            this.DefaultValue = defaultValue;
        }

        /// <summary>
        /// Gets the bytes an HLSL type takes in a constant buffer; array elements but the last
        /// take a whole 16-byte register.
        /// </summary>
        internal static int GetTypeSize(string type, int arrayCount, List<StructInfo> structs)
        {
            int size;
            switch (type.ToLowerInvariant())
            {
                case "float2":
                case "int2":
                case "uint2":
                    size = 8;
                    break;
                case "float3":
                case "int3":
                case "uint3":
                    size = 12;
                    break;
                case "float4":
                case "int4":
                case "uint4":
                    size = 16;
                    break;
                case "float3x3":
                    // Two full 16-byte rows plus a last row of 12 bytes: 16 + 16 + 12.
                    size = 44;
                    break;
                case "float4x4":
                case "matrix":
                    size = 64;
                    break;
                default:
                    // Scalars, and names that are neither listed nor a known struct, take 4 bytes;
                    // struct names are matched in their original case, not lowered.
                    size = structs?.FirstOrDefault(s => s.Name == type)?.Size ?? 4;
                    break;
            }

            // Every element but the last is rounded up to 16 bytes. Example: float3[3] gives 16 *
            // 2 + 12 = 44; an arrayCount of 0 or 1 returns the plain size.
            return arrayCount > 1 ? (((size + 15) / 16 * 16) * (arrayCount - 1)) + size : size;
        }

        private static int ReadOffset(string offset)
        {
            if (string.IsNullOrEmpty(offset))
            {
                return 0;
            }

            // Takes the first run of digits as the register and an optional component letter; an
            // offset with no digits makes int.Parse throw.
            var m = Regex.Match(offset, @"(\d+)\.?([xyzw]?)", RegexOptions.IgnoreCase);
            int component = string.IsNullOrEmpty(m.Groups[2].Value) ? 0 : "xyzw".IndexOf(char.ToLowerInvariant(m.Groups[2].Value[0]));
            return (int.Parse(m.Groups[1].Value) * 16) + (component * 4);
        }

        private static object ParseValue(Type type, string text)
        {
            // Splits on commas and drops a trailing f or F, so "0.5f, 1" parses as 0.5 and 1 in
            // the invariant culture.
            var values = text.Split(',').Select(v => v.Trim().TrimEnd('f', 'F')).ToArray();
            // Reading past the given components throws, so a Vector3 default needs three values.
            float F(int i) => float.Parse(values[i], CultureInfo.InvariantCulture);

            if (type == typeof(int))
            {
                return int.Parse(values[0], CultureInfo.InvariantCulture);
            }
            else if (type == typeof(uint))
            {
                return uint.Parse(values[0], CultureInfo.InvariantCulture);
            }
            else if (type == typeof(float))
            {
                return F(0);
            }
            else if (type == typeof(bool))
            {
                // Only "1", or "true" in any case, gives true; any other text gives false.
                return values[0] == "1" || values[0].Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            else if (type == typeof(Vector2))
            {
                return new Vector2(F(0), F(1));
            }
            else if (type == typeof(Vector3))
            {
                return new Vector3(F(0), F(1), F(2));
            }
            else if (type == typeof(Vector4))
            {
                return new Vector4(F(0), F(1), F(2), F(3));
            }
            else if (type == typeof(Matrix4x4))
            {
                return new Matrix4x4(F(0), F(1), F(2), F(3), F(4), F(5), F(6), F(7), F(8), F(9), F(10), F(11), F(12), F(13), F(14), F(15));
            }

            // Types without a branch here, including a null type, give no default.
            return null;
        }

        /// <summary>
        /// Reads a parameter written by <see cref="Write"/>.
        /// </summary>
        public static ParameterInfo Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            string typeName = reader.ReadString();
            // Matches the stored full name against the HLSLTypes values; an empty name resolves to
            // null.
            Type type = HLSLTypes.Values.FirstOrDefault(t => t.FullName == typeName);
            int offset = reader.ReadInt32();
            int typeSize = reader.ReadInt32();
            int arrayCount = reader.ReadInt32();
            var semantic = (ParameterSemantic)reader.ReadInt32();
            object defaultValue = null;
            if (reader.ReadBoolean())
            {
                int count = reader.ReadInt32();
                var text = new string[count];
                for (int i = 0; i < count; i++)
                {
                    // "R" formatting keeps the float exact, so ParseValue rebuilds the same value;
                    // a stored bool true comes back as "1" and parses to true.
                    text[i] = reader.ReadSingle().ToString("R", CultureInfo.InvariantCulture);
                }

                defaultValue = ParseValue(type, string.Join(",", text));
            }

            return new ParameterInfo(name, type, offset, typeSize, arrayCount, semantic, defaultValue);
        }

        /// <summary>
        /// Writes the parameter; the default value is stored as its float components.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Name);
            writer.Write(this.Type?.FullName ?? string.Empty);
            writer.Write(this.Offset);
            writer.Write(this.TypeSize);
            writer.Write(this.ArrayCount);
            writer.Write((int)this.Semantic);

            // Flattens the default into floats; int and uint go through float, and defaults of
            // other types give null.
            float[] components = this.DefaultValue switch
            {
                int i => new float[] { i },
                uint u => new float[] { u },
                float f => new float[] { f },
                bool b => new float[] { b ? 1 : 0 },
                Vector2 v => new[] { v.X, v.Y },
                Vector3 v => new[] { v.X, v.Y, v.Z },
                Vector4 v => new[] { v.X, v.Y, v.Z, v.W },
                Matrix4x4 m => new[] { m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44 },
                _ => null,
            };

            // The presence flag comes first so Read knows whether a count and components follow.
            writer.Write(components != null);
            if (components != null)
            {
                writer.Write(components.Length);
                foreach (var c in components)
                {
                    writer.Write(c);
                }
            }
        }

        /// <summary>
        /// DefaultValue is compared with object.Equals, so boxed values compare by value.
        /// </summary>
        public bool Equals(ParameterInfo other) =>
            other is not null &&
            this.Name == other.Name &&
            this.Type == other.Type &&
            this.Offset == other.Offset &&
            this.TypeSize == other.TypeSize &&
            this.ArrayCount == other.ArrayCount &&
            this.Semantic == other.Semantic &&
            Equals(this.DefaultValue, other.DefaultValue);

        public override bool Equals(object obj) => obj is ParameterInfo other && this.Equals(other);

        public override int GetHashCode()
        {
            // Hashes only Name, Offset and Semantic, which Equals also compares, so equal
            // parameters hash alike.
            var hashCode = this.Name?.GetHashCode() ?? 0;
            hashCode = (hashCode * 397) ^ this.Offset;
            hashCode = (hashCode * 397) ^ (int)this.Semantic;
            return hashCode;
        }

        /// <summary>
        /// A null left side equals only a null right side; otherwise Equals handles a null right
        /// side.
        /// </summary>
        public static bool operator ==(ParameterInfo value1, ParameterInfo value2) => value1 is null ? value2 is null : value1.Equals(value2);

        public static bool operator !=(ParameterInfo value1, ParameterInfo value2) => !(value1 == value2);
    }
}
