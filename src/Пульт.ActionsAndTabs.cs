/*
 * Handles keyboard input, tabs, images, z-order and phase-portrait parameters for the dashboard
 * window. Hotkeys are turned into synthetic left-button press and release events on the on-screen
 * controls. Delete and Ctrl combinations are passed on to the selection actions. Tabs are kept in
 * two parallel structures: the TabItems in Вкладки_пульта and the TabClass list _tabs, whose
 * Number must follow the TabItem order and which are matched by header text. Adding, deleting and
 * renaming tabs registers undo steps with _undoRedoService unless the call comes from undo/redo
 * itself. Z-order changes move the current control within Контролы_пульта and then adjust
 * Panel.ZIndex of the matching element, so both orders change together.
 */
using Microsoft.Win32;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MViewer.Классы.Пульт;

namespace MViewer;

public partial class Пульт
{
    /// <summary>
    /// Горячие клавиши для контролов
    /// </summary>
    private void Скролл_пульта_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Each registered control is matched to its on-screen element by tag. Every control whose
        // hotkey equals the pressed key gets a synthetic press, so hotkeys reuse the control's own
        // mouse-click handling; several controls sharing one key all fire.
        foreach (var контрол in Классы.Приложение.Данные.Контролы_пульта!)
        {
            // A null control or a null tag gives null without calling Найденный_контрол_по_тэгу.
            var контрол_пульта = контрол?.Тэг is not null ? Найденный_контрол_по_тэгу(контрол.Тэг) : null;
            if (контрол_пульта is null)
            {
                // A control whose tag is missing or not found on screen is skipped; later hotkeys
                // and the editing keys below are still processed for this key press.
                continue;
            }
            // Both conditions are needed: a KeyShortcut must be assigned and IsUseKeyShortCut must
            // be on. A control with a shortcut but the flag off ignores the key.
            if (контрол.KeyShortcut is not null && контрол.KeyShortcut == e.Key && контрол.IsUseKeyShortCut)
            {
                // Only the Preview tunnelling press is raised, with timestamp 0. PreviewKeyUp
                // raises the matching Preview release.
                контрол_пульта.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                {
                    RoutedEvent = UIElement.PreviewMouseLeftButtonDownEvent,
                    Source = контрол_пульта
                });
            }
        }
        // The editing keys are handled only in dashboard edit mode and only when the data, the
        // area and the tab control all exist. Hotkeys above fire in every mode.
        if (e is not null &&
            Классы.Приложение.Данные.Состояние_приложения is not null &&
            Классы.Приложение.Данные.Состояние_приложения.Редактирование_пульта &&
            Классы.Приложение.Данные.Контролы_пульта is not null &&
            Область_пульта is not null &&
            Вкладки_пульта is not null)
        {
            // Selection actions run only when the area holds more than one child element.
            if (Область_пульта.Children.Count > 1)
            {
                // Only selected controls count, and only those on the current tab or with an empty
                // TabGuid. The args are passed by ref, so the called method may replace them.
                Действия_с_выделенными_контролами([.. Классы.Приложение.Данные.Контролы_пульта!.Where(контрол => контрол is not null &&
                                                                                                                    контрол.Выделенный &&
                                                                                                                    ((_selectTab is not null &&
                                                                                                                    контрол.TabGuid == _selectTab.Guid) ||
                                                                                                                    контрол.TabGuid == Guid.Empty))], ref e);
            }
            // Checked again because the ref call above may have set e to null, which skips the
            // Ctrl handling for this press.
            if (e is not null)
            {
                // Keyboard.IsKeyDown reads the live keyboard state, not e.Key, so this catches any
                // key pressed while either Ctrl is held.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    CtrlPlusKeyForControl(e);
                }
            }
        }
    }
    /// <summary>
    /// Mirror of the key-down hotkey loop that raises the release event, so a control that received
    /// a synthetic press also gets its release. It has no edit-mode branch.
    /// </summary>
    private void Скролл_пульта_PreviewKeyUp(object sender, KeyEventArgs e)
    {
        foreach (var контрол in Классы.Приложение.Данные.Контролы_пульта!)
        {
            var контрол_пульта = контрол?.Тэг is not null ? Найденный_контрол_по_тэгу(контрол.Тэг) : null;
            if (контрол_пульта is null)
            {
                // Same skip as in PreviewKeyDown; keep both handlers consistent so every
                // synthetic press gets its release.
                continue;
            }
            if (контрол.KeyShortcut is not null && контрол.KeyShortcut == e.Key && контрол.IsUseKeyShortCut)
            {
                контрол_пульта.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
                {
                    RoutedEvent = UIElement.PreviewMouseLeftButtonUpEvent,
                    Source = контрол_пульта
                });
            }
        }
    }

    /// <summary>
    /// Клавиши ctrl+c и ctrl+v для пульта. Выделенные контролы.
    /// </summary>
    private void Пульт_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e is null) return;

        // Delete is taken over only when focus is outside text input. While typing in the property
        // editor or search, Delete still edits the text.
        if (e.Key == Key.Delete && !Фокус_в_редакторе_свойств_или_поиска())
        {
            // Delete — действия с выделенными контролами текущей вкладки
            var выделенные = _dashboardSelectionService?.GetSelectedControls(_selectTab?.Guid);
            // Handled is set only when something was selected. Either way the method returns, so
            // Delete never reaches the Ctrl handling below.
            if (выделенные is not null && выделенные.Count > 0)
            {
                Действия_с_выделенными_контролами(выделенные, ref e);
                e.Handled = true;
            }
            return;
        }
        // Like the scroll handler, this tests the live Ctrl state. Ctrl combinations for the
        // window go to CtrlPlusKeyForWindow, the control-level ones to CtrlPlusKeyForControl.
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            CtrlPlusKeyForWindow(e);
        }
    }

    /// <summary>
    /// Проверить находится ли фокус клавиатуры в редакторе свойств или поиске (текстбоксы, комбобоксы и т.п.),
    /// чтобы не перехватывать клавишу Delete при вводе в них
    /// </summary>
    private bool Фокус_в_редакторе_свойств_или_поиска()
    {
        // A null focus or a focused object that is not a DependencyObject counts as not editing.
        if (Keyboard.FocusedElement is not DependencyObject focused)
        {
            return false;
        }

        // Фокус в области пульта — не считаем редактором (там же могут быть контролы с TextBox внутри)
        if (Область_пульта is not null && Элемент_внутри_контейнера(focused, Область_пульта))
        {
            // This check comes before the input-type scan. Otherwise a TextBox inside a dashboard
            // control would block Delete for the selected controls.
            return false;
        }

        // Поднимаемся вверх по дереву — проверяем известные типы полей ввода
        for (var current = focused; current is not null; current = Получить_родителя(current))
        {
            // The walk goes from the focused element up to the root. TextBoxBase covers WPF
            // TextBox and RichTextBox. Only an editable ComboBox counts, since a plain drop-down
            // takes no typed text.
            if (current is TextBoxBase ||
                current is PasswordBox ||
                current is Xceed.Wpf.Toolkit.RichTextBox ||
                (current is ComboBox combo && combo.IsEditable))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks the ancestors of element, which includes element itself, and compares by reference.
    /// For example, the container itself returns true.
    /// </summary>
    private static bool Элемент_внутри_контейнера(DependencyObject element, DependencyObject container)
    {
        for (var current = element; current is not null; current = Получить_родителя(current))
        {
            if (ReferenceEquals(current, container))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shared parent step for both tree walks above. It returns null at the root, which ends the
    /// loops.
    /// </summary>
    private static DependencyObject? Получить_родителя(DependencyObject? current)
    {
        if (current is null)
        {
            return null;
        }
        // Визуальный обход через VisualTreeHelper — для Visual/Visual3D, для остальных элементов — логический родитель.
        return current is System.Windows.Media.Visual or System.Windows.Media.Media3D.Visual3D
            ? System.Windows.Media.VisualTreeHelper.GetParent(current)
            : System.Windows.LogicalTreeHelper.GetParent(current);
    }

    /// <summary>
    /// Клик по кнопке для вызова создания новой вкладки на пульте
    /// </summary>
    private void Кнопка_новая_вкладка_Click(object sender, RoutedEventArgs e)
    {
        // With no tab control or items collection, nothing is logged or added.
        var вкладки = Вкладки_пульта?.Items;
        if (вкладки is null)
        {
            return;
        }
        LogService.Logger.Info("На пульт добавлена новая вкладка");

        var newTabName = Присвоить_порядковый_номер_вкладки();

        Добавление_вкладки_на_форму(newTabName, вкладки);
    }

    /// <summary>
    /// Присваивает имя новой вкладки
    /// </summary>
    public string Присвоить_порядковый_номер_вкладки()
    {
        // The default is "Новая вкладка N" with N = tab count + 1, with no suffix when there are
        // no tabs. The loop then takes the first free name among "Новая вкладка", "Новая вкладка
        // 2" … "Новая вкладка <count>". Example: tabs "Новая вкладка" and "Новая вкладка 3" (count
        // 2) give default "Новая вкладка 3", then i=2 finds "Новая вкладка 2" free. If all count
        // names are taken, those tabs use them all, so the default is free. The result never
        // equals an existing tab name.
        var newTabName = $"Новая вкладка{(_tabs!.Count + 1 > 1 ? " " + (_tabs.Count + 1) : "")}";

        for (var i = 1; i < _tabs!.Count + 1; i++)
        {
            var numberString = i > 1 ? " " + i : "";
            if (!_tabs.Exists(t => t.Название_вкладки == "Новая вкладка" + numberString))
            {
                newTabName = "Новая вкладка" + numberString;
                break;
            }
        }
        return newTabName;
    }

    /// <summary>
    /// Добавляет вкладку на форму
    /// </summary>
    /// <param name="newTabName">Новое название вкладки</param>
    /// <param name="вкладки">Коллекция вкладка под вкладку</param>
    /// <param name="insertIndex">Индекс куда вставить вкладку</param>
    /// <param name="callUndoRedo">Вызов из метода UndoRedo</param>
    /// <param name="tabClassItem">Вкладка для undo/redo</param>
    public void Добавление_вкладки_на_форму(string newTabName,
                                            ItemCollection вкладки,
                                            int insertIndex = 0,
                                            bool callUndoRedo = false,
                                            TabClass? tabClassItem = null)
    {
        // A null tab from Новая_вкладка aborts without adding, logging an undo step or
        // renumbering.
        var tabItem = Новая_вкладка(newTabName, false, false, tabClassItem);
        if (tabItem is null)
        {
            return;
        }

        // Right-clicking a tab first makes it the selected tab, so context-menu actions such as
        // delete and rename act on the tab that was clicked.
        tabItem.ContextMenuOpening += Открыто_контекстное_меню_вкладки;

        Скролл_вкладок_пульта?.ScrollToRightEnd();

        // Index 0 is the default and means "append". Undo/redo passes callUndoRedo so that a tab
        // restored to position 0 is really inserted there, not appended. Both operands of the
        // non-short-circuit | are plain bools.
        if (insertIndex != 0 | callUndoRedo)
        {
            вкладки.Insert(insertIndex, tabItem);
        }
        else
        {
            вкладки.Add(tabItem);
        }

        // Read back after insertion, so the value is the real position for both Insert and Add.
        int index = Вкладки_пульта!.Items.IndexOf(tabItem);
        if (!callUndoRedo)
        {
            // A fresh add is recorded with its position and _tabs.Last(), the last entry of the
            // tab list at this point. Undo/redo calls skip this so they don't record themselves
            // again.
            _undoRedoService.RegisterNewTab(tabItem, index, _tabs!.Last());
        }

        // заново нумеруем вкладки в класс вкладок
        for (var i = 0; i < Вкладки_пульта!.Items.Count; i++)
        {
            // Every TabClass.Number is reset to its TabItem position, matched by header text. Tab
            // names must be unique, and First throws if no TabClass has that title. Example:
            // inserting at 1 into [A, B] gives [A, new, B], numbered 0, 1, 2.
            var title = ((TabItem)Вкладки_пульта.Items[i]).Header.ToString();
            _tabs!.First(t => t.Название_вкладки == title).Number = i;
        }

        // Selecting by index after the renumbering makes the new tab the current one.
        Вкладки_пульта.SelectedIndex = index;

        Обновить_дерево_контролов();
    }

    private void Открыто_контекстное_меню_вкладки(object sender, ContextMenuEventArgs e)
    {
        if (sender is TabItem tab && Вкладки_пульта is not null)
        {
            Вкладки_пульта.SelectedItem = tab;
        }
    }

    /// <summary>
    /// Удаление вкладки на пульте
    /// </summary>
    /// <param name="deleteTabItem">Вкладка для удаления</param>
    /// <param name="callUndoRedo">Вызов из метода UndoRedo</param>
    public void Удаление_вкладки(string? deleteTabItem = null, bool callUndoRedo = false)
    {
        // Without a selection nothing happens, and the last remaining tab can never be deleted.
        if (Вкладки_пульта?.SelectedItem is null || Вкладки_пульта.Items.Count == 1)
        {
            return;
        }

        // удаление выбранной вкладки(при автоматическом удалении выбираем по названию)
        if (deleteTabItem is not null)
        {
            // Selection by header name for calls that name the tab to delete. If several headers
            // match, the last one stays selected. If none match, the currently selected tab is
            // deleted.
            foreach (TabItem item in Вкладки_пульта.Items)
            {
                if (item.Header.ToString() == deleteTabItem)
                {
                    int ind = Вкладки_пульта.Items.IndexOf(item);
                    Вкладки_пульта.SelectedIndex = ind;
                }
            }
        }

        // проверка и удаление контролов на удаляемой вкладке
        if (!Удаление_контролов_на_вкладке())
        {
            // The user declined, so the tab stays, no undo step is registered and nothing is
            // logged.
            return;
        }

        // UndoRedo
        if (!callUndoRedo)
        {
            // Registered before anything is removed, so the record holds the TabItem, its position
            // and its TabClass.
            _undoRedoService.RegisterDeleteTab((TabItem)Вкладки_пульта.SelectedItem,
                                               Вкладки_пульта.Items.IndexOf(Вкладки_пульта.SelectedItem),
                                               _selectTab!);
        }

        LogService.Logger.Info($"С пульта удалена вкладка \"{((TabItem)Вкладки_пульта.SelectedItem).Header}\"");

        // _selectTab is assumed to be the TabClass of the selected TabItem; the name-based
        // reselection above raises SelectionChanged, which updates _selectTab as well.
        int removeNumber = _selectTab!.Number;
        _tabs!.Remove(_selectTab);
        // Numbers after the removed one close the gap. Example: tabs 0..3, removing 1 leaves 0, 2,
        // 3, which become 0, 1, 2.
        foreach (var tab in _tabs!)
        {
            if (tab.Number >= removeNumber)
            {
                tab.Number--;
            }
        }
        // The tab that took over the removed number becomes current, or the last tab if the
        // removed one was last. Example: removing number 3 of four tabs leaves count 3, which is
        // not greater than 3, so Last is used.
        _selectTab = _tabs.Count > removeNumber ? _tabs!.First(t => t.Number == removeNumber) : _tabs!.Last();

        // The TabItem is removed last, while SelectedItem still points at it. Removing it earlier
        // would make SelectedItem refer to another tab.
        Вкладки_пульта.Items.Remove(Вкладки_пульта.SelectedItem);

        Обновить_дерево_контролов();
    }

    /// <summary>
    /// Если текущая вкладка содержит контролы, то спрашиваем "Удалить?"
    /// </summary>
    private bool Удаление_контролов_на_вкладке()
    {
        // есть ли на удаляемой вкладке контролы
        if (Классы.Приложение.Данные.Контролы_пульта is not null && Классы.Приложение.Данные.Контролы_пульта.Count > 0)
        {
            // Controls are found by _selectTab.Guid, so this relies on _selectTab being the tab
            // being deleted.
            var контролы_на_вкладке = Классы.Приложение.Данные.Контролы_пульта!.Where(контрол => контрол is not null && контрол.TabGuid == _selectTab!.Guid).ToList();
            if (контролы_на_вкладке.Count > 0)
            {
                // Only a tab with controls asks for confirmation. An empty tab passes straight
                // through with true.
                if (MessageBox.Show(this,
                                    "Вкладка содержит контролы. Всё равно удалить?",
                                    "Пульт",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return false;
                }

                // регистрация удаляемых контролов для undo/redo
                _undoRedoService.RegisterDeleteControls(контролы_на_вкладке);

                // Controls are deleted one by one after their undo registration, as a separate
                // undo step from the tab deletion that follows in Удаление_вкладки.
                foreach (var контрол in контролы_на_вкладке)
                {
                    Удаление_контрола(контрол);
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Клик по кнопке "удалить вкладку"
    /// </summary>
    private void Удалить_вкладку(object sender, RoutedEventArgs e)
    {
        Удаление_вкладки(null, false);
    }

    /// <summary>
    /// Клик по кнопке "переименовать вкладку"
    /// </summary>
    private void Переименовать_вкладку(object sender, RoutedEventArgs e)
    {
        // Without the rename window nothing is changed.
        if (Классы.Приложение.Данные.Главное_окно?.Окно_переименовать is null)
        {
            return;
        }
        LogService.Logger.Debug("Переименовать вкладку");
        // The shared rename object is created if missing. It is marked as renaming a dashboard tab
        // before the window is shown.
        Классы.Приложение.Данные.Группа_личного_меню ??= new Классы.Устройство.Личное_меню.Добавление_группы_в_личное_меню();
        Классы.Приложение.Данные.Группа_личного_меню.Переименовываемый_объект = Переименовываемые_объекты.Вкладка_пульта;
        Классы.Приложение.Данные.Главное_окно?.Окно_переименовать?.Show();
    }

    /// <summary>
    /// Вызов переименования из UndoRedo (сами вкладки и графика)
    /// </summary>
    public void Переименовать_вкладку_UndoRedo(int index, string lastTabItem)
    {
        // The index addresses both _tabs and Вкладки_пульта.Items, so this relies on the two lists
        // having the same order. The log takes the previous name from
        // Группа_личного_меню.Название.
        _tabs![index].Название_вкладки = lastTabItem;
        LogService.Logger.Info($"Вкладка пульта \"{Классы.Приложение.Данные.Группа_личного_меню!.Название}\" переименована в {lastTabItem}");
        ((TabItem)MainWindow.Окно_пульта!.Вкладки_пульта!.Items[index]).Header = lastTabItem;
        Обновить_дерево_контролов();
    }

    /// <summary>
    /// Применить к контролу изображение
    /// </summary>
    private static void Применить_изображение_к_текущему_контролу(string имя_файла, string? Формат, byte[] байты)
    {
        // Format and bytes are written together. With no current control the image is dropped and
        // only a warning is logged.
        if (Классы.Приложение.Данные.Текущий_контрол is not null)
        {
            Классы.Приложение.Данные.Текущий_контрол!.Формат_изображения = Формат;
            Классы.Приложение.Данные.Текущий_контрол!.Байты_картинки = байты;
            LogService.Logger.Debug($"К контролу применено изображение \"{имя_файла}\"");
        }
        else
        {
            LogService.Logger.Warn($"Не удалось применить изображение к контролу. Текущий контрол равен null");
        }
    }

    /// <summary>
    /// Применить к контролу изображение
    /// </summary>
    private static void Применить_картинку(string имя_файла)
    {
        // Quietly ignores a blank or missing path. The dialog handler checks the same things first
        // and shows a message.
        if (string.IsNullOrWhiteSpace(имя_файла) || !File.Exists(имя_файла))
        {
            return;
        }

        // The extension keeps its dot, for example ".png", and a file without one is ignored. The
        // same string is used for encoding and stored as Формат_изображения.
        var Формат = Path.GetExtension(имя_файла);
        if (string.IsNullOrWhiteSpace(Формат))
        {
            return;
        }

        byte[] байты;
        using (var stream = new MemoryStream())
        {
            // The image is encoded in the given format into a memory stream, and its contents
            // become the stored bytes.
            MainWindow.Применить_картинку_в_формате(System.Drawing.Image.FromFile(имя_файла), Формат, stream);
            байты = stream.ToArray();
        }

        Применить_изображение_к_текущему_контролу(имя_файла, Формат, байты);
    }

    /// <summary>
    /// Возвращает новый диалог открытия файлов
    /// </summary>
    private static System.Windows.Forms.OpenFileDialog Новый_диалог_выбора_изображение() => new()
    {
        Title = "Выбрать изображение",
        Filter = "Файлы изображений (*.jpeg;*.jpg;*.png;*.bmp;*.gif;*.tiff)|*.jpeg;*.jpg;*.png;*.bmp;*.gif;*.tiff|" + //рядом также добавляем все форматы отдельно
                  "*.jpeg|*.jpeg|" +
                  "*.jpg|*.jpg|" +
                  "*.png|*.png|" +
                  "*.bmp|*.bmp|" +
                  "*.gif|*.gif|" +
                  "*.tiff|*.tiff",
        AddExtension = true,
        FileName = ""
    };

    /// <summary>
    /// Клик по кнопке для выбора картинки
    /// </summary>
    private void Кнопка_выбора_изображения_Click(object sender, RoutedEventArgs e)
    {
        // A WinForms dialog is used and disposed when the handler ends.
        using var диалог_выбора_файла = Новый_диалог_выбора_изображение();
        // Cancel or any result other than OK ends the handler without a message.
        if (диалог_выбора_файла?.ShowDialog() is not System.Windows.Forms.DialogResult.OK)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(диалог_выбора_файла.FileName))
        {
            MessageBox.Show(this, "Файл не выбран", "Пульт");
            return;
        }
        if (!File.Exists(диалог_выбора_файла.FileName))
        {
            MessageBox.Show(this, "Файл не существует", "Пульт");
            return;
        }
        Применить_картинку(диалог_выбора_файла.FileName);
    }

    /// <summary>
    /// Сдвигает текущий контрол в конец списка контролов. Таким образом контрол перемещается на передний план
    /// </summary>
    private static void Сдвинуть_контрол_в_конец_списка(int индекс_контрола)
    {
        // The end of the list is the front. Example: with 4 controls, index 1 moves to 3 and those
        // after it shift down one. A control already last is left alone. The caller checks
        // Contains first, so the index is never -1 here.
        if (Классы.Приложение.Данные.Контролы_пульта is not null && индекс_контрола < Классы.Приложение.Данные.Контролы_пульта.Count - 1)
        {
            Классы.Приложение.Данные.Контролы_пульта.Move(индекс_контрола, Классы.Приложение.Данные.Контролы_пульта.Count - 1);
        }
    }

    /// <summary>
    /// Сдвигает текущий контрол в начало списка контролов. Таким образом контрол перемещается на задний план
    /// </summary>
    private static void Сдвинуть_контрол_в_начало_списка(int индекс_контрола)
    {
        // Index 0 is already the back, so there is nothing to move.
        if (Классы.Приложение.Данные.Контролы_пульта is not null && индекс_контрола > 0)
        {
            Классы.Приложение.Данные.Контролы_пульта.Move(индекс_контрола, 0);
        }
    }

    /// <summary>
    /// Сдвигает элемент в начало или конец списка элементов
    /// </summary>
    /// <param name="на_передний_план">если истинно, то контрол перемещается на передний план</param>
    private static void Сдвинуть_текущий_контрол_в_начало_конец_списка(bool на_передний_план)
    {
        if (Классы.Приложение.Данные.Контролы_пульта is null || Классы.Приложение.Данные.Контролы_пульта.Count == 0)
        {
            return;
        }
        // The current control's position drives the list move. The caller has already checked that
        // it is in the list.
        var индекс_контрола = Классы.Приложение.Данные.Контролы_пульта!.IndexOf(Классы.Приложение.Данные.Текущий_контрол);
        if (на_передний_план)
        {
            Сдвинуть_контрол_в_конец_списка(индекс_контрола);
        }
        else
        {
            Сдвинуть_контрол_в_начало_списка(индекс_контрола);
        }
    }

    /// <summary>
    /// Перемещает текущий контрол на передний план
    /// </summary>
    private void Переместить_текущий_контрол_на_передний_план()
    {
        if (Область_пульта is null)
        {
            return;
        }
        // Selection frames are skipped so they are not raised or counted, and the loop stops at
        // the first element with the current control's tag.
        foreach (FrameworkElement элемент in Область_пульта.Children)
        {
            if (элемент is not null)
            {
                if (ReferenceEquals(элемент, Выделенная_область) || Это_рамка_выделения(элемент))
                {
                    // рамки выделения не двигаем
                    continue;
                }
                var таг = элемент?.Tag;
                if (таг is not null &&
                    Классы.Приложение.Данные.Текущий_контрол is not null &&
                    таг.ToString() == Классы.Приложение.Данные.Текущий_контрол.Тэг)
                {
                    LogService.Logger.Debug($"Контрол {Классы.Приложение.Данные.Текущий_контрол.Кнопка} перемещён на передний план");
                    // The new Z is one above the highest Z among the other elements, leaving out
                    // selection frames. Example: others at 0, 2, 5 give 6. With no others,
                    // DefaultIfEmpty gives 0, so the result is 1.
                    int maxZ = Область_пульта.Children
                                                .OfType<UIElement>()
                                                .Where(x => !ReferenceEquals(x, элемент) && !Это_рамка_выделения(x as FrameworkElement))
                                                .Select(Panel.GetZIndex)
                                                .DefaultIfEmpty(0)
                                                .Max();
                    Panel.SetZIndex(элемент, maxZ + 1);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Перемещает текущий контрол на задний план
    /// </summary>
    private void Переместить_текущий_контрол_на_задний_план()
    {
        if (Область_пульта is null)
        {
            return;
        }
        foreach (FrameworkElement элемент in Область_пульта!.Children)
        {
            if (элемент is not null)
            {
                if (!ReferenceEquals(элемент, Выделенная_область) &&
                    !Это_рамка_выделения(элемент) &&
                    элемент.Tag is not null &&
                    Классы.Приложение.Данные.Текущий_контрол is not null &&
                    элемент.Tag.ToString() == Классы.Приложение.Данные.Текущий_контрол.Тэг)
                {
                    LogService.Logger.Debug($"Контрол {Классы.Приложение.Данные.Текущий_контрол.Кнопка} перемещён на задний план");
                    // The current element drops to 0 and every other element that
                    // Это_рамка_выделения does not flag is raised by one. Example: Z values 0, 1,
                    // 3 with the current one at 3 become 0 for it and 1, 2 for the others.
                    Panel.SetZIndex(элемент, 0);
                }
                else if (!Это_рамка_выделения(элемент))
                {
                    Panel.SetZIndex(элемент, Panel.GetZIndex(элемент) + 1);
                }
            }
        }
    }

    /// <summary>
    /// Перемещает контрол на задний/передний план
    /// </summary>
    private void Контрол_на_передний_задний_план(bool на_передний_план)
    {
        // Reordering needs the current control to be in the list and at least two controls in it.
        if (Классы.Приложение.Данные.Текущий_контрол is null ||
            Классы.Приложение.Данные.Контролы_пульта is null ||
            Классы.Приложение.Данные.Контролы_пульта.Count <= 1 ||
            !Классы.Приложение.Данные.Контролы_пульта.Contains(Классы.Приложение.Данные.Текущий_контрол)) 
        {
            return;
        }
        // The list order changes first. If fewer than two real elements are on screen, only the
        // list order changes and Z-indexes stay as they were.
        Сдвинуть_текущий_контрол_в_начало_конец_списка(на_передний_план);

        if (Область_пульта?.Children is null || Область_пульта.Children.OfType<FrameworkElement>().Count(элемент => !Это_рамка_выделения(элемент) && элемент != Выделенная_область) <= 1)
        {
            return;
        }

        if (на_передний_план)
        {
            Переместить_текущий_контрол_на_передний_план();
        }
        else
        {
            Переместить_текущий_контрол_на_задний_план();
        }
    }

    /// <summary>
    /// Клик по кнопке "на передний план"
    /// </summary>
    private void Кнопка_на_передний_план_Click(object sender, RoutedEventArgs e)
    {
        Контрол_на_передний_задний_план(true);
    }

    /// <summary>
    /// Клик по кнопке "на задний план"
    /// </summary>
    private void Кнопка_на_задний_план_Click(object sender, RoutedEventArgs e)
    {
        Контрол_на_передний_задний_план(false);
    }

    /// <summary>
    /// Клик по кнопке "список параметров"
    /// </summary>
    private void Кнопка_список_параметров_Click(object sender, RoutedEventArgs e)
    {
        // For a phase-portrait control, adds an undefined point and a matching empty x/y parameter
        // pair at the same index and makes the new pair current. Other controls only switch to the
        // parameters tab.
        if (Классы.Приложение.Данные.Текущий_контрол is not null && 
            Классы.Приложение.Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет &&
            Классы.Приложение.Данные.Текущий_контрол.Данные_фазового_портрета is Класс_фазового_портрета класс_фазового_портрета &&
            класс_фазового_портрета.Лист_параметров is System.Collections.ObjectModel.ObservableCollection<Точка_фазового_портрета> лист_параметров)
        {
            класс_фазового_портрета.Точки ??= [];
            класс_фазового_портрета.Точки.Add(OxyPlot.DataPoint.Undefined);
            лист_параметров.Add(new Точка_фазового_портрета(класс_фазового_портрета) { Параметр_x = new(), Параметр_y = new() });
            класс_фазового_портрета.Текущий_параметр = лист_параметров.Last();
        }
        else if (Вкладка_параметры is not null)
        {
            Вкладка_параметры.IsSelected = true;
        }
    }

    /// <summary>
    /// Stops reading both axes of a portrait point. A missing point or axis passes null to
    /// Прекратить_чтение_параметра.
    /// </summary>
    private void Прекратить_чтение_параметров_фазового_портрета(Точка_фазового_портрета? текущий_параметр)
    {
        Прекратить_чтение_параметра(текущий_параметр?.Параметр_x?.Параметр_точки);
        Прекратить_чтение_параметра(текущий_параметр?.Параметр_y?.Параметр_точки);
    }
    private static void Удалить_текущий_параметр_фазового_портрета(Класс_фазового_портрета? данные_портрета,
                                                                   System.Collections.ObjectModel.ObservableCollection<Точка_фазового_портрета>? лист_параметров,
                                                                   Точка_фазового_портрета? текущий_параметр)
    {
        // Removal only happens when the point is actually in the list and portrait data exists.
        if (лист_параметров is not null && лист_параметров.Count > 0 && лист_параметров.Contains(текущий_параметр) && данные_портрета is not null)
        {
            // точка в графике связана через индекс. удаляем её из того же индекса, что и в листе параметров
            if (данные_портрета.Точки is System.Collections.ObjectModel.ObservableCollection<OxyPlot.DataPoint> точки &&
                точки.Count == лист_параметров.Count)
            {
                // The index is taken before the parameter is removed. Example: with 3 parameters
                // and 3 points, removing parameter 1 removes point 1. When the counts differ, the
                // point list is left alone.
                точки.RemoveAt(лист_параметров.IndexOf(текущий_параметр));
            }
            лист_параметров.Remove(текущий_параметр!);
        }
    }
}
