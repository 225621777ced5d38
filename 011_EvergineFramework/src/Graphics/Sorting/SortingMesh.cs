namespace Evergine.Framework.Graphics.Sorting
{
    using System;
    using Evergine.Common.Collections;

    /// <summary>
    /// SortKey structure to sort.
    /// </summary>
    public struct SortKey : IComparable<SortKey>
    {
        /// <summary>
        /// The Sort key.
        /// </summary>
        public ulong Key;

        /// <summary>
        /// Original index.
        /// </summary>
        public int Index;

        /// <summary>
        /// Initializes a new instance of the <see cref="SortKey"/> struct.
        /// </summary>
        /// <param name="key">Sort Key.</param>
        /// <param name="index">Original index.</param>
        public SortKey(ulong key, int index)
        {
            this.Key = key;
            // Index is the position in the source list and is used to find the object again after
            // sorting.
            this.Index = index;
        }

        /// <inheritdoc />
        public int CompareTo(SortKey other)
        {
            // Only Key is compared and Index is ignored. Equal keys compare equal, and their
            // relative order depends on the sort algorithm used.
            return this.Key.CompareTo(other.Key);
        }
    }

    /// <summary>
    /// The sorting algorithm.
    /// </summary>
    public abstract class SortingMesh
    {
        /// <summary>
        /// Fills the sorting keys.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        /// <param name="renderMeshes">The render meshes.</param>
        /// <param name="count">Number of elements</param>
        /// <param name="offset">Offset.</param>
        /// <param name="sortKeys">The sort keys.</param>
        public abstract void FillSortingKeys(DrawContext drawContext, FastList<RenderObjectInfo> renderMeshes, int count, int offset, SortKey[] sortKeys);
    }
}
