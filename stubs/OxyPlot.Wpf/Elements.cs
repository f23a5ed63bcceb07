// Stand-in for the OxyPlot.Wpf package (not served here): what the WPF plot elements share.
// Each element property is a dependency property (so it can be bound); a change is handed on to
// the model at once (so an export right after it sees it) and the owning Plot is redrawn. Only
// the properties that were given a value are handed on.
using System;
using System.Windows;

namespace OxyPlot.Wpf
{
    internal static class Elements
    {
        public static DependencyProperty Register<T>(string name, Type owner) =>
            DependencyProperty.Register(name, typeof(T), owner, new PropertyMetadata(default(T), (d, e) => Changed(d)));

        private static void Changed(DependencyObject element)
        {
            switch (element)
            {
                case Axis axis: axis.Synchronize(); break;
                case Series series: series.Synchronize(); break;
                case Annotation annotation: annotation.Synchronize(); break;
                case Plot plot: plot.SynchronizeProperties(); break;
            }

            (element as Plot ?? (element as FrameworkElement)?.Parent as Plot)?.InvalidatePlotLater();
        }

        /// <summary>Hands the value on when it was set locally, by a binding or by a style.</summary>
        public static void Apply<T>(DependencyObject element, DependencyProperty property, Action<T> set)
        {
            if (DependencyPropertyHelper.GetValueSource(element, property).BaseValueSource > BaseValueSource.Default)
                set((T)element.GetValue(property));
        }
    }
}
