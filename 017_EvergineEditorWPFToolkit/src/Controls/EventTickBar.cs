/*
 * Draws a marker for each value in CueTimeCollection on top of a TickBar. Each value is placed
 * along the bar by where it falls between the bar's Minimum and Maximum. All three properties use
 * AffectsRender, so assigning a new value to any of them makes OnRender run again. Adding or
 * removing items in the current list does not change the property value, so it triggers no redraw.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Evergine.Editor.WPF.Toolkit.Controls
{
    public class EventTickBar : TickBar
    {
        /// <summary>
        /// Holds the cue values, in the same units as the TickBar's Minimum and Maximum.
        /// </summary>
        public static readonly DependencyProperty CueTimeCollectionProperty =
        DependencyProperty.Register(nameof(CueTimeCollection), typeof(List<float>), typeof(EventTickBar), new FrameworkPropertyMetadata(new List<float>(), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CueBrushProperty =
        DependencyProperty.Register("CueBrush", typeof(SolidColorBrush), typeof(EventTickBar), new FrameworkPropertyMetadata(Brushes.White, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CueThicknessProperty =
        DependencyProperty.Register("CueThickness", typeof(double), typeof(EventTickBar), new FrameworkPropertyMetadata(3.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public List<float> CueTimeCollection
        {
            get => (List<float>)this.GetValue(CueTimeCollectionProperty);
            set => this.SetValue(CueTimeCollectionProperty, value);
        }

        public SolidColorBrush CueBrush
        {
            get => (SolidColorBrush)this.GetValue(CueBrushProperty);
            set => this.SetValue(CueBrushProperty, value);
        }

        public double CueThickness
        {
            get => (double)this.GetValue(CueThicknessProperty);
            set => this.SetValue(CueThicknessProperty, value);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // A null or empty list leaves the bar blank.
            if (this.CueTimeCollection == null || this.CueTimeCollection.Count == 0)
            {
                return;
            }

            // The outline uses the same brush as the fill, with a width of 1.
            Pen pen = new(this.CueBrush, 1.0);
            Size size = new Size(this.ActualWidth, this.ActualHeight);
            // ReservedSpace is taken off only when some width remains. For example, with a width
            // of 200 and ReservedSpace of 10, the usable width is 190, and cues run from x = 5 to
            // x = 195.
            if (size.Width - this.ReservedSpace > 0.0)
            {
                size.Width -= this.ReservedSpace;
            }

            Point startPoint = default(Point);
            Point endPoint = default(Point);
            startPoint.X = this.ReservedSpace * 0.5;
            startPoint.Y = size.Height;
            endPoint.X = size.Width + (this.ReservedSpace * 0.5);
            endPoint.Y = size.Height;

            foreach (float cueTime in this.CueTimeCollection)
            {
                // Maps the cue linearly into the range. With Minimum 0, Maximum 10 and a cue of
                // 2.5, the ratio is 0.25, so in the example above x = 5 + 190 * 0.25 = 52.5. A cue
                // outside Minimum..Maximum gives a ratio outside 0..1 and is drawn past the ends.
                double ratio = (cueTime - this.Minimum) / (this.Maximum - this.Minimum);
                double x = startPoint.X + ((endPoint.X - startPoint.X) * ratio);
                StreamGeometry streamGeometry = new StreamGeometry();
                streamGeometry.FillRule = FillRule.EvenOdd;

                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    // The figure is a pin. A stem runs from the bottom up to half height, ends in
                    // a point, and opens into a box 2 * CueThickness wide that fills the top 40%
                    // of the height. Because the figure is closed, the last segment returns to the
                    // bottom point.
                    streamGeometryContext.BeginFigure(new Point(x + (this.CueThickness * 0.0), 1.0 * size.Height), isFilled: true, isClosed: true);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * 0.0), 0.5 * size.Height), isStroked: true, isSmoothJoin: false);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * 1.0), 0.4 * size.Height), isStroked: true, isSmoothJoin: false);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * 1.0), 0.0 * size.Height), isStroked: true, isSmoothJoin: false);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * -1.0), 0.0 * size.Height), isStroked: true, isSmoothJoin: false);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * -1.0), 0.4 * size.Height), isStroked: true, isSmoothJoin: false);
                    streamGeometryContext.LineTo(new Point(x + (this.CueThickness * 0.0), 0.5 * size.Height), isStroked: true, isSmoothJoin: false);
                }

                // Freezing makes the geometry read-only, so WPF does not track it for changes when
                // it is drawn.
                streamGeometry.Freeze();
                dc.DrawGeometry(this.CueBrush, pen, streamGeometry);
                // With SnapsToDevicePixels set, the same pin is drawn a second time, shifted half
                // a unit to the right.
                if (this.SnapsToDevicePixels)
                {
                    StreamGeometry streamGeometry2 = new StreamGeometry();
                    streamGeometry2.FillRule = FillRule.EvenOdd;

                    using (StreamGeometryContext streamGeometryContext2 = streamGeometry2.Open())
                    {
                        streamGeometryContext2.BeginFigure(new Point(x + 0.5 + (this.CueThickness * 0.0), 1.0 * size.Height), isFilled: true, isClosed: true);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * 0.0), 0.5 * size.Height), isStroked: true, isSmoothJoin: false);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * 1.0), 0.4 * size.Height), isStroked: true, isSmoothJoin: false);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * 1.0), 0.0 * size.Height), isStroked: true, isSmoothJoin: false);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * -1.0), 0.0 * size.Height), isStroked: true, isSmoothJoin: false);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * -1.0), 0.4 * size.Height), isStroked: true, isSmoothJoin: false);
                        streamGeometryContext2.LineTo(new Point(x + 0.5 + (this.CueThickness * 0.0), 0.5 * size.Height), isStroked: true, isSmoothJoin: false);
                    }

                    streamGeometry2.Freeze();
                    dc.DrawGeometry(this.CueBrush, pen, streamGeometry2);
                }
            }
        }
    }
}
