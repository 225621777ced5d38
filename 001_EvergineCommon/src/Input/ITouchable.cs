using System;
using Evergine.Mathematics;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Defines the type of an object that can be touched in the UI.
    /// </summary>
    public interface ITouchable
    {
        /// <summary>
        /// Indicates that the <see cref="TouchOrder"/> was modified.
        /// </summary>
        event EventHandler TouchOrderChanged;

        /// <summary>
        /// Gets a value of the <see cref="ITouchable"/>. This value is
        /// used for sorting.
        /// </summary>
        int TouchOrder { get; }

        /// <summary>
        /// Gets a value indicating whether the <see cref="ITouchable"/> can
        /// interact with the touches.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Determines whether the <see cref="ITouchable"/> contains the specified
        /// point.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <returns>Indicates whether the <see cref="ITouchable"/> contains the speciifed
        /// point.</returns>
        bool Contains(Vector2 point);

        /// <summary>
        /// Adds a touch to the <see cref="ITouchable"/>.
        /// </summary>
        /// <param name="touch">The touch location.</param>
        /// <param name="isNew">Indicates if it is a new touch.</param>
        void AddTouch(TouchLocation touch, bool isNew);

        /// <summary>
        /// Updates the touch order.
        /// </summary>
        void UpdateTouchOrder();

        /// <summary>
        /// Gets or sets a value that indicates whether the touch order for the children are manually updated.
        /// </summary>
        bool ManualTouchOrder
        {
            // The setter lets an owner switch between manual and automatic ordering of its
            // children.
            get;
            set;
        }
    }
}
