/*
 * Appends log rows to the current day's SQLite log database. A single row is wrapped in an array
 * and sent through the batch overload. The batch overload drops null entries, returns false when
 * none remain, and otherwise bulk-inserts them under a shared lock. Any exception is logged with
 * the source name and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EFCore.BulkExtensions;
using MViewer.LogService;

namespace MViewer.Классы.Журнал.Лог_MViewer;

static class Запись_лога
{
    /// <summary>
    /// Записывает строку в журнал
    /// </summary>
    public static bool Записать(Строка_лога? строка, string источник)
    {
        if (строка is null)
        {
            return false;
        }
        return Записать(new[] { строка }, источник);
    }

    /// <summary>
    /// Записывает строки в журнал от одного источника
    /// </summary>
    public static bool Записать(IEnumerable<Строка_лога?>? строки, string источник)
    {
        if (строки is null)
            return false;

        List<Строка_лога> список_строк_для_записи = новый_список_строк_лога(строки);
        if (список_строк_для_записи.Count == 0)
        {
            return false;
        }

        try
        {
            // The lock stops concurrent writers from inserting into the log file at once. Each
            // write opens a fresh context, so rows go to the file for the date at the moment of
            // writing.
            lock (_syncRoot)
            {
                using var db = new Лог_Context();
                db.BulkInsert(список_строк_для_записи);
            }

            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось записать лог ({источник}). Ошибка: {ex}");
            return false;
        }
    }

    private static List<Строка_лога> новый_список_строк_лога(IEnumerable<Строка_лога?>? строки)
    {
        return строки?.Where(строка => строка != null).ToList()!;
    }

    private static readonly object _syncRoot = new();
}
