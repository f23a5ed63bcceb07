using MViewer.Классы.Устройство.Параметр;
using System;

namespace MViewer.Классы.Устройство
{


    /// <summary>
    /// Ссылка на параметр вместе с настройками его опроса, записи и отображения в таблице личного
    /// меню.
    /// </summary>
    [Serializable]
    public class Читаемый_Записываемый_параметр
    {
        #region Public Fields

        /// <summary>
        /// непрерывный опрос
        /// </summary>
        public Boolean Непрерывно;

        /// <summary>
        /// Не писать в лог при записи
        /// </summary>
        public Boolean Без_лога_записи;

        /// <summary>
        /// Индекс параметра для отображения в таблице
        /// </summary>
        public Int32 Индекс_в_таблице;

        /// <summary>
        /// Строковый текст параметра для отображения в таблице
        /// </summary>
        public String Строковое_значение;

        /// <summary>
        /// Параметр
        /// </summary>
        public MViewer.Классы.Устройство.Параметр.Parameter Параметр;

        #endregion

    }

}
