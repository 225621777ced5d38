using System.Threading.Tasks;
using Evergine.Common.Graphics;
using AlphaMode = Evergine.Framework.Assets.GltfModel.AlphaMode;

namespace Evergine.Framework.Runtimes
{
    /// <summary>
    /// Model material extracted from model data.
    /// </summary>
    public abstract class MaterialData
    {
        /// <summary>
        /// Gets the name of the material.
        /// </summary>
        /// <value>
        /// The name of the material.
        /// </value>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the base color of the material.
        /// </summary>
        /// <value>
        /// The base color of the material.
        /// </value>
        public abstract Color BaseColor { get; }

        /// <summary>
        /// Gets the alpha mode of the material.
        /// </summary>
        /// <value>
        /// The alpha mode of the material.
        /// </value>
        public abstract AlphaMode AlphaMode { get; }

        /// <summary>
        /// Gets the alpha cutoff value of the material.
        /// Used for alpha masking to specify the vertex color.
        /// </summary>
        /// <value>
        /// The alpha cutoff value.
        /// </value>
        public abstract float AlphaCutoff { get; }

        /// <summary>
        /// Gets a value indicating whether the model has vertex color.
        /// </summary>
        /// <value>
        /// True if the model has vertex color; otherwise, false.
        /// </value>
        public abstract bool HasVertexColor { get; }

        /// <summary>
        /// Gets a value indicating whether the model has vertex texcoord.
        /// </summary>
        /// <value>
        /// True if the model has vertex texcoord; otherwise, false.
        /// </value>
        public abstract bool HasVertexTexcoord { get; }

        /// <summary>
        /// Gets a value indicating whether the model has vertex normal.
        /// </summary>
        /// <value>
        /// True if the model has vertex normal; otherwise, false.
        /// </value>
        public abstract bool HasVertexNormal { get; }

        /// <summary>
        /// Gets a value indicating whether the model has vertex tangent.
        /// </summary>
        /// <value>
        /// True if the model has vertex tangent; otherwise, false.
        /// </value>
        public abstract bool HasVertexTangent { get; }

        /// <summary>
        /// Gets a value indicating whether the model has double sided.
        /// </summary>
        /// <value>
        /// True if the model has double sided; otherwise, false.
        /// </value>
        public abstract bool HasDoubleSided { get; }

        /// <summary>
        /// Gets the metallic factor value of the material.
        /// </summary>
        /// <value>
        /// The metallic factor value.
        /// </value>
        public abstract float MetallicFactor { get; }

        /// <summary>
        /// Gets the roughness factor value of the material.
        /// </summary>
        /// <value>
        /// The roughness factor value.
        /// </value>
        public abstract float RoughnessFactor { get; }

        /// <summary>
        /// Gets the emissive color of the material.
        /// </summary>
        /// <value>
        /// The emissive color of the material.
        /// </value>
        public abstract LinearColor EmissiveColor { get; }

        /// <summary>
        /// Gets the base color texture and sampler.
        /// </summary>
        /// <returns>The texture and sampler.</returns>
        public abstract Task<(Texture texture, SamplerState sampler)> GetBaseColorTextureAndSampler();

        /// <summary>
        /// Gets the normal texture and sampler.
        /// </summary>
        /// <returns>The texture and sampler.</returns>
        public abstract Task<(Texture texture, SamplerState sampler)> GetNormalTextureAndSampler();

        /// <summary>
        /// Gets the metallic/roughness texture and sampler.
        /// </summary>
        /// <returns>The texture and sampler.</returns>
        public abstract Task<(Texture texture, SamplerState sampler)> GetMetallicRoughnessTextureAndSampler();

        /// <summary>
        /// Gets the emissive texture and sampler.
        /// </summary>
        /// <returns>The texture and sampler.</returns>
        public abstract Task<(Texture texture, SamplerState sampler)> GetEmissiveTextureAndSampler();

        /// <summary>
        /// Gets the occlusion texture and sampler.
        /// </summary>
        /// <returns>The texture and sampler.</returns>
        public abstract Task<(Texture texture, SamplerState sampler)> GetOcclusionTextureAndSampler();
    }
}
