/*
 * Describes code-editor members that rewrite user source text. Each maps a shown name Код to a
 * real member Настоящее_название and can prepend the using directives listed in Ссылки.
 * Заменить_в_коде changes the string in place through ref. Its three variants differ in what they
 * match: a method-call prefix, a ".Код" member access, or that access routed through a typed
 * Объект_контрола call.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Классы.Редактор_кода
{
    [Serializable]
    public class Класс_метода : Класс_методов_и_свойств
    {
        /// <summary>
        /// Everything after the first "(" in Код is dropped, e.g. "Foo(x)" becomes "Foo(", and each
        /// occurrence of that prefix is replaced by the real name. The real name therefore has to
        /// carry its own "(" for calls to stay well formed. A using is prepended for each non-blank
        /// reference not already present as "name;" in the source or the queued text, even when the
        /// prefix was absent.
        /// </summary>
        public override void Заменить_в_коде(ref string исходник)
        {
            if (string.IsNullOrWhiteSpace(исходник) || string.IsNullOrWhiteSpace(Код) || !Код.Contains("("))
                return;

            string Код_без_аргументов = Код.Remove(Код.IndexOf("(") + 1);
            исходник = исходник.Replace(Код_без_аргументов, Настоящее_название);

            if (Ссылки != null && Ссылки.Count > 0)
            {
                string ссылки = "";
                foreach (var ссылка in Ссылки)
                {
                    if (!string.IsNullOrWhiteSpace(ссылка) && !(исходник.Trim().Contains(ссылка + ";") || ссылки.Trim().Contains(ссылка + ";")))
                        ссылки += "using " + ссылка + ";\r\n";
                }
                исходник = ссылки + исходник;
            }
        }
        public Класс_метода() { }
        public Класс_метода(string наименование, string код, string настоящее_название, string подсказка, List<string> ссылки)
        {
            Наименование = наименование;
            Код = код;
            Настоящее_название = настоящее_название;
            Подсказка = подсказка;
            Ссылки = ссылки ?? new List<string>();
        }
    }
    [Serializable]
    public abstract class Класс_методов_и_свойств
    {
        /// <summary>
        /// Rewrites the source text passed by reference; in every variant, a blank source or Код
        /// leaves it untouched.
        /// </summary>
        public abstract void Заменить_в_коде(ref string исходник);
        public string Код { get; set; }
        public string Подсказка { get; set; }
        public List<string> Ссылки { get; set; }
        public string Наименование { get; set; }
        public string Настоящее_название { get; set; }
    }
    [Serializable]
    public class Класс_свойства : Класс_методов_и_свойств
    {
        /// <summary>
        /// Only occurrences preceded by a dot are replaced, so a bare Код elsewhere stays as it is.
        /// Usings are added the same way as for methods.
        /// </summary>
        public override void Заменить_в_коде(ref string исходник)
        {
            if (string.IsNullOrWhiteSpace(исходник) || string.IsNullOrWhiteSpace(Код))
                return;

            исходник = исходник.Replace("." + Код, "." + Настоящее_название);

            if (Ссылки != null && Ссылки.Count > 0)
            {
                string ссылки = "";
                foreach (var ссылка in Ссылки)
                {
                    if (!string.IsNullOrWhiteSpace(ссылка) && !(исходник.Trim().Contains(ссылка + ";") || ссылки.Trim().Contains(ссылка + ";")))
                        ссылки += "using " + ссылка + ";\r\n";
                }
                исходник = ссылки + исходник;
            }
        }
        public Класс_свойства() { }
        public Класс_свойства(string наименование, string код, string настоящее_название, string подсказка, List<string> ссылки)
        {
            Наименование = наименование;
            Код = код;
            Настоящее_название = настоящее_название;
            Подсказка = подсказка;
            Ссылки = ссылки ?? new List<string>();
        }
    }
    [Serializable]
    public class Класс_свойства_контрола : Класс_свойства
    {
        public bool Объект_контрола { get; set; }
        private string Название_объекта_контрола { get; set; }
        public List<Тип_контрола> Типы_контролов { get; set; }

        /// <summary>
        /// The first match in a fixed order wins, e.g. a list holding both Строка and Подпись gives
        /// "TextBlock". A null, empty or unmatched list gives "object".
        /// </summary>
        private string Определение_названия_объекта_контрола()
        {
            if (Типы_контролов == null || Типы_контролов.Count == 0)
                return "object";

            if (Типы_контролов.Contains(Тип_контрола.Подпись))
                return "TextBlock";
            else if (Типы_контролов.Contains(Тип_контрола.Прогрессбар))
                return "RangeBase";
            else if (Типы_контролов.Contains(Тип_контрола.Тумблер))
                return "ToggleButton";
            else if (Типы_контролов.Contains(Тип_контрола.Число))
                return "DoubleUpDown";
            else if (Типы_контролов.Contains(Тип_контрола.Строка))
                return "TextBox";
            else if (Типы_контролов.Contains(Тип_контрола.Стрелочный))
                return "CircularGaugeControl";
            else if (Типы_контролов.Contains(Тип_контрола.Выпадающий_список))
                return "ComboBox";

            return "object";
        }

        /// <summary>
        /// Usings are added only when ".Код" occurs, and this is checked before the replacement.
        /// With Объект_контрола set and a Строка control, ".Код" becomes
        /// ".Объект_контрола&lt;TextBox&gt;()." plus the real name. Otherwise the plain property
        /// replacement applies.
        /// </summary>
        public override void Заменить_в_коде(ref string исходник)
        {
            if (string.IsNullOrWhiteSpace(исходник) || string.IsNullOrWhiteSpace(Код))
                return;

            if (исходник.Contains("." + Код) && Ссылки != null && Ссылки.Count > 0)
            {
                string ссылки = "";
                foreach (var ссылка in Ссылки)
                {
                    if (!string.IsNullOrWhiteSpace(ссылка) && !(исходник.Trim().Contains(ссылка + ";") || ссылки.Trim().Contains(ссылка + ";")))
                        ссылки += "using " + ссылка + ";\r\n";
                }
                исходник = ссылки + исходник;
            }

            исходник = Объект_контрола ? исходник.Replace("." + Код, ".Объект_контрола<" + Название_объекта_контрола + ">()." + Настоящее_название) : исходник.Replace("." + Код, "." + Настоящее_название);
        }

        /// <summary>
        /// The control type name is fixed here from Типы_контролов; later changes to the list do
        /// not update it.
        /// </summary>
        public Класс_свойства_контрола(string наименование, string код, string настоящее_название, string подсказка, List<string> ссылки = null, bool объект_контрола = false, List<Тип_контрола> типы_контролов = null)
        {
            Наименование = наименование;
            Код = код;
            Настоящее_название = настоящее_название;
            Подсказка = подсказка;
            Ссылки = ссылки ?? new List<string>();
            Объект_контрола = объект_контрола;
            Типы_контролов = типы_контролов;
            Название_объекта_контрола = Определение_названия_объекта_контрола();
        }
    }
}
