/*
 * Builds a new Parameter with default values for the constructor; every call creates new
 * collections, so no two parameters share them.
 */
using System.Collections.Generic;
using MViewer.Классы.Устройство.Параметр;
using System.Windows;

namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Создание параметра устройства
    /// </summary>
    static class ConstructorParameterFactory
    {
        /// <summary>
        /// Создание полного параметра со значениями по умолчанию
        /// </summary>
        public static Parameter CreateFullParameter(bool includeNumericViews)
        {
            // Factory value and limits start as NaN rather than 0, the graph index starts at -1,
            // and only Запись is enabled among the flags.
            Parameter parameter = new Parameter
            {
                Полный_параметр = Visibility.Visible,
                Тэг = null,
                Название = string.Empty,
                Заводские = double.NaN,
                Мин = double.NaN,
                Макс = double.NaN,
                Единица_измерения = string.Empty,
                Запись = true,
                На_графике = false,
                На_пульте = false,
                Логируемый = false,
                Индекс_на_графике = -1,
                Вид = new Класс_Комбо
                {
                    Элементы = includeNumericViews
                        ? new System.Collections.ObjectModel.ObservableCollection<string> { "DEC", "HEX", "BIN" }
                        : new System.Collections.ObjectModel.ObservableCollection<string>(),
                    Текущий_элемент = "DEC"
                },
                Значение_и_формат = new Отображаемое_значение(),
                Размер = new Класс_Комбо
                {
                    Элементы = new System.Collections.ObjectModel.ObservableCollection<string> { "2", "4" },
                    Текущий_элемент = "4"
                },
                Строки = new List<Элемент_Комбо>(),
                Порядок_байт = new Класс_Комбо
                {
                    Элементы = new System.Collections.ObjectModel.ObservableCollection<string> { "Прямой", "Обратный" },
                    Текущий_элемент = "Прямой"
                }
            };

            return parameter;
        }
    }
}
