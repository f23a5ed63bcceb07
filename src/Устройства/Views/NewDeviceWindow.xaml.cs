/*
 * Lets the user choose a device file and, when a device is refreshed, merges the newly loaded
 * device into the project in place of an existing one. The view model produces the device; this
 * window only reacts to its message-bus contracts. For "OnDeviceRefreshed", the new device must
 * sit last in Приложение.Устройства and Индекс_обновляемого_устройства must point to an earlier
 * slot. Every reference in the personal menu, read list, chart buttons, control panel and log is
 * then rebound, by Название, to the matching parameter of the new device, or removed if none
 * matches. The new device then takes the old slot, the extra last entry is dropped and the UI is
 * refreshed.
 */
using MViewer.Классы.Дерево;
using MViewer.Классы.График;
using MViewer.Классы.Приложение;
using MViewer.Классы.Приложение.Интерфейс;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Устройства.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using ReactiveUI;
using System.Collections.ObjectModel;
using MViewer.Themes;
using MViewer.Core.Helpers;
using Microsoft.Extensions.DependencyInjection;

using static MViewer.LogService.Logger;

using Приложение = MViewer.Классы.Приложение.Данные;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace MViewer.Устройства.Views;

/// <summary>
/// Lógica de interacción para NewDeviceWindow.xaml
/// </summary>
public partial class NewDeviceWindow : ViewerWindow
{
    #region Constructors

    public NewDeviceWindow()
    {
        InitializeComponent();
        
        // GetRequiredService throws if NewDeviceViewModel is not registered, so the window cannot
        // be built without it.
        DataContext = Locator.ServiceProvider.GetRequiredService<NewDeviceViewModel>();
        
        // A non-null device published under "OnDeviceAdded" hides the window and a null one shows
        // it again; ObserveOn keeps the Visibility change on the UI thread.
        MessageBus.Current
            .Listen<Устройство>("OnDeviceAdded")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(device => Visibility = device != null ? Visibility.Hidden : Visibility.Visible);
        
        // Same hide/show rule as for adding, but a delivered device also starts the merge into the
        // slot chosen by Индекс_обновляемого_устройства.
        MessageBus.Current
            .Listen<Устройство>("OnDeviceRefreshed")
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(device =>
            {
                Visibility = device != null ? Visibility.Hidden : Visibility.Visible;
                if (device != null) UpdateCurrentDevice();
            });
        
        // Each time the window is activated the device list is rescanned, so files added to the
        // folder while it was open show up.
        Activated += (_, _) => DeviceFilesSearch();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// In the refresh path the new device has already been written into the updated slot, so
    /// removing the last entry returns the list to its former length; the parameter trees are
    /// rebuilt afterwards.
    /// </summary>
    private static void Удалить_последнее_устройство()
    {
        if (Приложение.Устройства == null || Приложение.Устройства.Count < 1) return;
        Приложение.Устройства.RemoveAt(Приложение.Устройства.Count - 1);
        Обновить_дерево_параметров_лога_и_пульта();
    }

    /// <summary>
    /// Walks the project's personal-menu tree recursively against the new device's parameters. Only
    /// branches of the updated device are rebound or removed; branches of other devices are
    /// descended into.
    /// </summary>
    private void Сопоставление_параметров_устройства_и_личного_меню(Нод_коллекция Дерево, ObservableCollection<Parameter> параметры)
    {
        if (Дерево == null || Дерево.Count <= 0 || параметры == null || параметры.Count <= 0) return;
        for (int i = 0; i < Дерево.Count; i++)
        {
            Node? ветка = Дерево[i];
            if (ветка?.Параметр == null) continue;
            Parameter? найденный_параметр = Полный_параметр_с_тэгом_и_аналогичным_названием(ветка.Параметр, параметры);
            
            // A match is only possible when the branch parameter carries a Тэг (see the lookup),
            // so untagged full parameters of the updated device fall to the removal branch.
            if (найденный_параметр != null && ветка.Параметр.Номер_устройства == Приложение.Индекс_обновляемого_устройства)
                Присвоить_ветке_тэг_найденного_параметра(ветка, найденный_параметр);
            else if (ветка.Параметр.Полный_параметр == Visibility.Visible && ветка.Параметр.Номер_устройства == Приложение.Индекс_обновляемого_устройства)
                Удалить_ветку(Дерево, ref i);
            else
                Сопоставление_параметров_устройства_и_личного_меню(ветка.Nodes, параметры);
        }
    }

    private void Обновить_личное_меню()
    {
        // The updated index must be strictly below the last index, because the last slot is the
        // new device itself; for Count 3, index 1 proceeds while index 2 returns.
        if (Приложение.Устройства == null || (uint)Приложение.Индекс_обновляемого_устройства >= (uint)Приложение.Устройства.Count - 1) return;
        Класс_личного_меню? Личное_меню = Приложение.Устройства[Приложение.Индекс_обновляемого_устройства]?.ЛичноеМеню;
        if (Личное_меню == null) return;
        Устройство? обновляемое_устройство = Приложение.Устройства.Last();
        if (обновляемое_устройство == null) return;

        // The new device takes over the personal-menu object of the device it replaces.
        обновляемое_устройство.ЛичноеМеню = Личное_меню;
        // The items reconciled are those of the project menu, not of the device's own menu object.
        Нод_коллекция? Ветви = Приложение.Меню_проекта?.ЛичноеМеню?.Пункты;
        if (Ветви != null)
        {
            Сопоставление_параметров_устройства_и_личного_меню(Ветви, обновляемое_устройство.Параметры);
            Удалить_пустые_группы(Ветви);
        }
        Debug("Обновлено личное меню");
    }

    /// <summary>
    /// Removes group nodes (parameter not marked as full) that have no children, recursing into
    /// groups that still have some.
    /// </summary>
    private static void Удалить_пустые_группы(Нод_коллекция Ветви)
    {
        if (Ветви == null || Ветви.Count <= 0) return;
        for (int i = 0; i < Ветви.Count; i++)
        {
            Node? ветка = Ветви[i];
            if (ветка?.Параметр == null || ветка.Параметр.Полный_параметр == Visibility.Visible) continue;
            if (ветка.Nodes == null || ветка.Nodes.Count == 0)
            {
                Ветви.RemoveAt(i);
                // Steps back so the node moved into position i is checked on the next pass.
                i--;
            }
            else Удалить_пустые_группы(ветка.Nodes);
        }
    }

    /// <summary>
    /// Returns the first parameter with the same Название and the same Полный_параметр value; null
    /// when the branch parameter or its Тэг is null or the list is null.
    /// </summary>
    private static Parameter? Полный_параметр_с_тэгом_и_аналогичным_названием(Parameter параметр_ветки, ObservableCollection<Parameter> параметры)
    {
        Parameter? параметр = параметр_ветки?.Тэг != null ? параметры?.FirstOrDefault(параметр => параметр != null && параметр.Название == параметр_ветки.Название && параметр.Полный_параметр == параметр_ветки.Полный_параметр) : null;
        return параметр;
    }

    /// <summary>
    /// Swaps the branch's parameter for the matched one. The branch's own Тэг is replaced only if
    /// it equalled the old parameter's Тэг, so a branch tag that differs is kept.
    /// </summary>
    private void Присвоить_ветке_тэг_найденного_параметра(Node? ветка, Parameter? найденный_параметр)
    {
        if (ветка?.Параметр == null || найденный_параметр == null) return;
        string? тэг = ветка.Параметр.Тэг;
        ветка.Параметр = найденный_параметр;
        
        if (ветка.Тэг != null && ветка.Тэг == тэг)
            ветка.Тэг = найденный_параметр.Тэг;
        // Children of a rebound branch are reconciled against the last device without any
        // device-number filter.
        Обход_веток_устройства(ветка.Nodes);
    }

    private static void Удалить_ветку(Нод_коллекция Ветви, ref int i)
    {
        Ветви?.RemoveAt(i);
        i--;
    }

    /// <summary>
    /// Same rebind-or-remove walk as the personal-menu pass, but it applies to every branch under
    /// the given collection and reads parameters from Устройства.Last().
    /// </summary>
    private void Обход_веток_устройства(Нод_коллекция Ветви)
    {
        if (Ветви == null || Приложение.Устройства == null || Приложение.Устройства.Count <= 0) return;
        ObservableCollection<Parameter>? параметры_устройств = Приложение.Устройства.Last()?.Параметры;
        if (параметры_устройств == null || параметры_устройств.Count <= 0 || Ветви.Count <= 0) return;
        for (int i = 0; i < Ветви.Count; i++)
        {
            Node? ветка = Ветви[i];
            if (ветка?.Параметр == null) continue;
            Parameter? найденный_параметр = Полный_параметр_с_тэгом_и_аналогичным_названием(ветка.Параметр, параметры_устройств);
            
            if (найденный_параметр != null)
                Присвоить_ветке_тэг_найденного_параметра(ветка, найденный_параметр);
            else if (ветка.Параметр.Полный_параметр == Visibility.Visible)
                Удалить_ветку(Ветви, ref i);
            else Обход_веток_устройства(ветка.Nodes);
        }
    }

    /// <summary>
    /// Removes log events of the updated device whose parameter name is not found in the new
    /// device. If there are no devices or the new device has no parameters, all events of that
    /// device go; events of other devices stay.
    /// </summary>
    private static void Удалить_события_журнала_отсутствующие_в_обновлённом_устройстве(ref List<Класс_события>? события)
    {
        события?.RemoveAll(событие =>
        {
            if (событие?.Параметр_события != null && событие.Номер_устройства == Приложение.Индекс_обновляемого_устройства)
            {
                if (Приложение.Устройства == null || Приложение.Устройства.Count == 0)
                    return true;
                ObservableCollection<Parameter>? параметры = Приложение.Устройства.Last()?.Параметры;
                if (параметры == null || параметры.Count == 0)
                    return true;
                return параметры.FirstOrDefault(параметр => параметр != null && параметр.Название == событие.Параметр_события.Название) == null;
            }
            return false;
        });
    }

    /// <summary>
    /// Events from index 1 onward whose parameter name exists in the new device get that parameter,
    /// after its panel and logging settings are copied over; the first event is left untouched. No
    /// device-number check is made here.
    /// </summary>
    private static void Обновить_события_журнала_новыми_параметрами(ref List<Класс_события>? события)
    {
        if (события == null || события.Count <= 1 || Приложение.Устройства == null || Приложение.Устройства.Count == 0) return;
        for (int i = 1; i < события.Count; i++)
        {
            if (события[i] is not { Параметр_события: { } параметр_события }) continue;
            if (Приложение.Устройства.Last()?.Параметры?.FirstOrDefault(параметр => параметр != null && параметр.Название == параметр_события.Название) is not { } найденный_параметр) continue;
            Перенести_свойства_параметра(события[i].Параметр_события, найденный_параметр);
            // ReSharper disable once PossibleNullReferenceException
            события[i].Параметр_события = найденный_параметр;
        }
    }

    /// <summary>
    /// Works on a copied list and then assigns a new ObservableCollection, so the log model gets a
    /// replacement collection instead of an edited one. Removal runs before rebinding so dropped
    /// events are not rebound.
    /// </summary>
    private static void Обновить_данные_журнала()
    {
        if (Приложение.Модель_лога?.Список_событий is not { Count: > 1 } события_журнала || Приложение.Индекс_обновляемого_устройства < 0) return;
        List<Класс_события> список_событий = события_журнала.ToList();
        Удалить_события_журнала_отсутствующие_в_обновлённом_устройстве(ref список_событий);
        Обновить_события_журнала_новыми_параметрами(ref список_событий);
        if (список_событий == null) return;
        // ReSharper disable once PossibleNullReferenceException
        Приложение.Модель_лога.Список_событий = new ObservableCollection<Класс_события>(список_событий);
        Debug("Данные журнала обновлены");
    }

    /// <summary>
    /// True when the index is out of range or either the new (last) device or the updated device
    /// has a null or empty parameter list.
    /// </summary>
    private static bool Параметры_нового_или_обновляемого_устройств_отсутствуют()
    {
        ObservableCollection<Parameter>? параметры = Приложение.Устройства?.Last()?.Параметры;
        // ReSharper disable once ConvertIfStatementToReturnStatement
        if (параметры == null || параметры.Count == 0 || Приложение.Индекс_обновляемого_устройства < 0 || 
            Приложение.Устройства.Count <= Приложение.Индекс_обновляемого_устройства ||
            Приложение.Устройства[Приложение.Индекс_обновляемого_устройства]?.Параметры == null)
            return true;
        return Приложение.Устройства[Приложение.Индекс_обновляемого_устройства]?.Параметры?.Count == 0;
    }

    /// <summary>
    /// Rebinds each read entry to the same-named parameter of the new device; entries without a
    /// match are removed from the global read list. The iterated list is a separate snapshot, so
    /// those removals do not disturb the loop.
    /// </summary>
    private static void Назначить_индексы_считываемых_параметров(List<Читаемый_Записываемый_параметр>? Читаемые_параметры_устройства, ObservableCollection<Parameter>? параметры_последнего_устройства)
    {
        if (Читаемые_параметры_устройства == null) return;
        for (int i = Читаемые_параметры_устройства.Count - 1; i >= 0; i--)
        {
            Читаемый_Записываемый_параметр? Читаемый_параметр = Читаемые_параметры_устройства.ElementAt(i);
            if (Читаемый_параметр == null) continue;
            if (параметры_последнего_устройства != null && Читаемый_параметр.Параметр != null &&
                параметры_последнего_устройства.FirstOrDefault(параметр => параметр != null && параметр.Название == Читаемый_параметр.Параметр.Название) is { } найденный_параметр)
                Читаемый_параметр.Параметр = найденный_параметр;
            else if (Приложение.Считываемые_параметры != null && Приложение.Считываемые_параметры.Contains(Читаемый_параметр)) Приложение.Считываемые_параметры.Remove(Читаемый_параметр);
        }
    }

    /// <summary>
    /// Collects read entries whose parameter belongs to the updated device and returns if there are
    /// none.
    /// </summary>
    private static void Обновить_считываемые_параметры()
    {
        if (Приложение.Считываемые_параметры == null
            || Приложение.Считываемые_параметры.Count <= 0
            || Приложение.Индекс_обновляемого_устройства < 0
            || Приложение.Устройства == null
            || Приложение.Устройства.Count <= Приложение.Индекс_обновляемого_устройства) return;
        List<Читаемый_Записываемый_параметр>? параметры = Приложение.Считываемые_параметры.Where(параметр => параметр?.Параметр != null && параметр.Параметр.Номер_устройства == Приложение.Индекс_обновляемого_устройства).ToList();
        if (параметры == null || !параметры.Any()) return;
        if (Параметры_нового_или_обновляемого_устройств_отсутствуют())
        {
            // With nothing to match against, every entry of the updated device, and every entry
            // with a null parameter, is dropped.
            Приложение.Считываемые_параметры.RemoveAll(параметр => параметр?.Параметр == null || параметр.Параметр.Номер_устройства == Приложение.Индекс_обновляемого_устройства);
            return;
        }
        Назначить_индексы_считываемых_параметров(параметры, Приложение.Устройства.Last()?.Параметры);
    }

    /// <summary>
    /// Carries the user's settings across: panel count, panel flag and logging flag move from the
    /// old parameter to the new one.
    /// </summary>
    private static void Перенести_свойства_параметра(Parameter? исходный, Parameter? текущий)
    {
        if (текущий == null || исходный == null) return;
        текущий.Количество_на_пульте = исходный.Количество_на_пульте;
        текущий.На_пульте = исходный.На_пульте;
        текущий.Логируемый = исходный.Логируемый;
    }

    /// <summary>
    /// Returns false when the new device has no parameter of that name, which makes the caller
    /// delete the control parameter.
    /// </summary>
    private static bool Присвоить_параметру_контрола_параметр_устройства(Parameter? параметр_устройства, Класс_параметра_пульта? параметр_контрола)
    {
        if (Приложение.Устройства?.Last()?.Параметры is not { Count: > 0 } параметры_устройства || параметр_устройства == null || параметр_контрола == null) return false;
        if (параметры_устройства.FirstOrDefault(параметр => параметр != null && параметр.Название == параметр_устройства.Название) is not { } параметр_) return false;
        Перенести_свойства_параметра(параметр_контрола.Параметр_устройства, параметр_);
        параметр_контрола.Параметр_устройства = параметр_;
        return true;
    }

    /// <summary>
    /// For each panel control, parameters of the updated device are rebound by name; those without
    /// a match are deleted through Удалить_параметр_пульта.
    /// </summary>
    private static void Обновить_данные_пульта()
    {
        if (Приложение.Контролы_пульта == null) return;
        foreach (Класс_контрола? контрол in Приложение.Контролы_пульта)
        {
            ObservableCollection<Класс_параметра_пульта>? параметры_контрола = контрол?.Параметры_контрола;
            if (параметры_контрола == null) continue;
            for (int i = параметры_контрола.Count, j = 0; j < i; j++)
            {
                if (параметры_контрола.Count < j) break;
                Parameter? параметр_устройства = параметры_контрола[j]?.Параметр_устройства;
                if (параметр_устройства == null) continue;
                // The || short-circuits: parameters of other devices skip the rebind, and a
                // successful rebind also continues.
                if (параметр_устройства.Номер_устройства != Приложение.Индекс_обновляемого_устройства || Присвоить_параметру_контрола_параметр_устройства(параметр_устройства, параметры_контрола[j])) continue;
                // After a deletion the bound i and position j both step back, so the element
                // shifted into j is processed and the loop ends at the new count.
                i--;
                контрол.Удалить_параметр_пульта(j);
                j--;
            }
        }
        Debug("Данные пульта обновлены");
    }

    /// <summary>
    /// Lines and buttons are parallel lists (the caller requires equal counts), so the same index
    /// removes a matching pair.
    /// </summary>
    private static void Удалить_линию_и_кнопку_по_индексу(List<Класс_линии_графика>? линии, ObservableCollection<ToggleButton>? кнопки, int индекс_кнопки)
    {
        линии?.RemoveAt(индекс_кнопки);
        кнопки?.RemoveAt(индекс_кнопки);
    }

    /// <summary>
    /// Any existing IsChecked binding is cleared before the main window's binding is applied; if
    /// the main window returns none, the button stays unbound.
    /// </summary>
    private static void Привязка_нажатия_кнопки_графика(ToggleButton? кнопка, Parameter? выбранный)
    {
        if (кнопка == null) return;
        if (BindingOperations.GetBinding(кнопка, ToggleButton.IsCheckedProperty) != null)
            BindingOperations.ClearBinding(кнопка, ToggleButton.IsCheckedProperty);
        if (Приложение.Главное_окно?.Привязка_нажатия_кнопки_графика(false, -1, выбранный) is { } привязка)
            BindingOperations.SetBinding(кнопка, ToggleButton.IsCheckedProperty, привязка);
    }

    /// <summary>
    /// Resets На_графике to false, stores the parameter's Адрес in the button Tag and gives the
    /// parameter the line's ID as its chart index.
    /// </summary>
    private static void Обновить_кнопку_графика(ToggleButton? кнопка, Parameter? выбранный, double id)
    {
        if (выбранный == null || кнопка == null) return;
        выбранный.На_графике = false;
        кнопка.Tag = выбранный.Адрес;
        выбранный.Индекс_на_графике = id;
        Привязка_нажатия_кнопки_графика(кнопка, выбранный);
    }

    /// <summary>
    /// Each button's index is looked up again in the live collection because earlier removals shift
    /// positions.
    /// </summary>
    private static void Цикл_обновления_кнопок_графика(List<ToggleButton>? лист_кнопок, ObservableCollection<ToggleButton>? кнопки, List<Класс_линии_графика>? линии, ObservableCollection<Parameter>? параметры_устройства)
    {
        if (лист_кнопок == null || кнопки == null || линии == null) return;
        foreach (ToggleButton кнопка in лист_кнопок)
        {
            int id = кнопки.IndexOf(кнопка);
            if (кнопка.Content != null && линии.Count > id && линии[id] is { } линия_графика)
            {
                // A button whose Content text names a parameter of the new device is updated and
                // kept; otherwise the line's axis and series are removed from the main window.
                if (параметры_устройства?.FirstOrDefault(параметр => параметр != null && параметр.Название == кнопка.Content.ToString()) is { } выбранный)
                {
                    Обновить_кнопку_графика(кнопка, выбранный, линия_графика.ID);
                    continue;
                }
                Приложение.Главное_окно?.Удалить_ось_и_серию_линии(линия_графика);
            }
            // Reached by every button not kept, including ones without content or without a line
            // at that index.
            Удалить_линию_и_кнопку_по_индексу(линии, кнопки, id);
        }
    }

    /// <summary>
    /// When the new device has no parameters, every candidate button is removed together with its
    /// line.
    /// </summary>
    private static void Удалить_или_обновить_кнопку_графика(ObservableCollection<ToggleButton>? кнопки, List<Класс_линии_графика>? линии, List<ToggleButton>? подходящие_кнопки)
    {
        if (подходящие_кнопки == null || кнопки == null) return;
        if (Приложение.Устройства != null && Приложение.Устройства.Count > 0 && Приложение.Устройства.Last()?.Параметры is { Count: > 0 } параметры_устройства)
        {
            Цикл_обновления_кнопок_графика(подходящие_кнопки, кнопки, линии, параметры_устройства);
            return;
        }
        // IndexOf is evaluated per button, after previous removals.
        foreach (ToggleButton кнопка in подходящие_кнопки)
            Удалить_линию_и_кнопку_по_индексу(линии, кнопки, кнопки.IndexOf(кнопка));
    }

    /// <summary>
    /// Candidates are buttons named "Линия_&lt;number&gt;" whose number resolves, through the main
    /// window, to the device at the updated index. For example "Линия_2" qualifies only if the
    /// device returned for 2 is at Индекс_обновляемого_устройства. The method returns early when
    /// buttons or lines are empty or their counts differ.
    /// </summary>
    private static void Обновить_кнопки_графика()
    {
        if (Приложение.Данные_графика?.Кнопки_графика is not { } кнопки || кнопки.Count <= 0 || Приложение.Данные_графика.Линии_графика is not { } линии_графика || линии_графика.Count <= 0 ||
            линии_графика.Count != кнопки.Count ||
            кнопки.Count(кнопка => кнопка?.Tag is int индекс && индекс == Приложение.Индекс_обновляемого_устройства) < 0 || 
            Приложение.Устройства == null || 
            кнопки.Where(кнопка => кнопка?.Tag != null && !string.IsNullOrWhiteSpace(кнопка.Name) && кнопка.Name.Contains("Линия_") 
            && double.TryParse(кнопка.Name.Replace("Линия_", ""), out double _) 
            && Приложение.Индекс_обновляемого_устройства == Приложение.Устройства.IndexOf(Приложение.Главное_окно?.Устройство_по_индексу_на_графике(double.Parse(кнопка.Name.Replace("Линия_", ""))))).ToList() is not { } подходящие_кнопки || подходящие_кнопки.Count == 0) return;
        Удалить_или_обновить_кнопку_графика(кнопки, линии_графика, подходящие_кнопки);
        Debug("Обновлены данные графика");
    }

    /// <summary>
    /// Re-applies the state-reading binding for every control on the panel.
    /// </summary>
    private static void Активировать_контролы_пульта()
    {
        if (Приложение.Контролы_пульта == null || MainWindow.Окно_пульта == null) return;
        foreach (Класс_контрола? контрол in Приложение.Контролы_пульта) MainWindow.Окно_пульта.Привязка_чтения_состояния_контрола(контрол);
        Debug("Контролы пульта активированы");
    }

    /// <summary>
    /// Replaces the updated device's progress with a zero, hidden value.
    /// </summary>
    private static void Обновить_поле_прогресса()
    {
        if (Приложение.Индекс_обновляемого_устройства < 0 || Приложение.Устройства == null || 
            (uint)Приложение.Индекс_обновляемого_устройства >= (uint)Приложение.Устройства.Count || 
            Приложение.Устройства[Приложение.Индекс_обновляемого_устройства] is not { } обновляемое_устройство)
            return;
        обновляемое_устройство.Прогресс = new Прогресс_класс { Значение = 0, Видимость = Visibility.Hidden };
        Debug("Поле прогресса обновлено");
    }

    /// <summary>
    /// Rebinds the updated device's button in the main window to the new device's name and clicks
    /// it to show that device's area.
    /// </summary>
    private void Обновить_область_таблицы()
    {
        if (Приложение.Устройства == null || Приложение.Индекс_обновляемого_устройства < 0 || 
            (uint)Приложение.Индекс_обновляемого_устройства >= (uint)Приложение.Устройства.Count || 
            Приложение.Устройства[Приложение.Индекс_обновляемого_устройства] is not { } обновляемое_устройство)
            return;
        // The device grid holds three children per device, with the device button at 1 + index *
        // 3; index 2 means child 7.
        if (Приложение.Главное_окно?.Выбор_окна?.Child is not Grid { } таблицы_устройств
            || таблицы_устройств.Children.Count <= 1 + Приложение.Индекс_обновляемого_устройства * 3 || таблицы_устройств.Children[1 + Приложение.Индекс_обновляемого_устройства * 3] is not Button кнопка) return;
        BindingOperations.SetBinding(кнопка, ContentProperty, MainWindow.Привязка_текста_кнопки_Название(обновляемое_устройство));
        кнопка.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        Debug("Обновлена область таблицы");
    }

    /// <summary>
    /// Rebuilds the shared parameter tree from scratch: one root per device, with that device's
    /// branches copied beneath it.
    /// </summary>
    private static void Обновить_дерево_параметров_лога_и_пульта()
    {
        if (MainWindow.Окно_пульта?.Дерево_параметров == null || MainWindow.Окно_пульта.Панель_дерево_параметров is not { } дерево_параметров) return;
        MainWindow.ClearCollection(MainWindow.Окно_пульта.Дерево_параметров);

        if (Приложение.Устройства != null && Приложение.Устройства.Count > 0)
            foreach (Устройство device in Приложение.Устройства)
            {
                Node? ветка = MainWindow.Заготовка_копии_дерева_параметров(device);
                if (ветка == null) continue;
                MainWindow.Окно_пульта.Дерево_параметров.Add(ветка);
                // ReSharper disable once PossibleNullReferenceException
                MainWindow.Скопировать_ветви_в_дерево_параметров(device?.Ветви, MainWindow.Окно_пульта.Дерево_параметров.Last()?.Nodes);
            }
        
        // The same collection feeds both the panel tree and the log tree.
        дерево_параметров.ItemsSource = MainWindow.Окно_пульта.Дерево_параметров;
        if (Приложение.Окно_лог?.Панель_дерево_лога is { } дерево_лога) дерево_лога.ItemsSource = MainWindow.Окно_пульта.Дерево_параметров;
    }

    /// <summary>
    /// The new device takes over the old device's displayed-parameter collection (or a new empty
    /// one), is placed into the updated slot, and then that collection is emptied.
    /// </summary>
    private static void Обновить_отображаемые_параметры(Устройство новое_устройство, Устройство обновляемое_устройство)
    {
        if (новое_устройство == null || обновляемое_устройство == null || Приложение.Устройства == null ||
            (uint)Приложение.Индекс_обновляемого_устройства >= (uint)Приложение.Устройства.Count) return;
        новое_устройство.ОтображаемыеПараметры = обновляемое_устройство.ОтображаемыеПараметры ?? new ObservableCollection<Parameter>();
        // ReSharper disable once PossibleNullReferenceException
        Приложение.Устройства[Приложение.Индекс_обновляемого_устройства] = новое_устройство;
        MainWindow.ClearCollection(Приложение.Устройства[Приложение.Индекс_обновляемого_устройства].ОтображаемыеПараметры);
    }

    /// <summary>
    /// Order matters: every rebind step finds the new device as Устройства.Last(), so they run
    /// before Обновить_отображаемые_параметры places it and Удалить_последнее_устройство drops the
    /// last slot. The connection is carried over first.
    /// </summary>
    private void UpdateCurrentDevice(Устройство newDevice, Устройство updatedDevice)
    {
        // Перенос правильного подключения на новое устройство
        newDevice.Connection = updatedDevice.Connection;
        // Обновление личного меню
        Обновить_личное_меню();
        // Обновление считываемых параметров устройства
        Обновить_считываемые_параметры();
        // Обновление кнопок графика устройства
        Обновить_кнопки_графика();
        // Обновление контролов на пульте данного устройства
        Обновить_данные_пульта();
        // Обновление данных журнала
        Обновить_данные_журнала();
        // Перенос отображаемых параметров и добавление их в таблицу отображаемых параметров этого устройства
        Обновить_отображаемые_параметры(newDevice, updatedDevice);
        // Удаление последнего устройства из списка устройств
        Удалить_последнее_устройство();
        // Обновление поля прогресса таблиц устройств в главном окне
        Обновить_поле_прогресса();
        // Активация контролов на пульте
        Активировать_контролы_пульта();
        // Обновление области данных обновляемого устройства в окне главном
        Обновить_область_таблицы();
    }

    /// <summary>
    /// Runs the merge only when the index is valid and below the last slot. The index is reset to
    /// -1 in every case so a later event does not reuse it.
    /// </summary>
    private void UpdateCurrentDevice()
    {
        Debug("Попытка обновить текущее устройство");
        if (Приложение.Индекс_обновляемого_устройства >= 0 && Приложение.Устройства != null && (uint)Приложение.Индекс_обновляемого_устройства < (uint)Приложение.Устройства.Count - 1)
        {
            Устройство? обновляемое_устройство = Приложение.Устройства[Приложение.Индекс_обновляемого_устройства];
            if (обновляемое_устройство != null)
            {
                Устройство? новое_устройство = Приложение.Устройства.Last();
                if (новое_устройство != null)
                {
                    UpdateCurrentDevice(новое_устройство, обновляемое_устройство);
                    // After the merge the updated slot holds the new device, which becomes current
                    // and is selected in the main window.
                    Приложение.Текущее_устройство = Приложение.Устройства[Приложение.Индекс_обновляемого_устройства];
                    Приложение.Главное_окно?.Выделить_устройство(Приложение.Текущее_устройство);
                    Info($"Устройство \"{Приложение.Текущее_устройство.Название}\" обновлено");
                    MessageBox.Show("Устройство успешно обновлено в текущем проекте!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }
        Приложение.Индекс_обновляемого_устройства = -1;
    }
    #endregion Methods

    private void DeviceFilesSearch()
    {
        // Runs the view model's refresh of available devices over the user's device folder.
        Debug("Поиск файлов устройств");
        (DataContext as NewDeviceViewModel)?.UpdateAvailableDevicesCommand.Execute(ProjectInformationHelper.MyDevicesDirectory);
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Enter creates a device from the currently selected entry, Escape hides the window,
            // Down opens the device drop-down.
            case Key.Enter:
                if(DataContext is NewDeviceViewModel newDeviceViewModel)
                    newDeviceViewModel.CreateDeviceCommand.Execute(newDeviceViewModel.SelectedDevice);
                break;
            case Key.Escape:
                OnClickCancelButton(sender, e);
                break;
            case Key.Down:
                DeviceListComboBox.IsDropDownOpen = true;
                break;
        }
    }

    /// <summary>
    /// While the drop-down is open, Up and Down move focus between its items; while it is closed,
    /// either key opens it.
    /// </summary>
    private void Доступные_устройства_KeyDown(object sender, KeyEventArgs e)
    {
        if (DeviceListComboBox.IsDropDownOpen)
        {
            switch (e.Key)
            {
                case Key.Up:
                    DeviceListComboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    return;
                case Key.Down:
                    DeviceListComboBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    return;
            }
        }
        else if (e.Key == Key.Up || e.Key == Key.Down)
            DeviceListComboBox.IsDropDownOpen = true;
    }

    /// <summary>
    /// Stores the contract in Tag and sets the title from it; unknown contracts get the add title.
    /// The call blocks until the modal window ends.
    /// </summary>
    public bool? ShowDialog(string contract)
    {
        Tag = contract;
        Title = contract switch
        {
            "OnDeviceAdded" => "Добавить устройство",
            "OnDeviceRefreshed" => "Обновить устройство",
            _ => "Добавить устройство"
        };
        return ShowDialog();
    }

    /// <summary>
    /// Hides instead of closing; a closed WPF window cannot be shown again.
    /// </summary>
    private void OnClickCancelButton(object sender, RoutedEventArgs e) => Visibility = Visibility.Hidden;
}
