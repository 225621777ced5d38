using Evergine.Mathematics;
using System;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// Platform audio output. Subclasses create sources and buffers and apply the master volume.
    /// </summary>
    public abstract class AudioDevice : IDisposable
    {
        private float masterVolume;

        /// <summary>
        /// Gets the default listener
        /// </summary>
        public abstract AudioListener DefaultListener { get; }

        /// <summary>
        /// Gets or set the master volume [0f-1f]
        /// </summary>
        public float MasterVolume
        {
            get => this.masterVolume;

            set
            {
                // Clamped before storing and forwarding, so the subclass only ever receives 0..1.
                // Example: 1.5 becomes 1.
                this.masterVolume = MathHelper.Clamp(value, 0f, 1f);
                this.SetMasterVolume(this.masterVolume);
            }
        }

        /// <summary>
        /// Sets the master volume
        /// </summary>
        /// <param name="volume">Volume between [0.0f-1.0f] </param>
        protected abstract void SetMasterVolume(float volume);

        public AudioDevice()
        {
            // Written to the field, not the property, so SetMasterVolume is not called on a
            // subclass before its own constructor has run.
            this.masterVolume = 1.0f;
        }

        /// <summary>
        /// Creates an <see cref="AudioSource"/>
        /// </summary>
        /// <param name="format">Wave format</param>
        public abstract AudioSource CreateAudioSource(WaveFormat format);

        /// <summary>
        /// Creates an <see cref="AudioBuffer"/>
        /// </summary>
        public abstract AudioBuffer CreateAudioBuffer();

        /// <summary>
        /// Disposes the audio device
        /// </summary>
        public abstract void Dispose();
    }
}
