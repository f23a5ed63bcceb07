/*
 * Two ways to record parameters: a Логируемый flag for the parameter log, and entries in the
 * device's event journal. Tree branches are walked recursively to set or clear the flag, and only
 * parameters whose Полный_параметр is Visible are affected. Pressing Delete in the log tree clears
 * the flag for the selected branch and refreshes the tree. A journal entry is added only after
 * checks on the parameter, its device and the current journal. The Modbus unit id is then taken
 * when that model is selected, and the entry must fit the journal's size limit.
 */
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство.Параметр;
using MViewer.DeviceLogs.Models;
using MViewer.LogService;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static MViewer.Классы.Приложение.Данные;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// 1 — журнал событий устройства нужно перечитать (его сбрасывает DeviceLogs_ViewModel)
        /// </summary>
        public static int goToRefreshJornal;

        /// <summary>
        /// Clears the flag on this node and every node below it; parameters that are not Visible
        /// keep their flag.
        /// </summary>
        private static void Удалить_ветку_лога(Классы.Дерево.Node? ветка)
        {
            if (ветка == null)
                return;

            if (ветка.Параметр is { Полный_параметр: System.Windows.Visibility.Visible })
                ветка.Параметр.Логируемый = false;

            if (ветка.Nodes != null && ветка.Nodes.Count > 0)
            {
                foreach (var child in ветка.Nodes)
                {
                    Удалить_ветку_лога(child);
                }
            }
        }

        private static void Панель_дерево_лога_KeyDown(object sender, KeyEventArgs e)
        {
            // Runs only for the Delete key with a selected tree item.
            if (e == null || e.Key != Key.Delete || (sender as TreeView)?.SelectedValue == null)
                return;

            // The tree is refreshed so items whose flag changed are shown again.
            Удалить_ветку_лога(((TreeView)sender).SelectedValue as Классы.Дерево.Node);
            ((TreeView)sender).Items.Refresh();
        }

        /// <summary>
        /// Добавить ветку в журнал параметров устройства рекурсивно
        /// </summary>
        private static void Добавить_ветку_в_лог(Классы.Дерево.Node? ветка)
        {
            if (ветка == null)
                return;

            Установить_статус_параметру_Логируемый(ветка.Параметр);

            if (ветка.Nodes != null && ветка.Nodes.Count > 0)
            {
                foreach (var child in ветка.Nodes)
                {
                    Добавить_ветку_в_лог(child);
                }
            }
        }

        /// <summary>
        /// Добавить выбранную ветку в журнал параметров устройства
        /// </summary>
        private void Контекст_кнопка_лог_Click(object sender, RoutedEventArgs e)
        {

            // Exits when no device is selected, when the project menu is selected, or when the
            // tree selection is not a Node.
            if (Выделенное_устройство == null || Выделенное_устройство == Данные.Меню_проекта || Дерево_параметров_главного_окна?.SelectedItem is not Классы.Дерево.Node ветка)
                return;

            Добавить_ветку_в_лог(ветка);
            Обновить_дерево_лога();
        }

        private static void Установить_статус_параметру_Логируемый(Parameter? параметр)
        {
            if (параметр is { Полный_параметр: System.Windows.Visibility.Visible })
                параметр.Логируемый = true;
        }

        /// <summary>
        /// Returns null for a null parameter. The row number is the event count before adding, so
        /// the first event gets "0". Convert.ToUInt16 turns null size text into 0 and throws on
        /// text that is not numeric or is out of range.
        /// </summary>
        public Классы.Журнал.Журнал_устройства.Класс_события Новое_событие_журнала(Parameter параметр, byte ID, string Название, Класс_Комбо размер)
        {
            if (параметр != null)
            {
                return new Классы.Журнал.Журнал_устройства.Класс_события()
                {
                    Номер_строки = Данные.DeviceLog_VM.Список_событий.Count.ToString(),
                    Первая_строка = Visibility.Collapsed,
                    Параметр_события = параметр,
                    Значение = new Класс_Комбо { Элементы = new ObservableCollection<string>(), Текущий_элемент = "" },
                    Миллисекунды = 0,
                    Время = new System.TimeSpan(0),
                    Тип_события = Типы_событий.Отсутствует,
                    Редактирование_уровня = false,
                    ID = ID,
                    Название_устройства = Название,
                    Номер_устройства = параметр.Номер_устройства,
                    Размер_параметра = System.Convert.ToUInt16(размер.Текущий_элемент)
                };
            }

            return null;
        }

        /// <summary>
        /// Sums the parameter sizes that parse as integers and skips the others. For example, sizes
        /// "2", "4" and "x" give 6.
        /// </summary>
        private static int Суммарный_размер_строки_журнала(ObservableCollection<Класс_события> Список_событий)
        {
            if (Список_событий == null)
            {
                return 0;
            }

            var total = 0;
            foreach (var item in Список_событий)
            {
                if (item?.Параметр_события?.Размер is { } размер &&
                    int.TryParse(размер.Текущий_элемент, out var size))
                {
                    total += size;
                }
            }

            return total;
        }

        private static void Добавить_событие_в_журнал(Parameter параметр, string? Название_устройства, Класс_события? событие, ObservableCollection<Класс_события> Список_событий)
        {
            if (Список_событий == null || параметр?.Название == null)
                return;

            if (событие != null)
            {
                Список_событий.Add(событие);
                Logger.Info($"Параметр \"{параметр.Название}\" устройства \"{Название_устройства}\" добавлен в журнал");
            }
            else
            {
                Logger.Error($"Не удалось создать событие для параметра \"{параметр.Название}\" устройства \"{Название_устройства}\"");
            }
        }

        private void Контекст_кнопка_журнал_Click(object sender, RoutedEventArgs e)
        {
            // A tree selection that is not a Node passes null, and the guard below rejects it.
            Добавить_параметр_в_журнал((Дерево_параметров_главного_окна?.SelectedItem as Классы.Дерево.Node)?.Параметр);
        }

        private void Добавить_параметр_в_журнал(Parameter? параметр)
        {
            // Any failed check returns silently. The device is found by the parameter's device
            // number, and it must have a name and a connection.
            if (параметр is not { Полный_параметр: System.Windows.Visibility.Visible } ||
                параметр.Название is not { } Название_параметра ||
                параметр.Номер_устройства < 0 ||
                Данные.Устройства is null || Данные.Устройства.Count <= параметр.Номер_устройства ||
                Данные.Устройства[параметр.Номер_устройства] is not { Название: { } Название_устройства, Connection: { } protocol } ||
                Данные.DeviceLog_VM?.Текущее_устройство?.ЖурналСобытий is not { } журнал)
                return;

            // The refresh flag is set once the checks pass, even if the size limit below then
            // rejects the parameter.
            goToRefreshJornal = 1;
            // The id stays 0 unless the selected protocol model is Modbus.
            byte id = 0;
            if (protocol.Properties.ProtocolConfig.GetSelectedModel() is Connection.Models.ModbusConfigModel modbus)
            {
                id = modbus.UnitId;
            }
            // The check counts the new parameter's size, so the total never goes past the limit.
            var размер_параметра = int.TryParse(параметр.Размер?.Текущий_элемент, out var size) ? size : 0;
            // For example, with a limit of 10 and 8 already used, a size of 2 is added and a size
            // of 3 is rejected. Size text that does not parse counts as 0.
            if (журнал.Максимальный_размер_строки_журнала >= Суммарный_размер_строки_журнала(Данные.DeviceLog_VM.Список_событий) + размер_параметра)
            {
                Добавить_событие_в_журнал(параметр, Название_устройства, Новое_событие_журнала(параметр, id, Название_устройства, параметр.Размер), Данные.DeviceLog_VM.Список_событий);
            }
            else
            {
                Logger.Warn($"Добавить_параметр_в_журнал: Parameter {Название_параметра} не может быть добавлен в журнал событий. Превышен лимит числа параметров в журнале.");
                MessageBox.Show($"Параметр {Название_параметра} не может быть добавлен в журнал событий. Превышен лимит числа параметров в журнале.", "Журнал устройств");
            }
        }

        private void Контекст_таблица_журнал_Click(object sender, RoutedEventArgs e)
        {
            var selected = Таблица_устройства_главного_окна?.SelectedItems;
            if (selected == null || selected.Count == 0)
                return;

            foreach (var item in selected)
                Добавить_параметр_в_журнал(item as Parameter);
        }

        /// <summary>
        /// обновляет параметры в журнале параметров устройства
        /// </summary>
        private static void Обновить_дерево_лога()
        {
            // Refreshing the log tree items makes them re-read the changed Логируемый flags.
            var items = Данные.Окно_лог?.Панель_дерево_лога?.Items;
            if (items != null)
            {
                items.Refresh();
            }
        }

        /// <summary>
        /// Добавить выбранные в таблице параметры в журнал параметров устройства
        /// </summary>
        private void Контекст_таблица_лог_Click(object sender, RoutedEventArgs e)
        {
            var selected = Таблица_устройства_главного_окна?.SelectedItems;
            if (selected == null || selected.Count == 0)
                return;

            // Rows that are not a Parameter, or are not Visible, are left unchanged; the tree is
            // refreshed once after the whole loop.
            foreach (var item in selected)
                Установить_статус_параметру_Логируемый(item as Parameter);

            Обновить_дерево_лога();
        }
    }
}
