/*
 * Draws a filled wedge that starts at the top and sweeps clockwise by Value out of 30, colored by
 * how much of the 30 remains. The Value setter picks Fill from four key colors, holding a key
 * color over some ranges and blending linearly between neighbours over others. It then stores the
 * value, which CoerceValue clamps to 0 through 30. Because the metadata affects render, each
 * stored change redraws DefiningGeometry.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ObroRia.App.Controls
{
    public class OTPExpiryRing : Shape
    {
        private static readonly FrameworkPropertyMetadata valueMetadata = new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender, null, CoerceValue);

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(OTPExpiryRing), valueMetadata);

        private Color keyColor1 = (Color)ColorConverter.ConvertFromString("#A8C957");
        private Color keyColor2 = (Color)ColorConverter.ConvertFromString("#AACA00");
        private Color keyColor3 = (Color)ColorConverter.ConvertFromString("#FD7700");
        private Color keyColor4 = (Color)ColorConverter.ConvertFromString("#F81E00");

        public double Value
        {
            get => (double) GetValue(ValueProperty);
            set
            {
                // For example, 22.5 falls in the blend from keyColor1 to keyColor2 with progress
                // -(22.5 - 25) / 5 = 0.5, the midpoint; 11 and 6.5 likewise give 0.5 in their
                // blends.
                if (value > 25)
                    Fill = new SolidColorBrush(keyColor1);

                else if (value > 20)
                    Fill = new SolidColorBrush(interpolateColor(keyColor1, keyColor2, -(value - 25) / 5));

                else if (value > 12)
                    Fill = new SolidColorBrush(keyColor2);

                else if (value > 10)
                    Fill = new SolidColorBrush(interpolateColor(keyColor2, keyColor3, -(value - 12) / 2));

                else if (value > 8)
                    Fill = new SolidColorBrush(keyColor3);

                else if (value > 5)
                    Fill = new SolidColorBrush(interpolateColor(keyColor3, keyColor4, -(value - 8) / 3));

                else
                    Fill = new SolidColorBrush(keyColor4);

                SetValue(ValueProperty, value);
            }
        }

        private static object CoerceValue(DependencyObject obj, object valueObj)
        {
            OTPExpiryRing otpExpiryRing = (OTPExpiryRing) obj;
            return Math.Min(Math.Max((double) valueObj, 0), 30);
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                StreamGeometry geometry = new StreamGeometry();
                using (StreamGeometryContext context = geometry.Open())
                {
                    // Half the width minus 3 leaves a 3-unit margin; the geometry uses the Width
                    // and Height set on the element.
                    double radius = Math.Max(0, Width / 2) - 3;

                    double startAngle = -Math.PI / 2;
                    // Angles run clockwise from -π/2, the top: Value 15 gives π/2, the bottom, a
                    // half turn. Above 15 the sweep passes π and the large-arc flag is set.
                    double endAngle = (Value / 30 * Math.PI * 2) + startAngle;

                    Point startCenter = new Point(Width / 2, Height / 2);
                    Point pointA = new Point(Width / 2 + radius * Math.Cos(startAngle),
                        Height / 2 + radius * Math.Sin(startAngle));
                    Point pointB = new Point(Width / 2 + radius * Math.Cos(endAngle),
                        Height / 2 + radius * Math.Sin(endAngle));

                    Size arcSize = new Size(radius, radius);

                    context.BeginFigure(pointA, true, true);
                    context.ArcTo(pointB, arcSize, 0, endAngle - startAngle > Math.PI, SweepDirection.Clockwise, true, false);
                    // The line back to the center, with the figure closed, turns the arc into a
                    // wedge.
                    context.LineTo(startCenter, false, true);
                }
                return geometry;
            }
        }

        private Color interpolateColor(Color initial, Color final, double progress)
        {
            // Progress 0 returns initial and 1 returns final, with each channel blended
            // separately.
            return Color.FromRgb((byte) (initial.R + (final.R - initial.R) * progress),
                (byte) (initial.G + (final.G - initial.G) * progress),
                (byte) (initial.B + (final.B - initial.B) * progress));
        }
    }
}
