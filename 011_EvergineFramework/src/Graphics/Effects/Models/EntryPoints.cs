using System;
using System.IO;
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics.Effects.Models
{
    public class EntryPoints
    {
        /// <summary>
        /// Gets or sets the vertex shader.
        /// </summary>
        /// <value>The vertex shader.</value>
        public string VertexShader { get; set; }

        /// <summary>
        /// Gets or sets the hull shader.
        /// </summary>
        /// <value>The hull shader.</value>
        public string HullShader { get; set; }

        /// <summary>
        /// Gets or sets the domain shader.
        /// </summary>
        /// <value>The domain shader.</value>
        public string DomainShader { get; set; }

        /// <summary>
        /// Gets or sets the geometry shader.
        /// </summary>
        /// <value>The geometry shader.</value>
        public string GeometryShader { get; set; }

        /// <summary>
        /// Gets or sets the pixel shader.
        /// </summary>
        /// <value>The pixel shader.</value>
        public string PixelShader { get; set; }

        /// <summary>
        /// Gets or sets the compute shader.
        /// </summary>
        /// <value>The compute shader.</value>
        public string ComputeShader { get; set; }

        /// <summary>
        /// Returns a new <see cref="EntryPoints"/> with the default entry points.
        /// </summary>
        public static EntryPoints Default
        {
            get
            {
                var entryPoints = new EntryPoints();
                entryPoints.SetDefault();

                return entryPoints;
            }
        }

        /// <summary>
        /// Sets the entrypoints to default.
        /// </summary>
        public void SetDefault()
        {
            // Only the vertex and pixel entry points get a default; every other stage stays null.
            this.VertexShader = "VS";
            this.PixelShader = "PS";
        }

        /// <summary>
        /// Gets the entry point of a stage.
        /// </summary>
        /// <param name="shaderStage">The shader stage.</param>
        /// <returns>Entry point of the shader.</returns>
        /// <exception cref="Exception">Shader stage not supported.</exception>
        public string GetEntryPoint(ShaderStages shaderStage)
        {
            // Ray tracing, mesh and amplification stages give an empty name rather than throwing,
            // so callers that skip empty names leave them out.
            switch (shaderStage)
            {
                case ShaderStages.Vertex:
                    return this.VertexShader;
                case ShaderStages.Hull:
                    return this.HullShader;
                case ShaderStages.Domain:
                    return this.DomainShader;
                case ShaderStages.Geometry:
                    return this.GeometryShader;
                case ShaderStages.Pixel:
                    return this.PixelShader;
                case ShaderStages.Compute:
                    return this.ComputeShader;
                case ShaderStages.RayGeneration:
                case ShaderStages.Miss:
                case ShaderStages.ClosestHit:
                case ShaderStages.AnyHit:
                case ShaderStages.Intersection:
                case ShaderStages.Mesh:
                case ShaderStages.Amplification:
                    return string.Empty;
                default:
                    // Any value outside the listed stages throws.
                    throw new Exception("Shader stage not supported");
            }
        }

        /// <summary>
        /// Reads an <see cref="EntryPoints"/> from a mercury file.
        /// </summary>
        /// <param name="reader">The file reader.</param>
        /// <returns>EntryPoints.</returns>
        public static EntryPoints Read(BinaryReader reader) =>
            new EntryPoints()
            {
                VertexShader = reader.ReadString(),
                PixelShader = reader.ReadString(),
                ComputeShader = reader.ReadString(),
                GeometryShader = reader.ReadString(),
                HullShader = reader.ReadString(),
                DomainShader = reader.ReadString()
            };

        /// <summary>
        /// Writes the data into the mercury file.
        /// </summary>
        /// <param name="writer">The file writer.</param>
        public void Write(BinaryWriter writer)
        {
            // A null entry point is written as an empty string, so it comes back as empty after a
            // round trip.
            writer.Write(this.VertexShader ?? string.Empty);
            writer.Write(this.PixelShader ?? string.Empty);
            writer.Write(this.ComputeShader ?? string.Empty);
            writer.Write(this.GeometryShader ?? string.Empty);
            writer.Write(this.HullShader ?? string.Empty);
            writer.Write(this.DomainShader ?? string.Empty);
        }
    }
}
