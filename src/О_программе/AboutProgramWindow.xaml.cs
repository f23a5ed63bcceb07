using MViewer.Core.Helpers;

namespace MViewer.О_программе.Viev;

/// <summary>
/// Окно «О программе». Главное окно создаёт его один раз и показывает по пункту меню, поэтому
/// закрытие только прячет окно.
/// </summary>
public partial class AboutProgramWindow : Window
{
    public AboutProgramWindow()
    {
        InitializeComponent();
        Версия.Text = "Версия " + ProjectInformationHelper.CurrentProjectVersionFull();
    }

    private void Закрыть_Click(object sender, RoutedEventArgs e) => Hide();

    protected override void OnClosing(CancelEventArgs e)
    {
        e.Cancel = true;
        Hide();
        base.OnClosing(e);
    }
}
