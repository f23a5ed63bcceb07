// Stand-in for Xceed.Wpf.Toolkit (Extended.Wpf.Toolkit, not served here): the arguments of an up-down spin.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    /// <summary>Raised before an up-down steps its value; setting Handled cancels the step.</summary>
    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction) => Direction = direction;

        public SpinDirection Direction { get; }
    }
}
