namespace Evergine.Common.Audio
{
    /// <summary>
    /// PCM8 is 0 and PCM16 is 1. WaveFormat hashes this number and reads every value other than
    /// PCM16 as 8 bits per sample.
    /// </summary>
    public enum WaveFormatEncodings
    {
        PCM8,
        PCM16
    }

    /// <summary>
    /// Unused is the zero value, so a default-initialized state reads as Unused.
    /// </summary>
    public enum AudioBufferStates
    {
        /// <summary>
        /// The buffer is free to be used and contains no data.
        /// </summary>
        Unused,

        /// <summary>
        /// The buffer is waiting to be play on a queue source.
        /// </summary>
        Pending,

        /// <summary>
        /// The buffer has been disposed and can not be used.
        /// </summary>
        Disposed
    }
}
