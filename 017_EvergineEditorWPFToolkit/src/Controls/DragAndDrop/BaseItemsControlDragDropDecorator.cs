using Evergine.Editor.WPF.Toolkit.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Evergine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    /// <summary>
    /// This is an abstract templated decorator class which provides a uniform way to allow
    /// drag and drop between ItemsControls. This class is the reusable core of the drag drop
    /// mechanism. In order to decorate your ItemsControl with drag drop, you simply need to
    /// inherit and implement GetDropData() and return an array of adorners which will be
    /// attached during drag drop operations. The given array of adorners will be attached to
    /// the adorner layer of whichever ItemsControl is being decorated at the time, this gives
    /// you a consistent adorner story whether you're using adorners in unrelated or related
    /// ItemsControls.
    /// </summary>
    public abstract class BaseItemsControlDragDropDecorator<T, TAncestor> : BaseDecorator<T> where T : ItemsControl
        where TAncestor : FrameworkElement
    {
        public static readonly DependencyProperty DropCommandProperty
           = DependencyProperty.Register("DropCommand", typeof(ICommand), typeof(BaseItemsControlDragDropDecorator<T, TAncestor>));

        public static readonly DependencyProperty CanDragProperty
            = DependencyProperty.Register("CanDrag", typeof(Func<object, bool>), typeof(BaseItemsControlDragDropDecorator<T, TAncestor>));

        /// <summary>
        /// This event is fired when an item is dropped onto this ItemsControl.
        /// </summary>
        public event EventHandler<object> ItemDropped;

        private bool isMouseDown;
        private Point dragStartPosition;
        private BaseDragDropAdorner<T>[] itemAdorners;
        private TAncestor dropCandidate;

        /// <summary>
        /// Gets or sets a command to invoke when an item is dropped onto the ItemsControl being
        /// decorated.
        /// </summary>
        public ICommand DropCommand
        {
            get => (ICommand)this.GetValue(DropCommandProperty);
            set => this.SetValue(DropCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets an function that defines whether an item is draggable.
        /// </summary>
        public Func<object, bool> CanDrag
        {
            get => (Func<object, bool>)this.GetValue(CanDragProperty);
            set => this.SetValue(CanDragProperty, value);
        }

        /// <summary>
        /// This property is used to identify whether we are in a drag operation just by looking
        /// at this decorator. This can be used by any ItemsControl to handle the changes in
        /// presentation, or anything else based on whether a drag drop operation is taking
        /// place.
        /// </summary>
        public bool IsDragging { get; private set; }

        /// <summary>
        /// Gets the data being drag & dropped.
        /// </summary>
        public object DragData { get; private set; }

        /// <summary>
        /// Resets the drag and drop state data to false.
        /// </summary>
        /// <param name="itemsControl">The decorated ItemsControl.</param>
        protected virtual void ResetState(T itemsControl)
        {
            // Clearing isMouseDown stops PreviewMouseMove from starting a drag until the next
            // valid mouse-down.
            this.isMouseDown = false;
            this.IsDragging = false;

            this.DragData = null;
            this.dropCandidate = null;

            // Just throw in here too, regardless of it needed or not.
            itemsControl.AllowDrop = this.AllowDrop;
        }

        /// <summary>
        /// When data is dropped, this method is run, exclusive to the ItemsControl being
        /// decorated. When overriding this method, ensure you fire the ItemDropped event
        /// or the Dropped command if either are being utilized.
        /// </summary>
        /// <param name="data">The data being dropped.</param>
        protected virtual void OnDataDrop(object data)
        {
            // DragData is set only when the drag started from this decorator, so drops from
            // elsewhere never raise ItemDropped or DropCommand.
            if (this.DragData == null)
            {
                return;
            }

            // The payload comes from the subclass, not from the data argument; a null result means
            // neither the event nor the command is raised.
            var fireArgs = this.GetDropData();
            if (fireArgs != null)
            {
                // The event is raised before the command, and both get the same object.
                this.ItemDropped?.Invoke(this, fireArgs);
                this.DropCommand?.Execute(fireArgs);
            }
        }

        /// <summary>
        /// Moves the drag and drop handlers from the previous decorated control to the new one.
        /// </summary>
        protected override void OnDecoratedUIElementChanged(T oldElement, T newElement)
        {
            if (oldElement != null)
            {
                oldElement.PreviewMouseLeftButtonDown -= this.OnPreviewMouseLeftButtonDown;
                oldElement.PreviewMouseMove -= this.OnPreviewMouseMove;
                oldElement.PreviewMouseLeftButtonUp -= this.OnPreviewMouseLeftButtonUp;
                oldElement.PreviewDrop -= this.OnPreviewDrop;
                oldElement.PreviewQueryContinueDrag -= this.OnPreviewQueryContinueDrag;
                oldElement.PreviewDragEnter -= this.OnPreviewDragEnter;
                oldElement.PreviewDragOver -= this.OnPreviewDragOver;
                oldElement.DragLeave -= this.OnDragLeave;
            }

            if (newElement != null)
            {
                newElement.AllowDrop = this.AllowDrop;
                newElement.PreviewMouseLeftButtonDown += this.OnPreviewMouseLeftButtonDown;
                newElement.PreviewMouseMove += this.OnPreviewMouseMove;
                newElement.PreviewMouseLeftButtonUp += this.OnPreviewMouseLeftButtonUp;
                newElement.PreviewDrop += this.OnPreviewDrop;
                newElement.PreviewQueryContinueDrag += this.OnPreviewQueryContinueDrag;
                newElement.PreviewDragEnter += this.OnPreviewDragEnter;
                newElement.PreviewDragOver += this.OnPreviewDragOver;
                newElement.DragLeave += this.OnDragLeave;
            }
        }

        /// <summary>
        /// Dispose of any resources associated with the adorners.
        /// </summary>
        protected virtual void OnAdornersDetached()
        {
        }

        protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
        {
            base.OnGiveFeedback(e);

            // Before the first PreviewDragOver there is no candidate, so the cursor is left to the
            // default feedback.
            if (this.dropCandidate == null)
            {
                return;
            }

            // The default cursors are kept only for a valid target; otherwise the No cursor is
            // forced and the event is marked handled so WPF does not replace it.
            bool isValid = this.IsValidDropDestination(this.dropCandidate);
            e.UseDefaultCursors = isValid;

            if (!isValid)
            {
                Mouse.SetCursor(Cursors.No);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the element's DataContext as the drag payload; a null element or a null
        /// DataContext yields null, and a null payload means no drag is started.
        /// </summary>
        protected virtual object GetDragData(FrameworkElement element)
        {
            return element?.DataContext;
        }

        /// <summary>
        /// Every candidate is accepted unless a subclass overrides this; the result decides both
        /// the "not allowed" cursor and whether a drop is delivered.
        /// </summary>
        protected virtual bool IsValidDropDestination(FrameworkElement element)
        {
            return true;
        }

        /// <summary>
        /// Event handler for the PreviewMouseLeftButtonDown events.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var itemsControl = sender as T;
            // The null check is on sender, not on the cast result, so a sender that is not a T
            // fails at the hit test below.
            if (sender != null)
            {
                // Get the mouse XY coords.
                var position = e.GetPosition(itemsControl);

                // Find the element we want to drag from the sender
                var resolvedEl = itemsControl.InputHitTest(position) as UIElement;

                // Only a press on or inside a TAncestor element arms a drag; presses on empty
                // space or scroll bars return with isMouseDown still false.
                var draggedItem = resolvedEl.FindAncestor<TAncestor>();
                if (draggedItem == null)
                {
                    return;
                }

                // With no CanDrag set every item is draggable; otherwise it decides from the
                // item's DataContext.
                if (this.CanDrag != null && !this.CanDrag(draggedItem.DataContext))
                {
                    return;
                }

                // Flag so PreViewMouseMove can check if this is even worthy of a drag drop
                // operation.
                this.isMouseDown = true;

                // Keep track of this so we know where to create our adorner for it.
                this.dragStartPosition = position;
            }
        }

        /// <summary>
        /// Event handler for the PreviewMouseMove event.
        /// </summary>
        private void OnPreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.isMouseDown)
            {
                var itemsControl = (T)sender;

                var dragEndPosition = e.GetPosition(itemsControl);

                // A drag begins only once the pointer moves past the system drag threshold on
                // either axis, so a plain click still selects.
                if (!this.IsDragging)
                {
                    // If the left mouse button was down when OnPreviewMouseLeftButtonDown was
                    // triggered, wait until the mouse moves before actually beginning a drag.
                    if (Math.Abs(dragEndPosition.X - this.dragStartPosition.X)
                       > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(dragEndPosition.Y - this.dragStartPosition.Y)
                       > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Find the element to drag from the position of the item where the
                        // mouse was down.
                        var resolvedEl =
                          itemsControl.InputHitTest(this.dragStartPosition) as UIElement;

                        // The hit test uses the press position, not the current one, so the
                        // dragged item is the one that was pressed even if the pointer has left
                        // it.
                        var draggedUIElement = resolvedEl.FindAncestor<TAncestor>();
                        this.DragData = this.GetDragData(draggedUIElement);

                        if (this.DragData != null)
                        {
                            // If the source of the drag is valid, fire.
                            DragStarted(itemsControl);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the PreviewMouseLeftButtonUp event.
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            // A release before the threshold is crossed leaves no drag, so the armed state is
            // cleared here.
            ResetState((T)sender);
        }

        /// <summary>
        /// Event handler for the PreviewDrop event.
        /// </summary>
        private void OnPreviewDrop(object sender, DragEventArgs e)
        {
            // A drop that did not start here, such as files from the shell, is left unhandled and
            // passes on to other handlers.
            if (this.DragData == null)
            {
                e.Data.GetFormats();
                e.Data.GetData("FileDrop");
                return;
            }

            // The candidate is the last one set by PreviewDragOver; the payload is read back by
            // its runtime type, so only a matching DataObject reaches OnDataDrop.
            if (this.IsValidDropDestination(this.dropCandidate))
            {
                var type = this.DragData.GetType();

                if (e.Data.GetDataPresent(type))
                {
                    var data = e.Data.GetData(type);
                    this.OnDataDrop(data);
                }
            }

            // Adorners are removed on every drop from this drag, valid or not, before the routed
            // event is marked handled.
            this.DetachDragAdorners();
            this.dropCandidate = null;
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for the PreviewQueryContinueDrag event.
        /// </summary>
        private void OnPreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (e.EscapePressed)
            {
                // Escape cancels the drag; state and adorners are cleared here because no drop or
                // leave will follow.
                e.Action = DragAction.Cancel;
                this.ResetState((T)sender);

                this.DetachDragAdorners();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Event handler for the PreviewDragEnter event.
        /// </summary>
        private void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // If the source data matches that which has been dragged, create our adorner again.
            if (this.DragData != null)
            {
                // Adorners are built only on the first enter; later enters reuse them unless
                // DragLeave removed them first.
                var position = e.GetPosition(this.DecoratedUIElement);
                this.InitializeDragAdorner(position, e);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Event handling for PreviewDragOver, fires when an item is dragged over the drop
        /// destination - continuously.
        /// </summary>
        private void OnPreviewDragOver(object sender, DragEventArgs e)
        {
            if (this.DragData != null)
            {
                var position = e.GetPosition(this.DecoratedUIElement);

                // If there is an active drag adorner, move it along with the mouse position.
                this.UpdateDragPosition(position, e);

                // The candidate is recomputed on every move so OnGiveFeedback and OnPreviewDrop
                // judge the element now under the pointer.
                var element = (sender as T).InputHitTest(position) as UIElement;
                this.dropCandidate = element.FindAncestor<TAncestor>();
            }
        }

        /// <summary>
        /// Event handling for OnDragLeave.
        /// </summary>
        private void OnDragLeave(object sender, DragEventArgs e)
        {
            if (this.DragData != null)
            {
                // Leaving destroys the adorners; entering again rebuilds them through
                // InitializeDragAdorner.
                this.DetachDragAdorners();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Performs the actual drag drop and eventual reset.
        /// </summary>
        private void DragStarted(T itemsControl)
        {
            // IsDragging is set before DoDragDrop so the mouse-move handler does not start a
            // second drag.
            this.IsDragging = true;

            // Create the drag data, there may be a better way to transport this data rather
            // than casting from object.
            var dragData = new DataObject(this.DragData);

            // Begin the actual drag drop operation, allow the decorated ItemsControl to handle
            // drag over so we can handle the different presentation in each ItemsControl,
            // just save us some bother when we're handling the move / remove action for
            // items.
            DragDrop.DoDragDrop(itemsControl, dragData, DragDropEffects.Move);
            // Reset again after drag, to prevent any issues caused when the mouse up, etc
            // events are consumed by other handlers etc.
            this.ResetState(itemsControl);
        }

        /// <summary>
        /// Initializes the drag adornement and adds it to the AdornerLayer.
        /// </summary>
        private void InitializeDragAdorner(Point position, DragEventArgs args)
        {
            // The null check keeps adorners from being added twice; a null array from the subclass
            // leaves the layer unchanged.
            if (this.itemAdorners == null)
            {
                var layer = this.GetAdornerLayer();
                this.itemAdorners = this.CreateAdornerInstances();

                if (this.itemAdorners != null)
                {
                    foreach (var adorner in this.itemAdorners)
                    {
                        layer.Add(adorner);
                    }
                }

                this.UpdateDragPosition(position, args);
            }
        }

        /// <summary>
        /// Updates the position of the current drag adorner if not null.
        /// </summary>
        private void UpdateDragPosition(Point position, DragEventArgs args)
        {
            var layer = this.GetAdornerLayer();

            if (this.itemAdorners != null)
            {
                foreach (var adorner in this.itemAdorners)
                {
                    adorner.UpdatePosition(position, args);
                    // The layer is asked to re-render after each move, or the preview would lag
                    // behind the pointer.
                    layer.Update(adorner.AdornedElement);
                }
            }
        }

        /// <summary>
        /// Detaches the drag adorner from its AdornerLayer.
        /// </summary>
        private void DetachDragAdorners()
        {
            if (this.itemAdorners != null)
            {
                var layer = this.GetAdornerLayer();

                foreach (var adorner in this.itemAdorners)
                {
                    layer.Remove(adorner);
                    adorner.Destroy();
                }

                // Setting the array to null lets the next drag enter build a fresh set;
                // OnAdornersDetached runs only when adorners were present.
                this.itemAdorners = null;
                this.OnAdornersDetached();
            }
        }

        /// <summary>
        /// Gets the topmost AdornerLayer of the Window containing the TDecorate ItemsControl.
        /// </summary>
        private AdornerLayer GetAdornerLayer()
        {
            return AdornerLayer.GetAdornerLayer(this.DecoratedUIElement);
        }

        /// <summary>
        /// Each returned adorner goes into the decorated control's adorner layer while the drag is
        /// over it.
        /// </summary>
        protected abstract BaseDragDropAdorner<T>[] CreateAdornerInstances();
        protected abstract object GetDropData();
    }
}
