using Evergine.Framework.Assets;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Model MetaFile for *.wemd
    /// </summary>
    public class ModelMetaFile : AssetMetaFileWithSource<ModelSource, ModelProfile, ModelExporter>
    {
        /// <summary>
        /// Metafile extension for model assets.
        /// </summary>
        public static readonly string Extension = ".wemd";

        /// <inheritdoc/>
        public override string ExtensionMetafile { get; } = Extension;

        /// <summary>
        /// Gets or sets a value indicating whether the model winding order to clockwise is required. By default is false.
        /// </summary>
        /// <value>
        ///   <c>true</c> if model winding order to clockwise is required; otherwise, <c>false</c>. By default is false.
        /// </value>
        public bool SwapWindingOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether we are generate tangent space data. By default is true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if generate tangent space; otherwise, <c>false</c>. By default is true.
        /// </value>
        public bool GenerateTangentSpace { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether we are generate animations. By default is true.
        /// </summary>
        /// <value>
        ///   <c>true</c> if export animations; otherwise, <c>false</c>. By default is true.
        /// </value>
        public bool ExportAnimations { get; set; } = true;

        /// <summary>
        /// Clip definitions, initialised from the source's animation tracks; null when the source
        /// or its tracks are null.
        /// </summary>
        public List<Exporter.Assets.Model.Animations.AnimationClipModel> Clips { get; set; }

        /// <summary>
        /// Copies the track list so that edits to Clips leave the source model info unchanged.
        /// </summary>
        public ModelMetaFile(ModelSource resource)
            : base(resource, new ModelProfile())
        {
            this.Clips = resource?.ModelInfo?.AnimationTracks?.ToList();
        }

        public ModelMetaFile()
            : this(null)
        {
        }
    }
}
