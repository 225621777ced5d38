using System;
using Evergine.Common.Graphics;

namespace Evergine.Common.Media
{
    /// <summary>
    /// Defines a VideoPlayer.
    /// </summary>
    public interface IVideoPlayer : IDisposable
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is looped.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is looped; otherwise, <c>false</c>.
        /// </value>
        bool IsLooped { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is muted.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is muted; otherwise, <c>false</c>.
        /// </value>
        bool IsMuted { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>
        /// The volume.
        /// </value>
        float Volume { get; set; }

        /// <summary>
        /// Gets or sets the play position.
        /// </summary>
        /// <value>
        /// The play position.
        /// </value>
        TimeSpan PlayPosition { get; set; }

        /// <summary>
        /// Gets the video.
        /// </summary>
        /// <value>
        /// The video.
        /// </value>
        IVideoInfo Video { get; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        VideoState State { get; }

        /// <summary>
        /// Gets the video texture.
        /// </summary>
        /// <value>
        /// The video texture.
        /// </value>
        Texture VideoTexture { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is video supported.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is video supported; otherwise, <c>false</c>.
        /// </value>
        bool IsVideoSupported { get; }

        /// <summary>
        /// Occurs when video play is complete.
        /// </summary>
        event EventHandler OnComplete;

        /// <summary>
        /// Occurs on play error.
        /// </summary>
        event EventHandler OnError;

        /// <summary>
        /// Occurs when Video texture is available.
        /// </summary>
        event EventHandler OnVideoTexture;

        /// <summary>
        /// Video play information.
        /// </summary>
        /// <param name="video">The video.</param>
        void Play(IVideoInfo video);

        /// <summary>
        /// Pauses the video.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes a video play.
        /// </summary>
        void Resume();

        /// <summary>
        /// Stops/ends the video play.
        /// </summary>
        void Stop();

        /// <summary>
        /// Gets the video information from path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Video info.</returns>
        IVideoInfo VideoInfoFromPath(string path);

        /// <summary>
        /// Updates the specified update.
        /// </summary>
        /// <param name="gameTime">The game time elapsed.</param>
        void Update(TimeSpan gameTime);
    }
}
