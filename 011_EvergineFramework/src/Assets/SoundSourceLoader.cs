using Evergine.Common.Audio;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Sound source loader.
    /// </summary>
    public class SoundSourceLoader : AssetSourceLoadableConverter<SoundSource, AudioBuffer>
    {
        private AudioDevice audioDevice;

        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.SoundFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="SoundSourceLoader"/> class.
        /// </summary>
        /// <param name="audioDevice">Audio device(context) to create the buffer.</param>
        public SoundSourceLoader(AudioDevice audioDevice)
        {
            this.audioDevice = audioDevice;
        }

        /// <inheritdoc/>
        public override AudioBuffer Convert(SoundSource source)
        {
            // The buffer is made by the audio device, then given the source Id and filled with
            // DataLength bytes from offset zero in the stored format.
            var result = this.audioDevice.CreateAudioBuffer();
            result.Id = source.Id;
            result.Fill(source.SoundData.Data, 0, source.SoundData.DataLength, source.SoundInfo.Format);
            return result;
        }
    }
}
