using System.Collections.ObjectModel;

namespace MViewer.Классы.Пульт;

/// <summary>
/// Shared editing state of a dashboard tab: its controls, the current control, the selection and
/// the cursor zone.
/// </summary>
public interface IDashboardContext
{
    /// <summary> Коллекция контролов на вкладке </summary>
    ObservableCollection<Класс_контрола> Controls { get; }
    
    /// <summary> Текущий контрол </summary>
    Класс_контрола CurrentControl { get; set; }
    
    /// <summary> Выделенная область контролов </summary>
    Класс_выделенной_области SelectionArea { get; set; }
    
    /// <summary> Текущий курсор </summary>
    Позиция_курсора CurrentCursor { get; set; }
}
