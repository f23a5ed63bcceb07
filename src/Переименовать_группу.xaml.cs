/*
 * Provides one rename dialog shared by a personal-menu tree branch, a remote tab and a main-window
 * device, chosen by Данные.Группа_личного_меню.Переименовываемый_объект. The text box is bound
 * two-way to that object's Название, which also drives the rename button's IsEnabled through a
 * converter. When the window's visibility changes, the title is updated for the kind of object and
 * the text is selected. Pressing Enter clicks the rename button, and Добавить_Click applies the
 * rename for the current kind and hides the window. Because the bindings are set only in the
 * constructor, Группа_личного_меню has to be assigned before the window is created.
 */
using MViewer.Классы.Приложение;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MViewer.Классы.Дерево;
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство;
using static MViewer.Классы.Устройство.Converter.DeviceNameConverters;
using MViewer.LogService;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Переименовать_группу.xaml
    /// </summary>
    public partial class Переименовать_группу
    {
        public Переименовать_группу()
        {
            InitializeComponent();
            Привязать_компоненты_к_источникам();
        }

        /// <summary>
        /// Source is the object held at call time, so if Данные.Группа_личного_меню is later
        /// replaced, these bindings keep pointing at the old instance.
        /// </summary>
        private static System.Windows.Data.Binding Привязка_названия_группы(System.Windows.Data.BindingMode режим,
            System.Windows.Data.IValueConverter Конвертер)
        {
            return new System.Windows.Data.Binding
            {
                Source = Данные.Группа_личного_меню,
                Path = new PropertyPath("Название"),
                Mode = режим,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
                Converter = Конвертер
            };
        }

        public void Привязать_компоненты_к_источникам()
        {
            // With no group object, no bindings are set, and the text box and button keep their
            // XAML state.
            if (Данные.Группа_личного_меню == null)
                return;

            if (Текст_название != null)
                Текст_название.SetBinding(TextBox.TextProperty, Привязка_названия_группы(System.Windows.Data.BindingMode.TwoWay, null));

            if (Переименовать != null)
                Переименовать.SetBinding(IsEnabledProperty,
                    Привязка_названия_группы(System.Windows.Data.BindingMode.OneWay, new Добавить_группу_Converter()));
        }

        private void Отменить_Click(object sender, RoutedEventArgs e) => Hide();

        public void Текст_название_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Writes only while the window is shown, so programmatic text changes while it is
            // hidden leave the model alone. This sets the same value the two-way binding writes.
            if (IsVisible && Данные.Группа_личного_меню != null && Текст_название != null)
                Данные.Группа_личного_меню.Название = Текст_название.Text;
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // По нажатию Enter нажимается кнопка переименования
            if (e != null && e.Key == Key.Enter)
                Переименовать?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // This runs on hide as well as on show, so focus and selection are also applied
                // while the window is hiding.
                Обновить_заголовок();
                Текст_название?.Focus();
                Текст_название?.SelectAll();
            }
            catch (Exception error)
            {
                Logger.Error($"Не удалось выделить текст в окне переименования. Ошибка: {error}");
            }
        }

        private void Обновить_заголовок()
        {
            // A null group object, or any other kind, falls back to the group title.
            var Заголовок = Данные.Группа_личного_меню?.Переименовываемый_объект switch
            {
                Переименовываемые_объекты.Вкладка_пульта => "Переименовать вкладку",
                Переименовываемые_объекты.Устройство_главного_окна => "Переименовать устройство",
                _ => "Переименовать группу"
            };

            Title = Заголовок;
            if (Заголовок_окна_переименования != null)
                Заголовок_окна_переименования.Content = Заголовок;
        }

        private void Переименовать_ветку_личного_меню()
        {
            // The branch name comes from the text box, while the other two kinds read Название
            // from the model.
            if (Данные.Группа_личного_меню?.Дерево?.SelectedItem is not Node Выбранный_объект_дерева || string.IsNullOrWhiteSpace(Текст_название?.Text))
                return;

            Logger.Info($"Ветка \"{Выбранный_объект_дерева.Имя}\" личного меню переименована в {Текст_название.Text}");
            Выбранный_объект_дерева.Имя = Текст_название.Text;
        }

        private static void Переименовать_вкладку_пульта()
        {
            if (MainWindow.Окно_пульта?.Вкладки_пульта?.SelectedItem is not
                    TabItem Выбранная_вкладка_пульта
                || string.IsNullOrWhiteSpace(Данные.Группа_личного_меню?.Название))
                return;

            Logger.Info(
                $"Вкладка пульта \"{Выбранная_вкладка_пульта.Header}\" переименована в {Данные.Группа_личного_меню.Название}");

            // The tab's model name is updated separately from the visible TabItem header below.
            if (MainWindow.Окно_пульта.SelectTab != null)
                MainWindow.Окно_пульта.SelectTab.Название_вкладки = Данные.Группа_личного_меню.Название;

            // The index and the old header are captured before the header changes, so the undo
            // record can restore the previous name.
            var index = MainWindow.Окно_пульта.Вкладки_пульта.Items.IndexOf(Выбранная_вкладка_пульта);
            var new_name = Данные.Группа_личного_меню.Название;
            UndoRedo.NewAction(TypeAction.ChangingHeaderTab, Выбранная_вкладка_пульта, index,
                lastHeaderTab: Выбранная_вкладка_пульта.Header.ToString(), newHeaderTab: new_name);

            Выбранная_вкладка_пульта.Header = new_name;
            MainWindow.Окно_пульта?.Обновить_дерево_контролов();
        }

        private static void Переименовать_устройство(Устройство устройство, string новоеНазвание, string типОбъекта)
        {
            if (устройство == null || string.IsNullOrWhiteSpace(новоеНазвание))
                return;

            var старое_имя = устройство.Название;
            // The name is trimmed and compared ordinally, so " Pump " over "Pump" does nothing,
            // but "pump" over "Pump" counts as a rename.
            var новое_имя = новоеНазвание.Trim();
            if (string.Equals(старое_имя, новое_имя, StringComparison.Ordinal))
                return;

            устройство.Название = новое_имя;
            // The display name comes from DeviceToName. If the result is empty or not a string,
            // the bare new name is used instead.
            var Конвертированное_имя = DeviceToName.Convert(устройство, typeof(Устройство), null, System.Globalization.CultureInfo.InvariantCulture);
            устройство.ViewName = Конвертированное_имя as string;
            if (string.IsNullOrWhiteSpace(устройство.ViewName))
                устройство.ViewName = новое_имя;

            Logger.Info($"{типОбъекта} \"{старое_имя}\" переименован в \"{новое_имя}\"");
        }

        private static void Переименовать_устройство_главного_окна()
        {
            if (string.IsNullOrWhiteSpace(Данные.Группа_личного_меню?.Название) ||
                Данные.Группа_личного_меню.Переименовываемое_устройство == null)
                return;

            Переименовать_устройство(Данные.Группа_личного_меню.Переименовываемое_устройство,
                Данные.Группа_личного_меню.Название, "Устройство");
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => DragMove();

        private void Добавить_Click(object sender, RoutedEventArgs e)
        {
            if (Данные.Группа_личного_меню != null)
            {
                switch (Данные.Группа_личного_меню.Переименовываемый_объект)
                {
                    case Переименовываемые_объекты.Ветка_личного_меню:
                        Переименовать_ветку_личного_меню();
                        break;

                    case Переименовываемые_объекты.Вкладка_пульта:
                        Переименовать_вкладку_пульта();
                        break;

                    case Переименовываемые_объекты.Устройство_главного_окна:
                        Переименовать_устройство_главного_окна();
                        break;
                }
            }

            // The window hides whatever happened, so a blank name or an unmatched kind just closes
            // the dialog.
            Hide();
        }
    }
}
