using System.Collections.Generic;
using System.Windows.Controls;
using MViewer.Классы.Устройство;

namespace MViewer.Классы.Пульт;

/// <summary>
/// Records dashboard edits as undoable steps. Position, size, angle, text and font changes take the
/// whole list of controls, so one undo restores a group edit together. Tab registrations keep the
/// tab index, so an undo can put the tab back in the same place. Undo and Redo return the
/// description of the action they reverted or repeated, for showing to the user.
/// </summary>
public interface IUndoRedoService
{
    /// <summary> Зарегистрировать событие создания контрола </summary>
    /// <param name="control">Контрол</param>
    public void RegisterNewControl(Класс_контрола control);
    
    /// <summary> Зарегистрировать событие удаления контрола </summary>
    /// <param name="control">Контрол</param>
    public void RegisterDeleteControl(Класс_контрола control);
    
    /// <summary> Зарегистрировать событие удаления списка контролов </summary>
    /// <param name="controls">Список контролы</param>
    public void RegisterDeleteControls(List<Класс_контрола> controls);
    
    /// <summary>
    /// Зарегистрировать событие изменения позиции контрола
    /// </summary>
    /// <param name="controls">Список контролов</param>
    public void RegisterChangedPosition(List<Класс_контрола> controls);
    
    /// <summary>
    /// Зарегистрировать событие изменения размера контрола
    /// </summary>
    /// <param name="controls">Список контролов</param>
    public void RegisterChangedSize(List<Класс_контрола> controls);
    
    /// <summary>
    /// Зарегистрировать событие изменения угла поворота контрола
    /// </summary>
    /// <param name="controls">Список контролов</param>
    public void RegisterChangedAngle(List<Класс_контрола> controls);
    
    /// <summary>
    /// Зарегистрировать событие изменения подписи контрола
    /// </summary>
    /// <param name="controls">Список контролов</param>
    public void RegisterChangedText(List<Класс_контрола> controls);
    
    /// <summary>
    /// Зарегистрировать событие изменения настроек текста контрола
    /// </summary>
    /// <param name="controls">Список контролов</param>
    public void RegisterChangedFont(List<Класс_контрола> controls);

    /// <summary> Зарегистрировать событие создания вкладки </summary>
    /// <param name="tabItem">Вкладка</param>
    /// <param name="tabLocationIndex">Индекс в панели вкладок на панели проектов</param>
    /// <param name="tab">Класс вкладки</param>
    public void RegisterNewTab(TabItem tabItem, int tabLocationIndex, TabClass tab);
    
    /// <summary> Зарегистрировать событие удаления вкладки </summary>
    /// <param name="tabItem">Вкладка</param>
    /// <param name="tabLocationIndex">Индекс в панели вкладок на панели проектов</param>
    /// <param name="tab">Класс вкладки</param>
    public void RegisterDeleteTab(TabItem tabItem, int tabLocationIndex, TabClass tab);
    
    /// <summary> Зарегистрировать событие изменения позиции вкладки </summary>
    /// <param name="tabItem">Вкладка</param>
    /// <param name="oldIndex">Прежний индекс вкладки</param>
    /// <param name="tabControl">Панель вкладок</param>
    /// <param name="targetIndex">Новый индекс вкладки</param>
    public void RegisterChangedPositionTab(TabItem tabItem, int oldIndex, TabControl tabControl, int targetIndex);
    
    /// <summary> Отмена действия </summary>
    /// <returns>Описание действия</returns>
    public string Undo();
    
    /// <summary> Повторить действие</summary>
    /// <returns>Описание действия</returns>
    public string Redo();
}
