namespace MViewer.Окно_заставка.Viev;

/// <summary>Заставка, которую главное окно показывает на время своей загрузки.</summary>
public partial class PreloaderWindow : Window
{
    public PreloaderWindow()
    {
        InitializeComponent();
    }
}
