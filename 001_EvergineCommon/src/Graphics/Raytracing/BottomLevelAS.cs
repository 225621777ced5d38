/*
 * Declares two backend-independent raytracing types: an acceleration structure that copies its
 * creation description and leaves its native handle and disposal to a backend, and a shader-set
 * description with value equality so it can be compared and hashed.
 */
using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// A bottom-level raytracing acceleration structure (the geometry of one mesh).
    /// </summary>
    public abstract class BottomLevelAS : IDisposable
    {
        public BottomLevelASDescription Description;

        protected BottomLevelAS(GraphicsContext context, ref BottomLevelASDescription description)
        {
            this.Description = description;
        }

        public abstract IntPtr NativePointer { get; }

        public abstract void Dispose();
    }

    /// <summary>
    /// The shaders of a raytracing pipeline: ray generation, miss and hit-group entry points.
    /// </summary>
    public struct RaytracingShaderStateDescription : IEquatable<RaytracingShaderStateDescription>
    {
        public Shader RayGenerationShader;
        public Shader[] MissShader;
        public Shader[] ClosestHitShader;
        public Shader[] AnyHitShader;
        public Shader[] IntersectionShader;

        /// <summary>
        /// Shader arrays are compared with ==, which for arrays is reference equality, so two
        /// descriptions holding distinct arrays with the same shaders are unequal; they match only
        /// when they share the same array instances.
        /// </summary>
        public bool Equals(RaytracingShaderStateDescription other)
        {
            return this.RayGenerationShader == other.RayGenerationShader
                && this.MissShader == other.MissShader
                && this.ClosestHitShader == other.ClosestHitShader
                && this.AnyHitShader == other.AnyHitShader
                && this.IntersectionShader == other.IntersectionShader;
        }

        public override bool Equals(object obj) => obj is RaytracingShaderStateDescription other && this.Equals(other);

        /// <summary>
        /// Hashes the same five references that Equals compares, so equal descriptions hash alike;
        /// array hashes come from array identity, not contents.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.RayGenerationShader, this.MissShader, this.ClosestHitShader, this.AnyHitShader, this.IntersectionShader);

        public static bool operator ==(RaytracingShaderStateDescription a, RaytracingShaderStateDescription b) => a.Equals(b);

        public static bool operator !=(RaytracingShaderStateDescription a, RaytracingShaderStateDescription b) => !a.Equals(b);
    }
}
