using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Устройство
{
    /// <summary>
    /// Параметр в очереди чтения или записи главного окна.
    /// </summary>
    public class Читаемый_Записываемый_параметр
    {
        public Parameter Параметр { get; set; }

        /// <summary>Читается в каждом цикле опроса, а не один раз.</summary>
        public bool Непрерывно { get; set; }

        /// <summary>Строка таблицы параметров; -1, если параметр читается не для таблицы.</summary>
        public int Индекс_в_таблице { get; set; }

        /// <summary>Значение, которое надо записать.</summary>
        public string Строковое_значение { get; set; }

        public bool Без_лога_записи { get; set; }
    }
}
