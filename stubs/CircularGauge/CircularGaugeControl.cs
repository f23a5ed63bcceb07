// Stand-in for the CircularGauge package, which is not served by any registry here: the dial gauge of
// the control panel. It draws a 270° scale from MinValue to MaxValue, a pointer at CurrentValue and
// DialText, with the sizes and colours the panel sets; its Content shows on top.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CircularGauge
{
    public class CircularGaugeControl : ContentControl
    {
        private const double StartAngle = 135, SweepAngle = 270;
        private const int MajorDivisions = 10, MinorDivisions = 5;

        public static readonly DependencyProperty CurrentValueProperty = Register(nameof(CurrentValue), 0.0);
        public static readonly DependencyProperty MinValueProperty = Register(nameof(MinValue), 0.0);
        public static readonly DependencyProperty MaxValueProperty = Register(nameof(MaxValue), 100.0);
        public static readonly DependencyProperty DialTextProperty = Register(nameof(DialText), string.Empty);
        public static readonly DependencyProperty RadiusProperty = Register(nameof(Radius), 150.0);
        public static readonly DependencyProperty ScaleRadiusProperty = Register(nameof(ScaleRadius), 110.0);
        public static readonly DependencyProperty ScaleLabelRadiusProperty = Register(nameof(ScaleLabelRadius), 95.0);
        public static readonly DependencyProperty RangeIndicatorRadiusProperty = Register(nameof(RangeIndicatorRadius), 120.0);
        public static readonly DependencyProperty PointerLengthProperty = Register(nameof(PointerLength), 85.0);
        public static readonly DependencyProperty PointerThicknessProperty = Register(nameof(PointerThickness), 16.0);
        public static readonly DependencyProperty PointerCapRadiusProperty = Register(nameof(PointerCapRadius), 35.0);
        public static readonly DependencyProperty DialBorderThicknessProperty = Register(nameof(DialBorderThickness), 16.0);
        public static readonly DependencyProperty DialTextOffsetProperty = Register(nameof(DialTextOffset), 60.0);
        public static readonly DependencyProperty DialTextFontSizeProperty = Register(nameof(DialTextFontSize), 16.0);
        public static readonly DependencyProperty ScaleLabelFontSizeProperty = Register(nameof(ScaleLabelFontSize), 12.0);
        public static readonly DependencyProperty DialTextColorProperty = Register(nameof(DialTextColor), Colors.White);
        public static readonly DependencyProperty GaugeBackgroundColorProperty = Register(nameof(GaugeBackgroundColor), Colors.Black);
        public static readonly DependencyProperty ScaleLabelForegroundProperty = Register(nameof(ScaleLabelForeground), Colors.White);
        public static readonly DependencyProperty MajorTickColorProperty = Register(nameof(MajorTickColor), Colors.White);
        public static readonly DependencyProperty MinorTickColorProperty = Register(nameof(MinorTickColor), Colors.White);
        public static readonly DependencyProperty OptimalRangeColorProperty = Register(nameof(OptimalRangeColor), Colors.Transparent);
        public static readonly DependencyProperty BelowOptimalRangeColorProperty = Register(nameof(BelowOptimalRangeColor), Colors.Transparent);
        public static readonly DependencyProperty AboveOptimalRangeColorProperty = Register(nameof(AboveOptimalRangeColor), Colors.Transparent);

        private static DependencyProperty Register<T>(string name, T defaultValue) =>
            DependencyProperty.Register(name, typeof(T), typeof(CircularGaugeControl), new FrameworkPropertyMetadata(defaultValue, FrameworkPropertyMetadataOptions.AffectsRender));

        public double CurrentValue { get => (double)GetValue(CurrentValueProperty); set => SetValue(CurrentValueProperty, value); }
        public double MinValue { get => (double)GetValue(MinValueProperty); set => SetValue(MinValueProperty, value); }
        public double MaxValue { get => (double)GetValue(MaxValueProperty); set => SetValue(MaxValueProperty, value); }
        public string DialText { get => (string)GetValue(DialTextProperty); set => SetValue(DialTextProperty, value); }
        public double Radius { get => (double)GetValue(RadiusProperty); set => SetValue(RadiusProperty, value); }
        public double ScaleRadius { get => (double)GetValue(ScaleRadiusProperty); set => SetValue(ScaleRadiusProperty, value); }
        public double ScaleLabelRadius { get => (double)GetValue(ScaleLabelRadiusProperty); set => SetValue(ScaleLabelRadiusProperty, value); }
        public double RangeIndicatorRadius { get => (double)GetValue(RangeIndicatorRadiusProperty); set => SetValue(RangeIndicatorRadiusProperty, value); }
        public double PointerLength { get => (double)GetValue(PointerLengthProperty); set => SetValue(PointerLengthProperty, value); }
        public double PointerThickness { get => (double)GetValue(PointerThicknessProperty); set => SetValue(PointerThicknessProperty, value); }
        public double PointerCapRadius { get => (double)GetValue(PointerCapRadiusProperty); set => SetValue(PointerCapRadiusProperty, value); }
        public double DialBorderThickness { get => (double)GetValue(DialBorderThicknessProperty); set => SetValue(DialBorderThicknessProperty, value); }
        public double DialTextOffset { get => (double)GetValue(DialTextOffsetProperty); set => SetValue(DialTextOffsetProperty, value); }
        public double DialTextFontSize { get => (double)GetValue(DialTextFontSizeProperty); set => SetValue(DialTextFontSizeProperty, value); }
        public double ScaleLabelFontSize { get => (double)GetValue(ScaleLabelFontSizeProperty); set => SetValue(ScaleLabelFontSizeProperty, value); }
        public Color DialTextColor { get => (Color)GetValue(DialTextColorProperty); set => SetValue(DialTextColorProperty, value); }
        public Color GaugeBackgroundColor { get => (Color)GetValue(GaugeBackgroundColorProperty); set => SetValue(GaugeBackgroundColorProperty, value); }
        public Color ScaleLabelForeground { get => (Color)GetValue(ScaleLabelForegroundProperty); set => SetValue(ScaleLabelForegroundProperty, value); }
        public Color MajorTickColor { get => (Color)GetValue(MajorTickColorProperty); set => SetValue(MajorTickColorProperty, value); }
        public Color MinorTickColor { get => (Color)GetValue(MinorTickColorProperty); set => SetValue(MinorTickColorProperty, value); }
        /// <summary>The band along the scale while CurrentValue lies within MinValue..MaxValue.</summary>
        public Color OptimalRangeColor { get => (Color)GetValue(OptimalRangeColorProperty); set => SetValue(OptimalRangeColorProperty, value); }
        /// <summary>The band while CurrentValue lies below MinValue.</summary>
        public Color BelowOptimalRangeColor { get => (Color)GetValue(BelowOptimalRangeColorProperty); set => SetValue(BelowOptimalRangeColorProperty, value); }
        /// <summary>The band while CurrentValue lies above MaxValue.</summary>
        public Color AboveOptimalRangeColor { get => (Color)GetValue(AboveOptimalRangeColorProperty); set => SetValue(AboveOptimalRangeColorProperty, value); }

        /// <summary>The share of the scale (0..1) where a value sits, held to the scale's ends.</summary>
        private double Share(double value)
        {
            var span = MaxValue - MinValue;
            if (span <= 0 || double.IsNaN(value)) return 0;
            return Math.Max(0, Math.Min(1, (value - MinValue) / span));
        }

        private static Point At(Point centre, double radius, double degrees)
        {
            var radians = degrees * Math.PI / 180;
            return new Point(centre.X + radius * Math.Cos(radians), centre.Y + radius * Math.Sin(radians));
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var centre = new Point(ActualWidth / 2, ActualHeight / 2);
            var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            dc.DrawEllipse(new SolidColorBrush(GaugeBackgroundColor), new Pen(Brushes.DimGray, DialBorderThickness), centre,
                Math.Max(0, Radius - DialBorderThickness / 2), Math.Max(0, Radius - DialBorderThickness / 2));

            var band = CurrentValue < MinValue ? BelowOptimalRangeColor : CurrentValue > MaxValue ? AboveOptimalRangeColor : OptimalRangeColor;
            var arc = new StreamGeometry();
            using (var g = arc.Open())
            {
                g.BeginFigure(At(centre, RangeIndicatorRadius, StartAngle), false, false);
                g.ArcTo(At(centre, RangeIndicatorRadius, StartAngle + SweepAngle), new Size(RangeIndicatorRadius, RangeIndicatorRadius), 0, true, SweepDirection.Clockwise, true, false);
            }
            dc.DrawGeometry(null, new Pen(new SolidColorBrush(band), 6), arc);

            var majorPen = new Pen(new SolidColorBrush(MajorTickColor), 2);
            var minorPen = new Pen(new SolidColorBrush(MinorTickColor), 1);
            var labelBrush = new SolidColorBrush(ScaleLabelForeground);
            for (var i = 0; i <= MajorDivisions * MinorDivisions; i++)
            {
                var angle = StartAngle + SweepAngle * i / (MajorDivisions * MinorDivisions);
                var major = i % MinorDivisions == 0;
                dc.DrawLine(major ? majorPen : minorPen, At(centre, ScaleRadius - (major ? 10 : 5), angle), At(centre, ScaleRadius, angle));
                if (!major) continue;
                var value = MinValue + (MaxValue - MinValue) * i / (MajorDivisions * MinorDivisions);
                var label = new FormattedText(value.ToString("0.##", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), ScaleLabelFontSize, labelBrush, dpi);
                var at = At(centre, ScaleLabelRadius - 10, angle);
                dc.DrawText(label, new Point(at.X - label.Width / 2, at.Y - label.Height / 2));
            }

            if (!string.IsNullOrEmpty(DialText))
            {
                var text = new FormattedText(DialText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), DialTextFontSize, new SolidColorBrush(DialTextColor), dpi);
                dc.DrawText(text, new Point(centre.X - text.Width / 2, centre.Y + DialTextOffset - text.Height / 2));
            }

            var pointerAngle = StartAngle + SweepAngle * Share(CurrentValue);
            var pointerPen = new Pen(Brushes.OrangeRed, PointerThickness) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Triangle };
            dc.DrawLine(pointerPen, centre, At(centre, PointerLength, pointerAngle));
            dc.DrawEllipse(Brushes.DimGray, null, centre, PointerCapRadius, PointerCapRadius);
        }
    }
}
