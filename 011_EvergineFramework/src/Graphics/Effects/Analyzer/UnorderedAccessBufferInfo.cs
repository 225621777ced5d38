/*
 * Describes a read-write shader buffer or texture: its HLSL resource type, element format text and
 * pixel format. For an Output(...) annotation it also holds where the size of the texture it
 * writes comes from. The constructor sets PixelFormat from the format text first, then lets the
 * annotation override it and fill ReferencedInput, ScaleFactor or FixedSize. Write and Read store
 * these fields in the same order, and Read skips annotation parsing by restoring the parsed
 * results directly.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// A read-write buffer or texture of a shader resource layout. A texture may carry an
    /// "[Output(...)]" annotation telling the size and format of the texture it is written to:
    /// a referenced input texture and scale factor, or a fixed width and height, and optionally a
    /// pixel format name.
    /// </summary>
    public class UnorderedAccessBufferInfo : GraphicsResourceInfo
    {
        public UnorderedAccessBufferType UAType;
        public string Format;
        public PixelFormat PixelFormat;
        /// <summary>
        /// Empty means no input texture is referenced; FixedSize then gives the size, if it is set.
        /// </summary>
        public string ReferencedInput = string.Empty;
        /// <summary>
        /// Stays 1 when Output(...) names an input but gives no number.
        /// </summary>
        public float ScaleFactor = 1.0f;
        /// <summary>
        /// Zero unless Output(...) has at least two numbers and no referenced input.
        /// </summary>
        public Vector2 FixedSize;

        /// <summary>
        /// The HLSL read-write resource types.
        /// </summary>
        public enum UnorderedAccessBufferType
        {
            /// <summary>
            /// Write stores the int value and Read casts it back, so reordering members changes
            /// stored data.
            /// </summary>
            RWStructuredBuffer,
            RWTexture1D,
            RWTexture1DArray,
            RWTexture2D,
            RWTexture2DArray,
            RWTexture3D,
            RWByteAddressBuffer,
            RWBuffer,
            AppendStructuredBuffer,
            ConsumeStructuredBuffer,
        }

        /// <summary>
        /// Parses the type name ignoring case and throws for names not in the enum; an empty slot
        /// or space becomes 0.
        /// </summary>
        public UnorderedAccessBufferInfo(string type, string name, string format, string slot, string space, string annotation)
            : this((UnorderedAccessBufferType)Enum.Parse(typeof(UnorderedAccessBufferType), type, true), name, format, string.IsNullOrEmpty(slot) ? 0 : int.Parse(slot), string.IsNullOrEmpty(space) ? 0 : int.Parse(space), annotation)
        {
        }

        public UnorderedAccessBufferInfo(UnorderedAccessBufferType type, string name, string format, int slot, int space, string annotation)
            : base(name, slot, space, ResourceTypes.UnorderedAccessBuffer)
        {
            this.UAType = type;
            this.Format = format;
            // First guess from the element type; a pixel format name in Output(...) replaces it.
            this.PixelFormat = ToPixelFormat(format);

            // The greedy .* runs to the last closing parenthesis in the annotation.
            var output = Regex.Match(annotation ?? string.Empty, @"Output\((.*)\)");
            if (output.Success)
            {
                var numbers = new System.Collections.Generic.List<float>();
                foreach (var argument in output.Groups[1].Value.Split(','))
                {
                    var value = argument.Trim();
                    // Numbers are tried first, so "2" counts as a size or scale and not as an enum
                    // value.
                    if (float.TryParse(value.TrimEnd('f', 'F'), NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                    {
                        numbers.Add(number);
                    }
                    else if (Enum.TryParse(value, out PixelFormat pixelFormat))
                    {
                        this.PixelFormat = pixelFormat;
                    }
                    else if (value.Length > 0)
                    {
                        // Any other non-empty argument names the input texture; a later one
                        // replaces an earlier one.
                        this.ReferencedInput = value;
                    }
                }

                // Example: Output(Input0, 0.5, R32_Float) gives ReferencedInput Input0,
                // ScaleFactor 0.5 and PixelFormat R32_Float; Output(256, 128) gives FixedSize
                // (256, 128); a single number with no input is dropped.
                if (!string.IsNullOrEmpty(this.ReferencedInput))
                {
                    this.ScaleFactor = numbers.Count > 0 ? numbers[0] : 1.0f;
                }
                else if (numbers.Count > 1)
                {
                    this.FixedSize = new Vector2(numbers[0], numbers[1]);
                }
            }
        }

        /// <summary>
        /// Gets whether the resource is a texture (not a buffer).
        /// </summary>
        public bool IsTexture()
        {
            switch (this.UAType)
            {
                case UnorderedAccessBufferType.RWTexture1D:
                case UnorderedAccessBufferType.RWTexture1DArray:
                case UnorderedAccessBufferType.RWTexture2D:
                case UnorderedAccessBufferType.RWTexture2DArray:
                case UnorderedAccessBufferType.RWTexture3D:
                    return true;
                default:
                    return false;
            }
        }

        private static PixelFormat ToPixelFormat(string format)
        {
            // A null format gives Unknown, as do formats not listed, such as int2.
            switch (format?.ToLowerInvariant())
            {
                case "float": return PixelFormat.R32_Float;
                case "float2": return PixelFormat.R32G32_Float;
                case "float4": return PixelFormat.R32G32B32A32_Float;
                case "uint": return PixelFormat.R32_UInt;
                case "uint4": return PixelFormat.R32G32B32A32_UInt;
                case "int": return PixelFormat.R32_SInt;
                case "int4": return PixelFormat.R32G32B32A32_SInt;
                default: return PixelFormat.Unknown;
            }
        }

        /// <summary>
        /// The floats ScaleFactor and FixedSize are compared exactly.
        /// </summary>
        public override bool Equals(GraphicsResourceInfo other) =>
            base.Equals(other) &&
            other is UnorderedAccessBufferInfo buffer &&
            this.UAType == buffer.UAType &&
            this.Format == buffer.Format &&
            this.PixelFormat == buffer.PixelFormat &&
            this.ReferencedInput == buffer.ReferencedInput &&
            this.ScaleFactor == buffer.ScaleFactor &&
            this.FixedSize == buffer.FixedSize;

        public override int GetHashCode() => (base.GetHashCode() * 397) ^ (int)this.UAType;

        /// <summary>
        /// Reads the layout that Write produces, except for the leading type int.
        /// </summary>
        public static UnorderedAccessBufferInfo Read(BinaryReader reader)
        {
            string name = reader.ReadString();
            int slot = reader.ReadInt32();
            int space = reader.ReadInt32();
            var type = (UnorderedAccessBufferType)reader.ReadInt32();
            string format = reader.ReadString();
            // The empty annotation skips Output parsing. The initializer then overwrites the
            // computed PixelFormat with the stored one, reading in the order Write wrote.
            return new UnorderedAccessBufferInfo(type, name, format, slot, space, string.Empty)
            {
                PixelFormat = (PixelFormat)reader.ReadInt32(),
                ReferencedInput = reader.ReadString(),
                ScaleFactor = reader.ReadSingle(),
                FixedSize = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
            };
        }

        public override void Write(BinaryWriter writer)
        {
            // The type int comes first so the caller can pick which Read to run; null strings are
            // stored as empty.
            writer.Write((int)this.Type);
            writer.Write(this.Name);
            writer.Write(this.Slot);
            writer.Write(this.Space);
            writer.Write((int)this.UAType);
            writer.Write(this.Format ?? string.Empty);
            writer.Write((int)this.PixelFormat);
            writer.Write(this.ReferencedInput ?? string.Empty);
            writer.Write(this.ScaleFactor);
            writer.Write(this.FixedSize.X);
            writer.Write(this.FixedSize.Y);
        }
    }
}
