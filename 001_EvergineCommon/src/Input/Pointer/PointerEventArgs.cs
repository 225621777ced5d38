using System;
using Evergine.Mathematics;

namespace Evergine.Common.Input.Pointer
{
    /// <summary>
    /// Event args to describe pointer events.
    /// </summary>
    public class PointerEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public long Id { get; internal set; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public Point Position { get; private set; }

        /// <summary>
        /// Gets a value indicating whether pointer enter.
        /// </summary>
        internal bool IsEnter { get; set; }

        /// <summary>
        /// Gets a value indicating whether pointer leave.
        /// </summary>
        internal bool IsLeave { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointerEventArgs"/> class.
        /// </summary>
        /// <param name="id">Pointer identifier.</param>
        /// <param name="position">Pointer position.</param>
        public PointerEventArgs(long id, Point position)
        {
            // Id stays internally settable so the dispatcher can stamp it when raising.
            this.Id = id;
            // Position is fixed at creation; the dispatcher reads it to move the matching point.
            this.Position = position;
        }
    }
}
