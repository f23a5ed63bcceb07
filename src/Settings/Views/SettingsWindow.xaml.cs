namespace MViewer.Settings.Views;

/// <summary>
/// Окно настроек программы. Главное окно создаёт его один раз; при закрытии настройки
/// сохраняются, а окно только прячется.
/// </summary>
public partial class SettingsWindow : Window
{
    public SettingsWindow()
    {
        InitializeComponent();
    }

    private void Закрыть_Click(object sender, RoutedEventArgs e) => Close();

    protected override void OnClosing(CancelEventArgs e)
    {
        MViewer.Properties.Settings.Default.Save();
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
