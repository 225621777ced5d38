using Evergine.Assets.Contents;
using Evergine.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Basic <see cref="IAssetMetaFile"/> definition
    /// </summary>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <typeparam name="TExporter">The type of the exporter.</typeparam>
    /// <seealso cref="IAssetMetaFile" />
    public abstract class AssetMetafile<TProfile, TExporter> : IdentifiableObject, IAssetMetaFile
        where TProfile : AssetProfile
        where TExporter : IAssetExporter
    {
        /// <summary>
        /// Keyed by profile name. DefaultProfile is held separately and is never part of this
        /// dictionary.
        /// </summary>
        private Dictionary<string, TProfile> profiles;
        /// <summary>
        /// The exporter registered for FileMetaFile, used instead of Exporter whenever ExportAsRaw
        /// is set.
        /// </summary>
        private readonly IAssetExporter rawExporter;

        /// <summary>
        /// Gets the extension of the metafile
        /// </summary>
        public abstract string ExtensionMetafile { get;}

        /// <summary>
        /// Gets the extension of the output exported data.
        /// </summary>
        /// <value>
        /// The extension exported.
        /// </value>
        public string ExtensionExported => this.Exporter.Extension;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [Evergine.Common.Attributes.IgnoreEvergine]
        [Evergine.Common.Attributes.DontRenderProperty]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this asset will be exported as Raw or using the custom exporter method.
        /// </summary>
        public virtual bool ExportAsRaw { get; set; }

        /// <summary>
        /// Gets the default profile.
        /// </summary>
        /// <value>
        /// The default profile.
        /// </value>
        [Evergine.Common.Attributes.EvergineMember]
        public TProfile DefaultProfile { get; protected set; }

        /// <summary>
        /// Gets the profiles.
        /// </summary>
        /// <value>
        /// The profiles.
        /// </value>
        [Evergine.Common.Attributes.EvergineMember]
        public IReadOnlyDictionary<string, TProfile> Profiles => this.profiles;

        /// <summary>
        /// Gets the exporter.
        /// </summary>
        /// <value>
        /// The exporter.
        /// </value>
        public TExporter Exporter { get; protected set; }

        IReadOnlyDictionary<string, AssetProfile> IAssetMetaFile.Profiles
        {
            get
            {
                // A new copy is built on every get, so changes to it never reach the asset's
                // profiles.
                var dictionary = new Dictionary<string, AssetProfile>();

                foreach (KeyValuePair<string, TProfile> kvp in this.Profiles)
                {
                    dictionary[kvp.Key] = kvp.Value;
                }

                return dictionary;
            }
        }

        IAssetExporter IAssetMetaFile.Exporter => this.Exporter;

        AssetProfile IAssetMetaFile.DefaultProfile => this.DefaultProfile;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetafile{TProfile, TExporter}"/> class.
        /// </summary>
        /// <param name="defaultProfile">The default profile.</param>
        public AssetMetafile(TProfile defaultProfile)
        {
            this.DefaultProfile = defaultProfile;
            this.profiles = new Dictionary<string, TProfile>();

            // Both this concrete type and FileMetaFile must be registered before any meta file is
            // constructed. Each subclass needs its own entry, and an exporter that is not a
            // TExporter fails the cast.
            this.Exporter = (TExporter)AssetExporterManager.AssetExporters[this.GetType()];
            this.rawExporter = AssetExporterManager.AssetExporters[typeof(FileMetaFile)];
        }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <returns></returns>
        public TProfile GetProfile(string profileName)
        {
            // A null, empty or unknown name falls back to DefaultProfile, which may itself be
            // null.
            if (string.IsNullOrEmpty(profileName) || !this.Profiles.ContainsKey(profileName))
            {
                return this.DefaultProfile;
            }

            return this.Profiles[profileName];
        }

        /// <summary>
        /// Adds the profile.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="profile">The profile.</param>
        public void AddProfile(string name, TProfile profile)
        {
            // An existing profile with the same name is replaced.
            this.profiles[name] = profile;
        }

        /// <summary>
        /// Removes the profile.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveProfile(string name)
        {
            // Removing a name that is not present does nothing.
            this.profiles.Remove(name);
        }

        /// <summary>
        /// Gets the profile or Default.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public TProfile GetProfileOrDefault(string name)
        {
            var profile = this.DefaultProfile;
            // A failed TryGetValue overwrites profile with null, so the default is assigned again
            // below.
            if (string.IsNullOrEmpty(name) || !this.Profiles.TryGetValue(name, out profile))
            {
                profile = this.DefaultProfile;
            }

            // This is reached only when the chosen profile is null. With a null name the message
            // says "default".
            if (profile == null)
            {
                throw new ArgumentNullException($"The asset '{this.Name}' doesn't contain the '{name ?? "default"}' profile");
            }

            return profile;
        }

        void IAssetMetaFile.AddProfile(string name, AssetProfile profile)
        {
            // Profiles of any other type are rejected rather than stored.
            if (profile is TProfile tProfile)
            {
                this.AddProfile(name, tProfile);
            }
            else
            {
                throw new ArgumentException($"profile needs to be of type {typeof(TProfile).Name}");
            }
        }

        void IAssetMetaFile.RemoveProfile(string name)
        {
            this.RemoveProfile(name);
        }

        AssetProfile IAssetMetaFile.GetProfileOrDefault(string name)
        {
            return this.GetProfileOrDefault(name);
        }

        /// <summary>
        /// Exports the specified export context.
        /// </summary>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public async Task<ExportResult> Export(ExportContext exportContext)
        {
            // The profile name comes from the context; an unknown name exports with the default
            // profile.
            var profile = this.GetProfileOrDefault(exportContext.ProfileName);

            // The raw exporter still receives this asset and its own profile type.
            return await (this.ExportAsRaw ? this.rawExporter : this.Exporter).BaseExport(this, profile, exportContext);
        }

        /// <summary>
        /// Gets the output file path for this exporter.
        /// </summary>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public string GetExportOutputPath(ExportContext exportContext)
        {
            var profile = this.GetProfileOrDefault(exportContext.ProfileName);

            // Uses the same exporter choice as Export, so the path matches the exporter that
            // writes the file.
            return (this.ExportAsRaw ? this.rawExporter : this.Exporter).GetExportFilePath(this, profile, exportContext);
        }
    }
}
