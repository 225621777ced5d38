/*
 * Binds a luminance histogram compute effect: two floats in constant buffer 0, a source texture in
 * texture slot 0, and an unsigned-integer histogram buffer in UA slot 0.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("d743adde-eb54-4f0b-8bc3-e431a34f762d")]
    public class Histogram : ComputeTaskDecorator
    {
        public Histogram(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public Histogram(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // Single: ParamsBuffer.MinLogLuminance
        public float ParamsBuffer_MinLogLuminance
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Single: ParamsBuffer.OneOverLogLuminanceRange
        public float ParamsBuffer_OneOverLogLuminanceRange
        {
            // This field takes the reciprocal of the log-luminance range, whereas LuminanceAvg
            // takes the range itself. For a range of 16, this field holds 0.0625 and
            // LuminanceAvg's field holds 16.
            get { return this.material.CBuffers[0].GetBufferData<float>(4); }
            set { this.material.CBuffers[0].SetBufferData(value, 4); }
        }

        // Texture2D<Vector4>: Input
        public Texture Input
        {
            get { return this.material.TextureSlots[0].Texture; }
            set { this.material.SetTexture(value, 0); }
        }

        // Out UInt32[]: LuminanceHistogram
        public Buffer LuminanceHistogram
        {
            // Shares its name and element type with LuminanceAvg.LuminanceHistogram, which also
            // sits at UA slot 0.
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }
    }
}
