/*
 * Adds rubber-band selection to a ListBox. A left press whose topmost hit visual is the
 * ScrollViewer itself (empty space, not an item) arms the gesture by subscribing move, button-up
 * and lost-focus handlers. The first move shows a rectangle adorner, clears the selection and
 * captures the mouse. Each later move hit-tests the rectangle and selects the ListViewItem
 * containers the test reaches, deselecting those it no longer reaches. Button-up or focus loss
 * unsubscribes the handlers, removes the adorner and releases capture. The selected list is shared
 * between MouseMove and the hit-test filter, and the dependency properties style the rectangle.
 */
using Evergine.Editor.WPF.Toolkit.Helpers;
using Microsoft.Xaml.Behaviors;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Evergine.Editor.WPF.Toolkit.Behaviors
{
    public class ListBoxDragSelectBehavior : Behavior<ListBox>
    {
        /// <summary>
        /// Read once, when the adorner is constructed, and copied onto it; an existing adorner
        /// keeps the value it had.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty =
                                                 DependencyProperty.Register("Opacity", typeof(double), typeof(ListBoxDragSelectBehavior),
                                                                 new PropertyMetadata(0.5));

        /// <summary>
        /// This brush, BorderThickness and Background are read by the adorner on every render, so a
        /// change shows on the next redraw during a drag.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty =
                                                 DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(ListBoxDragSelectBehavior),
                                                                 new PropertyMetadata(new SolidColorBrush(Colors.Blue)));

        public static readonly DependencyProperty BorderThicknessProperty =
                                                 DependencyProperty.Register("BorderThickness", typeof(double), typeof(ListBoxDragSelectBehavior),
                                                                 new PropertyMetadata(1.0));

        public static readonly DependencyProperty BackgroundProperty =
                                                 DependencyProperty.Register("Background", typeof(Brush), typeof(ListBoxDragSelectBehavior),
                                                                 new PropertyMetadata(new SolidColorBrush(Colors.AliceBlue)));

        /// <summary>
        /// When false, a left press only gives the list keyboard focus and never arms a drag.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(ListBoxDragSelectBehavior),
                new PropertyMetadata(true));

        /// <summary>
        /// False from the press until the first move; true once the rectangle is shown and the
        /// mouse is captured.
        /// </summary>
        private bool isDragging = false;
        private SelectionAdorner adorner;
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Containers hit by the latest hit-test pass, rebuilt on every move after the first.
        /// </summary>
        private List<ListViewItem> selected;
        /// <summary>
        /// Press position in ListBox coordinates, used only to find out what was clicked.
        /// </summary>
        private Point downPoint;

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)GetValue(BorderBrushProperty); }
            set { SetValue(BorderBrushProperty, value); }
        }

        public double BorderThickness
        {
            get { return (double)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.PreviewMouseLeftButtonDown += AssociatedObject_MouseDown;
            this.CreateAdorner();
        }

        /// <summary>
        /// Looks for an adorner layer above the ListBox. If none is found, it walks the visual
        /// descendants and stops at the first ItemsPresenter that has one. The adorner is still
        /// built on the last visual tried even when no layer was found; adornerLayer then stays
        /// null, so the next armed press retries.
        /// </summary>
        private void CreateAdorner()
        {
            UIElement visual = this.AssociatedObject;
            this.adornerLayer = AdornerLayer.GetAdornerLayer(visual);
            if (this.adornerLayer == null)
            {
                var descendants = this.AssociatedObject.GetVisualDescendants();
                foreach (var descendant in descendants)
                {
                    if (descendant is ItemsPresenter)
                    {
                        visual = descendant as ItemsPresenter;
                        this.adornerLayer = AdornerLayer.GetAdornerLayer(visual);
                        if (this.adornerLayer != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (visual != null)
            {
                this.adorner = new SelectionAdorner(visual, this);
            }
        }

        protected override void OnDetaching()
        {
            this.adorner = null;
            this.adornerLayer = null;

            this.AssociatedObject.PreviewMouseLeftButtonDown -= AssociatedObject_MouseDown;
            base.OnDetaching();
        }

        /// <summary>
        /// Presses on an item hit a visual other than the ScrollViewer and fall through to normal
        /// ListBox selection.
        /// </summary>
        private void AssociatedObject_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.IsEnabled)
            {
                this.downPoint = e.GetPosition(this.AssociatedObject);
                var hitResult = VisualTreeHelper.HitTest(this.AssociatedObject, this.downPoint);
                var hitType = hitResult.VisualHit.GetType();
                if (hitType == typeof(ScrollViewer))
                {
                    // Builds the adorner again if no layer was available at attach time.
                    if (this.adornerLayer == null)
                    {
                        this.CreateAdorner();
                    }

                    // Giving the list keyboard focus first lets a later focus loss end the gesture
                    // via LostFocus.
                    Keyboard.Focus(this.AssociatedObject);
                    this.AssociatedObject.MouseLeftButtonUp += AssociatedObject_MouseLeftButtonUp;
                    this.AssociatedObject.MouseMove += AssociatedObject_MouseMove;
                    this.AssociatedObject.LostFocus += AssociatedObject_LostFocus;
                    // Reset so the first move starts a fresh rectangle.
                    this.isDragging = false;
                }
            }
            else
            {
                Keyboard.Focus(this.AssociatedObject);
            }
        }

        /// <summary>
        /// Ends the gesture the same way as releasing the button; the null arguments are never read
        /// by that handler.
        /// </summary>
        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            this.AssociatedObject_MouseLeftButtonUp(sender, null);
        }

        /// <summary>
        /// Unsubscribing here means each press arms at most one gesture. If no move happened,
        /// nothing was shown or captured, so only the handlers are removed.
        /// </summary>
        private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.AssociatedObject.MouseLeftButtonUp -= AssociatedObject_MouseLeftButtonUp;
            this.AssociatedObject.MouseMove -= AssociatedObject_MouseMove;
            this.AssociatedObject.LostFocus -= AssociatedObject_LostFocus;

            if (this.isDragging == true)
            {
                this.adornerLayer.Remove(this.adorner);
                this.AssociatedObject.ReleaseMouseCapture();
                this.isDragging = false;
            }
        }

        /// <summary>
        /// Coordinates are taken relative to the adorned element, the same space used for the
        /// rectangle and the hit test.
        /// </summary>
        private void AssociatedObject_MouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(this.adorner.AdornedElement);
            if (this.isDragging == false)
            {
                // First move: both corners are anchored at the current point, so the rectangle
                // starts where the pointer first moved rather than at the press. Removing before
                // adding keeps the adorner in the layer exactly once. Capturing the mouse keeps
                // move and button-up events arriving when the pointer leaves the list.
                this.isDragging = true;
                this.adorner.StartPoint = position;
                this.adorner.EndPoint = position;
                this.adornerLayer.Remove(this.adorner);
                this.adornerLayer.Add(this.adorner);
                this.AssociatedObject.UnselectAll();
                this.selected = new List<ListViewItem>();
                this.AssociatedObject.CaptureMouse();
            }
            else
            {
                // Rect normalises its two corners, so dragging up or left works. For example,
                // start (100,80) and end (40,20) give a rect at (40,20) sized 60 by 60.
                this.adorner.EndPoint = position;
                this.adorner.InvalidateVisual();

                // Snapshot of the previous pass. The filter refills selected and sets IsSelected
                // on every container it reaches.
                var cache = this.selected.ToArray();
                this.selected.Clear();

                HitTestParameters hitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(new Rect(this.adorner.StartPoint, this.adorner.EndPoint)));
                VisualTreeHelper.HitTest(this.adorner.AdornedElement, SelectHitTestFilterFunc, new HitTestResultCallback(SelectResultCallback), hitTestParameters);

                // Deselects containers reached last pass but not this one.
                foreach (var item in cache)
                {
                    if (!this.selected.Contains(item))
                    {
                        item.IsSelected = false;
                    }
                }

                // Also deselects any other selected item whose container is a ListViewItem outside
                // this pass. ToArray is needed because changing IsSelected alters SelectedItems
                // during enumeration; items whose container is not a ListViewItem are left as they
                // are.
                foreach (var item in this.AssociatedObject.SelectedItems.Cast<object>().ToArray())
                {
                    var listViewItem = this.AssociatedObject.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (listViewItem != null && !this.selected.Contains(listViewItem))
                    {
                        listViewItem.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Continues through every result; the selecting is done in the filter.
        /// </summary>
        private HitTestResultBehavior SelectResultCallback(HitTestResult result)
        {
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// Selects each ListViewItem the walk reaches. Skipping its children means an item is added
        /// once, however many of its parts lie under the rectangle.
        /// </summary>
        private HitTestFilterBehavior SelectHitTestFilterFunc(DependencyObject potentialHitTestTarget)
        {
            if (potentialHitTestTarget is ListViewItem)
            {
                ListViewItem listviewItem = potentialHitTestTarget as ListViewItem;
                listviewItem.IsSelected = true;
                this.selected.Add(listviewItem);
                return HitTestFilterBehavior.ContinueSkipChildren;
            }

            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Draws the rectangle between StartPoint and EndPoint in the adorned element's
        /// coordinates, using the owning behavior's brushes and thickness.
        /// </summary>
        private class SelectionAdorner : Adorner
        {
            private readonly ListBoxDragSelectBehavior selectBehavior;

            public Point StartPoint { get; set; }

            public Point EndPoint { get; set; }

            public SelectionAdorner(UIElement adornedElement, ListBoxDragSelectBehavior selectBehavior)
                : base(adornedElement)
            {
                this.selectBehavior = selectBehavior;
                this.Opacity = selectBehavior.Opacity;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                base.OnRender(drawingContext);

                drawingContext.DrawRectangle(
                    this.selectBehavior.Background,
                    new Pen(this.selectBehavior.BorderBrush, this.selectBehavior.BorderThickness),
                    new Rect(this.StartPoint, this.EndPoint));
            }
        }
    }
}
