/*
 * String cleanup helpers, a way to fill an observable string list from tag/text pairs, and the
 * wiring of the log window's parameter tree. Blank strings pass through the cleanup helpers
 * unchanged. The log tree takes the control panel tree as its source, and a Delete-key handler is
 * attached to it.
 */
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство.Параметр;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MViewer
{
    public partial class MainWindow
    {
        public static void ClearCollection(IList коллекция)
        {
            if (коллекция != null && коллекция.Count > 0)
                коллекция.Clear();
        }

        public static string? Строка_без_переносов(string? строка)
        {
            if (string.IsNullOrWhiteSpace(строка))
                return строка;

            // Only "\n" and "\r" are removed; other whitespace stays.
            return строка.Replace("\n", "").Replace("\r", "");
        }

        private static string? Строка_без_пробелов(string? строка)
        {
            if (string.IsNullOrWhiteSpace(строка))
                return строка;

            return строка.Replace(" ", "").Replace("\t", "");
        }

        public static string? Строка_без_пробелов_и_переносов(string? строка)
        {
            if (string.IsNullOrWhiteSpace(строка))
                return строка;

            // Line breaks are removed first, then spaces and tabs, so "a b\r\n" becomes "ab".
            return Строка_без_пробелов(Строка_без_переносов(строка));
        }

        public static void Заполнить_значения_строками(ObservableCollection<string>? элементы, List<Элемент_Комбо>? строки)
        {
            if (элементы == null)
                return;

            // Each entry becomes "Тэг:Строка". Entries with a null tag or null text are dropped,
            // and a null source gives an empty list.
            var new_elements = строки?
                .Where(строка => строка?.Тэг != null && строка.Строка != null)
                .Select(строка => $"{строка.Тэг}:{строка.Строка}")
                .ToList() ?? new List<string>();

            // When the contents already match in order, the collection is left alone, which avoids
            // the Reset notification that Clear raises on an ObservableCollection.
            if (Enumerable.SequenceEqual(элементы, new_elements))
                return;

            ClearCollection(элементы);

            foreach (var element in new_elements)
            {
                элементы.Add(element);
            }
        }

        /// <summary>
        /// Привязывает все параметры дерева пульта к дереву параметров журнала
        /// </summary>
        private void Привязка_дерева_параметров_лога()
        {
            var vm = Данные.Окно_лог;
            var panel = vm?.Панель_дерево_лога;
            if (panel == null)
                return;

            // The log tree shares the control panel tree as its source, so its nodes are the same
            // objects.
            Назначить_источником_дерево_пульта(panel);
            panel.KeyDown += Панель_дерево_лога_KeyDown;
        }
    }
}
