/*
 * Handles the device parameter table of the main window: it builds BinComboBox value cells, binds
 * the table's context menu items to flags on a device's personal menu, and opens or reuses a
 * per-device parameters table editor window. Opening a table runs from a file dialog, through
 * reading the first sheet of an .xls workbook with NPOI, to comparing the read parameters with the
 * device's parameters and reporting the differences in message boxes. A second group of helpers
 * writes parameters into an HSSF sheet. Each parameter gets its own row under the header row, with
 * cells styled and filled column by column, and the columns are autosized at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using System.Windows.Input;
using MViewer.Классы;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.График;
using MViewer.Классы.Приложение;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Web;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Diagnostics.Eventing.Reader;
using MViewer.Design.CustomControls;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using OxyPlot;
using UIElement = System.Windows.UIElement;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using MViewer.ParametersTableEditor.Views;
using MViewer.ParametersTableEditor.ViewModels;
using MViewer.Core.Helpers;
using NPOI.HSSF.Record;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using MViewer.LogService;
using MViewer.Properties;


namespace MViewer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Builds a template factory for a value cell shown as a BinComboBox. Its items are bound
        /// two-way to Значение_и_формат.Значение.Элементы through BinConverter, and the source
        /// updates on every property change. The three Вставить_* calls then add the settings
        /// shared with other value-cell kinds.
        /// </summary>
        private FrameworkElementFactory БинКомбобокс_ячейки_значение()
        {
            var binComboBox = new FrameworkElementFactory(typeof(BinComboBox));
            binComboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Значение_и_формат.Значение.Элементы") { Mode = BindingMode.TwoWay,
                                                                                                                            Converter = new BinConverter(),
                                                                                                                            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            // A preview handler receives key presses before the combo box itself processes them.
            binComboBox.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(Открыть_Комбо_Бокс));
            Вставить_общее_свойство_выделенная_строчка_ячейке_значение(binComboBox);
            Вставить_общие_свойства_ячейке_значение(binComboBox);
            Вставить_общее_свойство_отображение_ячейке_значение(binComboBox);

            return binComboBox;
        }

        /// <summary>
        /// The source is the given personal menu object and the path is the property named by
        /// Название, so a menu item's IsEnabled follows that flag.
        /// </summary>
        private static Binding Привязка_активности_пункта_меню_таблицы(string Название, Классы.Устройство.Личное_меню.Класс_личного_меню личное_меню)
        {
            return new Binding
            {
                Source = личное_меню,
                Path = new PropertyPath(Название),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// A null menu leaves the existing bindings untouched. The copy, log and graph items share
        /// one binding to Копировать_активна, so they enable and disable together. The journal and
        /// console items each follow their own flag.
        /// </summary>
        private void Привязка_контекстного_меню_таблицы(Классы.Устройство.Личное_меню.Класс_личного_меню личное_меню)
        {
            if (личное_меню == null) return;

            var привязка = Привязка_активности_пункта_меню_таблицы("Копировать_активна", личное_меню);
            Класс_графика.Установить_привязку_после_удаления(Контекст_таблицы_копировать, UIElement.IsEnabledProperty, привязка);
            Класс_графика.Установить_привязку_после_удаления(Контекст_таблицы_в_лог, UIElement.IsEnabledProperty, привязка);
            Класс_графика.Установить_привязку_после_удаления(Контекст_таблицы_на_график, UIElement.IsEnabledProperty, привязка);
            Класс_графика.Установить_привязку_после_удаления(Контекст_таблицы_в_журнал, UIElement.IsEnabledProperty, Привязка_активности_пункта_меню_таблицы("В_журнал_активна", личное_меню));
            Класс_графика.Установить_привязку_после_удаления(Контекст_таблицы_на_пульт, UIElement.IsEnabledProperty, Привязка_активности_пункта_меню_таблицы("На_пульт_активна", личное_меню));
        }

        private void Привязать_таблицу_к_устройству(Классы.Устройство.Устройство устройство)
        {
            // All three objects are required, otherwise the device's displayed list is left as it
            // was.
            if (Таблица_устройства_главного_окна == null
                || Дерево_параметров_главного_окна == null
                || устройство == null) return;

            // Gives the device a fresh empty displayed-parameters collection before selecting it,
            // so nothing from an earlier display carries over.
            устройство.ОтображаемыеПараметры = new ObservableCollection<Parameter>();
            Выделить_устройство(устройство);
        }

        private void OpenParametersTableEditorWindow_Click(object sender, RoutedEventArgs e)
        {
            // Finds the device from the menu layout. The clicked item's parent is the device item,
            // whose parent is a Menu placed in a Grid. The Grid row minus one is the index into
            // Данные.Устройства; a menu in row 3 gives device index 2, and row 0 gives -1, which
            // is rejected.
            if (sender is MenuItem menuItem
                    && menuItem.Parent is MenuItem deviceItem
                    && deviceItem.Parent is Menu menu)
            {
                var deviceIndex = Grid.GetRow(menu) - 1;
                if (deviceIndex >= 0
                    && Данные.Устройства != null
                    && Данные.Устройства.Count > deviceIndex
                    && Данные.Устройства[deviceIndex] is Классы.Устройство.Устройство currentDevice)
                {
                    // Reuses an already open editor whose view model's CurrentDevice equals this
                    // device, so one device does not get two editors.
                    var existingWindow = System.Windows.Application.Current.Windows.OfType<ParametersTableEditorWindow>()
                        .FirstOrDefault(window => window.DataContext is ParametersTableEditorViewModel viewModel
                                                  && viewModel.CurrentDevice == currentDevice);

                    if (existingWindow == null)
                    {
                        var editorViewModel = new ParametersTableEditorViewModel(currentDevice);
                        existingWindow = new ParametersTableEditorWindow
                        {
                            DataContext = editorViewModel
                        };
                    }

                    // Setting Topmost around Show brings the window in front of other windows,
                    // then returns it to the normal stacking order.
                    existingWindow.Topmost = true;
                    existingWindow.Show();
                    existingWindow.Topmost = false;

                    Logger.Info($"Открыт редактор таблицы параметров \"{currentDevice.Название}\"");
                    return;
                }
            }

            // Reached when the sender is not laid out as expected or the row does not match a
            // device.
            Logger.Error("Не удалось открыть редактор таблицы параметров");
        }

        public void Добавить_таблицу(Классы.Устройство.Устройство device)
        {
            if (device == null) return;

            // Creates a progress object only when none exists, keeping any existing one.
            device.Прогресс ??= new Классы.Приложение.Прогресс_класс();
            // Добавить устройство в поле выбора устройств
            if (device != Данные.Меню_проекта)
            {
                Добавить_компоненты_на_поле_выбора_устройств(device);
            }

            // A missing Размеры_элементов also gives NaN, so the table is bound only when a
            // splitter width is known and the device has a personal menu.
            double ширина = Данные.Размеры_элементов?.Ширина_сплиттера ?? double.NaN;
            if (double.IsNaN(ширина) || device.ЛичноеМеню == null) return;

            Привязать_таблицу_к_устройству(device);
            Logger.Debug("Таблица добавлена");
        }

        private void Проверка_параметров_открытой_таблицы(ObservableCollection<Parameter> Параметры_устройства, ref List<string> параметры_которых_не_хватает, ObservableCollection<Parameter> параметры)
        {
            // Returns early when either collection is null, when the opened table is empty, or
            // when the list is null.
            if (Параметры_устройства == null
                || параметры == null || параметры.Count <= 0 || параметры_которых_не_хватает == null) return;
            foreach (var параметр in Параметры_устройства)
            {
                // Only device parameters with a size, a visible full form and a format are
                // checked. Their font colour is set to white before each one is matched against
                // the opened table.
                if (параметр?.Размер != null && параметр.Полный_параметр == Visibility.Visible && параметр.Значение_и_формат?.Формат != null)
                {
                    if (параметр.Шрифт != null)
                    {
                        параметр.Шрифт.Цвет = Белый_цвет;
                    }
                    Поиск_соответствий_параметра(параметр, ref параметры_которых_не_хватает, параметры);
                }
            }
        }

        /// <summary>
        /// Составляет лист параметров открытой таблицы
        /// </summary>
        private void Анализ_параметров_открытой_таблицы(ObservableCollection<Parameter> параметры, ref List<string> отсутствующие_параметры, ref List<string> параметры_которых_не_хватает, ObservableCollection<Parameter> Параметры_устройства)
        {
            // Without a parsed sheet, both lists stay as they were passed in.
            if (параметры == null) return;
            // Fills the list of absent parameters first, then runs the per-parameter check that
            // fills the list of missing ones.
            Заполнить_отсутствующие_параметры(ref отсутствующие_параметры, Параметры_устройства, параметры);
            Проверка_параметров_открытой_таблицы(Параметры_устройства, ref параметры_которых_не_хватает, параметры);
        }

        /// <summary>
        ///  На соотвествие открытой таблицы параметров
        /// </summary>
        private void Проверка_листа_открытой_таблицы(string Имя_файла, out List<string> отсутствующие_параметры, out List<string> параметры_которых_не_хватает, ObservableCollection<Parameter> Параметры_устройства)
        {
            Logger.Debug($"Проверка листа открытой таблицы");
            // Both out lists are created before any early return, so the caller always receives
            // non-null lists even when the file name is blank or the file does not exist.
            отсутствующие_параметры = new List<string>();
            параметры_которых_не_хватает = new List<string>();
            if (string.IsNullOrWhiteSpace(Имя_файла) || !File.Exists(Имя_файла)) return;

            // Чтение файла
            using (FileStream stream = new FileStream(Имя_файла, FileMode.Open, FileAccess.Read))
            {
                HSSFWorkbook workbook = new HSSFWorkbook(stream);
                // Only the first sheet of the workbook is examined.
                var Лист = (HSSFSheet)workbook.GetSheetAt(0);
                if (Лист != null)
                {
                    ObservableCollection<Parameter> параметры = Новые_параметры(Лист);
                    Анализ_параметров_открытой_таблицы(параметры, ref отсутствующие_параметры, ref параметры_которых_не_хватает, Параметры_устройства);
                }
            }
        }

        /// <summary>
        /// Вывод открываемой таблицы
        /// </summary>
        private void Выводы_по_открытой_таблице(List<string> отсутствующие_параметры, List<string> параметры_которых_не_хватает)
        {
            if (отсутствующие_параметры == null || параметры_которых_не_хватает == null) return;
            bool существуют_отсутствующие = отсутствующие_параметры.Any();
            bool существуют_необходимые = параметры_которых_не_хватает.Any();
            // With both lists empty, success is reported and the method stops. Otherwise each
            // non-empty list is logged and shown in its own message box, so both boxes can appear
            // one after the other.
            if (!существуют_отсутствующие && !существуют_необходимые)
            {
                Logger.Info($"Успешно открыта таблица");
                MessageBox.Show("Файл успешно открыт", "Таблица параметров", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (существуют_отсутствующие)
            {
                Logger.Info($"В открытой таблице обнаружены лишние параметры: {String.Join(", ", отсутствующие_параметры)}");
                // The list passed as отсутствующие_параметры is the one reported to the user as
                // extra parameters.
                MessageBox.Show("В таблице обнаружены лишние параметры:\r\n" + String.Join("\r\n", отсутствующие_параметры.ToArray()), "Таблица параметров");
            }
            if (существуют_необходимые)
            {
                Logger.Info($"В открытой таблице отсутствуют следующие параметры: {String.Join(", ", параметры_которых_не_хватает)}");
                MessageBox.Show("В таблице отсутствуют следующие параметры:\r\n" + String.Join("\r\n", параметры_которых_не_хватает.ToArray()), "Таблица параметров");
            }
        }

        /// <summary>
        /// Read errors are not caught here; they reach the catch in
        /// Диалоговое_окно_Открыть_таблицу. The final log entry is written whatever the check
        /// found.
        /// </summary>
        private void Открыть_таблицу(ObservableCollection<Parameter> Параметры_устройства, string Название_файла)
        {
            Проверка_листа_открытой_таблицы(Название_файла, out List<string> отсутствующие_параметры, out List<string> параметры_которых_не_хватает, Параметры_устройства);
            Выводы_по_открытой_таблице(отсутствующие_параметры, параметры_которых_не_хватает);
            Logger.Info($"Открыта таблица параметров \"{Название_файла}\"");
        }

        private System.Windows.Forms.OpenFileDialog Диалог_открыть_таблицу()
        {
            string topProjectDir = ProjectInformationHelper.MyDocumentsDirectory;
            // Starts in the last device directory when that setting is on and the directory still
            // exists. Otherwise it starts in the documents directory, which is created first if it
            // is missing.
            if (Properties.Settings.Default.SaveLastProjectAndDeviceDir
                && !string.IsNullOrWhiteSpace(Properties.Settings.Default.lastDeviceDir)
                && Directory.Exists(Properties.Settings.Default.lastDeviceDir))
            {
                topProjectDir = Properties.Settings.Default.lastDeviceDir;
            }
            else
            {
                Directory.CreateDirectory(topProjectDir);
            }

            System.Windows.Forms.OpenFileDialog Диалог = new System.Windows.Forms.OpenFileDialog()
            {
                Title = "Открыть таблицу",
                Filter = "*.xls|*.xls",
                AddExtension = true,
                FileName = "",
                InitialDirectory = topProjectDir,
            };
            return Диалог;
        }

        private void Диалоговое_окно_Открыть_таблицу(Классы.Устройство.Устройство устройство)
        {
            using (System.Windows.Forms.OpenFileDialog Диалог = Диалог_открыть_таблицу())
            {
                // A cancelled dialog returns without touching the device or the settings.
                if (Диалог == null || Диалог.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                try
                {
                    // Remembers the chosen folder before the file is processed, so it is kept even
                    // if reading then fails.
                    if (Properties.Settings.Default.SaveLastProjectAndDeviceDir)
                    {
                        Properties.Settings.Default.lastDeviceDir = System.IO.Path.GetDirectoryName(Диалог.FileName);
                        Properties.Settings.Default.Save();
                    }

                    // Clears the read/write-all parameter collection before the table is checked
                    // against the device's parameters.
                    ClearCollection(устройство?.СчитатьЗаписатьВсё?.Параметры);
                    Открыть_таблицу(устройство?.Параметры, Диалог.FileName);
                }
                catch (Exception ex)
                {
                    // Any failure while saving settings or reading the workbook is logged in full
                    // and shown as a warning with only its message.
                    Logger.Error($"При открытии таблицы параметров возникла ошибка: {ex}");
                    MessageBox.Show(ex.Message, "Таблица параметров", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Creates sheet row i + 1 because row 0 holds the header; i = 0 writes row 1. The sheet
        /// must already have a row 0, and the number of cells present in it sets how many cells
        /// every data row gets, each with the given style.
        /// </summary>
        private static IRow? CreateCommonCells(ref HSSFSheet sheet, int i, ICellStyle style)
        {
            if (sheet == null || i < 0) return null;
            IRow? row = sheet.CreateRow(i + 1);
            if (row == null) return null;
            int cellCount = sheet.GetRow(0).Cells.Count();
            for (int cellNumber = 0; cellNumber < cellCount; cellNumber++)
            {
                ICell cell = row.CreateCell(cellNumber);
                cell.CellStyle = style;       // присваиваем определенный стиль ячеек таблицы
            }
            return row;
        }

        private static void FillStringValue(string? value, int cellNumber, ref IRow? row, ICellStyle? headerColumnStyle = null)
        {
            // Blank or whitespace values leave the cell as CreateCommonCells made it.
            if (string.IsNullOrWhiteSpace(value) || row == null || cellNumber < 0) return;
            ICell? cell = row.GetCell(cellNumber);
            if (cell == null) return;
            // From column 2 on, text that parses as a double under the current culture is stored
            // as a number; for example, "12" in column 8 becomes numeric 12. Columns 0 and 1 (tag
            // and title) always stay text.
            if (double.TryParse(value, out double number) && cellNumber > 1)
            {
                cell.SetCellType(CellType.Numeric);
                cell.SetCellValue(number);
                return;
            }
            cell.SetCellType(CellType.String);
            cell.SetCellValue(value);
            // WrapText is set on the style object itself, which CreateCommonCells assigns to every
            // cell of the row, so the change applies to all cells sharing that style.
            cell.CellStyle.WrapText = true;
            if (headerColumnStyle != null)
            {
                cell.CellStyle = headerColumnStyle;
            }
        }

        private void FillParameterTagAndTitle(ref IRow? row, Parameter parameter, ICellStyle headerColumnStyle)
        {
            if (parameter == null) return;
            // Tag, title and hint go into columns 0, 1 and 16 with the header column style.
            FillStringValue(parameter.Тэг, 0, ref row, headerColumnStyle);
            FillStringValue(parameter.Название, 1, ref row, headerColumnStyle);
            FillStringValue(parameter.Подсказка, 16, ref row, headerColumnStyle);
        }

        private static string? PropertiesStringValue(Parameter параметр, int Номер_ячейки)
        {
            if (параметр == null) return null;
            // Maps a column number to the text written there; columns with no entry, such as 14
            // and 15, get null and stay blank. Column 2 turns commas into dots and trims trailing
            // line breaks, and column 7 holds "1" only for writable parameters. Columns 8 to 10
            // are blank for NaN, and column 11 is also blank for zero.
            return Номер_ячейки switch
            {
                2 => параметр.Значение_и_формат?.Значение?.Текущий_элемент?.Replace(",", ".")?.TrimEnd(new char[] { '\n', '\r' }),
                3 => параметр.Единица_измерения,
                4 => параметр.Значение_и_формат?.Формат?.Текущий_элемент,
                5 => параметр.Вид?.Текущий_элемент,
                6 => параметр.Адрес,
                7 => параметр.Запись ? "1" : null,
                8 => !double.IsNaN(параметр.Мин) ? параметр.Мин.ToString() : null,
                9 => !double.IsNaN(параметр.Макс) ? параметр.Макс.ToString() : null,
                10 => !double.IsNaN(параметр.Заводские) ? параметр.Заводские.ToString() : null,
                11 => !double.IsNaN(параметр.Коэффициент) && параметр.Коэффициент != 0 ? параметр.Коэффициент.ToString() : null,
                12 => параметр.Размер?.Текущий_элемент,
                13 => параметр.Строки != null && параметр.Строки.Count > 0
                                          ? параметр.Строки.Where(строчка => строчка != null
                                                                             && !string.IsNullOrWhiteSpace(строчка.Тэг))
                                                                              .Aggregate("",
                                                                                        (current, строчка) => current + строчка.Тэг + "-"
                                                                                                              + строчка.Строка + ";\r\n")
                                          : null,
                16 => параметр.Подсказка,
                _ => null
            };
        }

        private void FillParameterProperties(ref IRow? row, Parameter parameter)
        {
            if (parameter == null) return;

            // Starts at column 2 because columns 0 and 1 are filled separately. The bound comes
            // from the row's cell count, which follows the header width, and the row must be
            // non-null.
            for (int cell = 2; cell < row.Cells.Count; cell++)
            {
                FillStringValue(PropertiesStringValue(parameter, cell), cell, ref row);
            }
        }

        /// <summary>
        /// Заполняет ячейки таблицы данными.
        /// </summary>
        private void FillTableCommonCells(ObservableCollection<Parameter> parameters, ref HSSFSheet sheet, ICellStyle style, ICellStyle headerColumnStyle)
        {
            if (parameters == null || parameters.Count == 0) return;
            IRow? row = null;
            // Starting at -1 and incrementing first puts the first parameter in sheet row 1, just
            // under the header.
            int i = -1;
            foreach (Parameter parameter in parameters)
            {
                i++;
                row = CreateCommonCells(ref sheet, i, style);
                FillParameterTagAndTitle(ref row, parameter, headerColumnStyle);
                // Parameters whose full form is hidden get only tag, title and hint. Visible ones
                // also get every property column.
                if (parameter.Полный_параметр == Visibility.Visible)
                {
                    FillParameterProperties(ref row, parameter);
                }
            }
            // After the loop, row refers to the last data row, whose cells decide which columns
            // are autosized.
            AutosizeTableCollumns(ref sheet, row);
        }

        private void AutosizeTableCollumns(ref HSSFSheet sheet, IRow lastTableRow)
        {
            // All data rows are created with the same cell count, so the last row's cells cover
            // every column of the table.
            foreach (ICell cell in lastTableRow)
            {
                sheet.AutoSizeColumn(cell.ColumnIndex);
            }
        }

        private static System.Windows.Forms.SaveFileDialog Диалог_сохранить_таблицу()
        {
            // Unlike the open dialog, no initial directory is set here, and the filter again
            // limits the choice to .xls.
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                Title = "Сохранить таблицу",
                Filter = "*.xls|*.xls",
                AddExtension = true,
                FileName = "",
            };
            return fileDialog;
        }
    }
}
