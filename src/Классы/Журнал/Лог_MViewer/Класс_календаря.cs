using System;
using System.Collections.Generic;
using MViewer.Core.Helpers;

namespace MViewer.Классы.Журнал.Лог_MViewer
{
    public class Класс_календаря
    {
        /// <summary>
        /// Все даты логов
        /// </summary>
        public HashSet<DateTime> Даты { get; set; }
        /// <summary>
        /// Даты логов, подходящих под фильтрацию
        /// </summary>
        public HashSet<DateTime> Даты_фильтра { get; set; }
        /// <summary>
        /// Даты, в которых есть новые записи
        /// </summary>
        public HashSet<DateTime> Даты_изменений { get; set; }
        /// <summary>
        /// All three sets start empty. HashSet&lt;DateTime&gt; compares ticks, so a value with a
        /// time part will not match the same day at midnight.
        /// </summary>
        public Класс_календаря()
        {
            Даты_фильтра = new HashSet<DateTime>();
            Даты_изменений = new HashSet<DateTime>();
            Даты = new HashSet<DateTime>();
        }
    }
}
