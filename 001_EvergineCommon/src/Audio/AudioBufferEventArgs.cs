/*
 * Carries the AudioBuffer that a raised audio event refers to, set once at construction.
 */
namespace Evergine.Common.Audio;

using System;

public class AudioBufferEventArgs : EventArgs
{
    public AudioBufferEventArgs(AudioBuffer buffer)
    {
        this.Buffer = buffer;
    }

    /// <summary>
    /// Gets the buffer
    /// </summary>
    public AudioBuffer Buffer { get; private set; }
}
