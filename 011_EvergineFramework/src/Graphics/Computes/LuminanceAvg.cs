/*
 * Binds a compute effect that averages luminance: five 4-byte parameters in constant buffer 0, the
 * histogram in UA slot 0, and the result buffer in UA slot 1. The histogram is bound read-write
 * here, not through a texture slot. The layout differs from Histogram's buffer, where
 * MinLogLuminance sits at offset 0 rather than 4, so the two classes cannot share offsets.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Effects;

namespace Evergine.Framework.Graphics.Computes
{
    [MaterialDecorator("d7cba48c-3058-4386-9a0a-27bf8925bfaf")]
    public class LuminanceAvg : ComputeTaskDecorator
    {
        public LuminanceAvg(Effect effect)
            : base(new ComputeTask(effect))
        {
        }

        public LuminanceAvg(ComputeTask computeTask)
            : base(computeTask)
        {
        }

        // UInt32: ParamsBuffer.PixelCount
        public uint ParamsBuffer_PixelCount
        {
            // PixelCount is read and written as an unsigned integer. The four floats after it sit
            // at offsets 4, 8, 12 and 16, so buffer 0 spans at least 20 bytes.
            get { return this.material.CBuffers[0].GetBufferData<uint>(0); }
            set { this.material.CBuffers[0].SetBufferData(value, 0); }
        }

        // Single: ParamsBuffer.MinLogLuminance
        public float ParamsBuffer_MinLogLuminance
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(4); }
            set { this.material.CBuffers[0].SetBufferData(value, 4); }
        }

        // Single: ParamsBuffer.LogLuminanceRange
        public float ParamsBuffer_LogLuminanceRange
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(8); }
            set { this.material.CBuffers[0].SetBufferData(value, 8); }
        }

        // Single: ParamsBuffer.TimeDelta
        public float ParamsBuffer_TimeDelta
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(12); }
            set { this.material.CBuffers[0].SetBufferData(value, 12); }
        }

        // Single: ParamsBuffer.Tau
        public float ParamsBuffer_Tau
        {
            get { return this.material.CBuffers[0].GetBufferData<float>(16); }
            set { this.material.CBuffers[0].SetBufferData(value, 16); }
        }

        // Out UInt32[]: LuminanceHistogram
        public Buffer LuminanceHistogram
        {
            get { return this.material.UABuffers[0].UABuffer; }
            set { this.material.SetUABuffer(value, 0); }
        }

        // Out Single[]: LuminanceAvgResult
        public Buffer LuminanceAvgResult
        {
            // The two read-write buffers use consecutive UA indices 0 and 1, and each setter
            // passes its own index, so swapping the indices would swap the histogram and the
            // result.
            get { return this.material.UABuffers[1].UABuffer; }
            set { this.material.SetUABuffer(value, 1); }
        }
    }
}
