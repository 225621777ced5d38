/*
 * Serves as the base for a platform audio voice. The volume, pan, pitch and loop setters clamp and
 * cache their values and call the abstract Set hooks only when the stored value changes.
 * EnqueueBuffer checks a buffer, adds its duration to QueueDuration and places it in
 * pendingBuffers at the index the backend reports. Play, Pause and Stop read State first and call
 * the Internal hooks only on a real transition. Subclasses call OnBufferStart and
 * OnBufferProccessed from their callbacks, and the latter always takes the head of pendingBuffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Media;
using Evergine.Mathematics;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// AudioSource is the mechanism used by Evergine to emit audio. AudioSource uses
    /// the supplied AudioBuffers to play sound, adjusting the sound according to the properties of the source.
    /// </summary>
    public abstract class AudioSource : IDisposable
    {
        private float volume;
        private float pan;
        private float pitch;
        private bool isLooped;
        /// <summary>
        /// Holds the queued buffers in play order; index 0 is the head that CurrentBuffer reports
        /// and OnBufferProccessed removes.
        /// </summary>
        private List<AudioBuffer> pendingBuffers;

        protected abstract void SetVolume(float volume);
        protected abstract void SetPan(float pan);
        protected abstract void SetPitch(float pitch);
        protected abstract void SetLoop(bool isLooped);
        protected abstract bool IsPlaying();
        protected abstract bool IsPaused();
        protected abstract TimeSpan GetPlayPosition();
        protected abstract TimeSpan GetQueuePlayPosition();
        protected abstract void SetQueuePlayPosition(TimeSpan position);
        /// <summary>
        /// The backend may set index to where it placed the buffer in its own queue, or leave it
        /// null to mean appended.
        /// </summary>
        protected abstract void InternalEnqueueBuffer(AudioBuffer buffer, out int? index);
        protected abstract void InternalPlay();
        protected abstract void InternalPause();
        protected abstract void InternalStop();

        public WaveFormat Format { get; private set; }

        public float Volume
        {
            get => volume;

            set
            {
                // Clamped to 0..1: setting 1.5 stores 1, and if volume is already 1, SetVolume is
                // not called again.
                float vol = MathHelper.Clamp(value, 0.0f, 1.0f);
                if (this.volume != vol)
                {
                    this.volume = vol;
                    this.SetVolume(this.volume);
                }
            }
        }

        public float Pan
        {
            get => pan;

            set
            {
                float nextPan = MathHelper.Clamp(value, -1.0f, 1.0f);
                if (pan != nextPan)
                {
                    pan = nextPan;
                    SetPan(pan);
                }
            }
        }

        public float Pitch
        {
            get => pitch;

            set
            {
                // The lower bound is a tiny positive value, so a request of zero or -2 is stored
                // as that minimum and the backend never gets a non-positive pitch.
                float nextValue = MathHelper.Clamp(value, 1.1920929E-07f, float.MaxValue);
                if (pitch != nextValue)
                {
                    pitch = nextValue;
                    SetPitch(pitch);
                }
            }
        }

        public bool IsLooped
        {
            get => isLooped;

            set
            {
                if (isLooped != value)
                {
                    isLooped = value;
                    SetLoop(isLooped);
                }
            }
        }

        public PlayState State
        {
            get
            {
                // Playing is checked before paused; any other backend state reports Stopped.
                if (IsPlaying())
                {
                    return PlayState.Playing;
                }
                else if (IsPaused())
                {
                    return PlayState.Paused;
                }
                else
                {
                    return PlayState.Stopped;
                }
            }
        }

        public TimeSpan PlayPosition => this.GetPlayPosition();

        public TimeSpan QueuePlayPosition
        {
            get => GetQueuePlayPosition();

            set
            {
                // Rewinding a stopped source to zero or earlier does nothing and makes no backend
                // call.
                if (State == PlayState.Stopped && value <= TimeSpan.Zero)
                {
                    return;
                }

                // Out-of-range targets go to the start: with a QueueDuration of 3 s, asking for 5
                // s, or for -1 s on a playing source, seeks to 0.
                if (value < TimeSpan.Zero || value >= QueueDuration)
                {
                    value = TimeSpan.Zero;
                }

                SetQueuePlayPosition(value);
            }
        }

        public TimeSpan QueueDuration { get; private set; }

        public AudioBuffer CurrentBuffer => pendingBuffers.FirstOrDefault();

        public IEnumerable<AudioBuffer> PendingBuffers => pendingBuffers;

        public int PendingBuffersCount => pendingBuffers.Count;

        public event EventHandler<AudioBufferEventArgs> BufferStarted;

        public event EventHandler<AudioBufferEventArgs> BufferEnded;

        public AudioSource(WaveFormat format)
        {
            Format = format;
            volume = 1.0f;
            pan = 0.0f;
            pitch = 1.0f;
            pendingBuffers = new List<AudioBuffer>();
        }

        public void EnqueueBuffer(AudioBuffer buffer)
        {
            // Every check runs before any state changes, so a rejected buffer leaves the queue and
            // QueueDuration untouched.
            if (buffer.State == AudioBufferStates.Disposed)
            {
                throw new InvalidOperationException("A buffer in disposed state cannot be enqueued");
            }

            if (buffer.Length <= 0)
            {
                throw new InvalidOperationException("A buffer with no data cannot be enqueued");
            }

            if (!Format.Equals(buffer.Format))
            {
                throw new InvalidOperationException("Buffer format is different to source format");
            }

            if (pendingBuffers.Contains(buffer))
            {
                throw new InvalidOperationException("The buffer already enqueued");
            }

            buffer.OnEnqueue();
            // Added before the backend call, and taken off again only when a processed buffer is
            // not reused.
            this.QueueDuration += buffer.Duration;

            InternalEnqueueBuffer(buffer, out var index);
            // A null index means the end: with two pending buffers it becomes 2.
            index ??= pendingBuffers.Count;

            this.pendingBuffers.Insert((int)index, buffer);
        }

        public void Play()
        {
            // Only an already playing source is skipped, so InternalPlay is reached from both the
            // paused and the stopped state.
            if (this.State == PlayState.Playing)
            {
                return;
            }

            this.InternalPlay();
        }

        public void Pause()
        {
            if (this.State != PlayState.Playing)
            {
                return;
            }

            this.InternalPause();
        }

        public void Stop()
        {
            if (this.State == PlayState.Stopped)
            {
                return;
            }

            this.InternalStop();
        }

        /// <summary>
        /// Apply 3D position to audio source.
        /// </summary>
        /// <param name="emitter">The 3D emitter</param>
        public abstract void Apply3D(AudioEmitter emitter);

        /// <summary>
        /// Flushes the buffers.
        /// </summary>
        public abstract void FlushBuffers();

        /// <summary>
        /// Eents dispatch methods
        /// </summary>
        protected void OnBufferStart()
        {
            var currentBuffer = this.CurrentBuffer;
            this.BufferStarted?.Invoke(this, new AudioBufferEventArgs(currentBuffer));
        }

        protected void OnBufferProccessed(bool isReused)
        {
            // A reused buffer moves to the back of the list and keeps its duration in
            // QueueDuration; otherwise OnProcessed releases it and its duration is subtracted.
            // BufferEnded fires after this, so handlers see the new head.
            var endedBuffer = this.pendingBuffers[0];
            this.pendingBuffers.RemoveAt(0);

            if (isReused)
            {
                this.pendingBuffers.Add(endedBuffer);
            }
            else
            {
                endedBuffer.OnProcessed();
                this.QueueDuration -= endedBuffer.Duration;
            }

            this.BufferEnded?.Invoke(this, new AudioBufferEventArgs(endedBuffer));
        }

        #region IDisposable
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public abstract void Dispose();
        #endregion
    }
}
