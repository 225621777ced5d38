using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Metadata that describes one asset and its export profiles.
    /// </summary>
    public interface IAssetMetaFile
    {
        /// <summary>
        /// Extension of the metadata file that sits next to the asset.
        /// </summary>
        string ExtensionMetafile { get; }

        /// <summary>
        /// Extension of the file the export produces.
        /// </summary>
        string ExtensionExported { get; }

        /// <summary>
        /// Gets the asset's identifier.
        /// </summary>
        /// <value>
        /// The asset's identifier.
        /// </value>
        Guid Id { get; }

        /// <summary>
        /// Gets the asset name.
        /// </summary>
        /// <value>
        /// The asset name.
        /// </value>
        string Name { get; set; }

        /// <summary>
        /// When true, the asset is exported as raw data.
        /// </summary>
        bool ExportAsRaw { get; set; }

        IAssetExporter Exporter { get; }

        /// <summary>
        /// Gets the default profile.
        /// </summary>
        /// <value>
        /// The default profile.
        /// </value>
        AssetProfile DefaultProfile { get; }

        /// <summary>
        /// Gets the custom profiles.
        /// </summary>
        /// <value>
        /// The custom profiles.
        /// </value>
        IReadOnlyDictionary<string, AssetProfile> Profiles { get; }

        /// <summary>
        /// Adds a new profile.
        /// Note: Is not allowad to add a profile with an existent key.
        /// </summary>
        /// <param name="name">The profile's name.</param>
        /// <param name="profile">The profile's instance.</param>
        void AddProfile(string name, AssetProfile profile);

        /// <summary>
        /// Removes the named custom profile.
        /// </summary>
        void RemoveProfile(string name);

        /// <summary>
        /// Gets a profile settings identified with the passed name.
        /// In case of the profile does not exist, it returns the default profile.
        /// </summary>
        /// <param name="name">The profile name.</param>
        /// <returns>The settings profile requested (default if custom does not exist).</returns>
        AssetProfile GetProfileOrDefault(string name);

        /// <summary>
        /// Performs an export of this asset.
        /// </summary>
        /// <param name="exportContext">The export context.</param>
        /// <returns>Export result.</returns>
        Task<ExportResult> Export(ExportContext exportContext);

        /// <summary>
        /// Output path of the export for this context.
        /// </summary>
        string GetExportOutputPath(ExportContext exportContext);
    }
}
