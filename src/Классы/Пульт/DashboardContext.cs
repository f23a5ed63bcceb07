/*
 * Exposes the dashboard's shared editing state by reading and writing the members of Данные
 * directly, so every instance sees and changes the same controls, current control, selection area
 * and cursor position.
 */
using System.Collections.ObjectModel;
using MViewer.Классы.Приложение;

namespace MViewer.Классы.Пульт;

public sealed class DashboardContext : IDashboardContext
{
    public ObservableCollection<Класс_контрола> Controls
    {
        get
        {
            // The collection is created on first read, so Controls never returns null from this
            // class.
            if (Данные.Контролы_пульта == null)
                Данные.Контролы_пульта = new ObservableCollection<Класс_контрола>();

            return Данные.Контролы_пульта;
        }
    }

    public Класс_контрола CurrentControl
    {
        get => Данные.Текущий_контрол;
        set => Данные.Текущий_контрол = value;
    }

    public Класс_выделенной_области SelectionArea
    {
        get => Данные.Выделенная_область_пульта;
        set => Данные.Выделенная_область_пульта = value;
    }

    public Позиция_курсора CurrentCursor
    {
        get => Данные.Текущий_курсор;
        set => Данные.Текущий_курсор = value;
    }
}
