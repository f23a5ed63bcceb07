using System.Windows.Controls;

namespace MViewer.Bluetooth.Templates
{
    /// <summary>
    /// Interaction logic for ServiceView.xaml
    /// </summary>
    public partial class ServiceView : UserControl
    {
        /// <summary>
        /// Builds the visual tree defined in the markup.
        /// </summary>
        public ServiceView()
        {
            InitializeComponent();
        }
    }
}
