using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace MViewer
{
    /// <summary>
    /// The main window's table and tree handlers its other parts call: saving the table as Excel,
    /// the array value cell, the column header test, the tree search and the panel's tree copy.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>"Сохранить" in a device's menu: the device's table as an .xls file.</summary>
        private void Кнопка_Сохранить_таблицу_Click(object sender, RoutedEventArgs e)
        {
            var меню = ((sender as MenuItem)?.Parent as MenuItem)?.Parent as Menu;
            if (меню == null) return;
            int номер = Grid.GetRow(меню) - 1;
            if (номер < 0 || Данные.Устройства == null || Данные.Устройства.Count <= номер || Данные.Устройства[номер] is not { } устройство) return;
            Показать_диалог_сохранения_таблицы(устройство);
        }

        /// <summary>A new workbook whose first row holds the given headers.</summary>
        private static void CreateExcelTablePattern(string fileName, IList<string> headerValues, ref HSSFWorkbook workbook)
        {
            if (string.IsNullOrWhiteSpace(fileName) || headerValues == null || headerValues.Count == 0)
                throw new ArgumentException($@"Отсутствует файл с именем {fileName}");

            workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet();
            var headerRow = sheet.CreateRow(0);
            var headerStyle = CommonRowCellStyle(ref workbook);
            headerStyle.FillForegroundColor = 44;
            headerStyle.FillPattern = FillPattern.SolidForeground;
            for (int i = 0; i < headerValues.Count; i++)
            {
                var cell = headerRow.CreateCell(i);
                cell.SetCellValue(headerValues[i]);
                cell.CellStyle = headerStyle;
                sheet.AutoSizeColumn(i);
            }
            headerRow.HeightInPoints = 26;
        }

        /// <summary>Centred, wrapped cells of an ordinary row.</summary>
        private static ICellStyle CommonRowCellStyle(ref HSSFWorkbook workbook)
        {
            var style = workbook?.CreateCellStyle();
            if (style == null) return null;
            style.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            style.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
            style.WrapText = true;
            return style;
        }

        /// <summary>Array values (…_ARRAY formats): the text cell, wrapped over several lines.</summary>
        private FrameworkElementFactory Поле_массива_ячейки_значение()
        {
            var поле = Текстовое_поле_ячейки_Значение();
            поле.SetValue(TextBox.TextWrappingProperty, TextWrapping.Wrap);
            return поле;
        }

        /// <summary>Whether a click landed on a column header of the table.</summary>
        private static bool Щелчок_по_заголовку_столбца(object источник)
        {
            for (var элемент = источник as DependencyObject; элемент != null;
                 элемент = элемент is Visual || элемент is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(элемент) : LogicalTreeHelper.GetParent(элемент))
            {
                if (элемент is DataGridColumnHeader) return true;
                if (элемент is DataGridRow || элемент is DataGrid) return false;
            }
            return false;
        }

        /// <summary>Every branch whose name contains the text, whatever its depth.</summary>
        private static void Подготовить_все_ветви_поискового_дерева(Нод_коллекция ветви, Нод_коллекция найденные, string текст)
        {
            if (string.IsNullOrWhiteSpace(текст) || ветви == null || найденные == null) return;
            foreach (var ветвь in ветви)
            {
                if (ветвь == null) continue;
                if (ветвь.Имя?.IndexOf(текст, StringComparison.OrdinalIgnoreCase) >= 0)
                    найденные.Add(ветвь);
                Подготовить_все_ветви_поискового_дерева(ветвь.Nodes, найденные, текст);
            }
        }

        /// <summary>The root of a device's copy in the control panel's parameter tree.</summary>
        internal static Node Заготовка_копии_дерева_параметров(Устройство устройство) =>
            new Node(string.Empty, устройство.Название)
            {
                Номер = Данные.Устройства?.IndexOf(устройство) ?? 0
            };

        /// <summary>
        /// The panel's tree repeats the device's branches around the same parameters, so a
        /// control picked from it shows the device's live values.
        /// </summary>
        internal static void Скопировать_ветви_в_дерево_параметров(Нод_коллекция ветви, Нод_коллекция копия)
        {
            if (ветви == null || копия == null) return;
            foreach (var ветвь in ветви)
            {
                if (ветвь == null) continue;
                var узел = new Node(ветвь.Тэг, ветвь.Имя) { Номер = ветвь.Номер, Параметр = ветвь.Параметр };
                копия.Add(узел);
                Скопировать_ветви_в_дерево_параметров(ветвь.Nodes, узел.Nodes);
            }
        }

        /// <summary>Decodes a read group's bytes into its parameters' values, in group order.</summary>
        private void Заполнить_значения_считанных_параметров(List<Читаемый_Записываемый_параметр> группа, byte?[] значения,
            ref List<Лог_MViewer.Логируемый_параметр> логируемые)
        {
            if (группа == null) return;
            int позиция = 0;
            foreach (var элемент in группа)
            {
                var параметр = элемент?.Параметр;
                if (параметр == null || !int.TryParse(параметр.Размер?.Текущий_элемент, out int размер) || размер <= 0)
                    continue;
                string значение = Строка_из_части_массива(значения, размер, параметр, позиция);
                позиция += размер;
                // A value being typed in is not overwritten by the reading.
                if (!параметр.Заморожена && параметр.Значение_и_формат?.Значение is { } комбо)
                    комбо.Текущий_элемент = значение;
                Обновить_шрифт_параметра(параметр, значение);
                // A parameter read without an error leaves its device's "Считать всё" list; the
                // ones left in it are reported as not read.
                if (!параметр.Вид_ошибки_связи.HasValue && значение != "нет данных" && значение != typeErrorModBus
                    && Данные.Устройства?.ElementAtOrDefault(параметр.Номер_устройства) is { СчитатьЗаписатьВсё.Режим: Режим_записи_чтения.Считать_всё } устройство)
                    Удалить_текущий_параметр_из_считать_записать_всё(устройство, параметр);
                if (параметр.Логируемый)
                    логируемые?.Add(new Лог_MViewer.Логируемый_параметр(параметр, ParamsLogReason.Reading));
            }
        }

        /// <summary>"Открыть проект": the chosen .mv file replaces the open project.</summary>
        private async Task OpenProjectFile()
        {
            using var диалог = Новый_диалог_открыть_проект();
            if (диалог.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            if (Properties.Settings.Default.SaveLastProjectAndDeviceDir)
            {
                Properties.Settings.Default.lastProjectDir = System.IO.Path.GetDirectoryName(диалог.FileName);
                Properties.Settings.Default.Save();
            }
            await OpenProjectByPath(диалог.FileName);
        }
    }
}
