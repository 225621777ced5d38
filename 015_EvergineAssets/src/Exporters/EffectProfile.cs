/*
 * Per-effect export settings that resolve against the project profile: which graphics backend to
 * target, whether to compile, and which directive combinations must be compiled.
 * MandatoryCombinations holds comma-separated entries of hyphen-joined directives, or exactly
 * "All" for every combination.
 */
using Evergine.Common;
using Evergine.Common.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    public class EffectProfile : AssetProfile
    {
        public bool CompileAllCombinations => this.MandatoryCombinations == "All";

        public EffectProfileGraphicsBackend GraphicsBackend;

        public EffectProfileCompile Compile;

        public string MandatoryCombinations = null;

        public List<string[]> GetMandatoryCombinations(string[][] projectProfileCombinations)
        {
            if (string.IsNullOrEmpty(this.MandatoryCombinations))
            {
                return new List<string[]>(0);
            }

            // Example: "A-B, C" with project combinations [] and [X] gives [A,B], [A,B,X], [C] and
            // [C,X]. Entries with no directives are skipped.
            var mandatoryCombinations = Array.ConvertAll(this.MandatoryCombinations.Split(','), p => p.Trim());
            var result = new List<string[]>();
            for (int i = 0; i < mandatoryCombinations.Length; i++)
            {
                for (int j = 0; j < projectProfileCombinations.Length; j++)
                {
                    string[] directives = EffectProfile.GetDirectivesFromCombinationString(mandatoryCombinations[i]);
                    if (directives.Length != 0)
                    {
                        string[] newDirective = new string[directives.Length + projectProfileCombinations[j].Length];

                        directives.CopyTo(newDirective, 0);
                        projectProfileCombinations[j].CopyTo(newDirective, directives.Length);
                        result.Add(newDirective);
                    }
                }
            }

            return result;
        }

        public GraphicsBackend GetGraphicsBackend(ProjectProfile projectProfile)
        {
            // ByPlatform takes the project profile's backend; with no project profile the result
            // is default(GraphicsBackend).
            var backend = this.GraphicsBackend == EffectProfileGraphicsBackend.ByPlatform ? projectProfile?.GraphicsBackend : (GraphicsBackend?)this.GraphicsBackend;
            return backend ?? default;
        }

        public bool GetCompileParameter(ProjectProfile projectProfile)
        {
            // ByPlatform takes the project's CompileEffects, which becomes false when there is no
            // project profile; otherwise only Yes compiles.
            var compile = this.Compile == EffectProfileCompile.ByPlatform ? projectProfile?.CompileEffects : this.Compile == EffectProfileCompile.Yes;
            return compile ?? default;
        }

        internal static string[] GetDirectivesFromCombinationString(string directiveCombination)
        {
            // Splits on '-', drops empty pieces, then trims, so "A-B" gives [A,B].
            return directiveCombination.Split('-').Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Trim()).ToArray();
        }
    }
}
