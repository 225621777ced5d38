using Evergine.Common;
using System;
using System.IO;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Base class for asset importers
    /// </summary>
    public abstract class AAssetImporter<T> : IAssetImporter
        where T : IAssetSource
    {
        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public abstract string[] Extensions { get; }

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="resource">Resource imported.</param>
        public abstract void ImportHeader(Stream stream, out T resource);

        /// <summary>
        /// Import specific resource data.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="rawAsset">if set to <c>true</c> [raw asset].</param>
        public abstract void ImportData(Stream stream, T resource, bool rawAsset = false);

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="importData">if set to <c>true</c> [import data].</param>
        /// <param name="rawAsset">if set to <c>true</c> [raw asset].</param>
        public T ImportSource(Stream stream, bool importData, bool rawAsset)
        {
            // Always rewinds first, so any stream position left by earlier reads is ignored.
            stream.Seek(0, SeekOrigin.Begin);
            // Importers record their data start here, so ImportData must follow ImportHeader on
            // the same importer instance.
            this.ImportHeader(stream, out T resource);

            if (importData)
            {
                this.ImportData(stream, resource, rawAsset);
            }

            // The resource keeps a reference to the importer that produced it.
            resource.Importer = this;

            return resource;
        }

        /// <summary>
        /// Generates the additional assets.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>New additional assets.</returns>
        public virtual bool GenerateAdditionalAssets(Stream stream, T resource)
        {
            return false;
        }

        /// <summary>
        /// The interface parameter named preprocess is passed through as importData.
        /// </summary>
        IAssetSource IAssetImporter.ImportSource(Stream stream, bool preprocess, bool rawAsset)
        {
            return (IAssetSource)this.ImportSource(stream, preprocess, rawAsset);
        }

        /// <summary>
        /// Throws ArgumentException when resource is null or of another source type.
        /// </summary>
        bool IAssetImporter.GenerateAdditionalAssets(Stream stream, IAssetSource resource)
        {
            if (resource is T tresource)
            {
                return this.GenerateAdditionalAssets(stream, tresource);
            }

            throw new ArgumentException($"resource must be of type '{typeof(T).FullName}'. However, it's of type '{resource?.GetType().FullName}'");
        }

        /// <summary>
        /// Goes through the typed ImportData with rawAsset left at false.
        /// </summary>
        void IAssetImporter.ImportData(Stream stream, IAssetSource resource)
        {
            if (resource is T tresource)
            {
                this.ImportData(stream, tresource);
                return;
            }

            throw new ArgumentException($"resource must be of type '{typeof(T).FullName}'. However, it's of type '{resource?.GetType().FullName}'");
        }

        public virtual void ApplySettings(ProjectParameters projectSettings)
        {
        }
    }
}
