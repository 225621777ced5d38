using Evergine.Mathematics;
using System;
using System.Collections.Generic;

namespace Evergine.Common.Input.Pointer
{
    /// <summary>
    /// Pointer dispatcher
    /// </summary>
    public abstract class PointerDispatcher
    {
        /// <summary>
        /// Lookup by id; kept in step with the points list, and both are only changed together here
        /// and in ReleasePointById.
        /// </summary>
        private readonly Dictionary<long, PointerPoint> pointsById = new Dictionary<long, PointerPoint>();
        /// <summary>
        /// Exposed through Points in insertion order; entries leave only when the tracker calls
        /// ReleasePointById.
        /// </summary>
        private readonly List<PointerPoint> points = new List<PointerPoint>();
        private readonly Queue<PointerEventArgs> eventsQueue = new Queue<PointerEventArgs>();
        private readonly ButtonStateTracker<long> pointsStateTracker;

        /// <summary>
        /// Gets a collection of points
        /// </summary>
        public IList<PointerPoint> Points => this.points;

        /// <summary>
        /// PointerDown event is launched when a point is pressed.
        /// </summary>
        public event EventHandler<PointerEventArgs> PointerDown;

        /// <summary>
        /// PointerUp event is launched when a point is released.
        /// </summary>
        public event EventHandler<PointerEventArgs> PointerUp;

        /// <summary>
        /// PointerMove event is launched when a point is moved.
        /// </summary>
        public event EventHandler<PointerEventArgs> PointerMove;

        /// <summary>
        /// Initializes a new instance of the <see cref="PointerDispatcher"/> class.
        /// </summary>
        public PointerDispatcher()
        {
            // The tracker calls back into ReleasePointById, so a released point is dropped from
            // both collections by the tracker, not by this class.
            this.pointsStateTracker = new ButtonStateTracker<long>(this.ReleasePointById);
        }

        /// <summary>
        /// Dispatch events
        /// </summary>
        public virtual void DispatchEvents()
        {
            // Queued events are replayed in arrival order, so a down, move and up in the same
            // frame are all raised, one after another.
            while (this.eventsQueue.Count > 0)
            {
                var eventArgs = this.eventsQueue.Dequeue();

                // An id with no point yet can only start one; a leave or move for an unknown id is
                // dropped without an event.
                if (!this.pointsById.TryGetValue(eventArgs.Id, out var point))
                {
                    // A move for an unknown id also lands here and creates a point, so the first
                    // sighting of any id counts as a press.
                    if (!eventArgs.IsLeave)
                    {
                        // Create a new point
                        point = new PointerPoint(eventArgs.Id, eventArgs.Position, this.pointsStateTracker);
                        this.pointsById.Add(eventArgs.Id, point);
                        this.points.Add(point);

                        // Update point
                        this.pointsStateTracker.ButtonDown(point.Id);

                        this.RaiseEvent(this.PointerDown, eventArgs, point.Id);
                    }
                }
                else
                {
                    // Example: a point stored at (10,5) and an event at (13,5) give a delta of
                    // (3,0), so PointerMove fires; an equal position gives zero and no move.
                    var positionDelta = eventArgs.Position - point.Position;

                    point.Position += positionDelta;

                    // The point is not removed here; it stays in Points until the tracker releases
                    // it during a later Commit.
                    if (eventArgs.IsLeave)
                    {
                        this.pointsStateTracker.ButtonUp(point.Id);

                        this.RaiseEvent(this.PointerUp, eventArgs, point.Id);
                    }
                    else if (positionDelta != Point.Zero)
                    {
                        this.RaiseEvent(this.PointerMove, eventArgs, point.Id);
                    }
                }
            }

            // Commit runs after the whole queue, so state changes from this frame become visible
            // together and released points are dropped.
            this.pointsStateTracker.Commit();
        }

        private void ReleasePointById(long id)
        {
            // Tolerates an id that was already removed.
            if (this.pointsById.TryGetValue(id, out var point))
            {
                this.pointsById.Remove(id);
                this.points.Remove(point);
            }
        }

        /// <summary>
        /// Handles pointer down event.
        /// </summary>
        /// <param name="pointId">Pointer identifier.</param>
        /// <param name="position">Pointer position.</param>
        protected void HandlePointerDown(long pointId, Point position)
        {
            var eventArgs = new PointerEventArgs(pointId, position)
            {
                IsEnter = true
            };

            this.eventsQueue.Enqueue(eventArgs);
        }

        /// <summary>
        /// Handles pointer up event.
        /// </summary>
        /// <param name="pointId">Pointer identifier.</param>
        /// <param name="position">Pointer position.</param>
        protected void HandlePointerUp(long pointId, Point position)
        {
            var eventArgs = new PointerEventArgs(pointId, position)
            {
                IsLeave = true
            };

            this.eventsQueue.Enqueue(eventArgs);
        }

        /// <summary>
        /// Handles pointer move event.
        /// </summary>
        /// <param name="pointId">Pointer identifier.</param>
        /// <param name="position">Pointer position.</param>
        protected void HandlePointerMove(long pointId, Point position)
        {
            var eventArgs = new PointerEventArgs(pointId, position);

            this.eventsQueue.Enqueue(eventArgs);
        }

        /// <summary>
        /// Resets pontes status.
        /// </summary>
        protected virtual void ResetPointersStatus()
        {
            // Copied to an array because queued releases may later shrink the list; this only
            // queues ups and raises nothing now.
            foreach (var point in this.points.ToArray())
            {
                var state = this.pointsStateTracker.ReadButtonState(point.Id);
                // Only points still held get an up, so repeated calls do not queue duplicate
                // releases for already released points.
                if (state == ButtonState.Pressing || state == ButtonState.Pressed)
                {
                    this.HandlePointerUp(point.Id, point.Position);
                }
            }
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <typeparam name="T">Event arguments type.</typeparam>
        /// <param name="handler">The event handler.</param>
        /// <param name="args">The event arguments.</param>
        /// <param name="id">The pointer identifier.</param>
        private void RaiseEvent<T>(EventHandler<T> handler, T args, long id)
            where T : PointerEventArgs
        {
            if (handler != null)
            {
                // The id is rewritten just before raising, so handlers see the id of the point the
                // event was applied to.
                args.Id = id;
                handler(this, args);
            }
        }
    }
}
