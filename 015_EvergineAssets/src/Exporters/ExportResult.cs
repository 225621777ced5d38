using Evergine.Assets.Contents;
using Evergine.Framework.Assets;
using System;
using System.Collections.Generic;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// The outcome of exporting one asset. The shorter constructors default AssetParts to null and
    /// ExportTime to DateTime.Now, which is local time. A failure may carry an exception or only
    /// Succeded set to false.
    /// </summary>
    public class ExportResult
    {
        /// <summary>
        /// Whether the export process was sucessful.
        /// </summary>
        public bool Succeded;

        /// <summary>
        /// The exported content element.
        /// </summary>
        public ContentElement OutputElement;

        /// <summary>
        /// The instant in which the file was processed.
        /// </summary>
        public DateTime ExportTime;

        /// <summary>
        /// The exception, if an error ocurred during export.
        /// </summary>
        public Exception Exception;

        /// <summary>
        /// The assets parts of the file.
        /// </summary>
        public List<AssetPart> AssetParts;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportResult"/> class.
        /// </summary>
        /// <param name="succeeded">Whether export was successful or not.</param>
        /// <param name="outputElement">The output element.</param>
        public ExportResult(bool succeeded, ContentElement outputElement = null)
            : this(succeeded, outputElement, null, DateTime.Now)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportResult"/> class.
        /// </summary>
        /// <param name="succeeded">Whether export was successful or not.</param>
        /// <param name="outputElement">The output element.</param>
        /// <param name="exportTime">The instant in which the export was performed.</param>
        public ExportResult(bool succeeded, ContentElement outputElement, DateTime exportTime)
            : this(succeeded, outputElement, null, exportTime)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportResult"/> class.
        /// </summary>
        /// <param name="succeeded">Whether export was successful or not.</param>
        /// <param name="outputElement">The output element.</param>
        /// <param name="assetParts">All the asset parts generated.</param>
        public ExportResult(bool succeeded, ContentElement outputElement, List<AssetPart> assetParts)
            : this(succeeded, outputElement, assetParts, DateTime.Now)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportResult"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public ExportResult(Exception exception)
        {
            // The exception overload has no output element or parts, and is stamped with the local
            // clock when it is built.
            this.Succeded = false;
            this.OutputElement = null;
            this.AssetParts = null;
            this.ExportTime = DateTime.Now;
            this.Exception = exception;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportResult"/> class.
        /// </summary>
        /// <param name="succeeded">Whether export was successful or not.</param>
        /// <param name="outputElement">The output element.</param>
        /// <param name="assetParts">All the asset parts generated.</param>
        /// <param name="exportTime">The instant in which the export was performed.</param>
        public ExportResult(bool succeeded, ContentElement outputElement, List<AssetPart> assetParts, DateTime exportTime)
        {
            this.Succeded = succeeded;
            this.OutputElement = outputElement;
            this.AssetParts = assetParts;
            this.ExportTime = exportTime;
            // Exception is always null through this constructor, so failures built here must be
            // detected through Succeded.
            this.Exception = null;
        }
    }
}
