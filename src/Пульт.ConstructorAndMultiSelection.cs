/*
 * Builds the dashboard window and keeps its property panel in step with the selection. The
 * constructor hooks mouse handlers onto the palette panel and creates the control registry and one
 * shared DashboardContext. It then builds the factory, cursor, resize, selection, undo/redo and
 * edit services on that context before calling Инициализация. A native window hook applies
 * MinWidth and MinHeight when Windows asks for size limits. Добавить_настройки_параметров picks
 * the single- or multi-selection panel layout and tracks the current control, and changes to that
 * control listed in MultiSelectionMirroredProperties are copied to the other selected controls.
 */
using MViewer.Классы;
using MViewer.Классы.Пульт;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer
{
    public partial class Пульт
    {
        private System.Random рандом = new System.Random();
        private int Индекс_выделенной_точки = -1;

        private ObservableCollection<ControlTreeNode> _полное_дерево_контролов = new();
        private ObservableCollection<ControlTreeNode> _отображаемое_дерево_контролов = new();
        private readonly HashSet<Классы.Пульт.Класс_контрола> _подсвеченные_контролы_дерева = new();

        #region Конструктор пульта и загрузчик окна

        public Пульт()
        {
            // SourceInitialized fires once the native window handle exists, which is the earliest
            // point where WindowProc can be hooked.
            SourceInitialized += Window_SourceInitialized;
            InitializeComponent();
            WindowDragRestoreBehavior.Attach(this, 40);
            // Bindings in the window's XAML resolve against the window itself, which is why
            // Название_текущего_контрола raises NotifyPropertyChanged.
            DataContext = this;

            // All four handlers are registered with handledEventsToo: true, so they still run when
            // an element inside the palette has already marked the mouse event handled.
            if (Панель_контролов_палитры is not null)
            {
                Панель_контролов_палитры.AddHandler(
                    UIElement.PreviewMouseLeftButtonDownEvent,
                    new MouseButtonEventHandler(Панель_контролов_палитры_PreviewMouseLeftButtonDown),
                    handledEventsToo: true);
                Панель_контролов_палитры.AddHandler(
                    UIElement.PreviewMouseMoveEvent,
                    new MouseEventHandler(Панель_контролов_палитры_PreviewMouseMove),
                    handledEventsToo: true);
                Панель_контролов_палитры.AddHandler(
                    UIElement.PreviewMouseLeftButtonUpEvent,
                    new MouseButtonEventHandler(Панель_контролов_палитры_PreviewMouseLeftButtonUp),
                    handledEventsToo: true);
                Панель_контролов_палитры.AddHandler(
                    UIElement.LostMouseCaptureEvent,
                    new MouseEventHandler(Панель_контролов_палитры_LostMouseCapture),
                    handledEventsToo: true);
            }

            // The registry and context are created before the factory because the factory takes
            // both as arguments.
            _controlRegistry = ControlRegistry.CreateDefault();
            _dashboardContext = new DashboardContext();
            // The initialization service is handed the window's own binding, settings, event and
            // tab-binding methods as delegates, and its Initialize method is then passed to the
            // factory.
            _dashboardControlInitializationService = new DashboardControlInitializationService(
                Привязка_свойств_контролов,
                Привязать_настройки_контрола,
                Отвязать_настройки_контролов,
                Добавить_события_контролов,
                Привязка_контрола_ко_вкладке);
            // The factory gets the registry, the shared context, the initializer, and a predicate
            // that is true when no dashboard exe is selected. It also gets one builder delegate
            // per control pattern, positioned to match the factory constructor's parameter order.
            _dashboardControlFactory = new DashboardControlFactory(
                _controlRegistry,
                _dashboardContext,
                _dashboardControlInitializationService.Initialize,
                () => !Приложение.Данные.Выбран_exe_пульта,
                (tag, name, type, width, height, defaultColor, radius, startAngle) =>
                    InitializeControl(tag, name, type, width, height, defaultColor, radius, startAngle),
                (name, tag) => ReturnButtonPattern(name, tag),
                control => ReturnDoubleUoDownPattern(control),
                tag => ReturnTextBlockPattern(tag),
                (name, control) => ReturnIndicatorPattern(name, ref control),
                tag => ReturnToogleButtonPattern(tag),
                tag => ReturnToogleSwitchPattern(tag),
                tag => ReturnButtonRotaryPattern(tag),
                tag => ReturnTooglePowerPattern(tag),
                tag => ReturnFungPattern(tag),
                tag => ReturnBorderPattern(tag),
                tag => ReturnComboBoxPattern(tag),
                tag => ReturnCheckedComboBoxPattern(tag),
                tag => ReturnSignaturePattern(tag),
                control =>
                {
                    // The arrow indicator binding takes the element by ref, so the builder returns
                    // whatever element the binding leaves in the variable.
                    FrameworkElement? circularElement = ReturnCircularGaugePattern(control.Тэг);
                    ArrowIndicatorPropertiesBinding(ref circularElement, control);
                    return circularElement;
                },
                control =>
                {
                    // A control without a tag yields no element, and the factory receives null.
                    if (control?.Тэг is null) return null;
                    FrameworkElement? sliderElement = ReturnSliderPattern(control.Тэг);
                    SliderPropertiesBinding(ref sliderElement, control);
                    return sliderElement;
                },
                control => control is not null && TryFindResource("ProgressBarControl") is not null
                    ? ReturnGridPattern(control)
                    : null,
                control =>
                {
                    if (control?.Тэг is null) return null;
                    var tickBar = ReturnTickBarPattern(control.Тэг);
                    TickBarPropertiesBinding(ref tickBar, control);
                    return tickBar;
                },
                Рамка_группы_контрола,
                control => control?.Тэг is null ? null : ReturnListBoxPattern(control.Тэг),
                control =>
                {
                    // Both the tag and the Шаблон_трекера_графика resource must exist, otherwise
                    // no plot view is built.
                    if (control?.Тэг is null || TryFindResource("Шаблон_трекера_графика") is null) return null;
                    var ctrl = control;
                    var plotViewElement = ReturnPlotViewPattern(ref ctrl);
                    // Phase portrait points are added only after the plot view has been created
                    // from the control.
                    AddPhasePortraitPoints(control.Данные_фазового_портрета);
                    return plotViewElement;
                },
                control => control?.Тэг is not null && TryFindResource("Шаблон_трекера_графика") is not null
                    ? ReturnPlotViewChartPattern(control)
                    : null,
                control =>
                {
                    if (control?.Тэг is null) return null;
                    var ctrlForAnim = control;
                    return ReturnNewAnimationPattern(ref ctrlForAnim);
                },
                control =>
                {
                    // The DataGrid rows come from the control's Параметры_контрола. The row header
                    // style is applied only if TryFindResource finds it, because FindResource
                    // throws when a resource is missing.
                    var dataGridElement = control?.Тэг is null ? null : ReturnTablePattern(control.Тэг);
                    if (dataGridElement is not null)
                    {
                        dataGridElement.ItemsSource = control?.Параметры_контрола;
                        if (TryFindResource("DataGridRowHeader_Пульт") is not null)
                            dataGridElement.RowHeaderStyle = (Style)FindResource("DataGridRowHeader_Пульт");
                    }
                    return dataGridElement;
                },
                tag => ReturnCommandPattern(tag),
                control =>
                {
                    // This uses the same setup as the table builder: rows from Параметры_контрола
                    // and the optional DataGridRowHeader_Пульт style.
                    var dataGridElement = control?.Тэг is null ? null : ReturnExelPattern(control.Тэг);
                    if (dataGridElement is not null)
                    {
                        dataGridElement.ItemsSource = control?.Параметры_контрола;
                        if (TryFindResource("DataGridRowHeader_Пульт") is not null)
                            dataGridElement.RowHeaderStyle = (Style)FindResource("DataGridRowHeader_Пульт");
                    }
                    return dataGridElement;
                },
                tag => ReturnLabelPattern(tag),
                () =>
                {
                    // The system-time timer is started only when it exists and is not already
                    // running, so repeated calls do not restart it.
                    if (Таймер_системного_времени != null && !Таймер_системного_времени.Enabled)
                        Таймер_системного_времени.Start();
                });
            // These four services share _dashboardContext, so selection, resize and cursor state
            // written by one is seen by the others.
            _dashboardCursorService = new DashboardCursorService(_dashboardContext);
            _dashboardResizeService = new DashboardResizeService(_dashboardContext);
            _dashboardSelectionAreaService = new DashboardSelectionAreaService(_dashboardContext);
            _dashboardSelectionService = new DashboardSelectionService(_dashboardContext);
            _commandUndoRedoStack = new CommandUndoRedoStack();
            // Undo and redo restore a control by moving it back through Перенос_контрола_пульта
            // with true, and handle removals through Удаление_контрола_UndoRedo.
            _undoRedoService = new LegacyUndoRedoService(
                _commandUndoRedoStack,
                control => Перенос_контрола_пульта(control, true),
                Удаление_контрола_UndoRedo);
            // This needs both the context and the undo service, so it must be created after them.
            _dashboardEditInteractionService = new DashboardEditInteractionService(_dashboardContext, _undoRedoService);
            // No control is tracked for property mirroring until Добавить_настройки_параметров
            // subscribes one.
            _trackedPropertyControl = null;
            
            // Инициализация runs last, after every service and the factory exist.
            Инициализация();
        }

        private void Window_SourceInitialized(object? sender, EventArgs e)
        {
            HwndSource? hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            hwndSource?.AddHook(WindowProc);
        }

        private nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            const int WM_GETMINMAXINFO = 0x0024;

            // Windows sends WM_GETMINMAXINFO when the window is sized or maximized.
            // Native.WmGetMinMaxInfo writes the limits into the structure at lParam, and handled =
            // true stops further processing of the message.
            if (msg == WM_GETMINMAXINFO)
            {
                Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
                handled = true;
            }

            // Zero is returned as the message result whether or not the message was handled.
            return IntPtr.Zero;
        }

        #endregion

        #region Методы записи действий в историю

        /// <summary>
        /// Only the latest action is shown, because the text box content is replaced, not appended.
        /// </summary>
        public void ActionHistoryTextPush(string action)
        {
            ActionHistoryTextBox.Text = action;
        }

        public void RedoActionHistoryTextPush(string action)
        {
            RedoActionHistoryTextBox.Text = action;
        }

        #endregion

        /// <summary>
        /// The setter always raises the change notification, but copies the name onto the current
        /// control only under the conditions below.
        /// </summary>
        public string? Название_текущего_контрола
        {
            get
            { return _название_текущего_контрола; }

            set
            {
                _название_текущего_контрола = value;

                NotifyPropertyChanged(nameof(Название_текущего_контрола));

                // The rename needs a current control, a non-blank name and at least one dashboard
                // control; otherwise only the notification is raised.
                if (Приложение.Данные.Текущий_контрол is not null
                    && !string.IsNullOrWhiteSpace(_название_текущего_контрола)
                    && Приложение.Данные.Контролы_пульта is not null
                    && Приложение.Данные.Контролы_пульта.Count > 0)
                {
                    var только_один_контрол_на_сцене = Приложение.Данные.Контролы_пульта.Count == 1;
                    // This flag is true when no dashboard control already has the new name. For
                    // example, with controls A and B, setting B is rejected, while setting C is
                    // applied. With a single control, the name is applied regardless.
                    var название_совпадает_с_последним_выделенным_контролом =
                        Приложение.Данные.Контролы_пульта.All(контрол => контрол?.Наименование != _название_текущего_контрола);

                    if (только_один_контрол_на_сцене || название_совпадает_с_последним_выделенным_контролом)
                    {
                        Приложение.Данные.Текущий_контрол.Наименование = _название_текущего_контрола;
                    }
                }
            }
        }

        /// <summary>
        /// This hides every property row so that each refresh starts from an empty panel.
        /// </summary>
        public void Сброс_высоты_строк()
        {
            _propertyPanelService?.HideAll();
        }

        /*
       Метод активации элементов для настройки параметров контрола. Сначала скидывает все параметры в исходное,
       затем выдает привязанному контролу разрешения на вывод параметров. В конце процесса выводит на экран
       информацию о выделенном объекте
       */
        private void Добавить_настройки_параметров()
        {
            Сброс_высоты_строк();

            // Selected controls are taken for the current tab, and an empty list stands in when
            // the selection service is missing.
            var selectedControls = _dashboardSelectionService?.GetSelectedControls(_selectTab?.Guid)
                ?? new List<Классы.Пульт.Класс_контрола>();
            var multiSelection = selectedControls.Count > 1;
            // The layout is switched before the null check, so it changes even when there is no
            // current control.
            Обновить_режим_панели_свойств(multiSelection);

            // With no current control or registry, the previous control is unsubscribed and all
            // rows stay hidden.
            if (Приложение.Данные.Текущий_контрол is null || _controlRegistry is null)
            {
                Подписать_на_изменения_текущего_контрола(null);
                return;
            }

            // Subscribing here lets edits to the current control be mirrored to the rest of the
            // selection.
            Подписать_на_изменения_текущего_контрола(Приложение.Данные.Текущий_контрол);

            if (multiSelection)
            {
                // For multiple selection, only rows shared by every selected control type are
                // shown, and the reset fields are disabled.
                var rows = _controlRegistry.GetCommonVisibleRows(selectedControls.Select(control => control.Тип));
                _propertyPanelService?.ShowRows(rows);
                Настроить_доступность_полей_сброса(Приложение.Данные.Текущий_контрол.Тип, true);
                return;
            }

            // For a single control, rows come from the descriptor found by its Кнопка name. If no
            // descriptor matches, the rows stay hidden.
            if (_controlRegistry.TryGetByName(Приложение.Данные.Текущий_контрол.Кнопка, out var descriptor))
                _propertyPanelService?.ShowRows(descriptor.VisibleRows);

            Настроить_доступность_полей_сброса(Приложение.Данные.Текущий_контрол.Тип);
        }

        /// <summary>
        /// Multiple selection drops the general row's MinHeight from 510 to 0 and shrinks the
        /// separator and lower block to zero height. It also collapses the name, size, position,
        /// rotation, binding and parameter-list panels and shows the alignment panel; single
        /// selection reverses each of these.
        /// </summary>
        private void Обновить_режим_панели_свойств(bool multiSelection)
        {
            if (Строка_общих_свойств is not null)
                Строка_общих_свойств.MinHeight = multiSelection ? 0 : 510;

            if (Строка_разделитель_свойств is not null)
                Строка_разделитель_свойств.Height = multiSelection ? new GridLength(0) : new GridLength(6);

            if (Строка_нижнего_блока_свойств is not null)
                Строка_нижнего_блока_свойств.Height = multiSelection ? new GridLength(0) : GridLength.Auto;

            if (Панель_названия_контрола != null)
                Панель_названия_контрола.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;

            if (Панель_размера_и_позиции != null)
                Панель_размера_и_позиции.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;

            if (Панель_позиции != null)
                Панель_позиции.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;

            if (Панель_выравнивания_выделенных_контролов != null)
                Панель_выравнивания_выделенных_контролов.Visibility = multiSelection ? Visibility.Visible : Visibility.Collapsed;

            if (Панель_поворота_контрола != null)
                Панель_поворота_контрола.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;

            if (Группа_привязка != null)
                Группа_привязка.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;

            if (Панель_списка_параметров != null)
                Панель_списка_параметров.Visibility = multiSelection ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The old control is unsubscribed before the new one is subscribed, so at most one control
        /// is tracked. Passing the same control again leaves it subscribed once.
        /// </summary>
        private void Подписать_на_изменения_текущего_контрола(Классы.Пульт.Класс_контрола? новый_контрол)
        {
            if (_trackedPropertyControl != null)
                _trackedPropertyControl.PropertyChanged -= Текущий_контрол_PropertyChanged;

            _trackedPropertyControl = новый_контрол;

            if (_trackedPropertyControl != null)
                _trackedPropertyControl.PropertyChanged += Текущий_контрол_PropertyChanged;
        }

        private void Текущий_контрол_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Changes raised while a copy is in progress are ignored, so mirrored writes are not
            // propagated a second time.
            if (_suppressMultiSelectionPropagation || sender is not Классы.Пульт.Класс_контрола source)
                return;

            // Only changes coming from the current control are mirrored.
            if (_dashboardSelectionService == null ||
                !ReferenceEquals(source, Приложение.Данные.Текущий_контрол))
            {
                return;
            }

            var selectedControls = _dashboardSelectionService.GetSelectedControls(_selectTab?.Guid);
            // Nothing is mirrored unless at least two controls are selected and the changed
            // property is in MultiSelectionMirroredProperties.
            if (selectedControls.Count <= 1 ||
                string.IsNullOrWhiteSpace(e?.PropertyName) ||
                !MultiSelectionMirroredProperties.Contains(e.PropertyName))
            {
                return;
            }

            // Null entries and the source control itself are excluded from the targets.
            var targets = selectedControls
                .Where(control => control != null && !ReferenceEquals(control, source))
                .ToList();
            if (targets.Count == 0)
                return;

            // The flag is cleared in finally, so an exception from a target setter does not leave
            // mirroring disabled.
            _suppressMultiSelectionPropagation = true;
            try
            {
                foreach (var target in targets)
                    Скопировать_свойство_на_выбранные_контролы(source, target, e.PropertyName);
            }
            finally
            {
                _suppressMultiSelectionPropagation = false;
            }
        }

        private static void Скопировать_свойство_на_выбранные_контролы(
            Классы.Пульт.Класс_контрола source,
            Классы.Пульт.Класс_контрола target,
            string propertyName)
        {
            if (source == null || target == null)
                return;

            // Exactly one property is copied, chosen by name. For example, a change to Ширина sets
            // target.Ширина to source.Ширина, and names without a case are ignored.
            switch (propertyName)
            {
                case nameof(Классы.Пульт.Класс_контрола.Название):
                    target.Название = source.Название;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Подпись):
                    target.Подпись = source.Подпись;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Подпись_2):
                    target.Подпись_2 = source.Подпись_2;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Ширина):
                    target.Ширина = source.Ширина;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Высота):
                    target.Высота = source.Высота;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Позиция_x):
                    target.Позиция_x = source.Позиция_x;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Позиция_y):
                    target.Позиция_y = source.Позиция_y;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Угол_поворота):
                    target.Угол_поворота = source.Угол_поворота;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Тип_шрифта):
                    target.Тип_шрифта = source.Тип_шрифта;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Размер_шрифта):
                    target.Размер_шрифта = source.Размер_шрифта;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.ControlTextAlignment):
                    target.ControlTextAlignment = source.ControlTextAlignment;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Привязка_к_сетке):
                    target.Привязка_к_сетке = source.Привязка_к_сетке;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Цвет):
                    target.Цвет = source.Цвет;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Цвет_2):
                    target.Цвет_2 = source.Цвет_2;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Цвет_сетки):
                    target.Цвет_сетки = source.Цвет_сетки;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Отображать_сетку):
                    target.Отображать_сетку = source.Отображать_сетку;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Ограничение_времени_графика):
                    target.Ограничение_времени_графика = source.Ограничение_времени_графика;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Минимум):
                    target.Минимум = source.Минимум;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Максимум):
                    target.Максимум = source.Максимум;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Вертикальный):
                    target.Вертикальный = source.Вертикальный;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Шаг_кнопок):
                    target.Шаг_кнопок = source.Шаг_кнопок;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Цена_деления):
                    target.Цена_деления = source.Цена_деления;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Количество_знаков_после_запятой):
                    target.Количество_знаков_после_запятой = source.Количество_знаков_после_запятой;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Макс_прямое):
                    target.Макс_прямое = source.Макс_прямое;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Нейтральное):
                    target.Нейтральное = source.Нейтральное;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Макс_обратное):
                    target.Макс_обратное = source.Макс_обратное;
                    break;
                case nameof(Классы.Пульт.Класс_контрола.Формат_изображения):
                    target.Формат_изображения = source.Формат_изображения;
                    break;
            }
        }

        private void Применить_выравнивание_выбранных_контролов(SelectionAlignment alignment)
        {
            if (_dashboardSelectionService == null)
                return;

            // The selection service moves the selected controls on the current tab and returns the
            // ones it aligned.
            var alignedControls = _dashboardSelectionService.AlignSelectedControls(alignment, _selectTab?.Guid);
            if (alignedControls.Count > 1)
            {
                // Positions go into undo history only when more than one control was aligned.
                // After that, each control's OldX and OldY are set to -1.
                _undoRedoService?.RegisterChangedPosition(alignedControls);
                foreach (var control in alignedControls)
                {
                    if (control is null)
                        continue;

                    control.OldX = -1;
                    control.OldY = -1;
                }
            }

            // The property panel is refreshed whenever at least one control was aligned.
            if (alignedControls.Count > 0)
                Добавить_настройки_параметров();
        }

        private void Настроить_доступность_полей_сброса(Тип_контрола тип, bool multiSelection = false)
        {
            // The button reset fields are enabled only for a single selected Кнопка. The toggle
            // reset fields are disabled here in every case.
            var buttonResetEnabled = !multiSelection && тип == Тип_контрола.Кнопка;
            if (Сброс_кнопки is not null)
                Сброс_кнопки.IsEnabled = buttonResetEnabled;
            if (Сбрасываемое_значение_кнопки is not null)
                Сбрасываемое_значение_кнопки.IsEnabled = buttonResetEnabled;
            if (Сброс_тумблера is not null)
                Сброс_тумблера.IsEnabled = false;
            if (Сбрасываемое_значение_тумблера is not null)
                Сбрасываемое_значение_тумблера.IsEnabled = false;
        }
    }
}
