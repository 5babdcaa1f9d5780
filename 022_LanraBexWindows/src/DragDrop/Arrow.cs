/*
 * Draws a line from (X1,Y1) to (X2,Y2) as a WPF Shape, with a two-stroke head whose strokes meet
 * at (X2,Y2) and reach back toward (X1,Y1). Six double dependency properties hold the end points
 * and the head size. A change to any of them invalidates measure and render, and WPF then reads
 * DefiningGeometry again. That getter builds a fresh frozen StreamGeometry on each read and passes
 * the drawing to InternalDrawArrowGeometry, which finds the two head points by rotating the head
 * size by the angle of the line.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.ComponentModel;

namespace LanraBex.Windows.DragDrop
{
    /// <summary>
    /// Sealed Shape subclass that supplies only geometry, so stroke, fill and thickness come from
    /// the inherited Shape properties.
    /// </summary>
    public sealed class Arrow : Shape
    {
        #region X1
        /// <summary>
        /// Returns the backing value of the X1 dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double X1
        {
            get { return (double)GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }
        /// <summary>
        /// Every coordinate property defaults to 0.0 and is flagged AffectsMeasure and
        /// AffectsRender, so layout and drawing are redone when it changes; the LengthConverter on
        /// the CLR wrapper lets XAML give the value as a string with a unit.
        /// </summary>
        public static readonly DependencyProperty X1Property =
            DependencyProperty.Register("X1",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region Y1
        /// <summary>
        /// Returns the backing value of the Y1 dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double Y1
        {
            get { return (double)GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }
        public static readonly DependencyProperty Y1Property =
            DependencyProperty.Register("Y1",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region X2
        /// <summary>
        /// Returns the backing value of the X2 dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }
        public static readonly DependencyProperty X2Property =
            DependencyProperty.Register("X2",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender
                                             ));
        #endregion

        #region Y2
        /// <summary>
        /// Returns the backing value of the Y2 dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }
        public static readonly DependencyProperty Y2Property =
            DependencyProperty.Register("Y2",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender
                                             ));
        #endregion

        #region HeadWidth
        /// <summary>
        /// Returns the backing value of the HeadWidth dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double HeadWidth
        {
            get { return (double)GetValue(HeadWidthProperty); }
            set { SetValue(HeadWidthProperty, value); }
        }
        /// <summary>
        /// HeadWidth is the distance from (X2,Y2) back along the line to the outer end of each head
        /// stroke; with the default 0 the strokes stand perpendicular to the line.
        /// </summary>
        public static readonly DependencyProperty HeadWidthProperty =
            DependencyProperty.Register("HeadWidth",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender
                                             ));
        #endregion


        #region HeadHeight
        /// <summary>
        /// Returns the backing value of the HeadHeight dependency property.
        /// </summary>
        [TypeConverter(typeof(LengthConverter))]
        public double HeadHeight
        {
            get { return (double)GetValue(HeadHeightProperty); }
            set { SetValue(HeadHeightProperty, value); }
        }
        /// <summary>
        /// HeadHeight is how far each stroke's outer end sits off the line on either side; with
        /// both head sizes at 0 the head points collapse onto (X2,Y2).
        /// </summary>
        public static readonly DependencyProperty HeadHeightProperty =
            DependencyProperty.Register("HeadHeight",
                                         typeof(double),
                                         typeof(Arrow),
                                         new FrameworkPropertyMetadata((double)0.0,
                                             FrameworkPropertyMetadataOptions.AffectsMeasure |
                                             FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion


        /// <summary>
        /// DefiningGeometry provides the geometry of this element.
        /// It is implemented to return the geometry of an arrow.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            // Each read builds a new geometry from the current property values; nothing is cached
            // between reads.
            get
            {
                // Create a StreamGeometry to describe the arrow.
                StreamGeometry geometry = new StreamGeometry();

                // Use the even-odd fill rule.
                geometry.FillRule = FillRule.EvenOdd;

                // Disposing the context at the end of the using block closes it, which commits the
                // figure to the geometry before it is frozen and returned.
                using (StreamGeometryContext ctx = geometry.Open())
                {
                    InternalDrawArrowGeometry(ctx);
                }

                // Freeze the geometry for performance benefits.
                geometry.Freeze();
                return geometry;
            }
        }

        /// <summary>
        /// Writes one open figure into the context: the line from (X1,Y1) to (X2,Y2), then the two
        /// head strokes, returning to (X2,Y2) between them.
        /// </summary>
        private void InternalDrawArrowGeometry(StreamGeometryContext context)
        {
            // Compute the angle of the arrow line.
            double theta = Math.Atan2(Y1 - Y2, X1 - X2);

            // Compute sine and cosine.
            double sint = Math.Sin(theta);
            // Theta is the direction from (X2,Y2) toward (X1,Y1); when both points coincide
            // Math.Atan2(0, 0) returns 0, so the head then opens toward +X.
            double cost = Math.Cos(theta);

            // the tip of the arrow
            Point pt0 = new Point(X1, Y1);

            // arrow line end point
            Point pt1 = new Point(X2, Y2);

            // pt2 is the vector (HeadWidth, HeadHeight) rotated by theta and added to (X2,Y2).
            // Example: (X1,Y1)=(0,0), (X2,Y2)=(10,0), HeadWidth=3, HeadHeight=2 give theta=π,
            // cos=-1, sin=0, so pt2 = (10-3, 0-2) = (7,-2).
            Point pt2 = new Point(X2 + (HeadWidth * cost - HeadHeight * sint),
                Y2 + (HeadWidth * sint + HeadHeight * cost));

            // pt3 is the vector (HeadWidth, -HeadHeight) rotated the same way, the mirror of pt2
            // across the line; in the same example pt3 = (10-3, 0+2) = (7,2).
            Point pt3 = new Point(X2 + (HeadWidth * cost + HeadHeight * sint),
                Y2 - (HeadHeight * cost - HeadWidth * sint));

            // The figure starts at (X1,Y1), is marked filled and left open, so no closing segment
            // is stroked back to the start.
            context.BeginFigure(pt0, true, false);
            context.LineTo(pt1, true, true);
            context.LineTo(pt2, true, true);
            // Going back to pt1 before drawing to pt3 makes both head strokes start at (X2,Y2)
            // within a single figure.
            context.LineTo(pt1, true, true);
            context.LineTo(pt3, true, true);
        }
    }
}
