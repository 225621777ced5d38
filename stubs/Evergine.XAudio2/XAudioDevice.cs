// Plain stand-in: the XAudio2 audio device; buffers keep the sound bytes they are filled with, nothing is played.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Evergine.Common.Audio;
using Evergine.Mathematics;

namespace Evergine.XAudio2
{
    /// <summary>
    /// Audio device of the stand-in: it makes buffers that hold their data; there is no audio
    /// output, so no source can be made.
    /// </summary>
    public class XAudioDevice : AudioDevice
    {
        private readonly XAudioListener listener = new XAudioListener();

        public override AudioListener DefaultListener => this.listener;

        protected override void SetMasterVolume(float volume)
        {
        }

        public override AudioSource CreateAudioSource(WaveFormat format)
        {
            throw new NotSupportedException("The XAudio2 stand-in has no audio output.");
        }

        public override AudioBuffer CreateAudioBuffer()
        {
            return new XAudioBuffer();
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// The listener keeps what it is given (in the base class).
    /// </summary>
    public class XAudioListener : AudioListener
    {
        protected override void UpdateWorldTransform(ref Matrix4x4 worldTransform)
        {
        }

        protected override void UpdateVelocity(ref Vector3 velocity)
        {
        }

        protected override void UpdateDopplerFactor(float dopplerFactor)
        {
        }
    }

    /// <summary>
    /// A buffer that keeps the bytes it is filled with.
    /// </summary>
    public class XAudioBuffer : AudioBuffer
    {
        /// <summary>
        /// Gets the sound bytes.
        /// </summary>
        public byte[] Data { get; private set; } = Array.Empty<byte>();

        protected override async Task InternalFillAsync(Stream stream, int bufferSize)
        {
            var data = new byte[bufferSize];
            int read = 0;
            while (read < bufferSize)
            {
                int count = await stream.ReadAsync(data, read, bufferSize - read);
                if (count == 0)
                {
                    break;
                }

                read += count;
            }

            this.Data = data;
        }

        protected override void InternalFill(Stream stream, int bufferSize)
        {
            var data = new byte[bufferSize];
            int read = 0;
            while (read < bufferSize)
            {
                int count = stream.Read(data, read, bufferSize - read);
                if (count == 0)
                {
                    break;
                }

                read += count;
            }

            this.Data = data;
        }

        protected override void InternalFill<TBuffer>(TBuffer[] buffer, int offset, int count)
        {
            int size = Unsafe.SizeOf<TBuffer>();
            var data = new byte[count * size];
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject() + (offset * size), data, 0, data.Length);
            }
            finally
            {
                handle.Free();
            }

            this.Data = data;
        }
    }
}
