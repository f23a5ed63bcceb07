/*
 * Captures one parameter's name, its displayed value and the reason it was logged, and
 * Строка_события turns that reason into Russian display text. The constructor may replace the
 * reason it is given: a value reading "нет данных" becomes a reading error, and a numeric value
 * outside Мин..Макс becomes out of range.
 */
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Журнал.Лог_MViewer
{


    public class Логируемый_параметр
    {
        public string Название_параметра;
        public string Значение;
        public ParamsLogReason Reason;
        /// <summary>
        /// Any reason not listed maps to an empty string.
        /// </summary>
        public string Строка_события
        {
            get
            {
                string _строка_события;
                switch (Reason)
                {
                    case ParamsLogReason.Crash:
                        _строка_события = "Авария";
                        break;
                    case ParamsLogReason.OutOfBounds:
                        _строка_события = "Выход за допустимый диапазон значений";
                        break;
                    case ParamsLogReason.ReadingError:
                        _строка_события = "Ошибка чтения";
                        break;
                    case ParamsLogReason.SignalGenerator:
                        _строка_события = "Генератор сигналов";
                        break;
                    case ParamsLogReason.Editing:
                        _строка_события = "Редактирование";
                        break;
                    case ParamsLogReason.Reading:
                        _строка_события = "Чтение";
                        break;
                    default:
                        _строка_события = "";
                        break;
                }
                return _строка_события;
            }
        }

        /// <summary>
        /// The reading-error check takes precedence over the range check. When the value is within
        /// bounds, the reason passed in is kept.
        /// </summary>
        private void Проверка_события(Parameter параметр)
        {
            if (Значение == "нет данных")
                Reason = ParamsLogReason.ReadingError;
            else if (параметр.Числовое_значение > параметр.Макс || параметр.Числовое_значение < параметр.Мин)
                Reason = ParamsLogReason.OutOfBounds;
        }

        public Логируемый_параметр() { }
        /// <summary>
        /// With a null parameter, both texts stay empty and the given reason is kept. The value
        /// text is taken only when the parameter has a value combo.
        /// </summary>
        public Логируемый_параметр(Parameter параметр, ParamsLogReason reason)
        {
            Название_параметра = "";
            Значение = "";
            Reason = reason;
            if (параметр != null)
            {
                Название_параметра = параметр.Название;

                if (параметр.Значение_и_формат?.Значение is var комбо && комбо != null)
                    Значение = комбо.Текущий_элемент;

                Проверка_события(параметр);
            }
        }


    }
}
