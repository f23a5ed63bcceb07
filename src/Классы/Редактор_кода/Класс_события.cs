/*
 * Describes an event that a generated method should be wired to, and rewrites C# source text so
 * that method becomes a real event handler. Заменить_в_коде finds the enclosing class by string
 * search and renames each remaining occurrence of the method to a numbered handler. It then makes
 * the class implement IDisposable, with a Dispose that unsubscribes, and makes sure a constructor
 * exists that subscribes. Finally it prepends using lines for Ссылки. The helpers do not parse the
 * code: they find positions with IndexOf and LastIndexOf on the class name and on the next "class"
 * keyword, and they edit the string through ref parameters.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;

namespace MViewer.Классы.Редактор_кода
{
    [Serializable]
    public class Класс_события : Класс_методов_и_свойств
    {
        public string Тип { get; set; }
        public string Аргументы { get; set; }
        public string Название_Event { get; set; }

        public Класс_события()
        {
        }

        public Класс_события(string наименование, string код, string настоящее_название, string название_Event, string подсказка, string аргументы, List<string> ссылки, string тип = null)
        {
            Наименование = наименование;
            Код = код;
            Подсказка = подсказка;
            Настоящее_название = настоящее_название;
            Название_Event = название_Event;
            Тип = тип;
            Аргументы = аргументы;
            Ссылки = ссылки ?? new List<string>();
        }

        /// <summary>
        /// True when the class name occurs again after its first occurrence, and that later
        /// occurrence is taken as a constructor. For "class Окно { public Окно() {} }" the text
        /// after the first "Окно" still contains it, so the result is true.
        /// </summary>
        public static bool Конструктор_на_месте(string исходник, string название_класса)
            => !string.IsNullOrWhiteSpace(исходник) && !string.IsNullOrWhiteSpace(название_класса) &&
               исходник.Remove(0, исходник.IndexOf(название_класса) + название_класса.Length).Contains(название_класса);

        /// <summary>
        /// Takes the method name from Код, which is the text before its first parenthesis. It cuts
        /// the source just before that name and reads the word after the last "class" keyword. For
        /// "public class Окно : Base\r\n{ ... Нажатие(" the trimmed text is "Окно : Base...", the
        /// first space is at 4, and "Окно" is returned. The result is null if the method or a
        /// preceding "class" is missing.
        /// </summary>
        private string Название_класса(string исходник)
        {
            if (string.IsNullOrWhiteSpace(исходник) || string.IsNullOrWhiteSpace(Код)) return null;

            var метод = Код.Remove(Код.IndexOf("(")).Trim();
            if (!исходник.Contains(метод)) return null;

            var часть = исходник.Remove(исходник.IndexOf(метод));
            if (!часть.Contains("class")) return null;

            var класс = часть.Remove(0, часть.LastIndexOf("class") + "class".Length).Trim();
            var позиция = new[] { класс.IndexOf(" "), класс.LastIndexOf("\t"), класс.IndexOf("\r"), класс.IndexOf("\n") }
                .Where(индекс => индекс >= 0).Min();
            return позиция > 0 ? класс.Remove(позиция).Trim() : null;
        }

        /// <summary>
        /// Inserts right after the first brace that follows the last occurrence of the class name.
        /// Заменить_в_коде calls this only after a constructor exists and while the destructor is
        /// renamed, so "~Name" cannot be that occurrence.
        /// </summary>
        private void Добавить_объявление_события(ref string исходник, string название_класса, string объявление_события)
        {
            var часть = исходник.Remove(0, исходник.LastIndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var позиция = исходник.IndexOf(часть);
            исходник = исходник.Insert(позиция, "\r\n\t\t" + объявление_события + "\r\n");
        }

        /// <summary>
        /// Adds an empty public parameterless constructor right after the first brace that follows
        /// the last occurrence of the class name.
        /// </summary>
        public static void Добавить_конструктор(ref string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.LastIndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var позиция = исходник.IndexOf(часть);
            var код = "\r\n\tpublic " + название_класса + "()\r\n{\r\n}\r\n";
            исходник = исходник.Insert(позиция, код);
        }

        /// <summary>
        /// Searches only from the first occurrence of the class name up to the next "class"
        /// keyword, with spaces and tabs removed, so "void Dispose ()" also matches.
        /// </summary>
        public static bool Dispose_на_месте(string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            if (часть.Contains("class"))
                часть = часть.Remove(часть.IndexOf("class"));
            return часть.Replace(" ", "").Replace("\t", "").Contains("voidDispose()");
        }

        /// <summary>
        /// Unlike the constructor helper, this uses the first occurrence of the class name.
        /// </summary>
        public static void Добавить_Dispose(ref string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var позиция = исходник.IndexOf(часть);
            var код = "\r\n\tpublic void Dispose()\r\n{\r\n}\r\n";
            исходник = исходник.Insert(позиция, код);
        }

        /// <summary>
        /// Moves to the first "Dispose" after the class name and inserts the unsubscription at the
        /// start of that body, so a Dispose must already exist.
        /// </summary>
        private void Добавить_удаление_события(ref string исходник, string название_класса, string удаление_события)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("Dispose"));
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var позиция = исходник.IndexOf(часть);
            исходник = исходник.Insert(позиция, "\r\n\t\t" + удаление_события + "\r\n");
        }

        /// <summary>
        /// The method name loses its last character and gains an underscore, and the number of
        /// times that prefix appears in the class becomes the suffix. With "Нажатие" and "Нажати_0"
        /// and "Нажати_1" already present, the result is "Нажати_2". With neither present it is
        /// "Нажати_0".
        /// </summary>
        private string Текущее_название_события(string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.LastIndexOf(название_класса));
            if (часть.Contains("class"))
                часть = часть.Remove(часть.IndexOf("class"));
            var число = 0;
            var метод = Код.Remove(Код.IndexOf("(")).Trim();
            метод = метод.Remove(метод.Length - 1) + "_";
            while (часть.Contains(метод))
            {
                часть = часть.Remove(0, часть.IndexOf(метод) + метод.Length);
                число++;
            }
            return метод + число;
        }

        /// <summary>
        /// Replaces the text from the method name up to and including its next brace with a new
        /// "public void" header followed by Аргументы. The new text adds no brace of its own.
        /// Replace acts on every identical span in the source.
        /// </summary>
        private void Вставить_событие(ref string исходник, string название_класса, out string название_события)
        {
            название_события = Текущее_название_события(исходник, название_класса);
            var часть = исходник.Remove(0, исходник.LastIndexOf(название_класса));
            var метод = Код.Remove(Код.IndexOf("(")).Trim();
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var заменяемое = часть.Remove(0, часть.IndexOf(метод));
            заменяемое = заменяемое.Remove(заменяемое.IndexOf("{") + 1);
            var новое = "\r\n\tpublic void " + название_события + Аргументы;
            исходник = исходник.Replace(заменяемое, новое);
        }

        public static bool IDisposable_на_месте(string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            if (часть.Contains("class"))
                часть = часть.Remove(часть.IndexOf("class"));
            return часть.Replace(" ", "").Replace("\t", "").Contains("IDisposable");
        }

        private static void Добавить_System(ref string исходник)
        {
            if (!string.IsNullOrWhiteSpace(исходник) && !исходник.Contains("System;"))
                исходник = "using System;\r\n" + исходник;
        }

        /// <summary>
        /// Inserts before the first brace after the class name. If any colon appears anywhere
        /// earlier in the source, it appends ", IDisposable"; otherwise it starts a base list with
        /// " : IDisposable".
        /// </summary>
        public static void Добавить_IDisposable(ref string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("{"));
            var позиция = исходник.IndexOf(часть);
            исходник = исходник.Remove(позиция).Contains(":")
                ? исходник.Insert(позиция, ", IDisposable\r\n")
                : исходник.Insert(позиция, " : IDisposable\r\n");
            Добавить_System(ref исходник);
        }

        private void Добавить_деструктор(ref string исходник, string название_класса)
        {
            var часть = исходник.Remove(0, исходник.IndexOf(название_класса));
            часть = часть.Remove(0, часть.IndexOf("{") + 1);
            var позиция = исходник.IndexOf(часть);
            var код = "\r\n\t~деструктор()\r\n{\r\n}\r\n";
            исходник = исходник.Insert(позиция, код);
        }

        /// <summary>
        /// Returns the text from the start through the brace that closes the first opening brace,
        /// counting nested braces. For "A() { x{ } } rest" it collects "A() {" and " x{" (2 open),
        /// then " }" and " }" (2 closed), and returns "A() { x{ } }".
        /// </summary>
        public static string Блок_кода(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка) || !строка.Contains("{")) return null;
            var вывод = строка.Remove(строка.IndexOf("{") + 1);
            var открытые = 1;
            var закрытые = 0;
            строка = строка.Remove(0, строка.IndexOf("{") + 1);
            while (открытые != закрытые)
            {
                if (строка.IndexOf("{") >= 0 && строка.IndexOf("{") < строка.IndexOf("}"))
                {
                    вывод += строка.Remove(строка.IndexOf("{") + 1);
                    строка = строка.Remove(0, строка.IndexOf("{") + 1);
                    открытые++;
                }
                else
                {
                    вывод += строка.Remove(строка.IndexOf("}") + 1);
                    строка = строка.Remove(0, строка.IndexOf("}") + 1);
                    закрытые++;
                }
            }
            return вывод;
        }

        /// <summary>
        /// Does nothing if "this.Dispose();" already appears between the last class-name occurrence
        /// and the next "class" keyword, so later passes of the loop do not add it again.
        /// </summary>
        public static void Добавить_Dispose_в_конструктор(ref string исходник, string название_класса)
        {
            var класс = исходник.Remove(0, исходник.LastIndexOf(название_класса));
            var поиск = класс;
            if (класс.Contains("class"))
                поиск = поиск.Remove(поиск.IndexOf("class"));
            if (поиск.Contains("this.Dispose();")) return;

            var блок = Блок_кода(класс);
            if (string.IsNullOrWhiteSpace(блок)) return;
            var новый_блок = блок.Insert(блок.LastIndexOf("}"), "\r\n\t\tthis.Dispose();\r\n");
            исходник = исходник.Replace(блок, новый_блок);
        }

        public override void Заменить_в_коде(ref string исходник)
        {
            if (string.IsNullOrWhiteSpace(исходник) || string.IsNullOrWhiteSpace(Название_Event) ||
                string.IsNullOrWhiteSpace(Код) || string.IsNullOrWhiteSpace(Аргументы) || !Код.Contains("("))
                return;
            var название_класса = Название_класса(исходник);
            if (название_класса == null) return;
            // Hides the destructor name so that the class-name searches do not land on it; it is
            // restored after the loop.
            исходник = исходник.Replace("~" + название_класса, "~деструктор");
            var метод = Код.Remove(Код.IndexOf("(")).Trim();
            // Loops while the method name followed by "(" is still found once spaces and tabs are
            // removed; each pass renames one definition through Вставить_событие.
            while (исходник.Replace(" ", "").Replace("\t", "").Contains(метод + "("))
            {
                // Reads the argument after the method name. With Настоящее_название "Найти",
                // argument "Кнопка1" and Тип "Button" it becomes "(Найти<Button>(Кнопка1) as
                // Button)". Without Тип it becomes "Найти(Кнопка1)". Название_Event is then
                // appended directly, with no separator.
                var начало = исходник.Remove(0, исходник.IndexOf(метод));
                начало = начало.Remove(0, начало.IndexOf("(") + 1);
                начало = начало.Remove(начало.IndexOf(")")).Trim();
                if (Настоящее_название != null)
                    начало = Тип == null
                        ? Настоящее_название + "(" + начало + ")"
                        : Настоящее_название + "<" + Тип + ">(" + начало + ")";
                if (Тип != null) начало = "(" + начало + " as " + Тип + ")";
                Вставить_событие(ref исходник, название_класса, out var название_события);
                var добавить = начало + Название_Event + " += " + название_события + ";";
                var убрать = начало + Название_Event + " -= " + название_события + ";";
                // Typed subscriptions are wrapped in Dispatcher.Invoke so they run on the WPF UI
                // thread.
                if (Тип != null)
                {
                    добавить = "System.Windows.Application.Current.Dispatcher.Invoke(() => {" +
                               добавить + "});";
                    убрать = "System.Windows.Application.Current.Dispatcher.Invoke(() => {" +
                              убрать + "});";
                }
                // IDisposable and Dispose must exist before the unsubscription goes into Dispose.
                // The constructor must exist before the subscription is placed.
                if (!IDisposable_на_месте(исходник, название_класса))
                    Добавить_IDisposable(ref исходник, название_класса);
                if (!Dispose_на_месте(исходник, название_класса))
                    Добавить_Dispose(ref исходник, название_класса);
                Добавить_удаление_события(ref исходник, название_класса, убрать);
                if (!Конструктор_на_месте(исходник, название_класса))
                    Добавить_конструктор(ref исходник, название_класса);
                Добавить_объявление_события(ref исходник, название_класса, добавить);
                Добавить_Dispose_в_конструктор(ref исходник, название_класса);
            }
            исходник = исходник.Replace("~деструктор", "~" + название_класса);
            // Skips a namespace whose "name;" already occurs in the source or in the lines
            // collected so far, which also drops duplicates within Ссылки.
            if (Ссылки != null && Ссылки.Count > 0)
            {
                var ссылки = "";
                foreach (var ссылка in Ссылки)
                    if (!string.IsNullOrWhiteSpace(ссылка) && !исходник.Trim().Contains(ссылка + ";") &&
                        !ссылки.Trim().Contains(ссылка + ";"))
                        ссылки += "using " + ссылка + ";\r\n";
                исходник = ссылки + исходник;
            }
        }
    }
}
