/*
 * Draws a pie slice in WPF: a wedge from a centre point out to the radius at Rotation degrees,
 * clockwise along the circle for Angle degrees, then back to the centre. Degrees count clockwise
 * from the top, as ComputeCartesianCoordinate maps them. Only Angle is a dependency property, so
 * changing it re-measures and re-renders the shape and raises OnSectorAngleChanged when its
 * whole-degree value changes. CentreX, CentreY, Radius and Rotation are plain properties that are
 * only read at the next geometry rebuild. The application's DisableAnimationRendering flag makes
 * the geometry empty.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalviBex.ScanWizard
{
    public class Sector : Shape
    {
        // Degrees To Radians multiplier
        private const double DEG2RAD_MULTIPLIER = 0.017453292519943295;
                                                                                            /// <summary>
                                                                                            /// Gets or sets the center x-coordinate.
                                                                                            /// </summary>
                                                                                            public double CentreX { get; set; }

                                                                                            /// <summary>
                                                                                            /// Gets or sets the center y-coordinate.
                                                                                            /// </summary>
                                                                                            public double CentreY { get; set; }

                                                                                            /// <summary>
                                                                                            /// Gets or sets the radius.
                                                                                            /// </summary>
                                                                                            public double Radius { get; set; }

                                                                                            /// <summary>
                                                                                            /// Gets or sets the rotation.
                                                                                            /// </summary>
                                                                                            public double Rotation { get; set; }

                                                                                            /// <summary>
                                                                                            /// Gets or sets the angle.
                                                                                            /// </summary>
                                                                                            public double Angle
                                                                                            {
                                                                                                // The value lives in the dependency property store.
                                                                                                // A set value runs AngleChanged and invalidates
                                                                                                // measure and render through the registered metadata
                                                                                                // options.
                                                                                                get => (double)GetValue(AngleProperty);
                                                                                                set => SetValue(AngleProperty, value);
                                                                                            }

                                                                                            /// <summary>
                                                                                            /// AngleProperty DependencyProperty.
                                                                                            /// </summary>
                                                                                            public static readonly DependencyProperty AngleProperty = DependencyProperty.Register(
                                                                                                "Angle",
                                                                                                typeof(double),
                                                                                                typeof(Sector),
                                                                                                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                   FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                                   AngleChanged));

                                                                                            /// <summary>
                                                                                            /// Registered as the AngleProperty change callback,
                                                                                            /// so it runs after every effective change of Angle
                                                                                            /// on any Sector.
                                                                                            /// </summary>
                                                                                            private static void AngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
                                                                                            {
                                                                                                // Convert.ToInt32 rounds to the nearest integer,
                                                                                                // ties to even, so only whole-degree steps count.
                                                                                                // Going from 10.2 to 10.4 gives 10 both times and
                                                                                                // raises nothing. Going from 10.4 to 10.6 gives 10
                                                                                                // and 11 and raises the event.
                                                                                                int newAngle = Convert.ToInt32(e.NewValue);
                                                                                                int oldAngle = Convert.ToInt32(e.OldValue);

                                                                                                if (newAngle != oldAngle)
                                                                                                {
                                                                                                    Sector sector = d as Sector;
                                                                                                    if (sector != null)
                                                                                                    {
                                                                                                        // The arguments carry the current Angle and
                                                                                                        // Rotation. Without subscribers nothing happens.
                                                                                                        sector.OnSectorAngleChanged?.Invoke(sector, new AngleChangedEventArgs
                                                                                                        {
                                                                                                            Angle = sector.Angle,
                                                                                                            Rotation = sector.Rotation
                                                                                                        });
                                                                                                    }
                                                                                                }
                                                                                            }

                                                                                            /// <summary>
                                                                                            /// AngleChanged event handler.
                                                                                            /// </summary>
                                                                                            
                                                                                            public event EventHandler<AngleChangedEventArgs> OnSectorAngleChanged;

                                                                                            /// <summary>
                                                                                            /// Compute Cartesian coordinates
                                                                                            /// </summary>
                                                                                            /// <param name="angle">The angle.</param>
                                                                                            /// <param name="radius">The radius.</param>
                                                                                            /// <returns>Cartesian point</returns>
                                                                                            public static Point ComputeCartesianCoordinate(double angle, double radius)
                                                                                            {
                                                                                                // convert to radians
                                                                                                double angleRad = DEG2RAD_MULTIPLIER * (angle - 90);

                                                                                                // Subtracting 90 degrees makes 0 point up, and
                                                                                                // because WPF's y axis grows downward the angle then
                                                                                                // runs clockwise. With radius 10: angle 0 gives (0,
                                                                                                // -10) at the top, 90 gives (10, 0) on the right,
                                                                                                // and 180 gives (0, 10) at the bottom. The point is
                                                                                                // relative to the origin, and callers offset it by
                                                                                                // the centre.
                                                                                                double x = radius * Math.Cos(angleRad);
                                                                                                double y = radius * Math.Sin(angleRad);

                                                                                                return new Point(x, y);
                                                                                            }

        protected override Geometry DefiningGeometry
        {
            get
            {
                // When this flag is set, the shape gets an empty geometry and draws nothing.
                var drawingDisabled = ((App)Application.Current).DisableAnimationRendering;
                var ret = new StreamGeometry { FillRule = FillRule.EvenOdd };
                if (!drawingDisabled)
                {
                    using (StreamGeometryContext context = ret.Open())
                    {
                        DrawGeometry(context);
                    }

                    // Freezing makes the finished geometry read-only, so WPF can render it without
                    // change tracking. The empty geometry from the disabled path is left unfrozen.
                    ret.Freeze();
                }

                return ret;
            }
        }

        private void DrawGeometry(StreamGeometryContext context)
        {
            // A zero or negative angle leaves the figure empty.
            if (Angle <= 0)
            {
                return;
            }

            Point pCentre = new Point(CentreX, CentreY);
            // Example: with centre (50, 50), radius 50, Rotation 0 and Angle 90, p1 is (50, 0) at
            // the top and p2 is (100, 50) on the right.
            Point p1 = ComputeCartesianCoordinate(Rotation, Radius);
            p1.Offset(CentreX, CentreY);

            Point p2 = ComputeCartesianCoordinate(Rotation + Angle, Radius);
            p2.Offset(CentreX, CentreY);

            // The large-arc flag picks the longer of the two arcs joining p1 and p2. Without it,
            // Angle 270 would draw the 90-degree arc instead.
            bool isLargeAngle = Angle > 180;
            Size outerArcSize = new Size(Radius, Radius);

            // The figure is filled and closed, so after the arc WPF draws the closing line back to
            // the centre itself.
            context.BeginFigure(pCentre, true, true);
            context.LineTo(p1, true, true);
            if (Angle >= 360)
            {
                // A full sweep is traced as two half arcs, since one arc cannot start and end at
                // the same point.
                Point pHalf = ComputeCartesianCoordinate(Rotation + 180, Radius);
                pHalf.Offset(CentreX, CentreY);
                context.ArcTo(pHalf, outerArcSize, 0, false, SweepDirection.Clockwise, true, true);
                // The second half ends where the sweep began. Each half is exactly 180 degrees, so
                // the large-arc flag is cleared. Any angle above 360 also draws one full circle.
                p2 = p1;
                isLargeAngle = false;
            }
            // Using Radius for both arc axes makes the arc circular, and the clockwise sweep
            // matches the clockwise angles from ComputeCartesianCoordinate.
            context.ArcTo(p2, outerArcSize, 0, isLargeAngle, SweepDirection.Clockwise, true, true);
        }
    }
}
