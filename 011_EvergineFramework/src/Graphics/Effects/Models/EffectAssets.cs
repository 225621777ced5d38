using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics.Effects.Models
{
    public class EffectAssets
    {
        public DirectivesGroup[] DirectivesGroups;

        public GraphicsResourceInfo[] ResourceLayoutInfo;

        /// <summary>
        /// A new array is built on each read, in the same order as PrecompiledPasses.
        /// </summary>
        public string[] Passes => this.PrecompiledPasses.Select((p) => p.PassName).ToArray();

        public List<PrecompiledPass> PrecompiledPasses;

        /// <summary>
        /// The file parts holding the compiled shader bytecodes.
        /// </summary>
        public List<FileInfoPart> Files;

        /// <summary>
        /// Initializes a new instance of the <see cref="EffectAssets"/> class.
        /// </summary>
        public EffectAssets() => this.PrecompiledPasses = new List<PrecompiledPass>();

        /// <summary>
        /// Gets the InputLayout.
        /// </summary>
        /// <param name="passName">The pass name.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <returns>InputLayout.</returns>
        public InputLayouts GetInputLayout(string passName, string[] activeDirectives)
        {
            // The hash joins pass and directives, so the same directives under another pass give a
            // different combination.
            int hashcode = EffectHelper.GetPassAndDirectivesHashCode(passName, activeDirectives);
            PrecompiledPass pass = this.PrecompiledPasses.FirstOrDefault((p) => p.PassName == passName);

            if (pass is null)
            {
                throw new Exception($"Precompiled pass {passName} not found.");
            }

            // A missing combination gives a null from FirstOrDefault, and reading InputLayouts
            // from it then throws.
            return pass.Combinations.Where((c) => c.Hash == hashcode).FirstOrDefault().InputLayouts;
        }

        /// <summary>
        /// Gets the bytecode of a stage of a combination.
        /// </summary>
        /// <param name="shaderCombination">The shader combination.</param>
        /// <param name="stage">The shader stage.</param>
        /// <returns>The bytecode, or null if the stage has none.</returns>
        public byte[] GetByteCode(PrecompiledCombination shaderCombination, ShaderStages stage)
        {
            // A negative index means the stage has no compiled bytecode.
            int fileInfoPartIndex = shaderCombination.GetFileInfoPartIndex(stage);
            if (fileInfoPartIndex >= 0)
            {
                return this.Files[fileInfoPartIndex].FileData;
            }

            return null;
        }
    }
}
