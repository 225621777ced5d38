/*
 * Base for imported assets: it holds a header that supplies the asset's Id, importer bookkeeping,
 * and an ordered list of parts that subclasses provide through AssetParts. The part helpers filter
 * that list by type, so an index means the n-th part of that type rather than a position in the
 * whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// AssetSource abstract class.
    /// </summary>
    public abstract class AssetSource : IAssetSource
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is preprocessed.
        /// </summary>
        [IgnoreEvergine]
        public bool IsPreprocessed { get; set; }

        /// <summary>
        /// Opaque per-import state that this class never reads.
        /// </summary>
        [IgnoreEvergine]
        public object ImporterContext;

        [IgnoreEvergine]
        public IAssetImporter Importer { get; set; }

        /// <summary>
        /// UpdateAssetPart only has a lasting effect when this getter returns the same stored list
        /// each time.
        /// </summary>
        public abstract List<AssetPart> AssetParts { get; }

        /// <summary>
        /// Read through Header, so it throws if Header has been set to null.
        /// </summary>
        public System.Guid Id => this.Header.Id;

        /// <summary>
        /// Gets or sets the last modified.
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets the AssetHeader.
        /// </summary>
        public AssetHeader Header { get; set; }

        public AssetSource()
        {
            this.Header = new AssetHeader();
        }

        public virtual IAssetImporter GetImporter(string fileName)
        {
            return AssetImportManager.FindImporter(fileName);
        }

        /// <summary>
        /// The index counts only parts of type TPart. Past the end it returns null: with two
        /// matching parts, index 2 gives null. A negative index throws.
        /// </summary>
        public TPart FindAssetPart<TPart>(int index = 0)
            where TPart : AssetPart
        {
            var parts = this.FindAssetParts<TPart>();

            TPart part = null;

            if (index < parts.Count)
            {
                part = parts[index];
            }

            return part;
        }

        public List<TPart> FindAssetParts<TPart>()
            where TPart : AssetPart
        {
            // Null entries fail the type test and are dropped, while parts of types derived from
            // TPart are included.
            return this.AssetParts.Where(p => p is TPart).Select(p => p as TPart).ToList();
        }

        /// <summary>
        /// Replaces the index-th TPart at its own position, or appends when there are fewer
        /// matches. For example, with [A, T0, B, T1], index 1 replaces position 3, while index 2
        /// appends at position 4.
        /// </summary>
        public void UpdateAssetPart<TPart>(TPart newPart, int index = 0)
            where TPart : AssetPart
        {
            int destinationIndex;

            var parts = this.FindAssetParts<TPart>();

            // Obtain destination index
            if (parts.Count > index)
            {
                destinationIndex = this.AssetParts.IndexOf(parts[index]);
                this.AssetParts.RemoveAt(destinationIndex);
            }
            else
            {
                destinationIndex = this.AssetParts.Count;
            }

            this.AssetParts.Insert(destinationIndex, newPart);
        }

        /// <summary>
        /// A no-op hook for releasing loaded data that subclasses override.
        /// </summary>
        public virtual void Free()
        {
        }
    }
}
