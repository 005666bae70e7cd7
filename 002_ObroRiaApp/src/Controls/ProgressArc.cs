using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// Draws an unfilled arc that starts at the top and runs clockwise over Value/Maximum of a full
    /// turn.
    /// </summary>
    public class ProgressArc : Shape
    {
        private static readonly FrameworkPropertyMetadata valueMetadata =
            new FrameworkPropertyMetadata(.0, FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceValue);

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ProgressArc), valueMetadata);

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Keeps Value within 0..Maximum. With Maximum 100, 150 becomes 100 and -5 becomes 0.
        /// </summary>
        private static object CoerceValue(DependencyObject obj, object valueObj)
        {
            var arc = (ProgressArc)obj;
            return Math.Min(Math.Max((double)valueObj, 0), arc.Maximum);
        }

        private static readonly FrameworkPropertyMetadata maximumMetadata =
            new FrameworkPropertyMetadata(100.0, FrameworkPropertyMetadataOptions.AffectsRender, MaximumPropertyChanged, CoerceMaximum);

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ProgressArc), maximumMetadata);

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void MaximumPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            // Ensure that value will be recalculated in case it is out of bounds
            ((ProgressArc)obj).CoerceValue(ValueProperty);
        }

        private static object CoerceMaximum(DependencyObject obj, object max)
        {
            // A negative Maximum is raised to 0.
            return Math.Max((double)max, 0);
        }

        // 1/4 of the unit circle
        private const double Arc90 = Math.PI/2;

        // Angle untransformed (without `Arc90` offset and value change) from the center of the arc to its start
        private const double StartAngle = -Arc90;

        protected override Geometry DefiningGeometry
        {
            get
            {
                var geometry = new StreamGeometry();

                using (var context = geometry.Open())
                {
                    // Radius of the centerline of the arc
                    var radius = Math.Max(0, (Width - StrokeThickness)/2);

                    // Angle untransformed (without `Arc90` offset) from the center of the arc to its end (depends on `Value`)
                    var endAngle = Value/Maximum*Math.PI*2 + StartAngle;

                    // WPF's y axis grows downward, so StartAngle -π/2 points to the top, giving
                    // the point (Width/2, Height/2 - radius).
                    var startPoint = new Point(radius * Math.Cos(StartAngle) + Width/2, radius * Math.Sin(StartAngle) + Height / 2);
                    var endPoint = new Point(radius * Math.Cos(endAngle) + Width/2, radius * Math.Sin(endAngle) + Height / 2);
                    var arcSize = new Size(radius, radius);

                    // The figure is neither filled nor closed, so only the stroke shows.
                    context.BeginFigure(startPoint, false, false);
                    // A full turn ends where it starts, so it is drawn as two half turns.
                    if (Value/Maximum >= 1)
                    {
                        var midPoint = new Point(radius * Math.Cos(StartAngle + Math.PI) + Width/2, radius * Math.Sin(StartAngle + Math.PI) + Height / 2);
                        context.ArcTo(midPoint, arcSize, 0, false, SweepDirection.Clockwise, true, false);
                    }
                    // The large-arc flag must be set once the sweep passes half a turn, or the
                    // shorter arc would be drawn. For example, Value 75 of 100 sweeps 1.5π, so the
                    // flag is true.
                    context.ArcTo(endPoint, arcSize, 0, endAngle - StartAngle > Math.PI,
                        SweepDirection.Clockwise, true, false);
                }

                return geometry;
            }
        }
    }
}
