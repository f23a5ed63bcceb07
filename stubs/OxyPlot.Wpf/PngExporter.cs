// Stand-in for the OxyPlot.Wpf package (not served here): renders a plot model into a bitmap
// and saves it as PNG.
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    public class PngExporter : IExporter
    {
        public double Width { get; set; } = 600;

        public double Height { get; set; } = 400;

        public OxyColor Background { get; set; } = OxyColors.White;

        public BitmapSource ExportToBitmap(IPlotModel model)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                if (Background.IsVisible())
                    dc.DrawRectangle(new SolidColorBrush(Background.ToColor()), null, new Rect(0, 0, Width, Height));
                model.Update(true);
                model.Render(new WpfRenderContext(dc, 1.0), Width, Height);
            }

            // The bitmap is always made at 96 dpi, with one pixel per unit of Width and Height,
            // because this stub has no Resolution setting; the OxyPlot.Wpf PngExporter has a
            // Resolution property that scales the output.
            var bitmap = new RenderTargetBitmap((int)Width, (int)Height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        public void Export(IPlotModel model, Stream stream)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(ExportToBitmap(model)));
            encoder.Save(stream);
        }

        public void ExportToFile(IPlotModel model, string fileName)
        {
            using (var stream = File.Create(fileName))
                Export(model, stream);
        }
    }
}
