using System;

namespace Evergine.Common.Media
{
    /// <summary>
    /// Represents some metadata about a video file.
    /// </summary>
    public interface IVideoInfo : IDisposable
    {
        /// <summary>
        /// Gets the duration.
        /// </summary>
        TimeSpan Duration { get; }

        /// <summary>
        /// Gets the width.
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Gets the height.
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Gets the path of the video.
        /// </summary>
        String Path { get; }
    }
}
