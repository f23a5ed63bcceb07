namespace MViewer;

/// <summary>Окно «Об устройстве»: показывает сведения, прочитанные из устройства.</summary>
public partial class DeviceInformationWindow : Window
{
    public DeviceInformationWindow()
    {
        InitializeComponent();
    }
}
