using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Evergine.Common;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// Loads assets by id or path and counts their references. Asset sources come from the
    /// factories registered in code (<see cref="IAssetSourceFactory"/>) or from asset files; a
    /// converter (<see cref="IAssetSourceLoadableConverter"/>) turns a source into the loadable.
    /// A missing asset loads as a blank placeholder made from an empty source.
    /// </summary>
    public class AssetsService : Service
    {
        private readonly Dictionary<Guid, IAssetSourceFactory> factories = new Dictionary<Guid, IAssetSourceFactory>();
        private readonly Dictionary<string, Guid> pathIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Guid, LoadedAsset> loadedAssets = new Dictionary<Guid, LoadedAsset>();
        private readonly Dictionary<Type, IAssetSourceLoadableConverter> converters = new Dictionary<Type, IAssetSourceLoadableConverter>();
        private List<(Type Converter, Type Source, Type Loadable)> converterTypes;

        /// <summary>
        /// Gets or sets the folder where asset files are searched by path.
        /// </summary>
        public string ContentDirectory { get; set; } = "Content";

        /// <summary>
        /// Registers a factory that creates the source of one asset in code.
        /// </summary>
        /// <param name="factory">The factory.</param>
        public void RegisterAssetSourceFactory(IAssetSourceFactory factory)
        {
            _ = factory ?? throw new ArgumentNullException(nameof(factory));

            if (factory.AssetId.HasValue)
            {
                this.factories[factory.AssetId.Value] = factory;
                if (!string.IsNullOrEmpty(factory.AssetPath))
                {
                    this.pathIds[factory.AssetPath] = factory.AssetId.Value;
                }
            }
        }

        /// <summary>
        /// Gets the source of an asset.
        /// </summary>
        /// <typeparam name="T">The source type.</typeparam>
        /// <param name="id">The asset id.</param>
        /// <returns>The source, or null when the asset is missing.</returns>
        public T GetAssetSource<T>(Guid id)
            where T : AssetSource
        {
            return this.GetAssetSource(id) as T;
        }

        /// <summary>
        /// Gets the source of an asset.
        /// </summary>
        /// <param name="id">The asset id.</param>
        /// <returns>The source, or null when the asset is missing.</returns>
        public AssetSource GetAssetSource(Guid id)
        {
            return this.factories.TryGetValue(id, out var factory) ? factory.Create() : null;
        }

        /// <summary>
        /// Loads an asset.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="id">The asset id.</param>
        /// <param name="createInstance">True for a new instance that is not shared nor counted.</param>
        /// <returns>The asset.</returns>
        public T Load<T>(Guid id, bool createInstance = false)
            where T : ILoadable
        {
            return (T)this.Load(id, typeof(T), createInstance);
        }

        /// <summary>
        /// Loads an asset.
        /// </summary>
        /// <param name="id">The asset id.</param>
        /// <param name="type">The asset type; null for the type the source converts to.</param>
        /// <param name="createInstance">True for a new instance that is not shared nor counted.</param>
        /// <returns>The asset.</returns>
        public ILoadable Load(Guid id, Type type, bool createInstance = false)
        {
            if (!createInstance && this.loadedAssets.TryGetValue(id, out var loaded))
            {
                loaded.References++;
                return loaded.Asset;
            }

            // The blank placeholder of a missing asset is not kept: its id may be asked for as
            // another type.
            var source = this.GetAssetSource(id);
            var asset = this.CreateLoadable(id, source, type);
            if (asset != null && !createInstance && source != null)
            {
                this.loadedAssets[id] = new LoadedAsset(asset);
            }

            return asset;
        }

        /// <summary>
        /// Loads an asset by path: a registered asset path, or an asset file.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="path">The path.</param>
        /// <param name="createInstance">True for a new instance that is not shared nor counted.</param>
        /// <returns>The asset.</returns>
        public T Load<T>(string path, bool createInstance = false)
            where T : ILoadable
        {
            if (this.pathIds.TryGetValue(path, out var id))
            {
                return this.Load<T>(id, createInstance);
            }

            var fullPath = File.Exists(path) ? path : Path.Combine(this.ContentDirectory, path);
            if (!File.Exists(fullPath))
            {
                Trace.TraceWarning($"The asset \"{path}\" was not found: a blank placeholder is used.");
                return (T)this.CreateLoadable(Guid.Empty, null, typeof(T));
            }

            using (var stream = File.OpenRead(fullPath))
            {
                return this.Load<T>(path, stream, createInstance);
            }
        }

        /// <summary>
        /// Loads an asset from a stream, imported by the importer of its name's extension.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="name">The asset name (its extension selects the importer).</param>
        /// <param name="stream">The stream.</param>
        /// <param name="createInstance">True for a new instance that is not shared nor counted.</param>
        /// <returns>The asset.</returns>
        public T Load<T>(string name, Stream stream, bool createInstance = false)
            where T : ILoadable
        {
            var source = AssetImportManager.ImportAssetSource(new AssetStream(name, stream), true);
            var id = source.Id;
            if (!createInstance && id != Guid.Empty && this.loadedAssets.TryGetValue(id, out var loaded))
            {
                loaded.References++;
                return (T)loaded.Asset;
            }

            var asset = this.CreateLoadable(id, source, typeof(T));
            if (asset != null && !createInstance && id != Guid.Empty)
            {
                this.loadedAssets[id] = new LoadedAsset(asset);
                this.pathIds[name] = id;
            }

            return (T)asset;
        }

        /// <summary>
        /// Registers an asset instance under its id.
        /// </summary>
        /// <typeparam name="T">The asset type.</typeparam>
        /// <param name="asset">The asset.</param>
        /// <returns>False when an asset with that id is already loaded.</returns>
        public bool RegisterInstance<T>(ILoadable asset)
            where T : ILoadable
        {
            if (asset == null || this.loadedAssets.ContainsKey(asset.Id))
            {
                return false;
            }

            this.loadedAssets[asset.Id] = new LoadedAsset(asset);
            return true;
        }

        /// <summary>
        /// Releases references to an asset; the last one disposes it.
        /// </summary>
        /// <param name="id">The asset id.</param>
        /// <param name="references">The number of references released.</param>
        public void Unload(Guid id, int references = 1)
        {
            if (this.loadedAssets.TryGetValue(id, out var loaded))
            {
                loaded.References -= references;
                if (loaded.References <= 0)
                {
                    this.loadedAssets.Remove(id);
                    loaded.Asset.Dispose();
                }
            }
        }

        /// <summary>
        /// Releases a reference to an asset loaded by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The id of the asset, or an empty id when unknown.</returns>
        public Guid Unload(string path)
        {
            if (this.pathIds.TryGetValue(path, out var id))
            {
                this.Unload(id);
                return id;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Reloads a loaded asset from its source and tells its users through Invalidate.
        /// </summary>
        /// <param name="id">The asset id.</param>
        public void Refresh(Guid id)
        {
            if (this.loadedAssets.TryGetValue(id, out var loaded))
            {
                var asset = this.CreateLoadable(id, this.GetAssetSource(id), loaded.Asset.GetType());
                if (asset != null)
                {
                    var old = loaded.Asset;
                    loaded.Asset = asset;
                    old.Invalidate(asset);
                }
            }
        }

        private ILoadable CreateLoadable(Guid id, IAssetSource source, Type type)
        {
            bool blank = source == null;
            if (blank)
            {
                // A missing asset: an empty source of the kind the requested type converts from
                // (with no type requested no kind can be chosen).
                var blankType = type == null ? null : this.FindConverterTypes(null, type).Select(c => c.Source).FirstOrDefault(t => t.GetConstructor(Type.EmptyTypes) != null);
                if (blankType == null)
                {
                    Trace.TraceWarning($"The asset {id} was not found and no blank {type?.Name} can be made.");
                    return null;
                }

                Trace.TraceWarning($"The asset {id} was not found: a blank {type?.Name} is used.");
                source = (IAssetSource)Activator.CreateInstance(blankType);

                // Its parts are blank too, so the converter reads default values instead of nulls.
                foreach (var part in blankType.GetProperties().Where(p => p.CanWrite && typeof(AssetPart).IsAssignableFrom(p.PropertyType) && p.PropertyType.GetConstructor(Type.EmptyTypes) != null && p.GetValue(source) == null))
                {
                    part.SetValue(source, Activator.CreateInstance(part.PropertyType));
                }
            }

            var converter = this.FindConverter(source.GetType(), type);
            if (converter == null)
            {
                throw new InvalidOperationException($"No converter turns a {source.GetType().Name} into a {type?.Name}.");
            }

            ILoadable asset;
            try
            {
                asset = type == null ? converter.Convert(source) : converter.Convert(source, type);
            }
            catch (Exception ex) when (blank)
            {
                Trace.TraceWarning($"The blank placeholder of the asset {id} could not be made: {ex.Message}");
                return null;
            }

            if (id != Guid.Empty)
            {
                asset.Id = id;
            }

            return asset;
        }

        private IAssetSourceLoadableConverter FindConverter(Type sourceType, Type loadableType)
        {
            foreach (var candidate in this.FindConverterTypes(sourceType, loadableType))
            {
                if (!this.converters.TryGetValue(candidate.Converter, out var converter))
                {
                    converter = this.CreateConverter(candidate.Converter);
                    if (converter == null)
                    {
                        continue;
                    }

                    this.converters[candidate.Converter] = converter;
                }

                return converter;
            }

            return null;
        }

        private IEnumerable<(Type Converter, Type Source, Type Loadable)> FindConverterTypes(Type sourceType, Type loadableType)
        {
            if (this.converterTypes == null)
            {
                this.converterTypes = new List<(Type, Type, Type)>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types.Where(t => t != null).ToArray();
                    }

                    foreach (var type in types)
                    {
                        if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(IAssetSourceLoadableConverter).IsAssignableFrom(type))
                        {
                            continue;
                        }

                        for (var baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
                        {
                            if (baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(AssetSourceLoadableConverter<,>))
                            {
                                var arguments = baseType.GetGenericArguments();
                                this.converterTypes.Add((type, arguments[0], arguments[1]));
                                break;
                            }
                        }
                    }
                }
            }

            return this.converterTypes.Where(c =>
                (sourceType == null || c.Source.IsAssignableFrom(sourceType)) &&
                (loadableType == null || c.Loadable.IsAssignableFrom(loadableType)));
        }

        private IAssetSourceLoadableConverter CreateConverter(Type converterType)
        {
            // The constructor arguments come from the application container (graphics context,
            // audio device ...); a converter whose arguments are missing is not made.
            foreach (var constructor in converterType.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                bool resolved = true;
                for (int i = 0; i < parameters.Length && resolved; i++)
                {
                    var parameterType = parameters[i].ParameterType;
                    arguments[i] = parameterType.IsInstanceOfType(this) ? this : Application.Current?.Container.Resolve(parameterType);
                    resolved = arguments[i] != null;
                }

                if (resolved)
                {
                    return (IAssetSourceLoadableConverter)constructor.Invoke(arguments);
                }
            }

            return null;
        }

        private class LoadedAsset
        {
            public LoadedAsset(ILoadable asset)
            {
                this.Asset = asset;
                this.References = 1;
            }

            public ILoadable Asset { get; set; }

            public int References { get; set; }
        }
    }
}
