using System;

namespace Evergine.Common.Media
{
    /// <summary>
    /// Defines the microphone.
    /// </summary>
    public interface IMicrophone : IDisposable
    {
        /// <summary>
        /// Occurs when microphone data is available.
        /// </summary>
        event EventHandler<MicrophoneDataEventArgs> DataAvailable;

        /// <summary>
        /// Gets a value indicating whether this instance is recording.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is recording; otherwise, <c>false</c>.
        /// </value>
        bool IsRecording { get; }

        /// <summary>
        /// Gets a value indicating whether this microphone is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this microphone is connected; otherwise, <c>false</c>.
        /// </value>
        bool IsConnected { get; }

        /// <summary>
        /// Gets the current sound handle.
        /// </summary>
        /// <value>
        /// The current sound handle.
        /// </value>
        uint CurrentSoundHandle { get; }

        /// <summary>
        /// Starts capturing microphone data (in memory, no file will be created).
        /// </summary>
        void Start();

        /// <summary>
        /// Starts capturing microphone data a file provided in a stream.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        void Start(System.IO.Stream fileStream);

        /// <summary>
        /// Stops capturing microphone data.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the recorded sound (only if microphone was on memory recording).
        /// </summary>
        /// <returns>SoundBase instance.</returns>
        SoundBase GetRecordedSound();
    }
}
