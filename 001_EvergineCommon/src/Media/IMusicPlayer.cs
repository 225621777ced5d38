using System;

namespace Evergine.Common.Media
{
    /// <summary>
    /// Controls the media audio play.
    /// </summary>
    public interface IMusicPlayer : IDisposable
    {
        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        MusicState State { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is muted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is muted; otherwise, <c>false</c>.
        /// </value>
        bool IsMuted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is repeat.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is repeat; otherwise, <c>false</c>.
        /// </value>
        bool IsRepeat { get; set; }

        /// <summary>
        /// Gets or sets the volume.
        /// </summary>
        /// <value>
        /// The volume.
        /// </value>
        float Volume { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [music enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [music enabled]; otherwise, <c>false</c>.
        /// </value>
        bool MusicEnabled { get; set; }

        /// <summary>
        /// Plays the specified music.
        /// </summary>
        /// <param name="music">The music.</param>
        void Play(MusicInfo music);

        /// <summary>
        /// Resumes playing.
        /// </summary>
        void Resume();

        /// <summary>
        /// Stops play.
        /// </summary>
        void Stop();

        /// <summary>
        /// Method that is triggered when the App is paused and the IMusicPlayer implementation needs to release music resources allowed on background.
        /// </summary>
        void Pause();

        /// <summary>
        /// Method that is triggered when the App is Activated to do specific behaviour configured.
        /// </summary>
        void OnActivated();

        /// <summary>
        /// Method that is triggered when the App is Deactivated to do specific behaviour configured.
        /// </summary>
        void OnDeactivated();
    }
}
