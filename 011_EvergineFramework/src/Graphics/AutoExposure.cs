/*
 * Measures the average brightness of a rendered frame on the GPU and turns it into the camera's
 * exposure. Each ProcessFrame call first copies the luminance settings from the camera and clears
 * a 256-bin histogram buffer. It then records a histogram compute pass over the frame, a
 * single-group pass that reduces the histogram to one float, and a copy of that float into a
 * CPU-readable staging buffer. On every call after the first, the staging buffer is read, either
 * by mapping it at once or through a callback. ProcessAverageLuminance then converts the value
 * into an exposure and writes it to the camera.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Framework.Graphics.Computes;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Helpers;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using System;
using System.Runtime.CompilerServices;

namespace Evergine.Framework.Graphics
{
    public class AutoExposure
    {
        private GraphicsContext graphicsContext;

        protected Histogram GenerateHistogram;
        /// <summary>
        /// Holds 256 uint bins that the histogram pass fills and the averaging pass reads.
        /// </summary>
        protected Buffer LuminanceHistogramBuffer;
        /// <summary>
        /// All-zero source of 256 values uploaded over the histogram buffer each frame, so bin
        /// counts do not carry over from the previous frame.
        /// </summary>
        protected uint[] HistogramZeroValues;

        protected LuminanceAvg LuminanceAverage;
        /// <summary>
        /// One float written by the averaging pass; the CPU reads it only through the staging copy.
        /// </summary>
        protected Buffer LuminanceAvgBuffer;
        protected Buffer StagingLuminanceAvgBuffer;

        /// <summary>
        /// These four start from constructor defaults, but ProcessFrame overwrites all of them on
        /// every call, so the defaults only matter until the first frame.
        /// </summary>
        public float MinLogLuminance;
        public float LogLuminanceRange;
        public float TAU;
        public float TimeDelta;

        public AutoExposure()
        {
            this.firstFrame = true;
            AssetsService assetsService = Application.Current.Container.Resolve<AssetsService>();
            this.graphicsContext = Application.Current.Container.Resolve<GraphicsContext>();

            var generateHistogramEffect = assetsService.Load<Effect>(DefaultResourcesIDs.HistogramID);
            this.GenerateHistogram = new Histogram(generateHistogramEffect);
            
            // 256 bins of 4 bytes make a 1024-byte raw buffer that the compute passes can bind
            // both as a shader resource and as a writable unordered-access target.
            var bufferDescription = new BufferDescription((uint)(sizeof(uint) * 256), BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.RawBuffer, ResourceUsage.Default, ResourceCpuAccess.Read, sizeof(uint));
            this.LuminanceHistogramBuffer = this.graphicsContext.Factory.CreateBuffer(ref bufferDescription, "HistogramBuffer");

            this.HistogramZeroValues = new uint[256];

            var luminanceAvgEffect = assetsService.Load<Effect>(DefaultResourcesIDs.LuminanceAvgID);
            this.LuminanceAverage = new LuminanceAvg(luminanceAvgEffect);

            var luminanceBufferDescription = new BufferDescription(sizeof(float), BufferFlags.ShaderResource | BufferFlags.UnorderedAccess | BufferFlags.RawBuffer, ResourceUsage.Default, ResourceCpuAccess.Read, sizeof(float));
            this.LuminanceAvgBuffer = this.graphicsContext.Factory.CreateBuffer(ref luminanceBufferDescription, "LuminanceAvgBuffer");

            // The staging description starts from the average buffer's description so it keeps the
            // same 4-byte size. It then drops the binding flags and stride and becomes a CPU
            // read/write staging resource that CopyBufferDataTo can fill and MapMemory can read.
            var stagingLuminanceBufferDescription = this.LuminanceAvgBuffer.Description;
            stagingLuminanceBufferDescription.Flags = BufferFlags.None;
            stagingLuminanceBufferDescription.CpuAccess = ResourceCpuAccess.Read | ResourceCpuAccess.Write;
            stagingLuminanceBufferDescription.Usage = ResourceUsage.Staging;
            stagingLuminanceBufferDescription.StructureByteStride = 0;
            this.StagingLuminanceAvgBuffer = this.graphicsContext.Factory.CreateBuffer(ref stagingLuminanceBufferDescription, "StagingLuminanceAvgBuffer");

            // With these defaults the histogram covers log luminance from -10 up to 2 (minimum
            // plus range).
            this.MinLogLuminance = -10.0f;
            this.LogLuminanceRange = 12.0f;
            this.TAU = 1.1f;
            this.TimeDelta = 1.0f / 60.0f;
        }

        /// <summary>
        /// True until the first ProcessFrame call; no copy has been recorded into the staging
        /// buffer before then, so there is nothing to read back yet.
        /// </summary>
        private bool firstFrame;
        public void ProcessFrame(CommandBuffer commandBuffer, Texture frame, Camera camera, float timeDelta)
        {
            this.MinLogLuminance = camera.MinLogLuminance;
            this.LogLuminanceRange = camera.LogLuminanceRange;
            this.TAU = camera.TAU;
            this.TimeDelta = timeDelta;

            // 1) Generate Histogram
            this.GenerateHistogram.Input = frame;
            this.GenerateHistogram.LuminanceHistogram = this.LuminanceHistogramBuffer;

            this.GenerateHistogram.ParamsBuffer_MinLogLuminance = this.MinLogLuminance;
            // The shader receives the reciprocal of the range, for example 1 / 12 ≈ 0.0833 with
            // the default range.
            this.GenerateHistogram.ParamsBuffer_OneOverLogLuminanceRange = 1.0f / this.LogLuminanceRange;

            // Dispatch group counts come from the frame's width and height divided by 16 through
            // MathHelper.DivideByMultiple.
            uint groupWidth = MathHelper.DivideByMultiple(frame.Description.Width, 16);
            uint groupHeight = MathHelper.DivideByMultiple(frame.Description.Height, 16);

            commandBuffer.BeginDebugMarker("AutoExposure");

            // The clear is recorded before the histogram dispatch; without it, bins would keep
            // counts from earlier frames and the average would drift.
            commandBuffer.UpdateBufferData(this.LuminanceHistogramBuffer, this.HistogramZeroValues);

            this.GenerateHistogram.Run(commandBuffer, groupWidth, groupHeight, 1);

            // 2) Calculate final average exposure
            this.LuminanceAverage.ParamsBuffer_LogLuminanceRange = this.LogLuminanceRange;
            this.LuminanceAverage.ParamsBuffer_MinLogLuminance = this.MinLogLuminance;
            // Total pixel count for the averaging pass, e.g. 1920 × 1080 = 2,073,600.
            this.LuminanceAverage.ParamsBuffer_PixelCount = frame.Description.Width * frame.Description.Height;
            this.LuminanceAverage.ParamsBuffer_Tau = this.TAU;
            this.LuminanceAverage.ParamsBuffer_TimeDelta = this.TimeDelta;
            this.LuminanceAverage.LuminanceHistogram = this.LuminanceHistogramBuffer;
            this.LuminanceAverage.LuminanceAvgResult = this.LuminanceAvgBuffer;

            // A single thread group reduces the 256 bins into the one-float result buffer.
            this.LuminanceAverage.Run(commandBuffer, 1, 1, 1);
            
            commandBuffer.EndDebugMarker();

            // 3) Copy final result
            commandBuffer.CopyBufferDataTo(this.LuminanceAvgBuffer, this.StagingLuminanceAvgBuffer, sizeof(float));

            // 4) We cannot wait yet to get the copied data. So in the next frame we do it
            if (!this.firstFrame)
            {
                // With synchronous mapping the staging buffer is read before this method returns;
                // otherwise the read happens in a callback, so the camera's exposure can change
                // after this call has finished.
                if (this.graphicsContext.Capabilities.IsSynchronousMemoryMappingSupported)
                {
                    MappedResource mappedResource = this.graphicsContext.MapMemory(this.StagingLuminanceAvgBuffer, MapMode.Read);
                    this.ProcessAverageLuminance(camera, mappedResource);
                }
                else
                {
                    this.graphicsContext.MapMemoryWithCallback(this.StagingLuminanceAvgBuffer, MapMode.Read, 0, (mappedResource) =>
                    {
                        this.ProcessAverageLuminance(camera, mappedResource);
                    });
                }
            }
            else
            {
                // The first frame only records the copy; reading starts on the next call.
                this.firstFrame = false;
            }
        }

        private unsafe void ProcessAverageLuminance(Camera camera, MappedResource mappedResource)
        {
            // The float is copied into a local before UnmapMemory, because the mapped pointer is
            // not touched after unmapping.
            float avgLuminance = Unsafe.AsRef<float>((void*)mappedResource.Data);
            this.graphicsContext.UnmapMemory(this.StagingLuminanceAvgBuffer);

            // The luminance becomes an EV100 value and the camera's compensation is subtracted
            // from it, so a larger compensation lowers the EV100 passed to
            // ExposureHelpers.Exposure before the result is stored on the camera.
            float exposure = ExposureHelpers.Exposure(ExposureHelpers.EV100FromLuminance(avgLuminance) - camera.Compensation);
            camera.Exposure = exposure;
        }

        /// <summary>
        /// Releases the three GPU buffers and both compute passes; the null-conditional calls skip
        /// any that were never created.
        /// </summary>
        public void Dispose()
        {
            this.LuminanceHistogramBuffer?.Dispose();
            this.LuminanceAvgBuffer?.Dispose();
            this.StagingLuminanceAvgBuffer?.Dispose();

            this.GenerateHistogram?.Dispose();
            this.LuminanceAverage?.Dispose();
        }
    }
}
