// Stand-in for Syncfusion's SfCircularProgressBar, written for lorvaNia: the package is not served
// here. It draws a ring (a pie when TrackInnerRadius is 0) filled to Progress out of Maximum.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.ProgressBar
{
    public class SfCircularProgressBar : FrameworkElement
    {
        public static readonly DependencyProperty MaximumProperty = Register(nameof(Maximum), 100.0);
        public static readonly DependencyProperty ProgressProperty = Register(nameof(Progress), 0.0);
        public static readonly DependencyProperty ShowProgressValueProperty = Register(nameof(ShowProgressValue), false);
        public static readonly DependencyProperty TrackInnerRadiusProperty = Register(nameof(TrackInnerRadius), 0.8);
        public static readonly DependencyProperty TrackOuterRadiusProperty = Register(nameof(TrackOuterRadius), 1.0);
        public static readonly DependencyProperty ProgressColorProperty = Register(nameof(ProgressColor), (Brush)Brushes.SteelBlue);
        public static readonly DependencyProperty TrackColorProperty = Register(nameof(TrackColor), (Brush)Brushes.LightGray);

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(SfCircularProgressBar),
                new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
        public bool ShowProgressValue { get => (bool)GetValue(ShowProgressValueProperty); set => SetValue(ShowProgressValueProperty, value); }
        /// <summary>The inner edge of the ring as a fraction of the control's radius.</summary>
        public double TrackInnerRadius { get => (double)GetValue(TrackInnerRadiusProperty); set => SetValue(TrackInnerRadiusProperty, value); }
        /// <summary>The outer edge of the ring as a fraction of the control's radius.</summary>
        public double TrackOuterRadius { get => (double)GetValue(TrackOuterRadiusProperty); set => SetValue(TrackOuterRadiusProperty, value); }
        public Brush ProgressColor { get => (Brush)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        public Brush TrackColor { get => (Brush)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            double outer = radius * TrackOuterRadius;
            double inner = radius * TrackInnerRadius;
            double middle = (outer + inner) / 2;
            double thickness = outer - inner;
            if (middle <= 0 || thickness <= 0)
            {
                return;
            }

            drawingContext.DrawEllipse(null, new Pen(TrackColor, thickness), center, middle, middle);

            double fraction = Maximum > 0 ? Math.Clamp(Progress / Maximum, 0, 1) : 0;
            var progressPen = new Pen(ProgressColor, thickness);
            if (fraction >= 1)
            {
                drawingContext.DrawEllipse(null, progressPen, center, middle, middle);
            }
            else if (fraction > 0)
            {
                // The arc starts at the top and runs clockwise.
                double angle = fraction * 2 * Math.PI;
                var start = new Point(center.X, center.Y - middle);
                var end = new Point(center.X + middle * Math.Sin(angle), center.Y - middle * Math.Cos(angle));
                var arc = new StreamGeometry();
                using (StreamGeometryContext context = arc.Open())
                {
                    context.BeginFigure(start, false, false);
                    context.ArcTo(end, new Size(middle, middle), 0, fraction > 0.5, SweepDirection.Clockwise, true, false);
                }
                drawingContext.DrawGeometry(null, progressPen, arc);
            }

            if (ShowProgressValue)
            {
                var text = new FormattedText(Progress.ToString("0", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), Math.Max(radius / 3, 8), Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, new Point(center.X - text.Width / 2, center.Y - text.Height / 2));
            }
        }
    }
}
