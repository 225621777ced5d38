using Evergine.Common;
using System;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Converters that implements this interface can convert a file resource into an ILoadable
    /// NOTE: This converter is a class which has a Convert method able to generate an ILoadable from a IAssetSource.
    /// </summary>
    public interface IAssetSourceLoadableConverter
    {
        /// <summary>
        /// Gets the type of the loadable which this converter can convert.
        /// </summary>
        /// <value>
        /// The type of the loadable.
        /// </value>
        Type LoadableType { get; }

        /// <summary>
        /// Gets the extension of the exported file.
        /// </summary>
        string ExportedExtension { get; }

        /// <summary>
        /// Non-generic form; the caller casts the returned ILoadable to LoadableType itself.
        /// </summary>
        Evergine.Common.ILoadable Convert(IAssetSource source);

        /// <summary>
        /// Converts the specified source to a specific conversion method could be implemented
        /// without the need of a cast when you use it.
        /// </summary>
        /// <typeparam name="T">Final loadable type.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The loadable.</returns>
        T Convert<T>(IAssetSource source)
            where T : ILoadable;

        /// <summary>
        /// Converts the specified resource.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="loadableType">Type of the resource expected.</param>
        /// <returns>The granted loadable.</returns>
        Evergine.Common.ILoadable Convert(IAssetSource source, Type loadableType);
    }
}
