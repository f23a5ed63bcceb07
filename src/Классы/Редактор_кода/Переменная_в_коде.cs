/*
 * Holds a variable's type and name as strings; both start empty rather than null.
 */
#nullable disable
using System;

namespace MViewer.Классы.Редактор_кода
{
    [Serializable]
    public class Переменная_в_коде
    {
        public string Тип { get; set; }
        public string Наименование { get; set; }

        public Переменная_в_коде()
        {
            Тип = "";
            Наименование = "";
        }
    }
}
