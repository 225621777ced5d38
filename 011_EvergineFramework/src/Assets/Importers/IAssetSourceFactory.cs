using System;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Interface to represent an asset source factory.
    /// </summary>
    public interface IAssetSourceFactory
    {
        /// <summary>
        /// Gets the asset id.
        /// </summary>
        Guid? AssetId { get; }

        /// <summary>
        /// Gets the asset path.
        /// </summary>
        string AssetPath { get; }

        /// <summary>
        /// Creates the asset source.
        /// </summary>
        /// <returns>The asset source.</returns>
        AssetSource Create();
    }
}
