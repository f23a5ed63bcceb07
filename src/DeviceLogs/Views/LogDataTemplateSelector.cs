using System.Windows;
using System.Windows.Controls;
using MViewer.Классы.Журнал.Журнал_устройства;

namespace MViewer.DeviceLogs;

/// <summary>
/// Вид ячейки уровня события в таблице конфигурации журнала. Шаблоны — ресурсы окна журнала,
/// которые кладёт DeviceLogs_ViewModel.Инициализация_шаблонов. Пока уровень не редактируется,
/// ячейка показывает текст; при редактировании вид зависит от типа события и формата параметра.
/// </summary>
public class LogDataTemplateSelector : DataTemplateSelector
{
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
        if (item is not Класс_события событие || container is not FrameworkElement элемент)
            return base.SelectTemplate(item, container);

        return элемент.TryFindResource(Имя_шаблона(событие)) as DataTemplate ?? base.SelectTemplate(item, container);
    }

    private static string Имя_шаблона(Класс_события событие)
    {
        if (!событие.Редактирование_уровня)
            return "Ресурс_текст_отображение";

        switch (событие.Тип_события)
        {
            case Типы_событий.Таймер:
                return "Ресурс_Значение_время";
            case Типы_событий.Бит_0:
            case Типы_событий.Бит_1:
            case Типы_событий.Любое_изменение_бита:
                // Именованные биты выбираются галочками, безымянные — маской.
                return событие.Значение?.Элементы?.Count > 0 ? "Ресурс_Значение_Чек" : "Ресурс_Значение_Бин";
            default:
                return событие.Параметр_события?.Значение_и_формат?.Формат?.Текущий_элемент == "UNION"
                    ? "Ресурс_Значение_Комбо"
                    : "Ресурс_Значение_Текст";
        }
    }
}
