/*
 * Describes a raytracing pipeline as a value: resource layouts, shaders, hit groups and the
 * recursion, payload and attribute limits. Equality and hashing treat the arrays by their
 * contents, so descriptions built from separate but matching arrays are equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Common.Graphics.Raytracing
{
    public struct RaytracingPipelineDescription : IEquatable<RaytracingPipelineDescription>
    {
        public ResourceLayout[] ResourceLayouts;
        public RaytracingShaderStateDescription Shaders;
        public HitGroupDescription[] HitGroups;
        public uint MaxTraceRecursionDepth;
        public uint MaxPayloadSizeInBytes;
        public uint MaxAttributeSizeInBytes;

        public RaytracingPipelineDescription(
            ResourceLayout[] resourceLayouts,
            RaytracingShaderStateDescription shaderDescription,
            HitGroupDescription[] hitGroupDescriptions,
            uint maxRecursionDepth,
            uint maxPayloadSize,
            uint maxAttributeSize)
        {
            this.ResourceLayouts = resourceLayouts;
            this.Shaders = shaderDescription;
            this.HitGroups = hitGroupDescriptions;
            this.MaxTraceRecursionDepth = maxRecursionDepth;
            this.MaxPayloadSizeInBytes = maxPayloadSize;
            this.MaxAttributeSizeInBytes = maxAttributeSize;
        }

        /// <summary>
        /// Stops at the first differing member. Shaders use their own != operator, and both arrays
        /// are compared element by element in order with default equality, so the same items in
        /// another order are unequal.
        /// </summary>
        public bool Equals(RaytracingPipelineDescription other)
        {
            if (this.Shaders != other.Shaders ||
                !this.ResourceLayouts.SequenceEqual(other.ResourceLayouts) ||
                !this.HitGroups.SequenceEqual(other.HitGroups) ||
                this.MaxTraceRecursionDepth != other.MaxTraceRecursionDepth ||
                this.MaxPayloadSizeInBytes != other.MaxPayloadSizeInBytes ||
                this.MaxAttributeSizeInBytes != other.MaxAttributeSizeInBytes)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null or a boxed value of another type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is RaytracingPipelineDescription && this.Equals((RaytracingPipelineDescription)obj);
        }

        /// <summary>
        /// Folds members in the order Equals checks them, multiplying by 397 and xoring the next
        /// value; unchecked lets the products and the uint-to-int casts wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (((((((this.Shaders.GetHashCode() * 397) ^ GetArrayHashCode(this.ResourceLayouts)) * 397) ^ GetArrayHashCode(this.HitGroups)) * 397) ^ (int)this.MaxTraceRecursionDepth) * 397 ^ (int)this.MaxPayloadSizeInBytes) * 397 ^ (int)this.MaxAttributeSizeInBytes;
            }
        }

        /// <summary>
        /// Combines element hashes in order. Elements hashing to a and b give (0*397 ^ a) * 397 ^
        /// b, that is a*397 ^ b. Null and empty arrays both give 0.
        /// </summary>
        private static int GetArrayHashCode<T>(T[] array)
        {
            if (array == null)
            {
                return 0;
            }

            int hash = 0;
            unchecked
            {
                foreach (T item in array)
                {
                    hash = (hash * 397) ^ EqualityComparer<T>.Default.GetHashCode(item);
                }
            }

            return hash;
        }

        /// <summary>
        /// Both operators forward to Equals and share its element-wise array comparison.
        /// </summary>
        public static bool operator ==(RaytracingPipelineDescription value1, RaytracingPipelineDescription value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(RaytracingPipelineDescription value1, RaytracingPipelineDescription value2)
        {
            return !value1.Equals(value2);
        }
    }
}
