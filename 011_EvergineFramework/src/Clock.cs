using System;

namespace Evergine.Framework
{
    /// <summary>
    /// The application clock: time of the last frame, total time and frame counters.
    /// </summary>
    public class Clock
    {
        /// <summary>
        /// Gets the time elapsed in the last frame.
        /// </summary>
        public TimeSpan ElapseTime { get; private set; }

        /// <summary>
        /// Gets the total time elapsed since the clock started.
        /// </summary>
        public TimeSpan TotalTime { get; private set; }

        /// <summary>
        /// Gets the number of frames drawn.
        /// </summary>
        public long FrameCount { get; private set; }

        /// <summary>
        /// Gets the number of updates run.
        /// </summary>
        public long UpdateCount { get; private set; }

        /// <summary>
        /// Advances the clock by one update.
        /// </summary>
        /// <param name="elapsed">The time of this update.</param>
        internal void Update(TimeSpan elapsed)
        {
            this.ElapseTime = elapsed;
            this.TotalTime += elapsed;
            this.UpdateCount++;
        }

        /// <summary>
        /// Counts a drawn frame.
        /// </summary>
        internal void Draw()
        {
            this.FrameCount++;
        }
    }
}
