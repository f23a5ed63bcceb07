using System;
using System.Data;

namespace MViewer.MrpJournal.Services.Export
{
    /// <summary> Выгрузка таблицы журнала МРП в книгу Excel </summary>
    public interface IExcelExportService
    {
        /// <summary> Выгрузить таблицу, разбивая её на листы </summary>
        /// <param name="progressCallback">Получает номер записанного листа</param>
        void ExportToExcel(DataTable dataTable, string filePath, Action<int> progressCallback);

        /// <summary> Выгрузить таблицу по rowsPerSheet строк данных на лист </summary>
        void ExportMultipleSheets(DataTable dataTable, string filePath, int rowsPerSheet, Action<int> progressCallback);
    }
}
