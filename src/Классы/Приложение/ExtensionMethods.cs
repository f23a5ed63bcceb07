/*
 * Extension helpers for the app's collections, remote controls and parameters. Bulk removal works
 * on observable collections, and parameter read/write requests are handed to MainWindow's static
 * methods. Excel cell access first finds the control's parameter whose Excel key matches, then
 * delegates the read or write to that key.
 */
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство.Параметр;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MViewer.Классы.Приложение
{
    public static class ExtensionMethods 
    {
        /// <summary>
        /// The matches are copied to a list before any removal, because removing while still
        /// enumerating the collection would break the enumerator. Each Remove raises its own change
        /// notification.
        /// </summary>
        public static int RemoveAll<T>(this ObservableCollection<T> coll, Func<T, bool> condition)
        {
            var toRemove = coll.Where(condition).ToList();

            foreach (var elementToRemove in toRemove)
            {
                coll.Remove(elementToRemove);
            }

            return toRemove.Count;
        }

        public static T Объект_контрола<T>(this Класс_контрола контрол) where T : class => MainWindow.Получить_объект_контрола<T>(контрол) as T;

        public static void В_очередь_на_чтение(this Parameter параметр) => MainWindow.Считать_параметр_по_команде(параметр);
        public static void В_очередь_на_запись(this Parameter параметр, string значение) => MainWindow.Записать_чек_параметр(значение, параметр);

        /// <summary>
        /// Both keys are compared with spaces, CR, LF and tabs stripped, so "Ток A\r\n" matches
        /// "ТокA". A null control, list, entry or key gives no match and returns null.
        /// </summary>
        private static Класс_параметра_пульта ПараметрПоКлючу(Класс_контрола контрол, string ключ) => контрол?.Параметры_контрола?.FirstOrDefault(параметр =>
                    параметр?.Ключ_Excel?.Ключ?.Trim().Replace(" ", "").Replace("\r", "").Replace("\n", "").Replace("\t", "")
                    .Equals(ключ.Trim().Replace(" ", "").Replace("\r", "").Replace("\n", "").Replace("\t", "")) == true);

        public static string Считать_ячейку_Excel_по_ключу(this Класс_контрола контрол, IWorkbook книга, string ключ, int индекс = 0)
            => ПараметрПоКлючу(контрол, ключ)?.Ключ_Excel?.Считать_ячейку(книга, индекс);
        /// <summary>
        /// Returns false when no parameter matches the key, as well as when the write itself fails.
        /// </summary>
        public static bool Записать_в_ячейку_Excel_по_ключу(this Класс_контрола контрол, IWorkbook книга, string ключ, string значение, int индекс = 0)
            => ПараметрПоКлючу(контрол, ключ)?.Ключ_Excel?.Записать_в_ячейку(книга, значение, индекс) == true;
    }
}
