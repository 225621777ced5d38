using Evergine.Mathematics;
using System;

namespace Evergine.Framework.Animation
{
    /// <summary>
    /// Combines two samples into one pose set. Poses that share a key are merged; all others pass
    /// through.
    /// </summary>
    public class BinaryAnimationSample : AnimationSample
    {
        /// <summary>
        /// Evaluators
        /// </summary>
        private static readonly AnimationCurveEvaluator<Vector3> vector3Evaluator;
        private static readonly AnimationCurveEvaluator<Quaternion> quaternionEvaluator;

        /// <summary>
        /// Indices
        /// </summary>
        private AnimationSample sampleA;
        private AnimationSample sampleB;
        private BinaryAnimationIndicesSample[] indices;

        /// <summary>
        /// Gets the sample a.
        /// </summary>
        /// <value>
        /// The sample a.
        /// </value>
        public AnimationSample SampleA
        {
            get
            {
                return this.sampleA;
            }
        }

        /// <summary>
        /// Gets the sample b.
        /// </summary>
        /// <value>
        /// The sample b.
        /// </value>
        public AnimationSample SampleB
        {
            get
            {
                return this.sampleB;
            }
        }

        /// <summary>
        /// Gets the indices.
        /// </summary>
        /// <value>
        /// The indices.
        /// </value>
        public BinaryAnimationIndicesSample[] Indices
        {
            get
            {
                return this.indices;
            }
        }

        /// <summary>
        /// Initializes the <see cref="BinaryAnimationSample"/> class.
        /// </summary>
        static BinaryAnimationSample()
        {
            vector3Evaluator = AnimationCurveEvaluatorFactory.GetEvaluator<Vector3>();
            quaternionEvaluator = AnimationCurveEvaluatorFactory.GetEvaluator<Quaternion>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryAnimationSample"/> class.
        /// </summary>
        public BinaryAnimationSample()
            : base()
        {
        }

        /// <summary>
        /// Poses are the union of A and B: first A's poses in order, then B's poses that have no
        /// match in A.
        /// </summary>
        public void InitBlendSample(AnimationSample sampleA, AnimationSample sampleB)
        {
            this.sampleA = sampleA;
            this.sampleB = sampleB;

            // Resize
            Array.Resize(ref this.Poses, this.sampleA.Poses.Length + this.sampleB.Poses.Length);
            // Enough space is allocated for the worst case with no shared keys; the arrays are
            // trimmed to j at the end.
            Array.Resize(ref this.indices, this.Poses.Length);

            // Set the poseA
            for (int i = 0; i < this.sampleA.Poses.Length; i++)
            {
                this.Poses[i].Key = this.sampleA.Poses[i].Key;
                this.Poses[i].Evaluator = this.sampleA.Poses[i].Evaluator;
                this.Poses[i].RefValue = this.sampleA.Poses[i].RefValue;

                this.indices[i].IndexA = i;
                this.indices[i].IndexB = -1;
            }

            // Set the poseB
            int j = this.sampleA.Poses.Length;
            for (int i = 0; i < this.sampleB.Poses.Length; i++)
            {
                // Search the sample in the sampleA
                int indexInA = -1;
                for (int k = 0; k < this.sampleA.Poses.Length; k++)
                {
                    // This is a linear search for each B pose, so setup costs |A|×|B|. It runs
                    // only when the sample pair changes.
                    if (this.sampleA.Poses[k].Equal(ref this.sampleB.Poses[i]))
                    {
                        indexInA = k;
                        break;
                    }
                }

                // Add the pose to the existing pose in the sampleA or add a new pose
                if (indexInA >= 0)
                {
                    this.indices[indexInA].IndexB = i;
                }
                else
                {
                    this.indices[j].IndexB = i;
                    this.indices[j].IndexA = -1;
                    this.Poses[j].Key = this.sampleB.Poses[i].Key;
                    this.Poses[j].Evaluator = this.sampleB.Poses[i].Evaluator;
                    this.Poses[j].RefValue = this.sampleB.Poses[i].RefValue;

                    j++;
                }
            }

            // Resize using the buffer length
            Array.Resize(ref this.Poses, j);
            Array.Resize(ref this.indices, j);
        }

        /// <summary>
        /// Lerps the sample.
        /// </summary>
        /// <param name="sampleA">The sample A.</param>
        /// <param name="sampleB">The sample B.</param>
        /// <param name="amount">The amount.</param>
        public void Lerp(AnimationSample sampleA, AnimationSample sampleB, float amount)
        {
            // The mapping is rebuilt only when the sample instances change. Changing the pose list
            // of the same instance is not detected.
            if (sampleA != this.sampleA || sampleB != this.sampleB)
            {
                this.InitBlendSample(sampleA, sampleB);
            }

            for (int i = 0; i < this.indices.Length; i++)
            {
                var index = this.indices[i];
                if (index.IndexA >= 0 || index.IndexB >= 0)
                {
                    // A pose missing on one side blends against that side's reference value, so a
                    // one-sided pose still has both ends.
                    object va = index.IndexA >= 0 ? this.sampleA.Poses[index.IndexA].Value : this.sampleB.Poses[index.IndexB].RefValue.Value;
                    object vb = index.IndexB >= 0 ? this.sampleB.Poses[index.IndexB].Value : this.sampleA.Poses[index.IndexA].RefValue.Value;

                    this.Poses[i].Evaluator.Lerp(ref va, ref vb, amount, ref this.Poses[i].Value);
                }
            }

            // Events from both sources are kept without any weighting; duplicates can appear
            // twice.
            this.Events.Clear();
            this.Events.AddRange(this.sampleA.Events);
            this.Events.AddRange(this.sampleB.Events);

            // Root motion + blend
            vector3Evaluator.Lerp(ref sampleA.PositionOffset, ref sampleB.PositionOffset, amount, ref this.PositionOffset);
            quaternionEvaluator.Lerp(ref sampleA.RotationOffset, ref sampleB.RotationOffset, amount, ref this.RotationOffset);
        }

        /// <summary>
        /// Linearly Add the values of the given samples and saves the result in the sample
        /// </summary>
        /// <param name="sampleA">The sample A.</param>
        /// <param name="sampleB">The sample B.</param>
        /// <param name="blendFactor">Blend Factor between sample A and B</param>
        public void Add(AnimationSample sampleA, AnimationSample sampleB, float blendFactor)
        {
            if (sampleA != this.sampleA || sampleB != this.sampleB)
            {
                this.InitBlendSample(sampleA, sampleB);
            }

            for (int i = 0; i < this.indices.Length; i++)
            {
                BinaryAnimationIndicesSample index = this.indices[i];

                // Check if the pose is used in A or B
                if (index.IndexA >= 0 || index.IndexB >= 0)
                {
                    object va = index.IndexA >= 0 ? this.sampleA.Poses[index.IndexA].Value : this.sampleB.Poses[index.IndexB].RefValue.Value;

                    if (index.IndexB >= 0)
                    {
                        object vb = this.sampleB.Poses[index.IndexB].Value;
                        // An amount of exactly 1 uses the unscaled overload; any other value
                        // scales B.
                        if (blendFactor == 1)
                        {
                            this.Poses[i].Evaluator.Add(ref va, ref vb, ref this.Poses[i].Value);
                        }
                        else
                        {
                            this.Poses[i].Evaluator.Add(ref va, ref vb, blendFactor, ref this.Poses[i].Value);
                        }
                    }
                    else
                    {
                        // A pose that only A has passes A's value through, because the value is
                        // shared and not copied. A pose that only B has passes B's reference
                        // value, not B's sampled value.
                        this.Poses[i].Value = va;
                    }
                }
            }

            this.Events.Clear();
            this.Events.AddRange(this.sampleA.Events);
            this.Events.AddRange(this.sampleB.Events);

            // Root motion + blend
            if (blendFactor == 1)
            {
                vector3Evaluator.Add(ref sampleA.PositionOffset, ref sampleB.PositionOffset, ref this.PositionOffset);
                quaternionEvaluator.Add(ref sampleA.RotationOffset, ref sampleB.RotationOffset, ref this.RotationOffset);
            }
            else
            {
                vector3Evaluator.Add(ref sampleA.PositionOffset, ref sampleB.PositionOffset, blendFactor, ref this.PositionOffset);
                quaternionEvaluator.Add(ref sampleA.RotationOffset, ref sampleB.RotationOffset, blendFactor, ref this.RotationOffset);
            }
        }

        public struct BinaryAnimationIndicesSample
        {
            /// <summary>
            /// Index in the animation sample A
            /// </summary>
            public int IndexA;

            /// <summary>
            /// Index in the animation sample B
            /// </summary>
            public int IndexB;

            /// <summary>
            /// Resets this instance.
            /// </summary>
            public void Reset()
            {
                // -1 marks that the pose is absent from that sample.
                this.IndexA = -1;
                this.IndexB = -1;
            }
        }
    }
}
