/*
 * Part of the main window that imports and exports device parameter tables and prepares batch
 * writes to a device. It reads parameter rows from an HSSF Excel sheet, compares a loaded
 * parameter list with the device's current parameters by address, size and format, copies matched
 * values across and colours changed or unmatched parameters orange. It also handles the
 * personal-menu context commands in the parameter tree and sets up the device selection field. For
 * batch writes it clears the shared read/write lists, stops the device threads, refills the lists
 * from the selection (current or factory values) and then starts the write worker.
 */
using MViewer.LogService;
using MViewer.Устройства.Models;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Converter;
using MViewer.Классы.Устройство.Параметр;
using NPOI.HSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Создать привязку к проценту выполнения, отображаемому индикатором прогресса
        /// </summary>
        private static System.Windows.Data.Binding Привязка_текста_прогресса(Прогресс_класс прогресс)
        {
            // One-way binding to the "Проценты" property of the given progress object.
            // UpdateSourceTrigger only affects writes back to the source, so it does nothing in
            // OneWay mode.
            return new System.Windows.Data.Binding
            {
                Source = прогресс,
                Path = new PropertyPath("Проценты"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.OneWay
            };
        }

        /// <summary>
        /// Создать привязку к видимости индикатора прогресса
        /// </summary>
        private static System.Windows.Data.Binding Привязка_видимости_прогресса(Прогресс_класс прогресс)
        {
            // Same one-way binding shape as the percentage binding, but targeting "Видимость" so
            // the indicator can be shown or hidden.
            return new System.Windows.Data.Binding
            {
                Source = прогресс,
                Path = new PropertyPath("Видимость"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = System.Windows.Data.BindingMode.OneWay
            };
        }

        /// <summary>
        /// Picks the display name. A non-blank converter result always wins. Otherwise an existing
        /// ViewName is kept, and Название is used only when ViewName is blank. Example: converter
        /// returns null, ViewName "" and Название "Привод" gives ViewName "Привод".
        /// </summary>
        private static void Обновить_ViewName_устройства(Устройство устройство)
        {
            // The `as string` cast turns any non-string converter result into null, which then
            // counts as "no name".
            var resolvedName = DeviceNameConverters.DeviceToName.Convert(
                устройство,
                typeof(Устройство),
                null,
                System.Globalization.CultureInfo.InvariantCulture) as string;

            if (!string.IsNullOrWhiteSpace(resolvedName))
            {
                устройство.ViewName = resolvedName;
                return;
            }

            if (string.IsNullOrWhiteSpace(устройство.ViewName))
            {
                устройство.ViewName = устройство.Название;
            }
        }

        /// <summary>
        /// Добавить на поле выбора устройств кнопки и меню устройства
        /// </summary>
        private void Добавить_компоненты_на_поле_выбора_устройств(Устройство устройство)
        {
            if (устройство != null) устройство.Connection ??= new ConnectionViewModel();

            // The display name is resolved before the stretch button, connect button and device
            // menu are added.
            Обновить_ViewName_устройства(устройство);

            Добавить_Кнопку_Растянуть(устройство);

            Добавить_кнопку_подключения(устройство);
            Добавить_Меню_устройства(устройство.Connection);
        }

        /// <summary>
        /// Обновить дерево параметров главного окна, добавив новый пункт
        /// </summary>
        public static void Добавить_новый_пункт_в_ветвь(Нод_коллекция Ветвь, Node Пункт)
        {
            // With a null branch the item is silently dropped. Tags are replaced before Add, so
            // the item enters the tree already processed.
            if (Ветвь == null) return;

            Заменить_тэги(Пункт);
            Ветвь.Add(Пункт);
        }

        /// <summary>
        /// Обработчик события для пункта контекстного меню "Переименовать" для личного меню
        /// </summary>
        private void Контекст_переименовать_Click(object sender, RoutedEventArgs e)
        {
            // Renaming applies only to the personal menu. The selected device must be
            // Данные.Меню_проекта, and the rename window must exist.
            if (Окно_переименовать == null ||
              Выделенное_устройство == null ||
              Выделенное_устройство != Данные.Меню_проекта) return;

            // A Node must be selected in the tree; its name becomes the starting name in the
            // rename window.
            if (Данные.Группа_личного_меню == null ||
                Дерево_параметров_главного_окна?.SelectedItem is not Node выделенная_ветка) return;

            // The shared group object is given the tree, the current name and the kind of object
            // being renamed before the window is shown.
            Данные.Группа_личного_меню.Дерево = Дерево_параметров_главного_окна;
            Данные.Группа_личного_меню.Название = выделенная_ветка.Имя;
            Данные.Группа_личного_меню.Переименовываемый_объект = Переименовываемые_объекты.Ветка_личного_меню;

            Окно_переименовать.Show();
        }

        /// <summary>
        /// Обработчик события для пункта контекстного меню "Удалить всё" для личного меню
        /// </summary>
        private void Контекст_удалить_всё_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the personal menu is selected and the tree's source is a
            // non-empty Нод_коллекция. An empty tree therefore never triggers the confirmation
            // prompt.
            if (Выделенное_устройство == null ||
                Выделенное_устройство != Данные.Меню_проекта ||
                Дерево_параметров_главного_окна?.ItemsSource is not Нод_коллекция коллекция ||
                коллекция.Count == 0) return;

            if (MessageBox.Show("Удалить все группы личного меню?", "Личное меню", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Clears the collection bound as the tree's ItemsSource, so every group disappears
            // from the tree at once.
            коллекция.Clear();
            Logger.Info("Контекст_удалить_всё_Click: Удалены все группы личного меню");
        }

        /// <summary>
        /// Обработчик события для пункта контекстного меню "Удалить" для личного меню
        /// </summary>
        private void Контекст_удалить_Click(object sender, RoutedEventArgs e)
        {
            // Needs both the bound collection and a selected Node. The branch name is logged
            // before it is removed.
            if (Выделенное_устройство == null ||
                Выделенное_устройство != Данные.Меню_проекта ||
                Дерево_параметров_главного_окна?.ItemsSource is not Нод_коллекция коллекция ||
                Дерево_параметров_главного_окна.SelectedItem is not Node выделенная_ветка) return;

            Logger.Info("Контекст_удалить_Click: Из личного меню удалена ветка \"" + выделенная_ветка.Имя + "\"");
            Удалить_выделенную_ветку(коллекция, выделенная_ветка);
        }

        /// <summary>
        /// Возвращает предикат, проверяющий, совпадают ли адрес, размер и формат у параметра
        /// </summary>
        private static Func<Parameter, bool> Совпадающие_значения_параметров(string новый_формат, string новый_размер, string новый_адрес)
        {
            // Builds a predicate that matches on address, the current size item and the current
            // format item, all by plain string equality. A null parameter, size or format never
            // matches.
            return параметр => параметр?.Размер is { } размер &&
                параметр.Значение_и_формат?.Формат is { } формат &&
                параметр.Адрес == новый_адрес && размер.Текущий_элемент == новый_размер && формат.Текущий_элемент == новый_формат;
        }

        /// <summary>
        /// Заполнить список типов параметров с параметрами, не найдеными во вновь выбранной карте параметров
        /// </summary>
        private static void Заполнить_отсутствующие_параметры(ref List<string> отсутствующие_параметры, ObservableCollection<Parameter> Параметры_устройства, ObservableCollection<Parameter> новые_параметры)
        {
            // If the device has no current parameters, nothing is reported missing, even when the
            // new list is non-empty.
            if (новые_параметры == null || отсутствующие_параметры == null || Параметры_устройства == null || Параметры_устройства.Count <= 0) return;

            // Each new parameter with no current parameter of the same address, size and format is
            // reported as "Name (Адрес A, Формат F)". Example: "Скорость" at address 100 with
            // format INT and no match gives "Скорость (Адрес 100, Формат INT)".
            отсутствующие_параметры.AddRange(новые_параметры.Where(новый_параметр => !Параметры_устройства.Any(Совпадающие_значения_параметров(новый_параметр.Значение_и_формат.Формат.Текущий_элемент, новый_параметр.Размер.Текущий_элемент, новый_параметр.Адрес)))
                .Select(новый_параметр => новый_параметр.Название + " (Адрес " + новый_параметр.Адрес + ", Формат " + новый_параметр.Значение_и_формат.Формат.Текущий_элемент + ")"));
        }

        /// <summary>
        /// Указать перечень строк значения параметра для параметров с типом UNION
        /// </summary>
        private static string Перенять_строки_UNION_параметра(string найденное_значение, string найденный_формат, string текущий_формат, ObservableCollection<string> список_значений)
            => string.IsNullOrWhiteSpace(найденное_значение) ||
               string.IsNullOrWhiteSpace(найденный_формат) ||
               string.IsNullOrWhiteSpace(текущий_формат) ||
               список_значений == null ||
               список_значений.Count <= 0
                ? ""
                : найденный_формат != "UNION" || текущий_формат != "UNION"
                    ? список_значений.FirstOrDefault(элемент => элемент?.Replace("\t", "").Replace(" ", "") == найденное_значение.Replace("\t", "").Replace(" ", ""))
                    : список_значений
                        .Where(значение => значение != null && найденное_значение.Replace("\t", "").Replace(" ", "").Contains(значение.Replace("\t", "").Replace(" ", "")))
                        .Aggregate("", (current, t) => current + t + "\r\n");

        /// <summary>
        /// Проверить совпадение строковых значений параметров без учета форматирования
        /// </summary>
        private static bool Строки_совпадают(string первая, string вторая)
            => !string.IsNullOrWhiteSpace(первая) &&
               вторая != null &&
               первая.Replace("\t", "").Replace(" ", "").Replace("\r\n", "").Replace(",", ".") == вторая.Replace("\t", "").Replace(" ", "").Replace("\r\n", "").Replace(",", ".");

        /// <summary>
        /// Заменить текущую строку значения параметра на новую со сменой цвета
        /// </summary>
        private string Заполнить_элементы_значения(string найденное_значение, string Текущее_значение, Шрифт Текущий_шрифт, string строка_значения)
        {
            // Values are compared after removing tabs, spaces and CRLF and turning commas into
            // dots, so "1,5" equals " 1.5". A blank first value never matches. On a match the list
            // string is kept and the colour is not changed.
            if (Строки_совпадают(строка_значения, Текущее_значение)) return строка_значения;

            // A differing value is marked orange.
            if (Текущий_шрифт != null) Текущий_шрифт.Цвет = Оранжевый_цвет;

            // Falls back to the raw found value when no list string was chosen (null from the
            // lookup).
            return строка_значения ?? найденное_значение;
        }

        /// <summary>
        /// Заполнить элементы значения в ячейках типа список
        /// </summary>
        private void Проверка_содержания_списка_элементов_параметра(
            string найденное_значение,
            Класс_Комбо текущее_значение,
            string найденный_формат,
            string текущий_формат,
            string найденный_вид,
            Шрифт текущий_шрифт)
        {
            // The value's Элементы list decides whether the found value is mapped onto a list
            // entry or copied as is.
            if (текущее_значение == null) return;

            var список_строк = текущее_значение.Элементы;

            // The list branch runs only with a non-empty list, a non-empty found value that is not
            // "NONE" (spaces ignored) and a view other than "BIN". Otherwise the found value is
            // stored directly, with no colour change.
            if (список_строк != null && список_строк.Count > 0 && !string.IsNullOrEmpty(найденное_значение) && найденное_значение.Replace("\t", "").Replace(" ", "") != "NONE" && найденный_вид != "BIN")
            {
                // Resets to white, which overrides any orange set earlier by the caller. Orange
                // returns only if the next steps find a difference.
                if (текущий_шрифт != null) текущий_шрифт.Цвет = Белый_цвет;

                // Returns "" when any input is blank or the list is empty. If either format is not
                // "UNION", it returns the first list entry equal to the found value with tabs and
                // spaces ignored. If both are "UNION", it joins every entry contained in the found
                // value, each followed by CRLF. Example: "A B\r\nC" with list [AB, C, D] gives
                // "AB\r\nC\r\n".
                var строка_значения = Перенять_строки_UNION_параметра(найденное_значение, найденный_формат, текущий_формат, список_строк);
                текущее_значение.Текущий_элемент = Заполнить_элементы_значения(найденное_значение, текущее_значение.Текущий_элемент, текущий_шрифт, строка_значения);
            }
            else
                текущее_значение.Текущий_элемент = найденное_значение;
        }

        /// <summary>
        /// Заменить отдельные свойства текущего параметра на совпадающие в новой карте параметров
        /// </summary>
        private void Перенять_свойства_найденного_параметра(Parameter найденный_параметр, Parameter текущий_параметр)
        {
            // Every piece of both parameters must be present. If one is missing, nothing is copied
            // and no colour is changed.
            if (текущий_параметр?.Значение_и_формат?.Значение is not { } значение ||
                текущий_параметр.Вид is not { } вид ||
                текущий_параметр.Значение_и_формат.Формат is not { } формат_параметра ||
                текущий_параметр.Порядок_байт is not { } порядок_байт ||
                найденный_параметр?.Значение_и_формат?.Значение?.Текущий_элемент is not { } найденное_значение ||
                найденный_параметр.Значение_и_формат.Формат?.Текущий_элемент is not { } найденный_формат ||
                найденный_параметр.Вид?.Текущий_элемент is not { } найденный_вид) return;

            // Ensures the current value is not null, so a blank current value compared with a
            // non-blank found value counts as a change.
            значение.Текущий_элемент ??= "";

            if (!Строки_совпадают(найденное_значение, значение.Текущий_элемент) && текущий_параметр.Шрифт != null)
                текущий_параметр.Шрифт.Цвет = Оранжевый_цвет;

            // Runs before the format is overwritten on the next lines, so the UNION check compares
            // the found format with the parameter's previous format.
            Проверка_содержания_списка_элементов_параметра(найденное_значение, значение, найденный_формат, формат_параметра.Текущий_элемент, найденный_вид, текущий_параметр.Шрифт);

            // Then the found view and format are adopted, and the byte order is always reset to
            // "Прямой".
            вид.Текущий_элемент = найденный_вид;
            формат_параметра.Текущий_элемент = найденный_формат;
            порядок_байт.Текущий_элемент = "Прямой";
        }

        /// <summary>
        /// Установить оранжевый цвет параметра, не найденного в новой карте параметров
        /// </summary>
        private void Добавить_недостающий_параметр(ref List<string> параметры_которых_не_хватает, Parameter _выбранный)
        {
            // Needs a known current format. Without one the parameter is neither listed nor
            // coloured.
            if (параметры_которых_не_хватает is not null && _выбранный?.Значение_и_формат?.Формат?.Текущий_элемент is { } выбранный_формат)
            {
                параметры_которых_не_хватает.Add( _выбранный.Название + " (Адрес " + _выбранный.Адрес + ", Формат " + выбранный_формат + ")");

                if (_выбранный.Шрифт != null) _выбранный.Шрифт.Цвет = Оранжевый_цвет;
            }
        }

        /// <summary>
        ///  Проверка совпадаемости размера, адреса и формата между выбранным и текущим параметром
        /// </summary>
        private void Поиск_соответствий_параметра(Parameter _выбранный, ref List<string> параметры_которых_не_хватает, ObservableCollection<Parameter> параметры)
        {
            // Without a size, a format or a non-empty list to search, the parameter is left
            // untouched and not reported missing.
            if (_выбранный?.Размер?.Текущий_элемент is not { } выбранный_размер ||
                _выбранный.Значение_и_формат?.Формат?.Текущий_элемент is not { } выбранный_формат ||
                параметры is null || параметры.Count == 0) return;

            // The first parameter with equal address, size and format wins if the list holds
            // duplicates.
            var найденный_параметр = параметры.FirstOrDefault(параметр =>
                параметр != null &&
                параметр.Адрес == _выбранный.Адрес &&
                параметр.Размер?.Текущий_элемент == выбранный_размер &&
                параметр.Значение_и_формат?.Формат?.Текущий_элемент == выбранный_формат);

            if (найденный_параметр != null)
                Перенять_свойства_найденного_параметра(найденный_параметр, _выбранный);
            else
                Добавить_недостающий_параметр(ref параметры_которых_не_хватает, _выбранный);
        }

        /// <summary>
        /// Событие нажатия левой кнопки мыши для MenuItem
        /// </summary>
        private void Кнопка_Открыть_Click(object sender, RoutedEventArgs e)
        {
            // The clicked item sits in a submenu, so its parent MenuItem's parent is the device's
            // Menu in the grid.
            var menu = ((sender as MenuItem)?.Parent as MenuItem)?.Parent as Menu;
            if (menu == null) return;

            // The Menu's grid row minus one is the device index. Example: row 3 selects
            // Данные.Устройства[2], and row 0 gives -1 and is rejected.
            int strUdIndex = Grid.GetRow(menu) - 1;
            if (strUdIndex < 0 || Данные.Устройства == null || Данные.Устройства.Count <= strUdIndex || Данные.Устройства[strUdIndex] is not { } устройство) return;

            // The device's threads are stopped and pending writes cleared before the open-table
            // dialog is shown.
            Остановить_потоки_записи_и_чтения(устройство);
            ClearCollection(Данные.Записываемые_параметры);

            Диалоговое_окно_Открыть_таблицу(устройство);
        }

        /// <summary>
        /// Returns 0 when column 0 is missing or holds no letter or digit, otherwise 1. Example:
        /// tag "  " gives 0 (a group row), while "T12" gives 1.
        /// </summary>
        private static int Уровень_параметра(NPOI.SS.UserModel.IRow Строка)
        {
            var уровень = 0;

            var ячейка_тэг = Строка?.GetCell(0);

            if (ячейка_тэг == null) return уровень;

            var тэг = MViewer.Устройства.Models.ExcelDeviceFileParser.GetStringCellValue(ячейка_тэг);

            if (тэг != null && тэг.Any(char.IsLetterOrDigit))
                уровень++;

            return уровень;
        }

        /// <summary>
        /// Парсинг группы параметров из таблицы excel
        /// </summary>
        private void Парсинг_группы_excel(NPOI.SS.UserModel.ICell Ячейка_Тэг, NPOI.SS.UserModel.ICell Ячейка_название, ObservableCollection<Parameter> новые_параметры)
        {
            if (новые_параметры == null) return;

            // The group parameter is built from the name and tag cells, with the current count of
            // parsed parameters as its index.
            var параметр_группа = new Parameter(MViewer.Устройства.Models.ExcelDeviceFileParser.GetStringCellValue(Ячейка_название), MViewer.Устройства.Models.ExcelDeviceFileParser.GetStringCellValue(Ячейка_Тэг), новые_параметры.Count);

            if (параметр_группа != null)
                новые_параметры.Add(параметр_группа);

        }

        /// <summary>
        /// В цикле сгенерировать новые параметры из таблицы ексель
        /// </summary>
        private void Цикл_парсинга_новых_параметров(NPOI.SS.UserModel.IRow Строка, NPOI.SS.UserModel.ICell Ячейка_Тэг, NPOI.SS.UserModel.ICell Ячейка_Название, ObservableCollection<Parameter> новые_параметры, ref int i)
        {
            // Rows without an alphanumeric tag become group headers. All other rows are handed to
            // the parser as whole rows.
            if (Уровень_параметра(Строка) == 0)
            {
                Парсинг_группы_excel(Ячейка_Тэг, Ячейка_Название, новые_параметры);
            }
            else
            {
                var новый_параметр = MViewer.Устройства.Models.ExcelDeviceFileParser.CreateParameter(новые_параметры, Строка);
                // A null result from the parser is skipped, but the row still counts as consumed.
                if (новый_параметр != null) новые_параметры?.Add(новый_параметр);
            }

            // Advances the caller's row index through ref. Without it the read loop would parse
            // the same row forever.
            i++;
        }

        /// <summary>
        /// Получить список параметров из excel файла
        /// </summary>
        private ObservableCollection<Parameter> Новые_параметры(NPOI.HSSF.UserModel.HSSFSheet Лист)
        {
            // Reading starts at row 1, so row 0 of the sheet is never parsed.
            var новые_параметры = new ObservableCollection<Parameter>();
            var i = 1;

            try
            {
                while (true)
                {
                    // The first missing row ends the import; later rows are ignored.
                    var строка = Лист?.GetRow(i);
                    if (строка == null)
                        break;


                    var ячейка_Тэг = строка.GetCell(0);

                    if (ячейка_Тэг == null)
                        break;

                    var ячейка_название = строка.GetCell(1);

                    // Import also stops at a row whose tag or name cell is missing or is neither a
                    // string nor a decimal cell.
                    if (ячейка_название == null || (!ExcelDeviceFileParser.IsStringCell(ячейка_Тэг) && !ExcelDeviceFileParser.IsDecimalCell(ячейка_Тэг)) ||
                        (!ExcelDeviceFileParser.IsStringCell(ячейка_название) && !ExcelDeviceFileParser.IsDecimalCell(ячейка_название)))
                        break;

                    Цикл_парсинга_новых_параметров(строка, ячейка_Тэг, ячейка_название, новые_параметры, ref i);

                }
            }
            catch (Exception exception)
            {
                // i is the zero-based row index, so i + 1 is the row number shown in Excel.
                // Example: a failure at i = 4 reports row 5. Parameters read before the failure
                // are still returned.
                MessageBox.Show("Ошибка в строке " + (i + 1) + " таблицы Excel", "Таблица параметров");
                Logger.Error($"Не удалось импортировать параметры из таблицы. Исключение: {exception}");
            }


            return новые_параметры;
        }

        /// <summary>
        /// Получить путь к рабочей директории с завершающим обратным слешем
        /// </summary>
        public static string RootDirectory()
        {
            // The base directory may lack a trailing backslash; one is appended so file names can
            // be concatenated directly.
            var rootDirectory = AppDomain.CurrentDomain.BaseDirectory;
            if (!rootDirectory.EndsWith("\\")) rootDirectory = rootDirectory + "\\";
            return rootDirectory;
        }


        #region DataBase


        private void SaveParametersTable(string fileName, ObservableCollection<Parameter> parameters)
        {
            try
            {
                HSSFWorkbook? workbook = null;
                // The workbook is created from the header pattern and then filled through the same
                // ref variable. The success message appears only if both steps finish without an
                // exception.
                CreateExcelTablePattern(fileName, deviceHeaderCells, ref workbook);
                FillExcelTable(fileName, parameters, ref workbook);

                MessageBox.Show("Параметры устройства успешно записаны в excel файл.",
                    "Таблица параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                Logger.Info($"Параметры устройства успешно записаны в excel файл {fileName}");
            }
            catch(Exception exception)
            {
                MessageBox.Show("Не удалось сохранить excel таблицу устройства.",
                    "Таблица параметров", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.Warn($"Не удалось сохранить excel таблицу устройства. Произошла ошибка: {exception}");
            }
        }

#endregion


        /// <summary>
        /// Очистить список записываемых параметров
        /// </summary>
        private static void Очистить_записываемые_параметры()
        {
            // Creates the list if it is null, so the clear always receives an instance.
            Данные.Записываемые_параметры ??= new();
            ClearCollection(Данные.Записываемые_параметры);
        }

        /// <summary>
        /// Показать диалоговое окно сохранения таблицы
        /// </summary>
        private void Показать_диалог_сохранения_таблицы(Устройство устройство)
        {
            // The Windows Forms dialog is disposed on exit. The table is created only when the
            // user confirms with OK.
            using var таблица_параметров = Диалог_сохранить_таблицу();

            if (таблица_параметров != null && таблица_параметров.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                CreateDeviceExcelTable(устройство, таблица_параметров.FileName);
        }

        private static Читаемый_Записываемый_параметр? Новый_записываемый_параметр(Parameter параметр)
        {

            // Returns null when the parameter has no value object to take a string from.
            if (параметр?.Значение_и_формат?.Значение is not { } value)
            {
                return null;
            }

            // Строковое_значение takes the current value's string at this moment, with
            // Индекс_в_таблице set to -1.
            return new Читаемый_Записываемый_параметр
            {
                Параметр = параметр,
                Индекс_в_таблице = -1,
                Строковое_значение = value.Текущий_элемент
            };
        }

        /// <summary>
        /// Добавить запись параметра в кэш для записи
        /// </summary>
        private void Добавить_параметр_в_записываемые(Parameter параметр, ObservableCollection<Parameter> Записываемые_параметры)
        {
            // Only visible full parameters with the Запись flag and a non-blank value are queued.
            // They go into both the global write list and the batch list.
            if(Данные.Записываемые_параметры == null || параметр?.Значение_и_формат?.Значение == null ||
               параметр.Полный_параметр != Visibility.Visible || !параметр.Запись || string.IsNullOrWhiteSpace(параметр.Значение_и_формат.Значение.Текущий_элемент)) return;
            var новый_записываемый_параметр = Новый_записываемый_параметр(параметр);
            if (новый_записываемый_параметр == null)
            {
                return;
            }

            Данные.Записываемые_параметры.Add(новый_записываемый_параметр);
            Записываемые_параметры?.Add(параметр);
        }

        /// <summary>
        /// Записать все выделенные параметры в список записываемых
        /// </summary>
        private void Добавить_записываемые_параметры(Устройство устройство, ISet<Parameter> selection)
        {
            // Each parameter of the device that is also in the selection is considered. The logged
            // count is the selection size, not the number actually queued.
            if (устройство?.Параметры != null && Данные.Записываемые_параметры != null)
            {
                foreach (var параметр in устройство.Параметры)
                {
                    if (параметр != null && selection.Contains(параметр))
                    {
                        // The colour is reset to white before the parameter is queued.
                        if (параметр.Шрифт != null) параметр.Шрифт.Цвет = Белый_цвет;
                        Добавить_параметр_в_записываемые(параметр, устройство.СчитатьЗаписатьВсё?.Параметры);
                    }
                }

                Logger.Info($"Запись в устройство \"{устройство.Название}\" выбранных параметров: {selection.Count}");
            }
            else
                Logger.Error("Не удалось выполнить команду \"Записать всё\"");
        }

        private static void Очистить_все_считываемые_записываемые_параметры(ObservableCollection<Parameter> Параметры_Считать_Записать_Всё)
        {
            // Empties the global write list, the global read list and the batch list, so a new
            // batch starts from nothing.
            ClearCollection(Данные.Записываемые_параметры);
            ClearCollection(Данные.Считываемые_параметры);
            ClearCollection(Параметры_Считать_Записать_Всё);
        }

        private void Заполнить_записываемые_параметры_заводскими(Устройство устройство, ISet<Parameter> selection)
        {
            if (устройство?.Параметры != null && Данные.Записываемые_параметры != null)
            {
                foreach (var параметр in устройство.Параметры)
                {
                    // The selection is filtered by the factory-write check before the displayed
                    // value is overwritten.
                    if (параметр != null &&
                        selection.Contains(параметр) &&
                        WriteParameters.WriteSelectionNode.CanWrite(параметр, WriteParameters.WriteValueSource.Factory))
                    {
                        // The displayed value becomes the text of the factory value, and that text
                        // is what gets queued.
                        параметр.Значение_и_формат.Значение.Текущий_элемент = параметр.Заводские.ToString();
                        Данные.Записываемые_параметры.Add(Новый_записываемый_параметр(параметр));
                        устройство.СчитатьЗаписатьВсё?.Параметры?.Add(параметр);
                    }
                }

                Logger.Info($"Запись в устройство \"{устройство.Название}\" заводских значений: {selection.Count}");
            }
            else
            {
                Logger.Error("Не удалось выполнить команду \"Записать заводские\"");
            }
            
        }
        

        private void Включить_поток_записи()
        {
            // The update flag is set even when the worker is already busy; only an idle worker is
            // started.
            Данные.Обновление_параметров = true;

            if (Поток_записи != null && !Поток_записи.IsBusy)
                Поток_записи.RunWorkerAsync();

        }

        /// <summary>
        /// Запустить запись выбранных параметров в устройство
        /// </summary>
        private bool Записать_все_параметры(Устройство устройство, WriteParameters.WriteValueSource source, ISet<Parameter> selection)
        {
            var устройство_подключение = устройство?.Connection;
            var отправляемые_параметры = устройство?.СчитатьЗаписатьВсё;

            // Without a connection model or batch object, nothing is written and false is
            // returned.
            if (устройство_подключение == null || отправляемые_параметры == null)
            {
                Logger.Error("Не удалось записать все параметры в устройство");
                return false;
            }
            // Raises a click on the chart window's stop-all item, if that window exists.
            Окно_графика?.Кнопка_остановить_всё?.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));

            // An unchecked connection stops the write here and returns false, after the chart stop
            // has already been raised.
            if (!устройство_подключение.HasCheckedConnect) return false;


            // Lists are cleared and the device threads stopped before refilling, so no earlier
            // entries are mixed into this batch.
            Очистить_все_считываемые_записываемые_параметры(отправляемые_параметры.Параметры);
            Остановить_потоки_записи_и_чтения(устройство);

            if (source == WriteParameters.WriteValueSource.Factory)
                Заполнить_записываемые_параметры_заводскими(устройство, selection);

            else Добавить_записываемые_параметры(устройство, selection);

            // TotalCount is the number of parameters actually queued, which can be smaller than
            // the selection.
            отправляемые_параметры.TotalCount = отправляемые_параметры.Параметры.Count;

            // Earlier batch errors for these parameters are removed, so results from a previous
            // run do not carry over.
            foreach (var parameter in отправляемые_параметры.Параметры)
                BatchWriteErrors.TryRemove(parameter, out _);

            // The write mode is set before the worker is started.
            отправляемые_параметры.Режим = Режим_записи_чтения.Записать_всё;

            Включить_поток_записи();

            Logger.Debug("Обновление параметров включено");

            return true;
        }
    }
}
