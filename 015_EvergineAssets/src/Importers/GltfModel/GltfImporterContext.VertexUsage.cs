/*
 * Maps a glTF vertex attribute name to an engine vertex semantic and a set index, used when
 * reading mesh attributes. A numeric suffix after the last underscore is split off as the index,
 * and the remaining base name picks the semantic. Any base name outside the seven known ones
 * throws InvalidDataException.
 */
using System;
using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Assets.Importers.GltfModel
{
    /// <summary>
    /// Vertex attribute names of glTF meshes.
    /// </summary>
    public partial class GltfImporterContext
    {
        /// <summary>
        /// Splits a glTF attribute name such as "TEXCOORD_1" into its semantic and index;
        /// names without a numeric suffix ("POSITION") get index 0.
        /// </summary>
        private static void VertexUsageFromString(string attribute, out ElementSemanticType semantic, out uint index)
        {
            var name = attribute;
            index = 0;
            // Only the last underscore counts, and only when it is not the first character, so a
            // name such as "_FOO" stays whole and ends in the default branch.
            int separator = attribute.LastIndexOf('_');
            // For "TEXCOORD_1", separator is 8, "1" parses to index 1 and the name becomes
            // "TEXCOORD". For "TEXCOORD_A" the parse fails, uint.TryParse leaves index at 0 and
            // the name stays whole, so the switch throws.
            if (separator > 0 && uint.TryParse(attribute.Substring(separator + 1), out index))
            {
                name = attribute.Substring(0, separator);
            }

            // The switch is on the base name, but the exception message quotes the full attribute,
            // suffix included.
            switch (name)
            {
                case "POSITION":
                    semantic = ElementSemanticType.Position;
                    break;
                case "NORMAL":
                    semantic = ElementSemanticType.Normal;
                    break;
                case "TANGENT":
                    semantic = ElementSemanticType.Tangent;
                    break;
                case "TEXCOORD":
                    semantic = ElementSemanticType.TexCoord;
                    break;
                case "COLOR":
                    semantic = ElementSemanticType.Color;
                    break;
                case "JOINTS":
                    semantic = ElementSemanticType.BlendIndices;
                    break;
                case "WEIGHTS":
                    semantic = ElementSemanticType.BlendWeight;
                    break;
                default:
                    throw new InvalidDataException($"GLTF Error: Unsupported vertex attribute '{attribute}'");
            }
        }
    }
}
