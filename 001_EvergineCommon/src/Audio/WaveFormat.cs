using System;
using System.Runtime.Serialization;
using Evergine.Mathematics;

namespace Evergine.Common.Audio
{
    /// <summary>
    /// Class which describes a basic PCM wave format.
    /// </summary>
    public class WaveFormat
    {
        private int hashCode;

        /// <summary>
        /// The number of bits per sample.
        /// </summary>
        public int BitsPerSample { get; private set; }

        /// <summary>
        /// The block alignment in bytes of the audio data.
        /// </summary>
        public int BlockAlign { get; private set; }

        /// <summary>
        /// Defines the average number of bytes per second of the audio data.
        /// </summary>
        public int AverageBytesPerSecond { get; private set; }

        /// <summary>
        /// Describes the encoding to use when reading the sample.
        /// </summary>
        public readonly WaveFormatEncodings Encoding;

        /// <summary>
        /// The number of audio channels.
        /// </summary>
        public readonly int Channels;

        /// <summary>
        /// The sample rate.
        /// </summary>
        public readonly int SampleRate;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaveFormat" /> class.
        /// </summary>
        /// <param name="isMono">Determines if audio contains one or two channels.</param>
        /// <param name="sampleRate">Determines sample rate of the audio data.</param>
        /// <param name="encoding">Determines encoding of each sample.</param>
        public WaveFormat(bool isMono, int sampleRate = 44100, WaveFormatEncodings encoding = WaveFormatEncodings.PCM16)
        {
            if (!WaveFormat.IsValidSampleRate(sampleRate))
            {
                throw new ArgumentOutOfRangeException(nameof(sampleRate), "Sample rate must be between 8,000 Hz and 48,000 Hz");
            }

            Channels = isMono ? 1 : 2;
            SampleRate = sampleRate;
            Encoding = encoding;

            // Hashes only the three constructor inputs; the derived sizes follow from them, so
            // Equals compares only this value.
            this.hashCode = (int)Encoding ^ Channels ^ SampleRate;
            UpdateProperties();
        }

        /// <summary>
        /// The derived sizes have private setters and are recomputed after deserialization rather
        /// than read back.
        /// </summary>
        [OnDeserialized]
        private void UpdateProperties(StreamingContext context = new StreamingContext())
        {
            // Any encoding other than PCM16 is treated as 8 bits per sample.
            BitsPerSample = (Encoding == WaveFormatEncodings.PCM16) ? 16 : 8;
            // Stereo PCM16 gives 2 * 2 = 4 bytes per frame; at 44100 Hz that is 176400 bytes per
            // second.
            BlockAlign = Channels * (BitsPerSample / 8);
            AverageBytesPerSecond = SampleRate * BlockAlign;
        }

        /// <summary>
        /// Gets the aligned byte size.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The aligned byte size.</returns>
        private int GetAlignedByteSize(int sizeInBytes)
        {
            // Rounds down to a whole frame: 10 bytes with BlockAlign 4 gives 8.
            return sizeInBytes - (sizeInBytes % BlockAlign);
        }

        /// <summary>
        /// Check if the sample rate is valid (8000 - 48000).
        /// </summary>
        /// <param name="sampleRate">the sample rate.</param>
        /// <returns>True if the sample rate is valid, false otherwise.</returns>
        public static bool IsValidSampleRate(int sampleRate)
        {
            switch (sampleRate)
            {
                case 8000:
                case 11025:
                case 12000:
                case 16000:
                case 22050:
                case 24000:
                case 32000:
                case 44100:
                case 48000:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Check if the size is aligned with sample alignment.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>True if the size is aligned, false otherwise.</returns>
        public bool IsAlignedByteSize(int sizeInBytes)
        {
            return (sizeInBytes % BlockAlign) == 0;
        }

        /// <summary>
        /// Convert a <see cref="TimeSpan"/> to a size in bytes.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>The size in bytes.</returns>
        public int ConvertDurationToByteSize(TimeSpan duration)
        {
            // The cast truncates before aligning. 0.1 s at 176400 bytes/s is 17640 bytes.
            int sizeInBytes = (int)(this.AverageBytesPerSecond * duration.TotalSeconds);
            return this.GetAlignedByteSize(sizeInBytes);
        }

        /// <summary>
        /// Convert a number of samples to a size in bytes.
        /// </summary>
        /// <param name="samplesCount">The samples count.</param>
        /// <returns>The size in bytes.</returns>
        public int ConvertSampleCountToByteSize(int samplesCount)
        {
            // Counts samples across all channels. For stereo PCM16, 100 samples give 200 bytes,
            // which is 50 frames.
            int sizeInBytes = (this.BitsPerSample * samplesCount) / 8;
            return this.GetAlignedByteSize(sizeInBytes);
        }

        /// <summary>
        /// Convert a size in bytes to a <see cref="TimeSpan"/>. The duration is aligned extended with 0 bytes.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The duration.</returns>
        public TimeSpan ConvertByteSizeToDuration(int sizeInBytes)
        {
            // Float division, no alignment: 88200 bytes at 176400 bytes/s is 0.5 s.
            return TimeSpan.FromSeconds((float)sizeInBytes / this.AverageBytesPerSecond);
        }

        /// <summary>
        /// Convert a number of samples to a  <see cref="TimeSpan"/> duration.
        /// </summary>
        /// <param name="samplesCount">The samples count.</param>
        /// <returns>The duration.</returns>
        public TimeSpan ConvertSampleCountToDuration(int samplesCount)
        {
            // Divides by SampleRate only, so 44100 samples at 44100 Hz is 1 s for any channel
            // count.
            return TimeSpan.FromSeconds((float)samplesCount / this.SampleRate);
        }

        /// <summary>
        /// Convert a <see cref="TimeSpan"/> duration to the number of samples.
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <returns>The number of samples.</returns>
        public int ConvertDurationToSampleCount(TimeSpan duration)
        {
            // Rounds up, so any positive duration yields at least one sample: 0.00001 s at 44100
            // Hz gives 1.
            return (int)Math.Ceiling(this.SampleRate * duration.TotalSeconds);
        }

        /// <summary>
        /// Convert a size in bytes to a number of samples.
        /// </summary>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns>The number of samples.</returns>
        public int ConvertByteSizeToSampleCount(int sizeInBytes)
        {
            // Result is in frames, truncated. For stereo PCM16 at 44100 Hz, 176400 bytes give
            // 44100.
            return (int)((float)sizeInBytes / this.AverageBytesPerSecond * this.SampleRate);
        }

        public override string ToString()
        {
            // 44100 prints as 44.1kHz.
            return $"{BitsPerSample} bit PCM: {SampleRate / 1000f}kHz {Channels} channels";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is WaveFormat))
            {
                return false;
            }

            WaveFormat format = (WaveFormat)obj;
            return this.hashCode == format.hashCode;
        }

        public override int GetHashCode()
        {
            return this.hashCode;
        }
    }
}
