using System;

namespace Evergine.Common
{
    /// <summary>
    /// Common interface to every object which can be referenced from other Evergine entities
    /// e.g.: shaders, meshes, materials, text files, textures.
    /// </summary>
    public interface ILoadable : IDisposable
    {
        /// <summary>
        /// The loadable identifier
        /// </summary>
        Guid Id { get; set; }
        
        /// <summary>
        /// Gets the file version used to read this asset.
        /// </summary>
        Version ReaderVersion { get; }

        /// <summary>
        /// Occurs when object needs to be invalidated
        /// </summary>
        event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// Invalidates object subscribers
        /// </summary>
        /// <param name="newInstance">New loadable instance.</param>
        void Invalidate(ILoadable newInstance);

        /// <summary>
        /// Releases unused memory resources from this object. For example managed memory.
        /// </summary>
        void ReleaseUnusedMemory();
      }
}
