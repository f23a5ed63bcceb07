namespace MViewer.Классы.Пульт;

/// <summary>
/// Режим выравнивая
/// </summary>
public enum SelectionAlignment
{
    /// <summary> Выравнивание по левому краю </summary>
    Left,
    
    /// <summary> Выравнивание по центру по горизонтали</summary>
    HorizontalCenter,
    
    /// <summary> Выравнивание по правому краю </summary>
    Right,
    
    /// <summary> Выравнивание по верхнему краю </summary>
    Top,
    
    /// <summary> Выравнивание по центру по вертикали</summary>
    VerticalCenter,
    
    /// <summary> Выравнивание по нижнему краю </summary>
    Bottom,
}
