using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Evergine.Framework.Services;

namespace Evergine.Framework.Graphics.Effects.Analyzer
{
    /// <summary>
    /// Two includes are equal when their names match, so a HashSet keeps one entry per library name
    /// whatever the guid or line.
    /// </summary>
    public struct IncludeLibrary
    {
        /// <summary>
        /// Gets or sets the library name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { readonly get; set; }

        /// <summary>
        /// Gets or sets the library guid.
        /// </summary>
        /// <value>
        /// The guid.
        /// </value>
        public Guid Guid { readonly get; set; }

        /// <summary>
        /// Gets or sets the line where the #include_lib statement is.
        /// </summary>
        /// <value>
        /// The line number.
        /// </value>
        public int LineNumber { readonly get; set; }

        private Effect libraryAsset;

        /// <summary>
        /// Resolves the library returning his library section and included libraries.
        /// </summary>
        /// <returns>Tuple with LibrarySection and Included Libraries of the asset.</returns>
        public (LibrarySection, HashSet<IncludeLibrary>) ResolveLibrary()
        {
            // Try to resolve library
            if (this.libraryAsset == null)
            {
                // The loaded asset is kept in this copy of the struct only, so a copy made before
                // this call loads it again.
                var assetsService = Evergine.Framework.Application.Current.Container.Resolve<AssetsService>();
                this.libraryAsset = assetsService.Load<Effect>(this.Guid, false);
            }

            if (this.libraryAsset != null)
            {
                // Only EffectFromCode assets can give a library section; any other effect, or a
                // failed load, gives both values as null.
                if (this.libraryAsset is EffectFromCode effectFromCode)
                {
                    return (effectFromCode.GetLibrarySection(), effectFromCode.GetIncludes());
                }
            }

            return (null, null);
        }

        public override bool Equals([NotNullWhen(true)] object obj)
        {
            if (obj is IncludeLibrary include)
            {
                return this.Name == include.Name;
            }

            return false;
        }

        /// <summary>
        /// Throws when Name is null.
        /// </summary>
        public override int GetHashCode() => this.Name.GetHashCode();
    }
}
