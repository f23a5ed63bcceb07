/*
 * Shows a window of program versions fetched from an update server and lets the user start
 * installing one of them. The constructor calls Наполнить_вкладку_версий, which downloads
 * "Versions.txt" through the shared client in Данные.Обновление_программы. For each listed version
 * it downloads that version's text file and adds a tab holding a download button and the
 * description. Clicking a button writes the chosen version into the shared update state, asks for
 * confirmation, recreates a desktop folder and opens a new Обновление window. Closing the window
 * only hides it, so the same instance and its tabs can be shown again.
 */
using MViewer.Классы.Приложение;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MViewer.LogService;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для AppVersionWindow.xaml
    /// </summary>
    public partial class AppVersionWindow
    {
        public AppVersionWindow()
        {
            InitializeComponent();
            Наполнить_вкладку_версий();
        }

        private void Закрыть_Click(object sender, RoutedEventArgs e) => Hide();

        private void Свернуть_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void Window_Closing(object? sender, CancelEventArgs e)
        {
            // A null argument leaves the close unhandled, so the window really closes in that
            // case.
            if (e == null)
                return;

            // Скрываем окно, а не закрываем
            e.Cancel = true;
            // Закрыть_Click ignores its arguments and only calls Hide, so passing nulls is
            // harmless.
            Закрыть_Click(null, null);
        }

        private static string? GetVersionName(string? buttonName)
        {
            if (buttonName == null)
                return null;

            // Strips the button prefix and every dot, e.g. "Загрузить 1.2.3" becomes "123".
            var Номер_версии = buttonName.Replace("Загрузить ", "").Replace(".", "");

            // Besides returning the number, this creates the shared update object if it is missing
            // and stores the number as the detected version. Callers rely on
            // Данные.Обновление_программы being non-null afterwards.
            Данные.Обновление_программы ??= new Класс_обновления();
            Данные.Обновление_программы.Обнаруженная_версия = Номер_версии;

            return Номер_версии;
        }

        private static void Отобразить_окно_Обновление()
        {
            if (Данные.Обновление_программы == null)
                return;

            // A fresh view model and window are made on every install. The window is kept in
            // Данные so Кнопка_загрузить_Click can see whether it is still open.
            Данные.Модель_обновления = new Обновление_ViewModel();
            Данные.Окно_обновление = new Обновление
            {
                DataContext = Данные.Модель_обновления
            };
            Данные.Окно_обновление.Show();
        }

        private static void Создать_папку_загрузки_обновления()
        {
            if (Данные.Обновление_программы == null)
                return;

            // The path is the Desktop folder plus "MViewer " and the dotless number, e.g.
            // "...\Desktop\MViewer 123".
            Данные.Обновление_программы.Папка_на_рабочем_столе =
                $@"{Environment.GetFolderPath(Environment.SpecialFolder.Desktop)}\MViewer {Данные.Обновление_программы.Обнаруженная_версия}";

            if (!Directory.Exists(Данные.Обновление_программы.Папка_на_рабочем_столе))
            {
                Directory.CreateDirectory(Данные.Обновление_программы.Папка_на_рабочем_столе);
            }
            else
            {
                // An existing folder is deleted recursively with all its contents and then
                // recreated, so the download always starts in an empty folder.
                Directory.Delete(Данные.Обновление_программы.Папка_на_рабочем_столе, true);
                Directory.CreateDirectory(Данные.Обновление_программы.Папка_на_рабочем_столе);
            }
        }

        private void Кнопка_загрузить_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks while an update window is visible, which keeps a second install from
            // starting.
            if (Данные.Окно_обновление is { IsVisible: true })
                return;

            var Кнопка_загрузки_версии = sender as Button;
            var Текст_версии_для_загрузки = Кнопка_загрузки_версии?.Content as string;
            // Rejects a button whose text is only the prefix or is not a string.
            if (string.IsNullOrWhiteSpace(Текст_версии_для_загрузки?.Replace("Загрузить ", "")))
                return;

            var Номер_версии = GetVersionName(Текст_версии_для_загрузки);
            // GetVersionName has already made Обновление_программы non-null. If the number does
            // not parse, TryParse stores 0. Both values are written before the user confirms, so
            // they stay changed even if the dialog is cancelled.
            int.TryParse(Номер_версии, out Данные.Обновление_программы.Обнаруженное_число);

            if (MessageBox.Show(
                    $@"Установить версию {Текст_версии_для_загрузки.Replace("Загрузить ", "")}?",
                    @"Версии MViewer",
                    MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            Logger.Info($"Попытка установки MViewer {Номер_версии}");
            // The folder must exist before the update window opens.
            Создать_папку_загрузки_обновления();
            Отобразить_окно_Обновление();
        }

        private Button? Новая_кнопка_Загрузить(string Название)
        {
            var Кнопка_загрузки = new Button
            {
                Content = $"Загрузить {Название}",
                Width = 200,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // Every version button shares this handler, which reads the version back from the
            // button's Content.
            Кнопка_загрузки.Click += Кнопка_загрузить_Click;

            // Row 0 is the 30-pixel row that Содержимое_вкладки_версии defines for the button.
            Grid.SetRow(Кнопка_загрузки, 0);

            return Кнопка_загрузки;
        }

        private static TextBlock? Новый_текст_описания(string Описание)
        {
            var Шаблон_описания = new TextBlock
            {
                Text = Описание,
                FontSize = 14,
                Foreground = Brushes.LightGray,
                Margin = new Thickness(8, 8, 8, 8),
                TextWrapping = TextWrapping.Wrap
            };

            // Row 2 is the star-sized row that takes the rest of the height.
            Grid.SetRow(Шаблон_описания, 2);

            return Шаблон_описания;
        }

        private Border? Содержимое_вкладки_версии(string Название, string Описание)
        {
            if (string.IsNullOrWhiteSpace(Название) || string.IsNullOrWhiteSpace(Описание))
                return null;

            if (Новая_кнопка_Загрузить(Название) is not { } Кнопка_загрузки)
                return null;

            if (Новый_текст_описания(Описание) is not { } Шаблон_описания)
                return null;

            var Сетка_ячеек = new Grid();

            // A description that contains "beta" (case-sensitive) gets no row definitions and no
            // button, so that version cannot be installed from this window.
            if (Описание != string.Empty && !Описание.Contains("beta"))
            {
                Сетка_ячеек.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
                Сетка_ячеек.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                Сетка_ячеек.RowDefinitions.Add(new RowDefinition());

                Сетка_ячеек.Children.Add(Кнопка_загрузки);
            }
            else
            {
                // Without the button row, a larger top margin gives the text some spacing instead.
                Шаблон_описания.Margin = new Thickness(8, 11, 8, 8);
            }

            Сетка_ячеек.Children.Add(Шаблон_описания);

            var Граница = new Border
            {
                BorderBrush = Brushes.DeepSkyBlue,
                BorderThickness = new Thickness(1, 0, 0, 0),
                Padding = new Thickness(8),
                Child = Сетка_ячеек
            };

            return Граница;
        }

        private TabItem? Новая_вкладка_версии(string Название, string Описание)
        {
            if (string.IsNullOrWhiteSpace(Название) || string.IsNullOrWhiteSpace(Описание))
                return null;

            if (Содержимое_вкладки_версии(Название, Описание) is not { } Содержимое)
                return null;

            var Вкладка_версии = new TabItem
            {
                Header = $"Версия {Название}",
                Content = new ScrollViewer
                {
                    Content = Содержимое
                }
            };

            return Вкладка_версии;
        }

        private void Загрузить_readme_версии(string номер_версии)
        {
            var Модель = new Обновление_Model();

            var Адрес_сервера = Модель.GetServerAddress();

            if (Данные.Обновление_программы?.Клиент == null || string.IsNullOrWhiteSpace(номер_версии))
                return;

            // Builds the URL as server address + number + "/" + number + ".txt", e.g.
            // ".../123/123.txt". Download errors propagate to Начать_загрузку_описаний_версий.
            var Поток_байтов = Данные.Обновление_программы.Клиент.DownloadData(new Uri($"{Адрес_сервера}{номер_версии}/{номер_версии}.txt"));

            if (Поток_байтов == null || Поток_байтов.Length == 0)
                return;

            var Описание_версии = Encoding.UTF8.GetString(Поток_байтов);

            if (string.IsNullOrWhiteSpace(Описание_версии) || Вкладка_версии == null)
                return;

            // Inserts dots into the dotless number, e.g. "123" becomes "1.23" and then "1.2.3". A
            // one-character number makes the second Insert throw, which the caller's catch then
            // handles.
            var Номер_версии_с_точками = номер_версии.Insert(1, ".").Insert(3, ".");

            if (Новая_вкладка_версии(Номер_версии_с_точками, Описание_версии) is { } Вкладка)
                Вкладка_версии.Items.Add(Вкладка);
        }

        private void Начать_загрузку_описаний_версий(string версии)
        {
            if (string.IsNullOrWhiteSpace(версии))
                return;

            // Removing CR before splitting on LF handles both Windows and Unix line endings; blank
            // lines are then dropped.
            var Номер_версии_для_вывода = версии.Replace("\r", "").Split('\n').ToList();
            Номер_версии_для_вывода.RemoveAll(string.IsNullOrWhiteSpace);

            // The sort is a string sort, so "99" comes before "100".
            foreach (var Версия in Номер_версии_для_вывода.OrderByDescending(t => t))
            {
                try
                {
                    Загрузить_readme_версии(Версия);
                }
                catch (Exception)
                {
                    Logger.Info("Нет связи с сервером приложения");
                    // The first failure stops the loop; tabs already added remain.
                    break;
                }
            }
        }

        private void Наполнить_вкладку_версий()
        {
            // Without a client no tabs are built and the window stays empty.
            if (Данные.Обновление_программы?.Клиент is not { } Клиент)
                return;

            // Clears old tabs so that refilling the tab control does not duplicate versions.
            MainWindow.ClearCollection(Вкладка_версии?.Items);

            var Адрес_сервера = new Обновление_Model().GetServerAddress();

            try
            {
                // Any exception from DownloadString, including from a malformed address, ends up
                // in the catch below.
                Начать_загрузку_описаний_версий(
                    Клиент.DownloadString(new Uri(Адрес_сервера + "Versions.txt"))
                );
            }
            catch (Exception)
            {
                Logger.Info("Нет связи с сервером приложения");
            }
        }
    }
}
