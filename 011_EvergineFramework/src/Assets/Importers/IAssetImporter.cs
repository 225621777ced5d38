using Evergine.Common;
using System.IO;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Interface to represent an asset importer.
    /// </summary>
    public interface IAssetImporter
    {
        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        string[] Extensions { get; }

        /// <summary>
        /// Imports the asset source from a stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="preprocess">Whether the source must be preprocessed.</param>
        /// <param name="rawAsset">Whether the asset is raw.</param>
        /// <returns>The imported asset source.</returns>
        IAssetSource ImportSource(Stream stream, bool preprocess, bool rawAsset);

        /// <summary>
        /// Imports the data from a stream into the asset source.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="resource">The asset source.</param>
        void ImportData(Stream stream, IAssetSource resource);

        /// <summary>
        /// Generates the additional assets of the asset source.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="resource">The asset source.</param>
        /// <returns>True if additional assets were generated.</returns>
        bool GenerateAdditionalAssets(Stream stream, IAssetSource resource);

        /// <summary>
        /// Applies the project settings.
        /// </summary>
        /// <param name="projectSettings">The project settings.</param>
        void ApplySettings(ProjectParameters projectSettings);
    }
}
