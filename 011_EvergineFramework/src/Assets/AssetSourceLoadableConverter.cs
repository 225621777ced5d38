using System;
using Evergine.Common;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Loader that converts from AssetSource to a ILoadable
    /// </summary>
    /// <typeparam name="T">Type of the source</typeparam>
    /// <typeparam name="K">Type of the loadable</typeparam>
    public abstract class AssetSourceLoadableConverter<T, K> : IAssetSourceLoadableConverter
        where T : IAssetSource
        where K : ILoadable
    {
        /// <summary>
        /// Gets the file extension/s of the collection of file types that this instance is able to load.
        /// </summary>
        /// <value>
        /// The exported file extension.
        /// </value>
        public abstract string ExportedExtension { get; }

        /// <summary>
        /// Gets he type of the exported Loadable.
        /// </summary>
        /// <value>The Loadable Type</value>
        public Type LoadableType { get => typeof(K); }

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not the same that the type declared by T
        /// an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <typeparam name="TLoadable">The expected type of the loadable.</typeparam>
        /// <param name="source">Stream containing the converted ILoadable</param>
        /// <returns>An instance of type K (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        public virtual TLoadable Convert<TLoadable>(T source)
          where TLoadable : K
        {
            // Routes through the two-argument overload so a subclass override of it also applies
            // to the generic path; the double cast is needed because TLoadable derives from K and
            // cannot be cast directly from K.
            return (TLoadable)(ILoadable)this.Convert(source, typeof(TLoadable));
        }

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not the same that the type declared by T
        /// an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <param name="source">Stream containing the converted ILoadable</param>
        /// <returns>An instance of type K (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        public abstract K Convert(T source);

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not the same that the type declared by T
        /// an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <param name="source">Stream containing the converted ILoadable</param>
        /// <returns>An instance of type K (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        public virtual K Convert(T source, Type loadableType)
        {
            // Exact type match only: a subtype of K is rejected here even though the explicit
            // interface path accepts any type assignable to K.
            if (loadableType != typeof(K))
            {
                throw new ArgumentException($"'{loadableType.Name}' is not the same as the expected '{typeof(K).Name}'");
            }

            // Once the type check passes the requested type plays no further part, so every
            // accepted call yields the same conversion.
            return this.Convert(source);
        }

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not back the type declared
        /// by T an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <returns>An instance of type ILoadable (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        ILoadable IAssetSourceLoadableConverter.Convert(IAssetSource source)
        {
            // A null source also fails this check, so null reports a type error rather than a null
            // reference.
            if (!(source is T))
            {
                throw new ArgumentException("source must be of type " + typeof(T).Name);
            }

            return (ILoadable)this.Convert((T)source);
        }

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not back the type declared
        /// by T an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <returns>An instance of type ILoadable (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        TLoadable IAssetSourceLoadableConverter.Convert<TLoadable>(IAssetSource source)
        {
            // Goes through the interface overload so the source-type and assignability checks run
            // before the typed overload's exact-match check.
            return (TLoadable)((IAssetSourceLoadableConverter)this).Convert(source, typeof(TLoadable));
        }

        /// <summary>
        /// Performs the loading work of reading from an input stream and converting it to an ILoadable.
        /// In this version loadableType is ignored and if it's not back the type declared
        /// by T an exception is thrown.
        /// Notice that loader that implement this interface does not know anything about the associated Id
        /// of an specific AssetSource.
        /// </summary>
        /// <returns>An instance of type ILoadable (that should be T based in ContentType) that have been converted from raw data in the input stream</returns>
        ILoadable IAssetSourceLoadableConverter.Convert(IAssetSource source, Type loadableType)
        {
            if (!(source is T))
            {
                // The message names loadableType, not the actual type of the source, so it can
                // mislead when the source itself is wrong.
                throw new ArgumentException("source must be of type " + typeof(T).Name + ". However it's of type " + loadableType.Name);
            }

            // Checks assignability, but the virtual overload called next still rejects anything
            // other than K exactly unless a subclass overrides it.
            if (!typeof(K).IsAssignableFrom(loadableType))
            {
                throw new ArgumentException($"The ILoadable '{loadableType.Name}' is not assignable from '{typeof(K).Name}'");
            }

            return (ILoadable)this.Convert((T)source, loadableType);
        }
    }
}
