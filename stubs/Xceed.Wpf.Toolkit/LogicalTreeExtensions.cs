// Stand-in for Xceed.Wpf.AvalonDock (shipped in the Extended.Wpf.Toolkit package, which is not served
// here): the logical-tree helper MViewer calls.
using System.Windows;

namespace Xceed.Wpf.AvalonDock.Controls
{
    public static class Extentions
    {
        /// <summary>The nearest logical ancestor of type T, or null when there is none.</summary>
        public static T FindLogicalAncestor<T>(this DependencyObject element) where T : class
        {
            for (var parent = LogicalTreeHelper.GetParent(element); parent != null; parent = LogicalTreeHelper.GetParent(parent))
            {
                if (parent is T found) return found;
            }
            return null;
        }
    }
}
