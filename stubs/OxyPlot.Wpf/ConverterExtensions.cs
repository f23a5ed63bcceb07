// Stand-in for the OxyPlot.Wpf package (not served here): conversion between WPF and OxyPlot colours.
using System.Windows.Media;

namespace OxyPlot.Wpf
{
    public static class ConverterExtensions
    {
        public static OxyColor ToOxyColor(this Color color) => OxyColor.FromArgb(color.A, color.R, color.G, color.B);

        public static Color ToColor(this OxyColor color) => Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
