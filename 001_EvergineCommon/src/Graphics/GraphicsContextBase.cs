using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The device of one graphics backend: creates resources through <see cref="Factory"/>, maps
    /// and updates memory, compiles shaders and creates swap chains. A backend derives from it.
    /// </summary>
    public abstract class GraphicsContext : IDisposable
    {
        /// <summary>
        /// Per shader stage (indexed by <see cref="ShaderStagesHelpers.IndexOf"/>), the dynamic
        /// offsets of the constant buffers bound in each slot.
        /// </summary>
        public uint[][] CBufferSlotOffsetsByStageIndex;

        protected GraphicsContext()
        {
            this.CBufferSlotOffsetsByStageIndex = new uint[ShaderStagesHelpers.ShaderStagesCount][];
            for (int i = 0; i < this.CBufferSlotOffsetsByStageIndex.Length; i++)
            {
                this.CBufferSlotOffsetsByStageIndex[i] = Array.Empty<uint>();
            }
        }

        public ResourceFactory Factory { get; protected set; }

        public GraphicsContextCapabilities Capabilities { get; protected set; }

        public ValidationLayer ValidationLayer { get; protected set; }

        public abstract GraphicsBackend BackendType { get; }

        /// <summary>
        /// Gets the sampler bound where a resource set leaves a sampler slot empty.
        /// </summary>
        public SamplerState DefaultSampler { get; protected set; }

        public bool EnableShaderDebugInfo { get; set; }

        /// <summary>
        /// Gets or sets whether depth goes from 1 (near) to 0 (far).
        /// </summary>
        public bool ReverseZBuffer { get; set; }

        /// <summary>
        /// Gets the ticks per second of GPU timestamps.
        /// </summary>
        public abstract ulong TimestampFrequency { get; }

        /// <summary>
        /// Creates the native device. A validation layer, when given, receives backend messages.
        /// </summary>
        public abstract void CreateDevice(ValidationLayer validationLayer = null);

        public abstract SwapChain CreateSwapChain(SwapChainDescription description);

        public abstract MappedResource MapMemory(GraphicsResource resource, MapMode mode = MapMode.Read, uint subResource = 0);

        public abstract void UnmapMemory(GraphicsResource resource, uint subResource = 0);

        /// <summary>
        /// Maps the resource and hands the mapping to the callback. This runs synchronously; the
        /// callback unmaps when done.
        /// </summary>
        public virtual void MapMemoryWithCallback(GraphicsResource resource, MapMode mode, uint subResource, Action<MappedResource> callback)
        {
            callback(this.MapMemory(resource, mode, subResource));
        }

        public abstract void UpdateBufferData(Buffer buffer, IntPtr source, uint sourceSizeInBytes, uint destinationOffsetInBytes = 0);

        public unsafe void UpdateBufferData<T>(Buffer buffer, ref T data, uint destinationOffsetInBytes = 0)
            where T : unmanaged
        {
            fixed (T* p = &data)
            {
                this.UpdateBufferData(buffer, (IntPtr)p, (uint)sizeof(T), destinationOffsetInBytes);
            }
        }

        /// <summary>
        /// Copies the first <paramref name="count"/> elements of the array (all when zero).
        /// </summary>
        public unsafe void UpdateBufferData<T>(Buffer buffer, T[] data, uint count = 0, uint destinationOffsetInBytes = 0)
            where T : unmanaged
        {
            uint elements = count == 0 ? (uint)data.Length : count;
            fixed (T* p = data)
            {
                this.UpdateBufferData(buffer, (IntPtr)p, elements * (uint)sizeof(T), destinationOffsetInBytes);
            }
        }

        public abstract void UpdateTextureData(Texture texture, IntPtr source, uint sourceSizeInBytes, uint subResource);

        public unsafe void UpdateTextureData<T>(Texture texture, T[] data, uint subResource = 0)
            where T : unmanaged
        {
            fixed (T* p = data)
            {
                this.UpdateTextureData(texture, (IntPtr)p, (uint)(data.Length * sizeof(T)), subResource);
            }
        }

        public abstract CompilationResult ShaderCompile(string shaderSource, string entryPoint, ShaderStages stage, CompilerParameters parameters);

        public CompilationResult ShaderCompile(string shaderSource, string entryPoint, ShaderStages stage)
        {
            return this.ShaderCompile(shaderSource, entryPoint, stage, CompilerParameters.Default);
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// What the current device supports.
    /// </summary>
    public abstract class GraphicsContextCapabilities
    {
        public abstract bool IsComputeShaderSupported { get; }

        public abstract bool IsShadowMapSupported { get; }

        public abstract bool IsSynchronousMemoryMappingSupported { get; }

        public abstract bool FlipProjectionRequired { get; }

        public abstract ClipDepth ClipDepth { get; }

        public abstract MatrixMajorness MatrixMajorness { get; }

        public abstract MultiviewStrategy MultiviewStrategy { get; }

        public abstract bool IsTextureFormatSupported(PixelFormat format);
    }

    /// <summary>
    /// Collects diagnostics from the backend and from engine checks; they go to the trace output.
    /// </summary>
    public class ValidationLayer
    {
        public enum Severity
        {
            Information,
            Warning,
            Error,
        }

        public virtual void Notify(string owner, string message, Severity severity = Severity.Error)
        {
            var text = $"[{owner}] {message}";
            switch (severity)
            {
                case Severity.Error:
                    Trace.TraceError(text);
                    break;
                case Severity.Warning:
                    Trace.TraceWarning(text);
                    break;
                default:
                    Trace.TraceInformation(text);
                    break;
            }
        }
    }
}
