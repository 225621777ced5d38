/*
 * Describes vertex data at three levels: an element gives a format, a semantic with its index and
 * a byte offset; a layout collects the elements of one vertex buffer with their stride;
 * InputLayouts collects the layouts of several buffers. Adding an element resolves an
 * append-aligned offset from the stride so far, so the order of Add calls fixes the offsets.
 * Layouts are written to and read from a binary stream in a fixed field order, and InputLayouts
 * can search elements by semantic and check whether it covers the inputs a shader reads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// One element of a vertex layout. An offset of -1 places the element right after the previous one.
    /// </summary>
    public struct ElementDescription : IEquatable<ElementDescription>
    {
        /// <summary>
        /// Any negative offset, not only this value, is treated as append-aligned by
        /// LayoutDescription.Add.
        /// </summary>
        public const int AppendAligned = -1;

        public ElementFormat Format;
        public ElementSemanticType Semantic;
        public uint SemanticIndex;
        public int Offset;

        public ElementDescription(ElementFormat format, ElementSemanticType semanticType, uint semanticIndex = 0, int offset = AppendAligned)
        {
            this.Format = format;
            this.Semantic = semanticType;
            this.SemanticIndex = semanticIndex;
            this.Offset = offset;
        }

        /// <summary>
        /// Offset takes part in equality, so an append-aligned element no longer equals its stored
        /// copy once Add has given that copy a real offset.
        /// </summary>
        public bool Equals(ElementDescription other)
        {
            return this.Format == other.Format && this.Semantic == other.Semantic && this.SemanticIndex == other.SemanticIndex && this.Offset == other.Offset;
        }

        public override bool Equals(object obj) => obj is ElementDescription other && this.Equals(other);

        public override int GetHashCode() => HashCode.Combine(this.Format, this.Semantic, this.SemanticIndex, this.Offset);

        public static bool operator ==(ElementDescription a, ElementDescription b) => a.Equals(b);

        public static bool operator !=(ElementDescription a, ElementDescription b) => !a.Equals(b);
    }

    /// <summary>
    /// The layout of one vertex buffer: its elements, their offsets and the vertex stride.
    /// </summary>
    public class LayoutDescription : IEquatable<LayoutDescription>
    {
        public List<ElementDescription> Elements;
        public VertexStepFunction StepFunction;
        public int StepRate;
        /// <summary>
        /// Derived by Add from the elements; it is not written to the stream, and Read rebuilds it
        /// by adding the elements again.
        /// </summary>
        public uint Stride;

        public LayoutDescription()
            : this(VertexStepFunction.PerVertexData, 0)
        {
        }

        public LayoutDescription(VertexStepFunction stepFunction, int stepRate = 0)
        {
            this.Elements = new List<ElementDescription>();
            this.StepFunction = stepFunction;
            this.StepRate = stepRate;
        }

        /// <summary>
        /// Adds an element; an append-aligned element gets the current stride as its offset. The
        /// stride grows to cover the element.
        /// </summary>
        public LayoutDescription Add(ElementDescription element)
        {
            if (element.Offset < 0)
            {
                // The element is a copy, so only the stored element gets the resolved offset; for
                // example, two append-aligned elements whose formats are 12 bytes each get offsets
                // 0 and 12 and leave a stride of 24.
                element.Offset = (int)this.Stride;
            }

            this.Elements.Add(element);
            // Max keeps the stride from shrinking when an element with an explicit offset lies
            // inside space already covered; with a stride of 24, a 4-byte element at offset 4
            // leaves it at 24.
            this.Stride = Math.Max(this.Stride, (uint)element.Offset + element.Format.GetSizeInBytes());
            return this;
        }

        public void Write(BinaryWriter writer)
        {
            // The field order (byte step function, int step rate, int element count, then per
            // element byte format, byte semantic, uint index, int offset) must match Read exactly.
            writer.Write((byte)this.StepFunction);
            writer.Write(this.StepRate);
            writer.Write(this.Elements.Count);
            foreach (var element in this.Elements)
            {
                writer.Write((byte)element.Format);
                writer.Write((byte)element.Semantic);
                writer.Write(element.SemanticIndex);
                writer.Write(element.Offset);
            }
        }

        public static LayoutDescription Read(BinaryReader reader)
        {
            // C# evaluates arguments left to right, so these reads, and those for each element
            // below, consume the fields in the order Write produced them.
            var layout = new LayoutDescription((VertexStepFunction)reader.ReadByte(), reader.ReadInt32());
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Offsets written from layouts built by Add are already resolved, so re-adding
                // keeps them and recomputes the same stride.
                layout.Add(new ElementDescription((ElementFormat)reader.ReadByte(), (ElementSemanticType)reader.ReadByte(), reader.ReadUInt32(), reader.ReadInt32()));
            }

            return layout;
        }

        public bool Equals(LayoutDescription other)
        {
            if (other is null)
            {
                return false;
            }

            // Cheap scalar and count checks run first; elements are then compared by position, so
            // the same elements in another order make the layouts unequal.
            if (this.StepFunction != other.StepFunction || this.StepRate != other.StepRate || this.Stride != other.Stride || this.Elements.Count != other.Elements.Count)
            {
                return false;
            }

            for (int i = 0; i < this.Elements.Count; i++)
            {
                if (this.Elements[i] != other.Elements[i])
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj) => obj is LayoutDescription other && this.Equals(other);

        /// <summary>
        /// Stride is left out of the hash; equal layouts also have equal strides, so equal layouts
        /// still hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(this.StepFunction);
            hash.Add(this.StepRate);
            foreach (var element in this.Elements)
            {
                hash.Add(element);
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>
    /// The vertex layouts of a mesh (one per vertex buffer) or the inputs a vertex shader reads.
    /// </summary>
    public class InputLayouts : IEquatable<InputLayouts>
    {
        public List<LayoutDescription> LayoutElements = new List<LayoutDescription>();

        public InputLayouts Add(LayoutDescription layout)
        {
            this.LayoutElements.Add(layout);
            return this;
        }

        /// <summary>
        /// Finds the element of the given semantic and index and the index of the layout (vertex
        /// buffer) that holds it; returns false when no layout has it.
        /// </summary>
        public bool FindLayoutElementByUsage(ElementSemanticType semantic, uint semanticIndex, ref ElementDescription elementDescription, ref int layoutIndex)
        {
            // Searches layouts in order, then elements in order, and stops at the first match; on
            // failure the ref arguments keep whatever values they had.
            for (int i = 0; i < this.LayoutElements.Count; i++)
            {
                foreach (var element in this.LayoutElements[i].Elements)
                {
                    if (element.Semantic == semantic && element.SemanticIndex == semanticIndex)
                    {
                        elementDescription = element;
                        layoutIndex = i;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds every element of the given semantic, ordered by semantic index, with the index of
        /// the layout holding each; returns false when there is none.
        /// </summary>
        public bool FindLayoutElementsByUsage(ElementSemanticType semantic, ref ElementDescription[] elementDescriptions, ref int[] layoutIndices)
        {
            var found = new List<(ElementDescription Element, int Layout)>();
            for (int i = 0; i < this.LayoutElements.Count; i++)
            {
                foreach (var element in this.LayoutElements[i].Elements)
                {
                    if (element.Semantic == semantic)
                    {
                        found.Add((element, i));
                    }
                }
            }

            // List.Sort is not stable, so elements that share a semantic index may come out in
            // either order relative to each other.
            found.Sort((x, y) => x.Element.SemanticIndex.CompareTo(y.Element.SemanticIndex));
            // The arrays are always replaced, so when nothing matches the caller gets empty arrays
            // rather than its old ones.
            elementDescriptions = new ElementDescription[found.Count];
            layoutIndices = new int[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                elementDescriptions[i] = found[i].Element;
                layoutIndices[i] = found[i].Layout;
            }

            return found.Count > 0;
        }

        /// <summary>
        /// Gets whether these layouts feed every input of the given shader layouts (same semantic
        /// and index; the input assembler converts the format, e.g. a packed colour to a float4).
        /// </summary>
        public bool IsAssignable(InputLayouts shaderInputs)
        {
            // Null shader inputs require nothing, so any layouts are assignable; an empty list of
            // shader layouts also yields true.
            if (shaderInputs == null)
            {
                return true;
            }

            foreach (var shaderLayout in shaderInputs.LayoutElements)
            {
                foreach (var input in shaderLayout.Elements)
                {
                    bool found = false;
                    foreach (var layout in this.LayoutElements)
                    {
                        foreach (var element in layout.Elements)
                        {
                            // Only semantic and index are compared, and which buffer holds the
                            // element does not matter, so inputs split across several vertex
                            // buffers still match one shader layout.
                            if (element.Semantic == input.Semantic && element.SemanticIndex == input.SemanticIndex)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            break;
                        }
                    }

                    // One unmatched shader input is enough to reject the layouts; the search cost
                    // grows with the product of the two element counts.
                    if (!found)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the layout count followed by each layout; <see cref="Read"/> treats a zero count as empty.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.LayoutElements.Count);
            foreach (var layout in this.LayoutElements)
            {
                layout.Write(writer);
            }
        }

        public static InputLayouts Read(BinaryReader reader)
        {
            var result = new InputLayouts();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                // Each layout goes through LayoutDescription.Read, so its stride is rebuilt from
                // its elements rather than read.
                result.Add(LayoutDescription.Read(reader));
            }

            return result;
        }

        public bool Equals(InputLayouts other)
        {
            // Layouts are compared position by position, so the same layouts in a different order
            // are unequal.
            if (other is null || other.LayoutElements.Count != this.LayoutElements.Count)
            {
                return false;
            }

            for (int i = 0; i < this.LayoutElements.Count; i++)
            {
                if (!this.LayoutElements[i].Equals(other.LayoutElements[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object obj) => obj is InputLayouts other && this.Equals(other);

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var layout in this.LayoutElements)
            {
                hash.Add(layout.GetHashCode());
            }

            return hash.ToHashCode();
        }

        /// <summary>
        /// The null check comes first, so comparing two null references gives true and Equals is
        /// never called on null.
        /// </summary>
        public static bool operator ==(InputLayouts a, InputLayouts b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(InputLayouts a, InputLayouts b) => !(a == b);
    }
}
