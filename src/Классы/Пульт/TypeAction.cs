namespace MViewer.Классы.Пульт;

/// <summary>
/// Список отслеживаемых действий пользователя
/// </summary>
public enum TypeAction
{
    /// <summary> *
    /// Создание контрола
    /// </summary>
    NewControl,
    
    /// <summary> *
    /// Удаление контрола или группу контролов
    /// </summary>
    DeleteControl,
    
    /// <summary> *
    /// Изменение размера контрола или группы контролов
    /// </summary>
    ChangingSize,
    
    /// <summary> *
    /// Изменение угла контрола или группы контролов
    /// </summary>
    ChangingAngle,
    
    /// <summary> *
    /// Изменение позиции контрола или группы контролов
    /// </summary>
    ChangingPosition,
    
    /// <summary> *
    /// Изменение шрифта контрола или группы контролов
    /// </summary>
    ChangingFont,
    
    /// <summary> *
    /// Изменение подписи контрола или группы контролов
    /// </summary>
    ChangingText,
    
    /// <summary> *
    /// Созданиe вкладки
    /// </summary>
    NewTab,
    
    /// <summary> *
    /// Удаление вкладки
    /// </summary>
    DeleteTab,
    
    /// <summary> *
    /// Изменения заголовка вкладки
    /// </summary>
    ChangingHeaderTab,
    
    /// <summary> *
    /// Изменения позиции вкладки
    /// </summary>
    ChangingPositionTab
}
