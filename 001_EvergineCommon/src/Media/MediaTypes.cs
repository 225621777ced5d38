using System;

namespace Evergine.Common.Media
{
    /// <summary>
    /// A sound held in memory, such as a microphone recording.
    /// </summary>
    public abstract class SoundBase : IDisposable
    {
        public abstract TimeSpan Duration { get; }

        public abstract void Dispose();
    }

    /// <summary>
    /// A music track to play, by file path.
    /// </summary>
    public class MusicInfo
    {
        public readonly string MusicPath;

        public MusicInfo(string musicPath)
        {
            this.MusicPath = musicPath;
        }
    }

    /// <summary>
    /// A block of samples captured by a microphone.
    /// </summary>
    public class MicrophoneDataEventArgs : EventArgs
    {
        public readonly byte[] Data;

        public MicrophoneDataEventArgs(byte[] data)
        {
            this.Data = data;
        }
    }
}
