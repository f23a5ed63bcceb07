using System.Collections.ObjectModel;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer
{
    /// <summary>
    /// The main window's parameter trees and read/write queues: the members its other parts call.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>A write of the given value, queued from a control panel control or a table cell.</summary>
        internal static Читаемый_Записываемый_параметр Новый_записываемый_параметр(string значение, Parameter параметр, bool без_лога_записи) =>
            new Читаемый_Записываемый_параметр
            {
                Параметр = параметр,
                Индекс_в_таблице = -1,
                Строковое_значение = значение,
                Без_лога_записи = без_лога_записи
            };

        /// <summary>
        /// Queues a value for writing to the parameter (a table cell, or a script's
        /// В_очередь_на_запись) and starts the write worker.
        /// </summary>
        public static void Записать_чек_параметр(string значение, Parameter параметр) =>
            Записать_значение_параметра(параметр, значение, false);

        /// <summary>
        /// A value for the parameter through the write queue (control panel, signal generator);
        /// the generator's frequent writes go without a write log entry.
        /// </summary>
        public static void Записать_значение_параметра(Parameter параметр, string значение, bool без_лога_записи)
        {
            if (параметр == null || значение == null || Данные.Записываемые_параметры == null) return;
            Данные.Записываемые_параметры.Add(Новый_записываемый_параметр(значение, параметр, без_лога_записи));
            Данные.Обновление_параметров = true;
            if (Поток_записи != null && !Поток_записи.IsBusy)
                Поток_записи.RunWorkerAsync();
        }

        /// <summary>A script's В_очередь_на_чтение: one reading of the parameter.</summary>
        public static void Считать_параметр_по_команде(Parameter параметр)
        {
            if (параметр == null || Данные.Считываемые_параметры == null) return;
            Добавить_считываемый_параметр_из_таблицы(-1, false, параметр);
            Данные.Обновление_параметров = true;
            if (Поток_чтения != null && !Поток_чтения.IsBusy)
                Поток_чтения.RunWorkerAsync();
        }

        /// <summary>The element a control panel control is drawn with (a script's Объект_контрола).</summary>
        public static object Получить_объект_контрола<T>(Классы.Пульт.Класс_контрола контрол) where T : class =>
            контрол?.Тэг is { } тэг ? Окно_пульта?.Найденный_контрол_по_тэгу(тэг) : null;

        /// <summary>
        /// The checked lines of a UNION cell that are among its items, one per line as the device
        /// takes them; "NONE" when nothing is checked.
        /// </summary>
        private static string Значение_UNION_для_записи(string текст, System.Collections.IEnumerable элементы)
        {
            var все = (элементы ?? Array.Empty<object>()).Cast<object>().Select(э => э?.ToString()).ToList();
            var выбранные = Строки_UNION(текст ?? string.Empty).Where(все.Contains).ToList();
            return выбранные.Count == 0 ? "NONE" : string.Concat(выбранные.Select(с => с + "\r\n"));
        }

        /// <summary>Queues a table row for reading, once per row and mode.</summary>
        private static void Добавить_считываемый_параметр_из_таблицы(int индекс, bool непрерывно, Parameter параметр)
        {
            if (параметр == null || Данные.Считываемые_параметры == null) return;
            if (Данные.Считываемые_параметры.Any(э => э != null && э.Параметр == параметр && э.Непрерывно == непрерывно))
                return;
            Данные.Считываемые_параметры.Add(new Читаемый_Записываемый_параметр
            {
                Параметр = параметр,
                Индекс_в_таблице = индекс,
                Непрерывно = непрерывно
            });
        }

        /// <summary>Rows of the project menu belong to several devices: each visible one is polled.</summary>
        private static void Добавить_отображаемые_параметры_Меню_проекта_в_считываемые(ObservableCollection<Parameter> отображаемые)
        {
            if (отображаемые == null || Данные.Устройства == null) return;
            for (int i = 0; i < отображаемые.Count; i++)
            {
                var параметр = отображаемые[i];
                if (параметр != null && параметр.Полный_параметр == Visibility.Visible &&
                    параметр.Номер_устройства >= 0 && параметр.Номер_устройства < Данные.Устройства.Count)
                    Добавить_считываемый_параметр_из_таблицы(i, true, параметр);
            }
        }

        /// <summary>Drops the queued reads or writes of device i.</summary>
        private static void Удалить_параметры_из_группы_с_номером_устройства(int i, List<Читаемый_Записываемый_параметр> группа) =>
            группа?.RemoveAll(э => э?.Параметр == null || э.Параметр.Номер_устройства == i);

        private static void Удалить_параметр_из_считываемых_и_записываемых(int номер_устройства)
        {
            Удалить_параметры_из_группы_с_номером_устройства(номер_устройства, Данные.Считываемые_параметры);
            Удалить_параметры_из_группы_с_номером_устройства(номер_устройства, Данные.Записываемые_параметры);
        }

        /// <summary>A removed device's table is emptied if it is the one shown.</summary>
        private void Удалить_таблицу(int индекс, Устройство устройство)
        {
            устройство?.ОтображаемыеПараметры?.Clear();
            if (Выделенное_устройство == устройство && Таблица_устройства_главного_окна != null)
                Таблица_устройства_главного_окна.ItemsSource = null;
        }

        /// <summary>The table shows the branch: its own parameter, then its subtree in tree order.</summary>
        private void Отобразить_ветку_в_таблице(Node ветка, Устройство устройство)
        {
            var отображаемые = устройство?.ОтображаемыеПараметры;
            if (ветка == null || отображаемые == null) return;
            отображаемые.Clear();
            foreach (var параметр in Параметры_ветки(ветка))
                отображаемые.Add(параметр);
            if (Таблица_устройства_главного_окна != null && Выделенное_устройство == устройство)
                Таблица_устройства_главного_окна.ItemsSource = отображаемые;
        }

        private static IEnumerable<Parameter> Параметры_ветки(Node ветка)
        {
            if (ветка == null) yield break;
            if (ветка.Параметр != null) yield return ветка.Параметр;
            foreach (var параметр in (ветка.Nodes ?? new Нод_коллекция()).SelectMany(Параметры_ветки))
                yield return параметр;
        }

        private static IEnumerable<Node> Узлы_ветки(Node ветка) =>
            ветка == null ? Enumerable.Empty<Node>()
                : new[] { ветка }.Concat((ветка.Nodes ?? new Нод_коллекция()).SelectMany(Узлы_ветки));

        private static Node Копия_ветки(Node оригинал) => (Node)оригинал?.Clone();

        private static Нод_коллекция Копия_дерева(Нод_коллекция ветви)
        {
            if (ветви == null) return null;
            var копия = new Нод_коллекция();
            foreach (var ветка in ветви)
                if (ветка != null) копия.Add(Копия_ветки(ветка));
            return копия;
        }

        /// <summary>Removes the branch wherever it stands in the tree.</summary>
        private static void Удалить_выделенную_ветку(Нод_коллекция коллекция, Node ветка)
        {
            if (коллекция == null || ветка == null) return;
            if (коллекция.Remove(ветка)) return;
            foreach (var нод in коллекция)
                Удалить_выделенную_ветку(нод?.Nodes, ветка);
        }

        /// <summary>Pasted branches go inside the selected one.</summary>
        private static void Вставить_коллекцию_в_выделенную_ветку(Node выделенная, Нод_коллекция вставляемые)
        {
            if (выделенная == null || вставляемые == null) return;
            выделенная.Nodes ??= new Нод_коллекция();
            foreach (var нод in вставляемые)
            {
                нод.ParentId = выделенная.Id;
                выделенная.Nodes.Add(нод);
            }
        }

        /// <summary>Devices after a removed one move up by one: so do the numbers their trees carry.</summary>
        private static void Декремент_номеров_ветвей(Нод_коллекция ветви)
        {
            foreach (var нод in (ветви ?? new Нод_коллекция()).SelectMany(Узлы_ветки))
                нод.Номер--;
        }

        /// <summary>Line breaks read with a device's option strings are dropped.</summary>
        private static void Отфильтровать_строки_параметров_ветвей_rn_r(Node ветка)
        {
            foreach (var строка in Параметры_ветки(ветка).Where(п => п.Строки != null).SelectMany(п => п.Строки))
                if (строка != null) строка.Строка = Строка_без_переносов(строка.Строка);
        }

        /// <summary>A parameter's value list is its option strings, "tag:text" each.</summary>
        private static void Обновить_элементы_значения_параметров_ветвей(Node ветка)
        {
            foreach (var параметр in Параметры_ветки(ветка))
            {
                var значение = параметр.Значение_и_формат?.Значение;
                if (значение == null || параметр.Строки == null || параметр.Строки.Count == 0) continue;
                значение.Элементы = new ObservableCollection<string>(параметр.Строки.Select(с => с.Тэг + ":" + с.Строка));
            }
        }

        /// <summary>Parameters of an added branch start with the default font (groups bold).</summary>
        private static void Обновить_шрифты_параметров_ветвей(Node ветка)
        {
            foreach (var параметр in Параметры_ветки(ветка))
                параметр.Шрифт = Шрифт.CreateDefault(параметр.Полный_параметр != Visibility.Visible);
        }
        /// <summary>A removed device's parameters leave the control.</summary>
        private static void Удалить_параметры_контрола_по_номеру_устройства(Классы.Пульт.Класс_контрола контрол, int i) =>
            контрол?.Параметры_контрола?.RemoveAll(п => п?.Параметр_устройства?.Номер_устройства == i);

        /// <summary>A removed device's parameters leave the phase portrait's points.</summary>
        private static void Удалить_параметры_фазового_портрета_по_номеру_устройства(Классы.Пульт.Класс_контрола контрол, int i) =>
            контрол?.Данные_фазового_портрета?.Лист_параметров?.RemoveAll(точка =>
                точка?.Параметр_x?.Параметр_точки?.Номер_устройства == i ||
                точка?.Параметр_y?.Параметр_точки?.Номер_устройства == i);
    }
}
