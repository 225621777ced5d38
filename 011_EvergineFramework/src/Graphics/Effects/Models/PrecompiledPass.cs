/*
 * Describes one compiled pass of an effect: its name, entry points, the passes it is required
 * with, the directives it uses, compiler parameters, render layer overrides, compute thread group
 * size and every precompiled directive combination. Read and Write define its binary layout as a
 * fixed sequence of fields, with an int count before each variable-length array. The two methods
 * must change together. Each combination is read with the pass name so its hash can be recomputed
 * on load.
 */
using Evergine.Common.Graphics;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evergine.Framework.Graphics.Effects.Models
{
    public class PrecompiledPass
    {
        #region Properies

        /// <summary>
        /// The pass name.
        /// </summary>
        public string PassName;

        /// <summary>
        /// The pass entry points.
        /// </summary>
        public EntryPoints EntryPoints;

        /// <summary>
        /// The pass that is required to use this pass.
        /// </summary>
        public string[] RequiredWith;

        /// <summary>
        /// The pass directives.
        /// </summary>
        public string[] UsedDirectives;

        /// <summary>
        /// The pass compiler parameters
        /// </summary>
        public CompilerParameters CompilerParameters;

        /// <summary>
        /// The pass combinations.
        /// </summary>
        public List<PrecompiledCombination> Combinations;

        /// <summary>
        /// The precompiled overrided render layers properties.
        /// </summary>
        public Analyzer.OverridedRenderLayerProperty[] OverridedRenderLayerProperties;

        /// <summary>
        /// The compute shader thread group.
        /// </summary>
        public uint[] ThreadGroupSize;

        #endregion Properies

        /// <summary>
        /// Reads a <see cref="PrecompiledPass"/> from a mercury file.
        /// </summary>
        /// <param name="reader">The file reader.</param>
        /// <returns>PrecompiledPass.</returns>
        public static PrecompiledPass Read(BinaryReader reader)
        {
            var precompiledPass = new PrecompiledPass
            {
                PassName = reader.ReadString()
            };

            // Null entry point names were written as empty strings, so they come back empty.
            // CompileShader treats an empty name as no stage.
            precompiledPass.EntryPoints = EntryPoints.Read(reader);

            int numRequiredWith = reader.ReadInt32();
            // A zero count leaves the array null rather than empty. Since Write writes a null
            // array as 0, an empty array that is written out also comes back as null.
            if (numRequiredWith > 0)
            {
                precompiledPass.RequiredWith = new string[numRequiredWith];
                for (int i = 0; i < numRequiredWith; i++)
                {
                    precompiledPass.RequiredWith[i] = reader.ReadString();
                }
            }

            int numUsedDirectives = reader.ReadInt32();
            if (numUsedDirectives > 0)
            {
                precompiledPass.UsedDirectives = new string[numUsedDirectives];
                for (int i = 0; i < numUsedDirectives; i++)
                {
                    precompiledPass.UsedDirectives[i] = reader.ReadString();
                }
            }

            precompiledPass.CompilerParameters = CompilerParameters.Read(reader);

            int numOverridedRenderLayer = reader.ReadInt32();
            if (numOverridedRenderLayer > 0)
            {
                // Each override is stored as a name string followed by a value string.
                precompiledPass.OverridedRenderLayerProperties = new Analyzer.OverridedRenderLayerProperty[numOverridedRenderLayer];
                for (int i = 0; i < numOverridedRenderLayer; i++)
                {
                    string layerName = reader.ReadString();
                    string newValue = reader.ReadString();
                    precompiledPass.OverridedRenderLayerProperties[i] = new Analyzer.OverridedRenderLayerProperty(layerName, newValue);
                }
            }

            int threadGroupSizeCount = reader.ReadInt32();
            if (threadGroupSizeCount > 0)
            {
                precompiledPass.ThreadGroupSize = new uint[threadGroupSizeCount];
                for (int i = 0; i < threadGroupSizeCount; i++)
                {
                    // Each size entry is a uint; for example, a count of 3 followed by 8, 8, 1
                    // gives ThreadGroupSize {8, 8, 1}.
                    precompiledPass.ThreadGroupSize[i] = reader.ReadUInt32();
                }
            }

            // Unlike the arrays above, Combinations is always a list after Read, and it is empty
            // when the count is 0. A negative count makes the List constructor throw.
            int numCombinations = reader.ReadInt32();
            precompiledPass.Combinations = new List<PrecompiledCombination>(numCombinations);
            for (int i = 0; i < numCombinations; i++)
            {
                // Passing the pass name lets each combination recompute the hash that EffectAssets
                // uses to find it.
                precompiledPass.Combinations.Add(PrecompiledCombination.Read(precompiledPass.PassName, reader));
            }

            return precompiledPass;
        }

        /// <summary>
        /// Writes the data into the mercury file.
        /// </summary>
        /// <param name="writer">The file writer.</param>
        public void Write(BinaryWriter writer)
        {
            // The fields are written in exactly the order Read consumes them, so adding or
            // reordering one requires changing both methods.
            writer.Write(this.PassName);
            this.EntryPoints.Write(writer);

            // Null arrays and a null list are written as a zero count, which Read turns back into
            // null arrays or an empty list.
            if (this.RequiredWith == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.RequiredWith.Length);
                for (int i = 0; i < this.RequiredWith.Length; i++)
                {
                    writer.Write(this.RequiredWith[i]);
                }
            }

            if (this.UsedDirectives == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.UsedDirectives.Length);
                for (int i = 0; i < this.UsedDirectives.Length; i++)
                {
                    writer.Write(this.UsedDirectives[i]);
                }
            }

            this.CompilerParameters.Write(writer);

            if (this.OverridedRenderLayerProperties == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.OverridedRenderLayerProperties.Length);
                for (int i = 0; i < this.OverridedRenderLayerProperties.Length; i++)
                {
                    Analyzer.OverridedRenderLayerProperty overridedRenderLayerProperty = this.OverridedRenderLayerProperties[i];
                    // The name comes before the value, matching the two ReadString calls in Read.
                    writer.Write(overridedRenderLayerProperty.Name);
                    writer.Write(overridedRenderLayerProperty.Value);
                }
            }

            if (this.ThreadGroupSize == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.ThreadGroupSize.Length);
                for (int i = 0; i < this.ThreadGroupSize.Length; i++)
                {
                    writer.Write(this.ThreadGroupSize[i]);
                }
            }

            if (this.Combinations == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.Combinations.Count);
                foreach (PrecompiledCombination combination in this.Combinations)
                {
                    combination.Write(writer);
                }
            }
        }
    }
}
