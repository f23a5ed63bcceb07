namespace MViewer.Классы.Пульт;

/// <summary>
/// Тип узла дерева карты пульта управления
/// </summary>
public enum ControlTreeNodeKind
{
    /// <summary> Корневой элемент </summary>
    Root,
    
    /// <summary> Вкладка </summary>
    Tab,
    
    /// <summary> Контрол </summary>
    Control
}
