using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// Base for device-specific buffers. Argument and state checks live here, and subclasses only
    /// copy data in the InternalFill methods.
    /// </summary>
    public abstract class AudioBuffer : IDisposable, ILoadable, IDependencyObject
    {
        /// <summary>
        /// Number of pending enqueues to sources. Above zero the buffer is Pending and every Fill
        /// throws.
        /// </summary>
        private int pendingCount;
        private bool isDisposed;

        public Guid Id { get; set; }

        /// <summary>
        /// Version of the assembly containing this code, not of the data being read.
        /// </summary>
        public Version ReaderVersion => Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Returns the current audio buffer state
        /// </summary>
        public AudioBufferStates State
        {
            get
            {
                // Disposed is checked first, so a disposed buffer reads Disposed even while still
                // enqueued.
                if (this.isDisposed)
                {
                    return AudioBufferStates.Disposed;
                }
                else if (this.pendingCount > 0)
                {
                    return AudioBufferStates.Pending;
                }
                else
                {
                    return AudioBufferStates.Unused;
                }
            }
        }

        /// <summary>
        /// Returns number of block-aligned bytes currently allocated
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Get the wave format of the buffer.
        /// </summary>
        public WaveFormat Format { get; private set; }

        /// <summary>
        /// Return buffer duration
        /// </summary>
        public TimeSpan Duration => this.Format?.ConvertByteSizeToDuration(this.Length) ?? TimeSpan.Zero;

        /// <summary>
        /// Return rendered sample count
        /// </summary>
        public int SampleCount => this.Format?.ConvertByteSizeToSampleCount(this.Length) ?? 0;

        /// <summary>
        /// Called by <see cref="AudioSource"/> when enqueued to a source
        /// </summary>
        internal void OnEnqueue()
        {
            // Enqueue and processed calls must come in pairs. An unmatched enqueue keeps the
            // buffer Pending and blocks every later Fill.
            this.pendingCount++;
        }

        /// <summary>
        /// Called by <see cref="AudioSource"/> when processed
        /// </summary>
        internal void OnProcessed()
        {
            this.pendingCount--;
        }

        /// <summary>
        /// Fills asynchronously this audio buffer with the data provided by the stream
        /// </summary>
        /// <param name="stream">The stream with the contents of the audio buffer</param>
        /// <param name="bufferSize">The size in bytes of the buffer. Must be block-aligned to given wave format</param>
        /// <param name="format">Wave format</param>
        public async Task FillAsync(Stream stream, int bufferSize, WaveFormat format)
        {
            // Checks preconditions
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bufferSize), "Size must be greater than zero");
            }

            // Size must be a whole number of blocks of the format. All checks run before any state
            // changes, so a rejected call leaves Length and Format as they were.
            if (!format.IsAlignedByteSize(bufferSize))
            {
                throw new ArgumentOutOfRangeException(nameof(bufferSize), "Size must be block aligned");
            }

            // Length and Format are set before the copy starts, so the subclass reads the new
            // Format. If the copy throws, they stay updated.
            CheckBufferState();
            this.UpdateProperties(bufferSize, format);

            await this.InternalFillAsync(stream, bufferSize);
        }

        /// <summary>
        /// Fills this audio buffer with the data provided by the stream
        /// </summary>
        /// <param name="stream">The stream with the contents of the audio buffer</param>
        /// <param name="byteCount">The size in bytes of the buffer. Must be block-aligned to given wave format</param>
        /// <param name="format">Wave format</param>
        public void Fill(Stream stream, int byteCount, WaveFormat format)
        {
            // Checks preconditions
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            if (byteCount <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount), "Size must be greater than zero");
            }

            if (!format.IsAlignedByteSize(byteCount))
            {
                throw new ArgumentOutOfRangeException(nameof(byteCount), "Size must be block aligned");
            }

            CheckBufferState();
            this.UpdateProperties(byteCount, format);

            this.InternalFill(stream, byteCount);
        }

        /// <summary>
        /// Fills this audio buffer with provided data
        /// </summary>
        /// <typeparam name="TBuffer">Buffer type</typeparam>
        /// <param name="buffer">The buffer with data to be copied into audio device</param>
        /// <param name="offset">Offset to start reading data from buffer</param>
        /// <param name="count">Input buffer count to be updated</param>
        /// <param name="format">Wave format</param>
        public void Fill<TBuffer>(TBuffer[] buffer, int offset, int count, WaveFormat format)
            where TBuffer : struct
        {
            // Checks preconditions
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            if (format == null)
            {
                throw new ArgumentNullException(nameof(format));
            }

            if (offset < 0 || offset > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset is out of range [0, buffer.Length-1]");
            }

            // Count must be positive and fit after offset. Example: buffer length 10 and offset 4
            // allow count 1 to 6.
            if (count <= 0 || count > buffer.Length - offset)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count is out of range (0, buffer.Length-offset]");
            }

            // Byte size of one element; alignment is checked on count times this. Example: 100
            // shorts are 200 bytes.
            int bufferSize = Unsafe.SizeOf<TBuffer>();
            if (!format.IsAlignedByteSize(count * bufferSize))
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count must be block aligned");
            }

            this.CheckBufferState();
            this.UpdateProperties(count * bufferSize, format);

            this.InternalFill(buffer, offset, count);
        }

        public virtual void Dispose()
        {
            Evergine.Common.Dependencies.LoadableDependenciesManager.Unregister<AudioBuffer>(this);

            // From here State reads Disposed, so every Fill throws through CheckBufferState.
            this.isDisposed = true;

            this.Length = 0;
            // With Format null, Duration and SampleCount fall back to zero.
            this.Format = null;
        }

        private void CheckBufferState()
        {
            if (this.State != AudioBufferStates.Unused)
            {
                throw new InvalidOperationException($"An {nameof(AudioBuffer)} can only be changed or disposed while unused. Current state: {this.State}.");
            }
        }

        private void UpdateProperties(int bufferSize, WaveFormat format)
        {
            this.Length = bufferSize;
            this.Format = format;
        }

        public void Invalidate(ILoadable newInstance)
        {
            // Notifies subscribers with the replacement instance; nothing happens without
            // subscribers.
            this.Invalidated?.Invoke(this, newInstance);
        }

        /// <summary>
        /// Called when a graph manager has a specific integration and requires memory to be updated
        /// </summary>
        public void ReleaseUnusedMemory()
        {
        }

        public event EventHandler<ILoadable> Invalidated;

        /// <summary>
        /// The list is created on first access of Value.
        /// </summary>
        public Lazy<List<IDependencyLink>> Dependencies { get; } = new Lazy<List<IDependencyLink>>();

        /// <summary>
        /// Fills asynchronously this audio buffer with the data provided by the stream
        /// Uses the current Format
        /// </summary>
        /// <param name="stream">The stream with the contents of the audio buffer</param>
        /// <param name="bufferSize">The size in bytes of the buffer. Must be block-aligned to given wave format</param>
        protected abstract Task InternalFillAsync(Stream stream, int bufferSize);

        /// <summary>
        /// Fills this audio buffer with the data provided by the stream
        /// Uses the current Format
        /// </summary>
        /// <param name="stream">The stream with the contents of the audio buffer</param>
        /// <param name="bufferSize">The size in bytes of the buffer. Must be block-aligned to given wave format</param>
        protected abstract void InternalFill(Stream stream, int bufferSize);

        /// <summary>
        /// Fills this audio buffer with provided data
        /// </summary>
        /// <typeparam name="TBuffer">Buffer type</typeparam>
        /// <param name="buffer">The buffer with data to be copied into audio device</param>
        /// <param name="offset">Offset to start reading data from buffer</param>
        /// <param name="count">Input buffer count to be updated</param>
        protected abstract void InternalFill<TBuffer>(TBuffer[] buffer, int offset, int count)
            where TBuffer : struct;
    }
}
