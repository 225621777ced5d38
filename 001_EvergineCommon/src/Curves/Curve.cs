using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evergine.Mathematics;

namespace Evergine.Common.Curves
{
    /// <summary>
    /// AddKey keeps Keyframes sorted by Lerp. Values between keys are interpolated, and outside the
    /// key range the first or last key's value is returned.
    /// </summary>
    public abstract class Curve<T, K>
        where K : CurveKeyframe<T>
    {
        private T[] cachedValues;
        private bool cacheDirty;
        private bool isCached;
        private int cacheSize;

        private float minLerp;
        private float maxLerp;
        private float rangeLerp;

        /// <summary>
        /// Gets or sets the keyframes.
        /// </summary>
        public List<K> Keyframes
        {
            get;
            set;
        }

        /// <summary>
        /// Gets if current Curve has values
        /// </summary>
        public bool HasValues
        {
            get
            {
                return this.Keyframes.Count > 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the curve is cached or not.
        /// </summary>
        /// <value><c>true</c> if is cached; otherwise, <c>false</c>.</value>
        public bool IsCached
        {
            get
            {
                return this.isCached;
            }

            // Any change to the caching settings marks the cache dirty, so the next GetValue
            // rebuilds it.
            set
            {
                this.isCached = value;
                this.cacheDirty = true;
            }
        }

        /// <summary>
        /// Gets or sets the size of the cache.
        /// </summary>
        /// <value>The size of the cache.</value>
        public int CacheSize
        {
            get
            {
                return this.cacheSize;
            }

            set
            {
                this.cacheSize = value;
                if (value < 0)
                {
                    this.cacheSize = 0;
                }

                this.cacheDirty = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Curve{T, K}"/> class.
        /// </summary>
        public Curve()
        {
            this.isCached = true;
            this.cacheSize = 256;

            this.Keyframes = new List<K>();
        }

        /// <summary>
        /// Add new key frame with a given lerp and value.
        /// </summary>
        /// <param name="lerp">Lerp value.</param>
        /// <param name="value">Key value.</param>
        public void AddKey(float lerp, T value)
        {
            // Insert after every key whose Lerp is less than or equal to lerp, so the list stays
            // sorted and a duplicate goes after its equals. With keys at 0, 0.5 and 1, adding 0.5
            // gives index 2.
            int index = 0;
            foreach (var keyframe in this.Keyframes)
            {
                if (keyframe.Lerp > lerp)
                {
                    break;
                }

                ++index;
            }

            this.Keyframes.Insert(index, this.CreateKey(lerp, value));
            this.cacheDirty = true;
        }

        /// <summary>
        /// Remove a key with a given lerp.
        /// </summary>
        /// <param name="key">The key frame to remove.</param>
        public void RemoveKey(K key)
        {
            this.Keyframes.Remove(key);
            this.cacheDirty = true;
        }

        /// <summary>
        /// Obtain the curve value in a given lerp.
        /// </summary>
        /// <param name="lerp">Curve value.</param>
        /// <returns>Value in the given lerp.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T GetValue(float lerp)
        {
            if (this.isCached)
            {
                // The cache is rebuilt on the first read after AddKey, RemoveKey or a settings
                // change. Edits made directly to Keyframes do not mark it dirty. At least one
                // keyframe is required.
                if (this.cacheDirty || this.cachedValues == null)
                {
                    this.RefreshCache();
                    this.cacheDirty = false;
                }

                // This maps lerp onto 0..1 across the key range. With one key, or all keys at the
                // same Lerp, the range is 0 and the first entry is used. Example: keys at 2 and 4,
                // lerp 3, gives 0.5, which reads index (int)(0.5 * 255) = 127 with 256 entries.
                float cachedLerp = this.rangeLerp > 0 ? (lerp - this.minLerp) / (this.maxLerp - this.minLerp) : 0.0f;
                cachedLerp = MathHelper.Clamp(cachedLerp, 0f, 1f);

                return this.cachedValues[(int)(cachedLerp * (this.cacheSize - 1))];
            }

            return this.GetCurveValue(lerp);
        }

        /// <summary>
        /// Gets the curve value.
        /// </summary>
        /// <param name="lerp">The lerp.</param>
        /// <returns>The value.</returns>
        private T GetCurveValue(float lerp)
        {
            // Walk the sorted keys. Before the first key, return its value. On an exact match, or
            // at the last key, return that key's value. Otherwise stop at the first key past lerp.
            int index = 0;
            int count = this.Keyframes.Count;

            foreach (var t in this.Keyframes)
            {
                if (t.Lerp > lerp)
                {
                    if (index == 0)
                    {
                        return t.Value;
                    }
                    else
                    {
                        break;
                    }
                }
                else if (t.Lerp == lerp || index == count - 1)
                {
                    return t.Value;
                }

                index++;
            }

            // Here key1.Lerp < lerp < key2.Lerp, so span is positive. Example: keys at 0 and 2
            // with lerp 0.5 give amount 0.25.
            K key1 = this.Keyframes[index - 1];
            K key2 = this.Keyframes[index];
            float span = key2.Lerp - key1.Lerp;
            float amount = (lerp - key1.Lerp) / span;

            return this.Lerp(key1.Value, key2.Value, amount);
        }

        /// <summary>
        /// Interpolates between the two given values.
        /// </summary>
        /// <param name="value1">Source value.</param>
        /// <param name="value2">Destination value.</param>
        /// <param name="amount">Lerp amount.</param>
        /// <returns>The result of linear interpolation of the specified parameters.</returns>
        protected abstract T Lerp(T value1, T value2, float amount);

        /// <summary>
        /// Creates the key.
        /// </summary>
        /// <param name="lerp">The lerp.</param>
        /// <param name="value">The value.</param>
        /// <returns>The key frame.</returns>
        protected abstract K CreateKey(float lerp, T value);

        /// <summary>
        /// Refreshes the cache.
        /// </summary>
        private void RefreshCache()
        {
            // Samples are spaced evenly from the first key's Lerp to the last; with 256 entries
            // the step is range / 255.
            this.cachedValues = new T[this.cacheSize];

            this.minLerp = this.Keyframes[0].Lerp;
            this.maxLerp = this.Keyframes[this.Keyframes.Count - 1].Lerp;
            this.rangeLerp = this.maxLerp - this.minLerp;

            for (var i = 0; i < this.cacheSize; i++)
            {
                float lerp = MathHelper.Lerp(this.minLerp, this.maxLerp, i / (float)(this.cacheSize - 1));
                this.cachedValues[i] = this.GetCurveValue(lerp);
            }
        }
    }
}
