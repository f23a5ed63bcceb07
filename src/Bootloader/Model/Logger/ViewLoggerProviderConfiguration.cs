using MViewer.Bootloader.ViewModels.Controls;
using System.Windows.Threading;

namespace MViewer.Bootloader.Model.Logger
{
    /// <summary>
    /// Defines a configuration for a logger entities and UI.
    /// </summary>
    public class ViewLoggerProviderConfiguration
    {
        /// <summary>
        /// Both values may be null; the logger then skips adding entries.
        /// </summary>
        public Dispatcher? Dispatcher { get; set; }
        public LogViewModel? ViewModel { get; set; }
    }
}
