/*
 * Builds the group tree of the device under construction from an Excel sheet of MexBIOS rows, then
 * hangs parameters onto that tree. Парсинг_групп_MexBIOS resets the device's branches and collects
 * group names from consecutive rows. It removes duplicates, sorts the names and inserts them level
 * by level, so each dotted name finds its parent already in place.
 * Добавить_ветвь_устройства_MexBIOS appends a parameter under the group whose tag equals the
 * parameter's tag, or otherwise on the first level. Both paths share the tree in
 * Данные.Конструктор.Новое_устройство.Ветви, so groups must be parsed before parameters are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Приложение;
using MViewer.LogService;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace MViewer.Классы.Сonstructors
{
    internal static class MexBiosGroupTreeService
    {
        #region Функции для парсинга групп устройства MexBIOS 

        /// <summary>
        /// Reads column 8, trims it, strips line breaks and keeps only the text before the first
        /// semicolon, so "Main.Speed; note" becomes "Main.Speed". A missing or blank value adds
        /// nothing.
        /// </summary>
        private static void Добавить_имя_группы_MexBIOS(IRow Строка, ref List<string> Имена_групп)
        {
            if (Имена_групп == null) return;
            var сырое_символьное_значение = MexBiosTextHelperService.Строковое_значение_ячейки(Строка?.GetCell(8));
            if (сырое_символьное_значение == null) return;
            var символьное_значение = MexBiosTextHelperService.Строка_без_переносов(сырое_символьное_значение.Trim());
            if (string.IsNullOrWhiteSpace(символьное_значение)) return;
            if (символьное_значение.Contains(";"))
            {
                символьное_значение = символьное_значение.Remove(символьное_значение.IndexOf(";"));
            }

            Имена_групп.Add(символьное_значение.Trim());
        }
        /// <summary>
        /// Scans rows from i onward and stops at the first missing row or the first row whose
        /// column 0 is blank. Because i is advanced by ref, the caller knows the last row reached.
        /// A row gives a name only when column 8 exists and column 7 is not blank.
        /// </summary>
        private static void Наполнить_список_имён_групп_MexBIOS(ref List<string> Имена_групп, HSSFSheet Лист,
            ref int i)
        {
            while (true)
            {
                IRow строка = Лист?.GetRow(i);
                if (строка == null || string.IsNullOrWhiteSpace(MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(строка, 0))) break;
                if (строка.GetCell(8) != null && !string.IsNullOrWhiteSpace(MexBiosTextHelperService.Строковое_значение_ячейки_без_пробелов_и_переносов(строка, 7))) Добавить_имя_группы_MexBIOS(строка, ref Имена_групп);

                i++;
            }
        }

        /// <summary>
        /// Returns null when either text is blank; callers treat that as nothing to add.
        /// </summary>
        private static Node Новая_ветка_конструктора(string tag, string name)
        {
            if (string.IsNullOrWhiteSpace(tag) || string.IsNullOrWhiteSpace(name)) return null;
            return new Node(tag, name);
        }

        /// <summary>
        /// Looks only at the given level, not at descendants.
        /// </summary>
        private static Node Ветка_с_идентичным_названием(Нод_коллекция ветви, string Название)
        {
            if (ветви == null) return null;
            return ветви.FirstOrDefault(ветка => ветка != null && ветка.Тэг == Название);
        }

        /// <summary>
        /// A group node uses the dotted name as both tag and display name and carries a Parameter
        /// built from that name.
        /// </summary>
        private static void Добавить_новую_ветвь_и_параметр_MexBIOS(Нод_коллекция ветви, string Название)
        {
            Node ветка = Новая_ветка_конструктора(Название, Название);
            if (ветка == null || ветви == null) return;
            ветка.Параметр = new Parameter(Название, Название, -1);
            ветви.Add(ветка);
        }

        /// <summary>
        /// Searches depth-first for the node whose tag equals the name without its last dotted
        /// segment, which is the parent group. For "A.B.C" it looks for tag "A.B", and the first
        /// match wins. A name with no dot returns null.
        /// </summary>
        private static Node Обход_веток_устройства_MexBIOS(Нод_коллекция Ветви, string Название)
        {
            if (Ветви == null || Ветви.Count <= 0 || string.IsNullOrWhiteSpace(Название) || !Название.Contains(".")) return null; // Выход при неправильном вводе данных
            foreach (Node ветка in Ветви)
            {
                if (ветка == null) continue;
                if (ветка.Тэг == Название.Remove(Название.LastIndexOf("."))) return ветка;
                Node newBranch = Обход_веток_устройства_MexBIOS(ветка.Nodes, Название);
                if (newBranch != null) return newBranch;
            }
            return null;
        }

        private static void Добавить_группу_MexBIOS(string Название)
        {
            if (string.IsNullOrWhiteSpace(Название) || Данные.Конструктор?.Новое_устройство?.Ветви == null) return;
            Node Нужная_группа = Обход_веток_устройства_MexBIOS(Данные.Конструктор.Новое_устройство.Ветви, Название);
            // Если группа не найдена, то создается ветка НА ПЕРВОМ УРОВНЕ
            if (Нужная_группа == null)
            {
                // First-level names are skipped if a first-level node with the same tag exists. A
                // name whose parent is absent, such as "X.Y" without "X", also lands here under
                // its full dotted tag.
                if (Ветка_с_идентичным_названием(Данные.Конструктор.Новое_устройство.Ветви, Название) == null)
                    Добавить_новую_ветвь_и_параметр_MexBIOS(Данные.Конструктор.Новое_устройство.Ветви, Название);
            }
            else
            {
                // If the parent has no child collection, the group is dropped rather than given
                // one.
                if (Нужная_группа.Nodes == null) return;
                Добавить_новую_ветвь_и_параметр_MexBIOS(Нужная_группа.Nodes, Название);
            }
        }
        /// <summary>
        /// Добавляет все группы на все уровни. Пример:
        /// 1. Создание групп 1го уровня вложенности
        /// 2. Создание групп 2го уровня вложенности
        /// 3. Создание групп 3го уровня вложенности
        /// и т.д
        /// </summary>
        /// <param name="Имена_групп"></param>
        private static void Добавить_группы_MexBIOS(List<string> Имена_групп)
        {
            int Уровень_вложенности = 0;
            if (Имена_групп == null) return;
            int всего_групп = Имена_групп.Count;
            // Each pass handles the names with exactly level+1 segments and removes them; j--
            // offsets RemoveAt shifting later items left. For ["A","A.B","A.B.C","B"], pass 0 adds
            // A and B, pass 1 adds A.B under A, and pass 2 adds A.B.C under A.B. The loop ends
            // once all names are removed.
            while (Имена_групп.Count > 0)
            {
                for (int j = 0; j < всего_групп; j++)
                {
                    string название = Имена_групп[j];
                    if (название == null) continue;
                    if (название.Split(new char[] { '.' }).Length == Уровень_вложенности + 1)
                    {
                        Добавить_группу_MexBIOS(название);
                        Имена_групп.RemoveAt(j);
                        всего_групп--;
                        j--;
                    }
                }
                Уровень_вложенности++;
            }
        }
        /// <summary>
        /// A null or empty input is returned as is; otherwise a new distinct list is built and
        /// sorted with the default string comparer.
        /// </summary>
        private static List<string> Упорядоченный_лист_без_дубликатов(List<string> Лист)
        {
            if (Лист == null || Лист.Count <= 0) return Лист;
            Лист = Лист.Distinct().ToList();
            Лист.Sort();
            return Лист;
        }
        internal static void Парсинг_групп_MexBIOS(HSSFSheet Лист)
        {
            Logger.Debug("Парсинг групп MexBIOS");
            if (Данные.Конструктор?.Новое_устройство == null) return;
            // Row 0 is skipped. i is shared by ref with the scan, so the error message can name
            // the row being read.
            int i = 1; // пропустить категории
            // The tree is replaced before reading, so earlier branches are gone even if parsing
            // later fails.
            Данные.Конструктор.Новое_устройство.Ветви = new Нод_коллекция(); // очистка группы параметров
            var Имена_групп = new List<string>(); // список имён группы
            try
            {
                Наполнить_список_имён_групп_MexBIOS(ref Имена_групп, Лист, ref i);
                // Сортируем список имён групп по алфавиту
                Имена_групп = Упорядоченный_лист_без_дубликатов(Имена_групп);
                // Добавление групп
                Добавить_группы_MexBIOS(Имена_групп);
            }
            catch (Exception ex)
            {
                // i is zero-based, so i + 1 is the row number as the spreadsheet shows it.
                Logger.Error("Ошибка парсинга групп MexBIOS в строке " + (i + 1) + ". Ошибка: " + ex);
                MessageBox.Show("Ошибка в строке " + (i + 1) + " таблицы Excel");
            }
        }

        #endregion
 

        #region Функции для парсинга параметров устройства Mex.1
        /// <summary>
        ///  Обойти всё дерево создаваемого устройства и найти требуемую группу по строке через точку
        /// </summary>
        /// <param name="Ветви">Список веток конструктора устройства</param>
        /// <param name="Название">Строка через точку, обозначающая группу ветвей</param>
        /// <returns>Ветку, которая обозначает группу параметров</returns>
        private static Node Нужная_группа_MexBIOS(Нод_коллекция Ветви, string Название)
        {
            if(Ветви == null || Ветви.Count <= 0 || string.IsNullOrWhiteSpace(Название)) return null; // Выход при неправильном вводе данных
            
            foreach (Node ветка in Ветви)
            {
                if (ветка == null) continue;
                // The match is exact tag equality, depth-first, and the first hit wins.
                if (ветка.Тэг == Название) return ветка;
                Node newBranch = Нужная_группа_MexBIOS(ветка.Nodes, Название);
                if (newBranch != null) return newBranch;
            }
            return null;
        }

        /// <summary>
        /// A parameter node gets number 0 and an empty child collection, and it takes its tag and
        /// name from the parameter.
        /// </summary>
        private static Node Новая_ветка_параметра(Parameter Новый_параметр)
        {
            if (Новый_параметр == null) return null;
            return new Node
            {
                Тэг = Новый_параметр.Тэг,
                Имя = Новый_параметр.Название,
                Номер = 0,
                Nodes = new Нод_коллекция(),
                Параметр = Новый_параметр
            };
        }

        private static void Добавить_ветку_в_другую_ветвь_MexBIOS(ref Node Ветка, ref Parameter Новый_параметр)
        {
            if (Ветка == null || Новый_параметр == null || string.IsNullOrWhiteSpace(Новый_параметр.Название) || string.IsNullOrWhiteSpace(Новый_параметр.Тэг)) return; // Выход при неправильном вводе данных
            if (Ветка.Nodes == null) Ветка.Nodes = new Нод_коллекция(); // Создание ветки параметров, если её нет
            // The tag is rewritten on the parameter itself before the node is built, so node and
            // parameter share it. The third child of group "A.B" (Count 2) becomes "A.B.2".
            Новый_параметр.Тэг = Новый_параметр.Тэг + "." + Ветка.Nodes.Count;
            Ветка.Nodes.Add(Новая_ветка_параметра(Новый_параметр));
        }

        /// <summary>
        /// If no group tag matches, the parameter goes on the first level with its tag unchanged.
        /// </summary>
        private static void Добавить_ветвь_в_группу(Parameter Новый_параметр)
        {
            Node ветка = Нужная_группа_MexBIOS(Данные.Конструктор?.Новое_устройство?.Ветви, Новый_параметр?.Тэг);
            if (ветка != null)
            {
                Добавить_ветку_в_другую_ветвь_MexBIOS(ref ветка, ref Новый_параметр);
                return;
            }
            
            Добавить_ветвь_в_дерево_конструктора(Новый_параметр);
        }

        private static void Добавить_ветвь_в_дерево_конструктора(Parameter Новый_параметр)
        {
            // A parameter with a blank name or tag is dropped without notice.
            if (Данные.Конструктор?.Новое_устройство?.Ветви == null || Новый_параметр == null || string.IsNullOrWhiteSpace(Новый_параметр.Название) || string.IsNullOrWhiteSpace(Новый_параметр.Тэг)) return;
            var новая_ветка = Новая_ветка_параметра(Новый_параметр);
            if (новая_ветка == null) return;
            Данные.Конструктор.Новое_устройство.Ветви.Add(новая_ветка);
        }

        /// <summary>
        /// Shared by all calls and used only to generate tags for untagged parameters.
        /// </summary>
        private static readonly Random Random = new Random();

        internal static void Добавить_ветвь_устройства_MexBIOS(Parameter Новый_параметр)
        {
            if (Новый_параметр == null) return;
            if (Новый_параметр.Тэг != null) // Добавить ветку в группу
            {
                Добавить_ветвь_в_группу(Новый_параметр);
            }
            else // Добавить ветку в конструктор устройства
            {
                // An untagged parameter whose Мин is NaN is not added at all.
                if (!double.IsNaN(Новый_параметр.Мин))
                {
                    // The generated tag is the current tick count plus a number from 0 to 999,
                    // written as decimal text.
                    Новый_параметр.Тэг = (DateTime.Now.Ticks + Random.Next(0, 1000)).ToString();
                    Добавить_ветвь_в_дерево_конструктора(Новый_параметр);
                }
            }
        }
        #endregion
    }
}
