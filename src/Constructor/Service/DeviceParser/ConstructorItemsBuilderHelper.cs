/*
 * Builds default objects for new device data: a save object holding one device, a device with no
 * branches, and a parameter row with preset combo lists. The device placeholder name "name" is the
 * value ConstructorFluentBuilder replaces with the project folder name.
 */
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Constructor.Service.DeviceParser;

public static class ConstructorItemsBuilderHelper
{
    /// <summary>
    /// Инициализация нового устройства
    /// </summary>
    /// <returns> Инициализированное устройство </returns>
    public static Классы.Устройство.Устройство InitializeNewDevice()
    {
        // The literal "name" is the placeholder that ConstructorFluentBuilder.ParseAsync checks
        // for and replaces.
        return new("name")
        {
            Ветви = [],
        };
    }

    /// <summary>
    /// Создание строки-болванки параметра
    /// </summary>
    /// <returns> Инилициализированная строка параметра </returns>
    public static Parameter CreateFullParameter(bool includeNumericViews)
    {
        // Numeric limits and the factory value start as NaN rather than 0, and the graph index
        // starts at -1. Without includeNumericViews the view list is empty, but its current
        // element is still "DEC". The size defaults to "4" of the options "2" and "4".
        return new Parameter
        {
            Полный_параметр = System.Windows.Visibility.Visible,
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
            Вид = new Класс_Комбо()
            {
                Элементы = includeNumericViews
                ? ["DEC", "HEX", "BIN"]
                : [],
                Текущий_элемент = "DEC",
            },
            Значение_и_формат = new Отображаемое_значение(),
            Размер = new Класс_Комбо()
            {
                Элементы = ["2", "4"],
                Текущий_элемент = "4",
            },
            Строки = [],
            Порядок_байт = new()
            {
                Элементы = ["Прямой", "Обратный"],
                Текущий_элемент = "Прямой",
            },
        };
    }

    /// <summary> Инсталляция объекта-сохранения </summary>
    public static Классы.Сохраняемые_данные.Сохранение InitializeSaveObject() => new()
    {
        Устройства = [InitializeNewDevice()],
        Ограничение_по_времени = 0,
        Данные_графика = new(),
    };
}
