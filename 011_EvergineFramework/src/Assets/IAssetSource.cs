using System;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// The source data of an asset, from which a converter makes the loadable.
    /// </summary>
    public interface IAssetSource
    {
        /// <summary>
        /// Gets the asset id.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the source is preprocessed.
        /// </summary>
        bool IsPreprocessed { get; set; }

        /// <summary>
        /// Gets or sets the importer that made this source.
        /// </summary>
        IAssetImporter Importer { get; set; }

        /// <summary>
        /// Gets or sets the last modification time.
        /// </summary>
        DateTime LastModified { get; set; }

        /// <summary>
        /// Gets the importer of a file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>The importer.</returns>
        IAssetImporter GetImporter(string fileName);

        /// <summary>
        /// Releases the source data.
        /// </summary>
        void Free();
    }
}
