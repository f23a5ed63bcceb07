/*
 * Three spreadsheet element kinds, numbered 0 to 2 in declaration order.
 */
namespace MViewer.Классы.Пульт.Контролы.Excel;

public enum Тип_элемента_Excel
{
    Ячейка,
    Строка,
    Столбец
}
