using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MViewer;

/// <summary>
///     Логика взаимодействия для Пульт.xaml
/// </summary>
public partial class Пульт: Window, INotifyPropertyChanged {
    #region RebindControls method

    /// <summary>
    ///     Повторная привязка чтения состояния всех контролов пульта
    /// </summary>
    public void RebindControls() {
        if (Классы.Приложение.Данные.Контролы_пульта == null) return;

        // The list is copied with ToList, so a rebinding step that changes Контролы_пульта does
        // not break the loop.
        foreach (var control in Классы.Приложение.Данные.Контролы_пульта.Where(control => control != null).ToList())
            Привязка_чтения_состояния_контрола(control);
    }

    #endregion

    #region Активация/деактивация контролов пульта

    /// <summary>
    ///     Активация или деактивация параметров контролов текущей вкладки пульта в зависимости от видимости формы
    /// </summary>
    public void Активация_деактивация_контролов_пульта() {
        // With no tabs every control counts as current; with tabs, a missing selection
        // (SelectedIndex -1) skips the whole call, so nothing is switched on or off.
        if (!(Классы.Приложение.Данные.Контролы_пульта is { Count: > 0 } and var controls &&
              Вкладки_пульта is { Items: var tabItems } &&
              (tabItems.Count <= 0 || Вкладки_пульта.SelectedIndex >= 0) &&
              controls
                 .Where(item => item != null &&
                                (tabItems.Count == 0 || item.Вкладка == Вкладки_пульта.SelectedIndex ||
                                 item.Вкладка < 0))
                 .ToList() is { Count: > 0 } relativeControls))
            return;

        // A hidden window deactivates the same set of controls that a visible one would activate,
        // so hiding and showing stay symmetric.
        if (IsVisible)
            foreach (var control in relativeControls)
                Активировать_параметры_контрола(control);
        else
            foreach (var control in relativeControls)
                Деактивировать_параметры_контрола(control);
    }

    /// <summary>
    ///     Активация или деактивация параметров контролов пульта при изменении видимости данной формы
    /// </summary>
    /// <param name="sender"> Отправитель события </param>
    /// <param name="e">      Аргументы события </param>
    private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        Активация_деактивация_контролов_пульта();
    }

    /// <summary>
    ///     Деактивация параметров вкладки закладки
    /// </summary>
    /// <param name="deactivatedTabs"> Удаленные закладки </param>
    /// <param name="tabCollection">   Коллекция закладок данной формы </param>
    private static void Деактивировать_вкладку(IList deactivatedTabs, ItemCollection tabCollection) {
        // Only a single removed tab is handled; an empty or multi-item selection change does
        // nothing.
        if (deactivatedTabs is not { Count: 1 } ||
            deactivatedTabs[0] is not { } removedTab ||
            tabCollection is not { Count: > 0 } ||
            !(Классы.Приложение.Данные.Контролы_пульта != null &&
              Классы.Приложение.Данные.Контролы_пульта.Count != 0))
            return;

        var index = tabCollection.IndexOf(removedTab);

        // Controls on the removed tab and controls with a negative Вкладка are deactivated; the
        // removed tab must still be in the collection, otherwise IndexOf returns -1 and only the
        // negative-tab controls match.
        foreach (var control in Классы.Приложение.Данные.Контролы_пульта
                                     .Where(control => control is not null &&
                                                       (control.Вкладка == index || control.Вкладка < 0)).ToList())
            Деактивировать_параметры_контрола(control);
    }

    /// <summary>
    ///     Активация параметров вкладки закладки
    /// </summary>
    /// <param name="activatedTabs"> Активированные закладки </param>
    /// <param name="tabCollection"> Коллекция закладок данной формы </param>
    private void Активировать_вкладку(IList activatedTabs, ItemCollection tabCollection) {
        if (activatedTabs is not { Count: 1 } || activatedTabs[0] is not { } addedTab ||
            tabCollection is null ||
            !tabCollection.Contains(addedTab) || !(Классы.Приложение.Данные.Контролы_пульта != null &&
                                                   Классы.Приложение.Данные.Контролы_пульта.Count != 0))
            return;

        // The tab index is recomputed for every control; a control with a negative Вкладка belongs
        // to all tabs and is activated whenever any tab is selected.
        foreach (var control in Классы.Приложение.Данные.Контролы_пульта
                                     .Where(control => control is not null &&
                                                       (control.Вкладка == tabCollection.IndexOf(addedTab) ||
                                                        control.Вкладка < 0)).ToList())
            Активировать_параметры_контрола(control);
    }

    #endregion

    #region Вкладки пульта

    /// <summary>
    ///     Обработчик события изменения выбранной вкладки пульта
    /// </summary>
    /// <param name="sender"> Отправитель события </param>
    /// <param name="e">      Аргументы события </param>
    private void Вкладки_пульта_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        // First throws if no tab in _tabs has the selected number, so _tabs must hold every index
        // shown in Вкладки_пульта.
        if (Вкладки_пульта.SelectedIndex != -1 && _tabs.Count > 0)
            _selectTab = _tabs.First(t => t.Number == Вкладки_пульта.SelectedIndex);

        if (!(Классы.Приложение.Данные.Контролы_пульта != null &&
            Классы.Приложение.Данные.Контролы_пульта.Count != 0)) {
            return;
        }

        // Deactivation runs before activation, so a control with a negative Вкладка is turned off
        // and then on again and stays active after the switch.
        if (e is not null && Вкладки_пульта.Items is { } tabCollection) {
            Деактивировать_вкладку(e.RemovedItems, tabCollection);
            Активировать_вкладку(e.AddedItems, tabCollection);

            Синхронизировать_выделение_дерева_контролов();
        }
    }

    #endregion
}
