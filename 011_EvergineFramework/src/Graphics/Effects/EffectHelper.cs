using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics.Effects
{
    /// <summary>
    /// Helpers for Effect.
    /// </summary>
    public static class EffectHelper
    {
        /// <summary>
        /// Gets the directive true hash code.
        /// </summary>
        /// <param name="passName">Name of the pass.</param>
        /// <param name="activeDirectives">The active directives.</param>
        /// <returns>Return hash code.</returns>
        public static int GetPassAndDirectivesHashCode(string passName, string[] activeDirectives)
        {
            // passName must be non-null, because GetHashCode is called on it directly.
            int hashCode = passName.GetHashCode();
            // A null list, an empty list, or one whose first entry is empty leaves only the pass
            // hash. All three therefore share the same cache entry.
            if (activeDirectives != null && activeDirectives.Length > 0 && activeDirectives[0] != string.Empty)
            {
                hashCode ^= GetDirectivesHashCode(activeDirectives);
            }

            return hashCode;
        }

        /// <summary>
        /// Get a hash code from active directives
        /// </summary>
        /// <param name="activeDirectives">Active directives</param>
        /// <returns>Return hash code</returns>
        public static int GetDirectivesHashCode(string[] activeDirectives)
        {
            // XOR makes the result independent of order: [A, B] and [B, A] give the same hash. A
            // directive listed twice cancels itself out.
            int hashCode = 0;
            if (activeDirectives != null)
            {
                foreach (var directive in activeDirectives)
                {
                    // Every entry must be non-null, because GetHashCode is called on each one.
                    hashCode ^= directive.GetHashCode();
                }
            }

            return hashCode;
        }

        /// <summary>
        /// Add all binding data from resource info for a shader description data.
        /// </summary>
        /// <param name="shaderDescription">Shader description where the data will be added</param>
        /// <param name="resourceLayoutInfo">Resource layout info</param>
        public static void AddedResourceBindingData(ref GraphicsShaderStateDescription shaderDescription, ref GraphicsResourceInfo[] resourceLayoutInfo)
        {
            // A null layout leaves the binding lists untouched. Otherwise the lists are replaced,
            // not appended to.
            if (resourceLayoutInfo != null)
            {
                // Create constant buffers bindings
                shaderDescription.constantBuffersBindings = new List<(string name, uint slot)>();
                shaderDescription.texturesBindings = new List<(string name, uint slot)>();
                shaderDescription.bufferParametersBinding = new Dictionary<string, BufferParameterBinding>();

                foreach (var resource in resourceLayoutInfo)
                {
                    // Constant buffers should have a binding data (name and slot), because Microsoft DXC doesn't create const_blocks with register information.
                    // Without that we can't create constant buffers in DirectX 11 and 12. It's necessary too because the same constant buffer can have different contansts
                    // that it's necessary to group.
                    if (resource.Type == GraphicsResourceInfo.ResourceTypes.ConstantBuffer)
                    {
                        // Constant buffers need to have a const block to register in the slot, instead we cant't use the same constant buffer in a more than one shader stage.
                        // If we want to use the same constant buffer in different shader stages, we should upate the spriv reflection in Graphics.
                        // SPIRV-Cross creates the first constant buffer on const_blocks_instance, this name is changed in Spirv2dx with the number of the buffer.
                        shaderDescription.constantBuffersBindings.Add(("type_" + resource.Name, (uint)resource.Slot));

                        // Add buffered constant bindings
                        var constantBufferInfo = resource as ConstantBufferInfo;
                        // Each parameter is registered under "bufferName.parameterName". Two equal
                        // names would make Add throw.
                        for (int i = 0; i < constantBufferInfo.Parameters.Length; i++)
                        {
                            ParameterInfo parameter = constantBufferInfo.Parameters[i];

                            var bufferConstant = new BufferParameterBinding()
                            {
                                Name = constantBufferInfo.Name + "." + parameter.Name,
                                CBufferSlot = resource.Slot,
                                ParameterType = BufferParameterBinding.FromType(parameter.Type),
                                Offset = parameter.Offset,
                                ArrayCount = parameter.ArrayCount > 0 ? parameter.ArrayCount : 1
                            };

                            // ArrayCount is stored as at least 1, so a non-array parameter counts
                            // as one element.
                            shaderDescription.bufferParametersBinding.Add(bufferConstant.Name, bufferConstant);
                        }
                    }
                    else if (resource.Type == GraphicsResourceInfo.ResourceTypes.Texture)
                    {
                        // Texture bindings should have a binding data (name and slot), because SpirV2Dx need this information.
                        var sampler = EffectHelper.FindSampler(ref resourceLayoutInfo, resource.Slot);
                        // A texture with no sampler at the same slot is paired with the dummy
                        // sampler name. A texture "Albedo" with sampler "S" gives
                        // "SPIRV_Cross_CombinedAlbedoS".
                        string samplerName = sampler == null ? "SPIRV_Cross_DummySampler" : sampler.Name;
                        var combinedTextureName = "SPIRV_Cross_Combined" + resource.Name + samplerName;
                        shaderDescription.texturesBindings.Add((combinedTextureName, (uint)resource.Slot));
                    }
                }
            }
        }

        /// <summary>
        /// Find Sampler from Layout given a slot.
        /// </summary>
        /// <param name="resourceLayoutInfo">Resource Layout info</param>
        /// <param name="slot">Slot to search</param>
        /// <returns>Returns the sampler that match with the specified slot</returns>
        private static SamplerInfo FindSampler(ref GraphicsResourceInfo[] resourceLayoutInfo, int slot)
        {
            // Returns the first sampler found at that slot. A null layout would throw, but the
            // only caller checks for it first.
            foreach (var resource in resourceLayoutInfo)
            {
                if (resource.Type == GraphicsResourceInfo.ResourceTypes.Sampler && resource.Slot == slot)
                {
                    return resource as SamplerInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the used directives to retrive a new array of directives which are active and are stored in the used directives array.
        /// </summary>
        /// <param name="usedDirectives">The used directives array.</param>
        /// <param name="directives">The directives to check.</param>
        /// <returns>The new directives array.</returns>
        public static string[] CheckDirectives(string[] usedDirectives, string[] directives)
        {
            // Input order is kept, and blank entries and entries missing from usedDirectives are
            // removed. A null usedDirectives list removes everything.
            List<string> activeDirectives = new List<string>();
            // directives must be non-null. Both callers pass it only after checking for null or
            // empty.
            for (int i = 0; i < directives.Length; i++)
            {
                var directive = directives[i];
                if (!string.IsNullOrWhiteSpace(directive) && SearchDirective(usedDirectives, directive))
                {
                    activeDirectives.Add(directive);
                }
            }

            return activeDirectives.ToArray();
        }

        /// <summary>
        /// Search a directive in the array.
        /// </summary>
        /// <param name="usedDirectives">The used directives array.</param>
        /// <param name="directive">The directive to compare.</param>
        /// <returns>True if directive is in the array. False otherwise.</returns>
        private static bool SearchDirective(string[] usedDirectives, string directive)
        {
            if (usedDirectives != null)
            {
                for (int i = 0; i < usedDirectives.Length; i++)
                {
                    // Comparison is exact and case-sensitive string equality.
                    if (usedDirectives[i] == directive)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
