using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets;
using System;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// A <see cref="IAssetMetaFile"/> targeted from a source
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <typeparam name="TExporter">The type of the exporter.</typeparam>
    /// <seealso cref="AssetMetafile{TProfile, TExporter}" />
    /// <seealso cref="IAssetWithSource" />
    public abstract class AssetMetaFileWithSource<TSource, TProfile, TExporter> : AssetMetafile<TProfile, TExporter>, IAssetWithSource
        where TSource : AssetSource
        where TProfile : AssetProfile
        where TExporter : IAssetExporter
    {
        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        public TSource Source { get; set; }

        /// <summary>
        /// Gets or sets the source file.
        /// </summary>
        /// <value>
        /// The source file.
        /// </value>
        [IgnoreEvergine]
        public ContentFile SourceFile { get; set; }

        /// <summary>
        /// Gets a value indicating whether this MetaFile needs to import the source data in Export process or not.
        /// Default behavior is True, it should import the data always. Exporters such as meshes or shaders
        /// have a raw export which doesn't import source data and exports the original data (potentially improved by the exporter)
        /// </summary>
        public virtual bool NeedsToImportData => true;

        /// <summary>
        /// Through the interface, only a TSource is accepted; null also throws, since "null is
        /// TSource" is false.
        /// </summary>
        [IgnoreEvergine]
        IAssetSource IAssetWithSource.Source
        {
            get => this.Source;
            set
            {
                if (value is TSource source)
                {
                    this.Source = source;
                }
                else
                {
                    throw new InvalidCastException($"Asset Resource must be of type '{typeof(TSource).FullName}', instead of '{value?.GetType().FullName}'");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaFileWithSource{TSource, TProfile, TExporter}"/> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="defaultProfile">The default profile.</param>
        public AssetMetaFileWithSource(TSource resource, TProfile defaultProfile)
            : base(defaultProfile)
        {
            // SourceFile is left null here; AssetItem finds it next to the meta file by name.
            this.Source = resource;
        }
    }
}
