// Stand-in for the OxyPlot.Wpf package (not served here): draws what an OxyPlot model renders
// onto a WPF DrawingContext (the screen for a Plot, a bitmap for the PngExporter).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    internal sealed class WpfRenderContext : RenderContextBase
    {
        private readonly DrawingContext _dc;
        private readonly double _pixelsPerDip;
        private bool _clipped;

        public WpfRenderContext(DrawingContext dc, double pixelsPerDip)
        {
            _dc = dc;
            _pixelsPerDip = pixelsPerDip;
            // This is set for every context, including the one PngExporter uses for images,
            // whereas the OxyPlot.Wpf PngExporter renders with RendersToScreen set to false.
            RendersToScreen = true;
        }

        /// <summary>
        /// The aliased argument is ignored here, so lines are always drawn anti-aliased; OxyPlot's
        /// WPF canvas render context draws an aliased request with aliased edges.
        /// </summary>
        public override void DrawLine(IList<ScreenPoint> points, OxyColor stroke, double thickness,
            double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count < 2 || !stroke.IsVisible() || thickness <= 0) return;
            _dc.DrawGeometry(null, CreatePen(stroke, thickness, dashArray, lineJoin), CreateGeometry(points, false));
        }

        public override void DrawPolygon(IList<ScreenPoint> points, OxyColor fill, OxyColor stroke, double thickness,
            double[] dashArray, LineJoin lineJoin, bool aliased)
        {
            if (points.Count < 2) return;
            var brush = fill.IsVisible() ? CreateBrush(fill) : null;
            var pen = stroke.IsVisible() && thickness > 0 ? CreatePen(stroke, thickness, dashArray, lineJoin) : null;
            if (brush != null || pen != null) _dc.DrawGeometry(brush, pen, CreateGeometry(points, true));
        }

        public override void DrawText(ScreenPoint p, string text, OxyColor fill, string fontFamily, double fontSize,
            double fontWeight, double rotate, HorizontalAlignment halign, VerticalAlignment valign, OxySize? maxSize)
        {
            if (string.IsNullOrEmpty(text) || !fill.IsVisible()) return;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, CreateBrush(fill));
            if (maxSize.HasValue)
            {
                if (!double.IsInfinity(maxSize.Value.Width)) formatted.MaxTextWidth = Math.Max(1, maxSize.Value.Width);
                if (!double.IsInfinity(maxSize.Value.Height)) formatted.MaxTextHeight = Math.Max(1, maxSize.Value.Height);
                formatted.Trimming = TextTrimming.CharacterEllipsis;
            }

            double dx = halign == HorizontalAlignment.Center ? -formatted.Width / 2 : halign == HorizontalAlignment.Right ? -formatted.Width : 0;
            double dy = valign == VerticalAlignment.Middle ? -formatted.Height / 2 : valign == VerticalAlignment.Bottom ? -formatted.Height : 0;

            _dc.PushTransform(new TranslateTransform(p.X, p.Y));
            _dc.PushTransform(new RotateTransform(rotate));
            _dc.DrawText(formatted, new Point(dx, dy));
            _dc.Pop();
            _dc.Pop();
        }

        public override OxySize MeasureText(string text, string fontFamily, double fontSize, double fontWeight)
        {
            if (string.IsNullOrEmpty(text)) return OxySize.Empty;
            var formatted = Format(text, fontFamily, fontSize, fontWeight, Brushes.Black);
            return new OxySize(formatted.Width, formatted.Height);
        }

        public override bool SetClip(OxyRect clippingRect)
        {
            ResetClip();
            _dc.PushClip(new RectangleGeometry(new Rect(clippingRect.Left, clippingRect.Top, clippingRect.Width, clippingRect.Height)));
            _clipped = true;
            return true;
        }

        public override void ResetClip()
        {
            if (!_clipped) return;
            _dc.Pop();
            _clipped = false;
        }

        private FormattedText Format(string text, string fontFamily, double fontSize, double fontWeight, Brush brush)
        {
            var weight = fontWeight > 0 ? FontWeight.FromOpenTypeWeight((int)Math.Min(999, fontWeight)) : System.Windows.FontWeights.Normal;
            var typeface = new Typeface(new FontFamily(fontFamily ?? "Segoe UI"), FontStyles.Normal, weight, FontStretches.Normal);
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                fontSize > 0 ? fontSize : 12, brush, _pixelsPerDip);
        }

        private static Brush CreateBrush(OxyColor color)
        {
            var brush = new SolidColorBrush(color.ToColor());
            brush.Freeze();
            return brush;
        }

        private static Pen CreatePen(OxyColor color, double thickness, double[] dashArray, LineJoin lineJoin)
        {
            var pen = new Pen(CreateBrush(color), thickness)
            {
                LineJoin = lineJoin == LineJoin.Round ? PenLineJoin.Round : lineJoin == LineJoin.Bevel ? PenLineJoin.Bevel : PenLineJoin.Miter,
            };
            // WPF counts dashes in line widths, OxyPlot in device units.
            if (dashArray != null && dashArray.Length > 0)
                pen.DashStyle = new DashStyle(dashArray.Select(d => d / thickness), 0);
            pen.Freeze();
            return pen;
        }

        private static StreamGeometry CreateGeometry(IList<ScreenPoint> points, bool closed)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(points[0].X, points[0].Y), closed, closed);
                context.PolyLineTo(points.Skip(1).Select(p => new Point(p.X, p.Y)).ToList(), true, true);
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
