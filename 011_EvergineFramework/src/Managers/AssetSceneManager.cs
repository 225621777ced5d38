using Evergine.Common.Attributes;
using Evergine.Common;
using Evergine.Framework.Assets;
using Evergine.Framework.Services;
using System;
using System.Collections.Generic;
using System.IO;

namespace Evergine.Framework.Managers
{
    /// <summary>
    /// AssetSceneManager class.
    /// </summary>
    public class AssetSceneManager : SceneManager
    {
        /// <summary>
        /// The assets service
        /// </summary>
        [BindService(true)]
        protected AssetsService assetService;

        /// <summary>
        /// Per-asset reference count for this scene, keyed by asset id. On destroy, each count is
        /// handed back to the assets service, so it must match what this manager actually loaded.
        /// </summary>
        internal Dictionary<Guid, int> ReferenceDictionary { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetSceneManager" /> class.
        /// </summary>
        public AssetSceneManager()
        {
            this.ReferenceDictionary = new Dictionary<Guid, int>();
        }

        /// <summary>
        /// Loads the asset source with the specified resource guid.
        /// </summary>
        /// <typeparam name="T">The type of asset source</typeparam>
        /// <param name="id">The resource id.</param>
        /// <returns>Loaded asset source.</returns>
        /// <exception cref="System.ObjectDisposedException">If the object is disposed.</exception>
        /// <exception cref="ArgumentNullException">The id is null.</exception>
        internal T LoadSource<T>(Guid id)
            where T : AssetSource
        {
            // The destroyed check runs before argument validation, so a destroyed manager reports
            // disposal even when the id is also invalid.
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            // An empty Guid is rejected as if it were a null argument.
            if (id == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(id));
            }

            return this.assetService.GetAssetSource<T>(id);
        }

        /// <summary>
        /// Loads the asset with the specified resource guid.
        /// </summary>
        /// <typeparam name="T">The type of asset</typeparam>
        /// <param name="id">The resource id.</param>
        /// <param name="forceNewInstance">if set to <c>true</c> [force new instance].</param>
        /// <returns>Loaded asset.</returns>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        /// <exception cref="ArgumentNullException">The id is null.</exception>
        public T Load<T>(Guid id, bool forceNewInstance = false)
            where T : ILoadable
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            if (id == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(id));
            }

            var loaded = this.assetService.Load<T>(id, forceNewInstance);

            // A forced new instance is not counted here, so it is never released by OnDestroy and
            // its lifetime stays with the caller.
            if (!forceNewInstance)
            {
                // Counted once per Load call. Loading the same id three times gives a count of 3,
                // and a matching Unload is needed for each.
                this.StoreAsset(loaded);
            }

            return loaded;
        }

        /// <summary>
        /// Loads the asset with the specified stream.
        /// </summary>
        /// <typeparam name="T">The type of asset</typeparam>
        /// <param name="name">The asset name.</param>
        /// <param name="stream">The input stream</param>
        /// <param name="forceNewInstance">if set to <c>true</c> [force new instance].</param>
        /// <returns>
        /// Loaded asset.
        /// </returns>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        /// <exception cref="ArgumentNullException">The stream is null.</exception>
        public T Load<T>(string name, Stream stream, bool forceNewInstance = false)
            where T : ILoadable
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            // Only the stream is validated here; the name is passed through to the assets service
            // as given.
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            var loaded = this.assetService.Load<T>(name, stream, forceNewInstance);

            if (!forceNewInstance)
            {
                this.StoreAsset(loaded);
            }

            return loaded;
        }

        /// <summary>
        /// Loads the asset with the specified path.
        /// </summary>
        /// <typeparam name="T">The type of asset</typeparam>
        /// <param name="path">The file path.</param>
        /// <param name="forceNewInstance">if set to <c>true</c> [force new instance].</param>
        /// <returns>
        /// Loaded asset.
        /// </returns>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        /// <exception cref="ArgumentNullException">The path is null or empty.</exception>
        public T Load<T>(string path, bool forceNewInstance = false)
            where T : ILoadable
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // A forced new instance is not counted here, so its lifetime stays with the caller.
            var loaded = this.assetService.Load<T>(path, forceNewInstance);

            if (!forceNewInstance)
            {
                this.StoreAsset(loaded);
            }

            return loaded;
        }

        /// <summary>
        /// A null load result is ignored, so no entry is created for assets that failed to load.
        /// </summary>
        private void StoreAsset(ILoadable asset)
        {
            if (asset != null)
            {
                Guid id = asset.Id;
                this.AddReference(id);
            }
        }

        /// <summary>
        /// Unloads the specified resource id.
        /// </summary>
        /// <param name="id">The resource.</param>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        public void Unload(Guid id)
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            if (id == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // The service unload runs first and the local count is decremented after it. A throw
            // from the service leaves the local count unchanged.
            this.assetService.Unload(id);
            this.ReleaseAsset(id);
        }

        /// <summary>
        /// Unloads the specified path.
        /// </summary>
        /// <param name="path">The asset path.</param>
        /// <exception cref="ObjectDisposedException">If the object is disposed.</exception>
        public void Unload(string path)
        {
            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // The service returns the id for the path. An empty id means nothing was resolved, and
            // ReleaseAsset then skips it.
            Guid id = this.assetService.Unload(path);
            this.ReleaseAsset(id);
        }

        private void ReleaseAsset(Guid id)
        {
            if (id != Guid.Empty)
            {
                this.RemoveReference(id);
            }
        }

        /// <summary>
        /// Registers a instance of the asset source. If contains a source of this instance,
        /// call to release first.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="asset">The asset instance.</param>
        /// <returns>
        /// A new source contains the asset instance.
        /// </returns>
        /// <exception cref="System.ObjectDisposedException">If the object is disposed.</exception>
        public bool RegisterInstance<T>(ILoadable asset)
            where T : ILoadable
        {
            // A null asset returns false before the destroyed check, so a destroyed manager does
            // not throw for null input.
            if (asset == null)
            {
                return false;
            }

            if (this.IsDestroyed)
            {
                throw new ObjectDisposedException(nameof(AssetSceneManager));
            }

            bool registered = this.assetService.RegisterInstance<T>(asset);
            if (registered)
            {
                // Counted only when the service accepted the registration, so the count matches
                // what the service holds.
                this.StoreAsset(asset);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when this instance is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            // The field may be unset at this point, so the service is resolved from the
            // application container as a fallback.
            base.OnDestroy();
            AssetsService service = this.assetService ?? Application.Current.Container.Resolve<AssetsService>();
            if (service != null)
            {
                // Each remaining count is released in one call with its full value, so a count of
                // 3 is unloaded as 3 references.
                foreach (var reference in this.ReferenceDictionary)
                {
                    service.Unload(reference.Key, reference.Value);
                }
            }

            // Cleared after the unloads so a second destroy pass releases nothing twice.
            this.ReferenceDictionary.Clear();
        }

        /// <summary>
        /// Adds a new reference
        /// </summary>
        /// <param name="id">The asset id</param>
        /// <param name="value">The number of references to add</param>
        public void AddReference(Guid id, int value = 1)
        {
            // The value is added without range checks, so a negative or zero value is accepted as
            // given.
            if (this.ReferenceDictionary.ContainsKey(id))
            {
                this.ReferenceDictionary[id] += value;
            }
            else
            {
                this.ReferenceDictionary[id] = value;
            }
        }

        /// <summary>
        /// Decrements the count and drops the entry once it reaches zero or below. Unknown ids are
        /// ignored entirely, including the unload request.
        /// </summary>
        public void RemoveReference(Guid id, int value = 1, bool unload = false)
        {
            if (this.ReferenceDictionary.ContainsKey(id))
            {
                // Removing more than held clamps by removal. For example, a count of 2 minus 5
                // gives -3 and the entry is removed, not kept negative.
                this.ReferenceDictionary[id] -= value;

                if (this.ReferenceDictionary[id] <= 0)
                {
                    this.ReferenceDictionary.Remove(id);
                }

                // The service unload gets the requested value, not the amount actually held, and
                // runs only when the id was tracked.
                if (unload)
                {
                    this.assetService.Unload(id, value);
                }
            }
        }
    }
}
