/*
 * Value key pairing a vertex element semantic with its semantic index, so two keys match only when
 * both fields are equal. The hash multiplies the semantic's integer value by 397 and XORs the
 * index: an enum value of 1 with index 2 gives 397 ^ 2 = 399.
 */
using System;
using Evergine.Common.Graphics;

namespace Evergine.Framework
{
    /// <summary>
    /// Key of a vertex element: its semantic and semantic index.
    /// </summary>
    public struct SemanticStruct : IEquatable<SemanticStruct>
    {
        public ElementSemanticType Semantic;

        public uint SemanticIndex;

        public SemanticStruct(ElementSemanticType semantic, uint semanticIndex)
        {
            this.Semantic = semantic;
            this.SemanticIndex = semanticIndex;
        }

        /// <inheritdoc/>
        public bool Equals(SemanticStruct other) => this.Semantic == other.Semantic && this.SemanticIndex == other.SemanticIndex;

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is SemanticStruct other && this.Equals(other);

        /// <inheritdoc/>
        public override int GetHashCode() => ((int)this.Semantic * 397) ^ (int)this.SemanticIndex;
    }
}
