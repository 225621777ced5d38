/*
 * Font asset made of an info part followed by a data part.
 */
using System.Collections.Generic;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Font Source.
    /// </summary>
    public class FontSource : AssetSource
    {
        [IgnoreEvergine]
        public FontInfoPart FontInfo { get; set; }

        [IgnoreEvergine]
        public FontDataPart FontData { get; set; }

        /// <summary>
        /// A new list is built on each read, so edits to it don't persist, and unset parts appear
        /// as null entries.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart>
        {
            this.FontInfo,
            this.FontData
        };
    }
}
