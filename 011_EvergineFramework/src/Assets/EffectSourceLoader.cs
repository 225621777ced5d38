/*
 * Turns an EffectSource into an Effect by one of two routes, chosen on each load. If the effect
 * was exported as source code, or the application is running as the editor, the text of the first
 * file part is compiled into an EffectFromCode. Otherwise every file part is copied into a new
 * buffer and combined with the precompiled passes, directive groups and resource layout from the
 * effect info into an EffectFromFile. Either way, the result takes the source's Id.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Graphics.Effects.Models;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    public class EffectSourceLoader : AssetSourceLoadableConverter<EffectSource, Effect>
    {
        private AssetsService assetsService;
        private GraphicsContext graphicsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectSourceLoader" /> class.
        /// </summary>
        /// <param name="assetsService">The assets service.</param>
        /// <param name="graphicsContext">The graphics context.</param>
        public EffectSourceLoader(AssetsService assetsService, GraphicsContext graphicsContext)
        {
            this.assetsService = assetsService;
            this.graphicsContext = graphicsContext;
        }

        public override string ExportedExtension => EvergineAssetFileExtensions.EffectFileExtension;

        public override Effect Convert(EffectSource source)
        {
            Effect effect = null;
            var effectInfo = source.EffectInfo;

            // The editor takes the code route even for effects that were exported in another form,
            // so in the editor only file part 0 is ever read.
            if (effectInfo.EffectType == EffectInfoPart.EffectExportTypes.Source || Application.Current.IsEditor)
            {
                // Only the first file is from code
                var codeFile = source.FindAssetPart<FileInfoPart>(0);
                effect = new EffectFromCode(this.graphicsContext, codeFile.AsText);
            }
            else
            {
                var sourceFiles = source.FindAssetParts<FileInfoPart>();
                var files = new List<FileInfoPart>(sourceFiles.Count);
                foreach (var file in sourceFiles)
                {
                    // Only the first FileDataSize bytes of each part's buffer are copied, so each
                    // new FileInfoPart holds an array of exactly that length; a size of 100 gives
                    // a 100-byte array.
                    byte[] fileData = new byte[file.FileDataSize];
                    System.Buffer.BlockCopy(file.FileData, 0, fileData, 0, file.FileDataSize);

                    files.Add(
                        new FileInfoPart(
                            file.FileName,
                            fileData));
                }

                var effectAssets = new EffectAssets()
                {
                    DirectivesGroups = effectInfo.DirectivesGroups,
                    PrecompiledPasses = effectInfo.PrecompiledPasses,
                    Files = files,
                    ResourceLayoutInfo = effectInfo.PrecompiledResourceLayoutInfo,
                };

                effect = new EffectFromFile(this.graphicsContext, effectAssets);
            }

            // Both branches leave effect non-null here, so the Id is set on whichever effect type
            // was built.
            effect.Id = source.Id;
            return effect;
        }
    }
}
