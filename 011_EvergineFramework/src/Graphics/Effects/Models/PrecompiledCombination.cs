/*
 * Holds one precompiled variant of an effect pass: a hash of the pass name and its directives, its
 * input layouts, the graphics resources it uses, and, for each shader stage, the index of the file
 * part holding that stage's bytecode. GetFileInfoPartIndex and SetStageFilename map a stage to its
 * index field, where -1 means the stage has no bytecode. Read and Write serialize the fields in a
 * fixed order and must stay in step with each other. Only six of the eight stage indices are part
 * of that format.
 */
using System.IO;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics.Effects.Analyzer;

namespace Evergine.Framework.Graphics.Effects.Models
{
    /// <summary>
    /// Class PrecompiledCombination
    /// </summary>
    public class PrecompiledCombination
    {
        /// <summary>
        /// Computed once in the constructor from the pass name and directives.
        /// EffectAssets.GetInputLayout finds combinations by comparing this value with the same
        /// helper's result.
        /// </summary>
        public readonly int Hash;

        /// <summary>
        /// The directives
        /// </summary>
        public string[] Directives;

        /// <summary>
        /// May be null; in that case Write emits a single int 0 in its place.
        /// </summary>
        public InputLayouts InputLayouts;

        /// <summary>
        /// The graphics resources used by the precompiled pass.
        /// </summary>
        public GraphicsResourceUsage[] GraphicsResourcesUsage;

        #region Pipeline shaders

        /// <summary>
        /// The vertex shader
        /// </summary>
        public int VertexFileInfoPartIndex = -1;

        /// <summary>
        /// The hull shader
        /// </summary>
        public int HullFileInfoPartIndex = -1;

        /// <summary>
        /// The domain shader
        /// </summary>
        public int DomainFileInfoPartIndex = -1;

        /// <summary>
        /// The geometry shader
        /// </summary>
        public int GeometryFileInfoPartIndex = -1;

        /// <summary>
        /// The pixel shader
        /// </summary>
        public int PixelFileInfoPartIndex = -1;

        /// <summary>
        /// The compute shader
        /// </summary>
        public int ComputeFileInfoPartIndex = -1;

        #endregion Pipeline shaders

        #region Mesh shaders

        /// <summary>
        /// The mesh shader.
        /// </summary>
        private int MeshFileInfoPartIndex = -1;

        /// <summary>
        /// The amplification shader.
        /// </summary>
        private int AmplificationFileInfoPartIndex = -1;

        #endregion Mesh shaders

        /// <summary>
        /// The pass name only feeds the hash and is not kept on the instance, so callers such as
        /// Read must supply the owning pass's name.
        /// </summary>
        public PrecompiledCombination(
            string passName,
            string[] directives,
            InputLayouts inputLayout,
            GraphicsResourceUsage[] resourceLayoutUsage)

        {
            this.Hash = EffectHelper.GetPassAndDirectivesHashCode(passName, directives);
            this.Directives = directives;
            this.InputLayouts = inputLayout;
            this.GraphicsResourcesUsage = resourceLayoutUsage;
        }

        /// <summary>
        /// Returns -1 for any stage without a field, such as the ray tracing stages.
        /// EffectAssets.GetByteCode treats -1 as no bytecode and returns null.
        /// </summary>
        public int GetFileInfoPartIndex(ShaderStages stage)
        {
            switch (stage)
            {
                case ShaderStages.Vertex:
                    return this.VertexFileInfoPartIndex;
                case ShaderStages.Hull:
                    return this.HullFileInfoPartIndex;
                case ShaderStages.Domain:
                    return this.DomainFileInfoPartIndex;
                case ShaderStages.Geometry:
                    return this.GeometryFileInfoPartIndex;
                case ShaderStages.Pixel:
                    return this.PixelFileInfoPartIndex;
                case ShaderStages.Compute:
                    return this.ComputeFileInfoPartIndex;
                case ShaderStages.Mesh:
                    return this.MeshFileInfoPartIndex;
                case ShaderStages.Amplification:
                    return this.AmplificationFileInfoPartIndex;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Stages without a field are silently ignored. This is the only place the private mesh and
        /// amplification indices are assigned after construction.
        /// </summary>
        public void SetStageFilename(ShaderStages stage, int fileInfoPartIndex)
        {
            switch (stage)
            {
                case ShaderStages.Vertex:
                    this.VertexFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Hull:
                    this.HullFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Domain:
                    this.DomainFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Geometry:
                    this.GeometryFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Pixel:
                    this.PixelFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Compute:
                    this.ComputeFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Mesh:
                    this.MeshFileInfoPartIndex = fileInfoPartIndex;
                    break;
                case ShaderStages.Amplification:
                    this.AmplificationFileInfoPartIndex = fileInfoPartIndex;
                    break;
            }
        }

        /// <summary>
        /// Reads a <see cref="PrecompiledCombination"/> from a mercury file.
        /// </summary>
        /// <param name="passName">The pass name.</param>
        /// <param name="reader">The file reader.</param>
        /// <returns>PrecompiledCombination.</returns>
        public static PrecompiledCombination Read(string passName, BinaryReader reader)
        {
            // The read order is the directive count and strings, the input layouts, the resource
            // count with typed entries, and then six stage indices. This mirrors Write.
            int numDirectives = reader.ReadInt32();
            var directives = new string[numDirectives];
            for (int i = 0; i < numDirectives; i++)
            {
                directives[i] = reader.ReadString();
            }

            InputLayouts inputLayout = InputLayouts.Read(reader);

            int numResources = reader.ReadInt32();
            var graphicsResourcesUsage = new GraphicsResourceUsage[numResources];
            for (int i = 0; i < numResources; i++)
            {
                // Each resource entry starts with its ResourceTypes value as an int, which selects
                // the reader. Constant buffers have their own reader, and the other four types
                // share the generic one.
                var resourceType = (GraphicsResourceInfo.ResourceTypes)reader.ReadInt32();
                switch (resourceType)
                {
                    case GraphicsResourceInfo.ResourceTypes.ConstantBuffer:
                        graphicsResourcesUsage[i] = ConstantBufferUsage.Read(reader);
                        break;
                    case GraphicsResourceInfo.ResourceTypes.Texture:
                    case GraphicsResourceInfo.ResourceTypes.Sampler:
                    case GraphicsResourceInfo.ResourceTypes.StructuredBuffer:
                    case GraphicsResourceInfo.ResourceTypes.UnorderedAccessBuffer:
                        graphicsResourcesUsage[i] = GraphicsResourceUsage.Read(reader, resourceType);
                        break;
                    default:
                        // An unknown type aborts the whole read, leaving the reader partway
                        // through this combination's data.
                        throw new System.Exception("Shader resource type no supported");
                }
            }

            // Object-initializer assignments run after the constructor, in textual order. The
            // indices are therefore read as Vertex, Pixel, Compute, Geometry, Hull, Domain,
            // matching Write. Mesh and amplification are not stored and stay at -1.
            return new PrecompiledCombination(passName, directives, inputLayout, graphicsResourcesUsage)
            {
                VertexFileInfoPartIndex = reader.ReadInt32(),
                PixelFileInfoPartIndex = reader.ReadInt32(),
                ComputeFileInfoPartIndex = reader.ReadInt32(),
                GeometryFileInfoPartIndex = reader.ReadInt32(),
                HullFileInfoPartIndex = reader.ReadInt32(),
                DomainFileInfoPartIndex = reader.ReadInt32(),
            };
        }

        /// <summary>
        /// Writes the data into the mercury file.
        /// </summary>
        /// <param name="writer">The file writer.</param>
        public void Write(BinaryWriter writer)
        {
            writer.Write(this.Directives.Length);
            for (int i = 0; i < this.Directives.Length; i++)
            {
                writer.Write(this.Directives[i]);
            }

            if (this.InputLayouts == null)
            {
                writer.Write(0);
            }
            else
            {
                this.InputLayouts.Write(writer);
            }

            // Null resources are written as a zero count, so they read back as an empty array
            // rather than null.
            if (this.GraphicsResourcesUsage == null)
            {
                writer.Write(0);
            }
            else
            {
                writer.Write(this.GraphicsResourcesUsage.Length);
                foreach (GraphicsResourceUsage resource in this.GraphicsResourcesUsage)
                {
                    resource.Write(writer);
                }
            }

            // This order differs from the declaration order and must match the initializer in
            // Read.
            writer.Write(this.VertexFileInfoPartIndex);
            writer.Write(this.PixelFileInfoPartIndex);
            writer.Write(this.ComputeFileInfoPartIndex);
            writer.Write(this.GeometryFileInfoPartIndex);
            writer.Write(this.HullFileInfoPartIndex);
            writer.Write(this.DomainFileInfoPartIndex);
        }
    }
}
