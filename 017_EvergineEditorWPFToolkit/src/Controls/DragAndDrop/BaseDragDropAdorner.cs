/*
 * Draws one subclass-supplied Visual above a typed element and shifts it by an offset that follows
 * a drag. UpdatePosition stores a point as LeftOffset and TopOffset. GetDesiredTransform adds a
 * translation by those offsets after the transform WPF computes for the adorner. Measure and
 * arrange are handed to the visual when it is a UIElement, and Destroy drops the typed reference
 * to the adorned element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Evergine.Editor.WPF.Toolkit.Controls.DragAndDrop
{
    public abstract class BaseDragDropAdorner<T> : Adorner
       where T : UIElement
    {
        protected BaseDragDropAdorner(T adornedElement)
            : base(adornedElement)
        {
            this.TypedAdornedElement = adornedElement;
        }

        protected abstract Visual Visual { get; }

        public double LeftOffset { get; protected set; }

        public double TopOffset { get; protected set; }

        /// <summary>
        /// One child is reported, so GetVisualChild ignores its index and always returns Visual.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return 1;
            }
        }

        protected T TypedAdornedElement { get; private set; }

        public virtual void UpdatePosition(Point point, DragEventArgs args)
        {
            this.LeftOffset = point.X;
            this.TopOffset = point.Y;
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // The translation is added after the base transform, so a point of (10, 5) moves the
            // drawn visual 10 units right and 5 down from where the adorner would otherwise sit.
            result.Children.Add(new TranslateTransform(this.LeftOffset, this.TopOffset));

            return result;
        }

        public virtual void Destroy()
        {
            this.TypedAdornedElement = null;
        }

        protected override Visual GetVisualChild(int index)
        {
            return this.Visual;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (this.Visual is UIElement visual)
            {
                visual.Measure(constraint);
                return visual.DesiredSize;
            }

            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.Visual is UIElement visual)
            {
                visual.Arrange(new Rect(finalSize));
            }

            return finalSize;
        }
    }
}
