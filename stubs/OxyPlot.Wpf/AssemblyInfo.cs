// Stand-in for the OxyPlot.Wpf package (not served here): the XML namespace the windows' XAML uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]
