using Evergine.Mathematics;

namespace Evergine.Common.Input.Pointer
{
    /// <summary>
    /// Defines a Pointer Point.
    /// </summary>
    public class PointerPoint
    {
        /// <summary>
        /// Shared with the dispatcher, so State always reflects the dispatcher's last Commit rather
        /// than a copy.
        /// </summary>
        private readonly ButtonStateTracker<long> stateTracker;

        /// <summary>
        /// Gets the Id.
        /// </summary>
        public long Id { get; private set; }

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        public Point Position { get; internal set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public ButtonState State => this.stateTracker.ReadButtonState(this.Id);

        /// <summary>
        /// Initializes a new instance of the <see cref="PointerPoint"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="position">The position.</param>
        /// <param name="stateTracker">The state tracker.</param>
        public PointerPoint(long id, Point position, ButtonStateTracker<long> stateTracker)
        {
            this.Id = id;
            // The dispatcher later moves this by adding deltas, so it always ends at the last
            // event position.
            this.Position = position;
            this.stateTracker = stateTracker;
        }
    }
}
