/*
 * Handles mouse editing of dashboard controls: selecting a control, dragging the selected
 * controls, resizing by edges or corners, and keeping a grouped control tree in step with the
 * control collection. The selection handler fills the side lists, captures the mouse and stores
 * the start cursor position. While the button is held, mouse moves either drag or resize through
 * the services. Mouse up either finishes a selection rectangle or releases capture and finalises
 * the drag. первоначальная_позиция_курсора is shared by dragging and resizing and is rewritten on
 * every step, so each step works with the delta since the previous event. The tree is rebuilt from
 * scratch on relevant changes unless a suspension counter is raised, and is then filtered into the
 * displayed collection.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Классы;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using MViewer.Классы.Пульт.Контролы;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Пульт.xaml
    /// </summary>
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Points the point list at the portrait's parameter list and binds its SelectedItem to the
        /// portrait. It then makes the first point current, so the list opens with a selection.
        /// Nothing changes when the portrait, its list or the list control is null.
        /// </summary>
        private void Обновить_список_точек_фазового_портрета(Класс_фазового_портрета фазовый_портрет)
        {
            var точки = фазовый_портрет?.Лист_параметров;

            if (точки == null || Список_точек == null)
                return;

            Список_точек.ItemsSource = точки;

            BindingOperations.SetBinding(
                Список_точек,
                Selector.SelectedItemProperty,
                Привязка_фазового_портрета(фазовый_портрет));

            // An empty list leaves Текущий_параметр as it was.
            if (точки.Count > 0)
                фазовый_портрет.Текущий_параметр = точки[0];
        }
        /// <summary>
        /// Same pattern as the phase-portrait list, applied to the animation's image bytes and
        /// Текущий_байт.
        /// </summary>
        private void Обновить_текущий_байт_анимированного_изображения(Класс_анимированного_изображения анимация)
        {
            var байты = анимация?.Байты_картинок;

            if (байты == null || Список_изображений == null)
                return;

            Список_изображений.ItemsSource = байты;

            BindingOperations.SetBinding(
                Список_изображений,
                Selector.SelectedItemProperty,
                Простая_привязка_анимации(анимация));

            // An empty byte list leaves Текущий_байт unchanged.
            if (байты.Count > 0)
                анимация.Текущий_байт = байты[0];
        }
        /// <summary>
        /// Remembers the sender as the control being worked on and records where the cursor started
        /// relative to Область_пульта. The cast throws if the sender is not a FrameworkElement.
        /// Capturing the mouse keeps move and up events going to this element even after the cursor
        /// leaves it. With a null e the previous start position is kept.
        /// </summary>
        private void Захват_курсором_текущего_контрола(object sender, MouseButtonEventArgs e)
        {
            Контрол = (FrameworkElement)sender;

            if (e != null)
            {
                первоначальная_позиция_курсора = e.GetPosition(Область_пульта);
            }
            Mouse.Capture(Контрол);
        }
        /// <summary>
        /// A phase portrait has no parameter list or name row, so the list is collapsed and the
        /// name row gets zero pixel height. Any other type gets the list back and an auto-sized
        /// row, since a default GridLength has the Auto unit.
        /// </summary>
        private void Скрыть_показать_название_и_список_параметров()
        {
            if (Данные.Текущий_контрол == null)
                return;

            if (Список_параметров != null)
            {
                Список_параметров.Visibility = Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет
                    ? Visibility.Collapsed
                    : Visibility.Visible;
            }

            if (ParameterName_WidgetContainer != null)
            {
                ParameterName_WidgetContainer.Height =
                    Данные.Текущий_контрол.Тип == Тип_контрола.Фазовый_портрет
                        ? new GridLength(0, GridUnitType.Pixel)
                        : new GridLength();
            }
        }
        /// <summary>
        /// Order matters: the side lists and visibility are set up for the new current control
        /// before the selection service runs. The mouse is captured afterwards, which resets the
        /// start position so the first move is measured from the click point. Returns at once when
        /// no control is current.
        /// </summary>
        private void Операции_с_выделенным_текущим_контролом(object sender, MouseButtonEventArgs e)
        {
            if (Данные.Текущий_контрол == null)
                return;

            Название_текущего_контрола = Данные.Текущий_контрол.Наименование;

            Обновить_список_точек_фазового_портрета(
                Данные.Текущий_контрол.Данные_фазового_портрета);

            Обновить_текущий_байт_анимированного_изображения(
                Данные.Текущий_контрол.Данные_анимированного_изображения);

            Скрыть_показать_название_и_список_параметров();

            _dashboardSelectionService.SelectCurrentControl();

            if (Поле_свойств_пульта != null)
            {
                Поле_свойств_пульта.IsEnabled = true;
            }
            Захват_курсором_текущего_контрола(sender, e);
            Задать_свойства_текущего_контрола();
        }
        /// <summary>
        /// Sets Работа_с_текущим_контролом on the selection area so that Обновить_позицию and
        /// resizing are not blocked. Returns before doing anything, including setting that flag,
        /// when the properties tab is missing.
        /// </summary>
        private void Обновить_поле_перед_выделением_контрола()
        {
            if (Свойства_контрола == null)
            {
                return;
            }

            Свойства_контрола.IsSelected = true;

            if (Данные.Выделенная_область_пульта != null)
            {
                Данные.Выделенная_область_пульта.Работа_с_текущим_контролом = true;
            }

            Отвязать_настройки_контролов(true);
        }
        /// <summary>
        /// Snaps a coordinate to the nearest multiple of size, rounding an exact half down, and
        /// clamps the result at zero. Example with size 10: 37 has remainder 7, and 7 &gt; 5, so 30
        /// + 10 = 40. For 35 the remainder of 5 is not &gt; 5, so the result is 30. Negative input
        /// such as -17 gives remainder -7 and -10, which is clamped to 0.
        /// </summary>
        public double Привязка_координаты_к_сетке(double текущее_положение, double size)
        {
            double оставшиеся_пиксели = текущее_положение % size;
            double результирующие_пиксели = текущее_положение - оставшиеся_пиксели;

            if (оставшиеся_пиксели > size / 2)
            {
                результирующие_пиксели += size;
            }

            return Math.Max(результирующие_пиксели, 0);
        }
        /// <summary>
        /// Moves the selected controls by the cursor's travel since the last event. It does nothing
        /// when a selection area exists but is not in current-control work mode.
        /// </summary>
        private void Обновить_позицию(MouseEventArgs e)
        {
            if (e == null ||
                Данные.Текущий_контрол == null ||
                Область_пульта == null ||
                (Данные.Выделенная_область_пульта != null &&
                 !Данные.Выделенная_область_пульта.Работа_с_текущим_контролом))
            {
                return;
            }

            Point текущая_позиция =
                e.GetPosition(Область_пульта);

            // With no movement the service is not called, so repeated events at the same point
            // cause no update.
            if ((текущая_позиция - первоначальная_позиция_курсора).X != 0 ||
                (текущая_позиция - первоначальная_позиция_курсора).Y != 0)
            {
                // Grid and field sizes come from the numeric inputs' nullable Value, and the
                // snapping method is passed in so the service can round positions.
                _dashboardSelectionService.UpdateSelectedControlsPosition(
                    текущая_позиция,
                    _selectTab?.Guid,
                    Convert.ToDouble(Ширина_сетки.Value.Value),
                    Convert.ToDouble(Высота_сетки.Value.Value),
                    Convert.ToDouble(Ширина_поля.Value.Value),
                    Convert.ToDouble(Высота_поля.Value.Value),
                    Привязка_координаты_к_сетке);
            }

            // Updated whether or not the service ran, so the next delta is measured from this
            // event.
            первоначальная_позиция_курсора =
                e.GetPosition(Область_пульта);
        }
        /// <summary>
        /// Returns previous position minus new position, so a drag to the right gives a negative X.
        /// Example: previous (100,50) and a snapped cursor at (110,50) return (-10,0). Coordinates
        /// are rounded to integers first; Convert.ToInt32 rounds halves to even, so 112.5 becomes
        /// 112. A null e or no captured control returns a zero vector, which callers treat as no
        /// movement.
        /// </summary>
        private Vector Новая_позиция_курсора(MouseEventArgs e)
        {
            if (e == null || Контрол == null)
            {
                return new Vector(0, 0);
            }

            var текущая_позиция = e.GetPosition(Область_пульта);

            // Grid sizes are parsed from the inputs' Text here, while Обновить_позицию reads the
            // numeric Value.
            double новый_x = _dashboardEditInteractionService.SnapSizeToGrid(
                Convert.ToInt32(текущая_позиция.X),
                Convert.ToInt32(Ширина_сетки.Text),
                Чек_привязка_к_сетке?.IsChecked ?? false);

            double новый_y = _dashboardEditInteractionService.SnapSizeToGrid(
                Convert.ToInt32(текущая_позиция.Y),
                Convert.ToInt32(Высота_сетки.Text),
                Чек_привязка_к_сетке?.IsChecked ?? false);

            текущая_позиция = new Point(новый_x, новый_y);

            // Расчет смещения без зависимостей от источника
            Vector смещение = первоначальная_позиция_курсора - текущая_позиция;

            // Обновляем позицию для последующих проверок
            первоначальная_позиция_курсора = текущая_позиция;

            // Возвращаем полное смещение. Проверку на смещение = 0
            // теперь оставляем на уровень выше, если это необходимо
            return смещение;
        }
        /// <summary>
        /// Applies the cursor offset to the edge or edges under the cursor. Corner zones call the
        /// edge resize twice with the same offset, once per axis. The offset is taken before the
        /// null check, so the start position advances even when nothing is resized. It returns when
        /// there is no current control or when both offset components are zero.
        /// </summary>
        private void Изменить_размер(MouseEventArgs e)
        {
            Vector смещение = Новая_позиция_курсора(e);

            if (Данные.Текущий_контрол == null || (смещение.X == 0) && (смещение.Y == 0))
            {
                return;
            }

            switch (Данные.Текущий_курсор)
            {
                case Позиция_курсора.Не_определён:

                    if (Контрол != null)
                        Контрол.Cursor = Cursors.Hand;

                    break;

                case Позиция_курсора.Лево:

                    // The dashboard area's width and height go along with each call so the service
                    // knows the bounds the control lives in.
                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Лево,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Верх:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Верх,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Право:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Право,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Низ:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Низ,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                // Corner resizes are two edge resizes in a row. For Право_Верх the vertical edge
                // is applied first, and in the other corners the horizontal edge comes first.
                case Позиция_курсора.Лево_Верх:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Лево,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Верх,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Право_Низ:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Право,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Низ,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Лево_Низ:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Лево,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Низ,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;

                case Позиция_курсора.Право_Верх:

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Верх,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    _dashboardResizeService.ApplyResize(
                        смещение,
                        Позиция_курсора.Право,
                        Область_пульта.Width,
                        Область_пульта.Height);

                    break;
            }
        }

        /// <summary>
        /// Holding left Ctrl skips all handling and leaves the event unhandled. A visible selection
        /// rectangle means a rubber-band selection is ending, so the controls inside it are
        /// selected and the rectangle is hidden. Otherwise a drag or resize is being finished.
        /// </summary>
        private void Контрол_пульта_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl)) return;

            if (Данные.Выделенная_область_пульта?.Отображение_области_выделения == Visibility.Visible)
            {
                Выделить_контролы();
                Данные.Выделенная_область_пульта.Отображение_области_выделения = Visibility.Collapsed;
            }
            else
            {
                _dashboardEditInteractionService.HideSelectionArea(
                    Данные.Состояние_приложения?.Редактирование_пульта ?? false);

                // The final position update runs through Обновить_позицию before the work flag is
                // cleared on the next step. Обновить_позицию returns early when the selection area
                // exists without Работа_с_текущим_контролом.
                _dashboardEditInteractionService.ReleaseCursorAndUpdatePosition(
                    sender as FrameworkElement,
                    e,
                    Данные.Состояние_приложения?.Редактирование_пульта ?? false,
                    Обновить_позицию);

                _dashboardEditInteractionService.ClearCurrentControlWorkFlag();

                // After the mouse is released, the size is corrected to the grid only when grid
                // snapping is checked. A null checkbox counts as unchecked.
                _dashboardEditInteractionService.CorrectControlSizeByGrid(
                    Данные.Текущий_контрол,
                    Convert.ToInt32(Ширина_сетки.Text),
                    Convert.ToInt32(Высота_сетки.Text),
                    Чек_привязка_к_сетке?.IsChecked ?? false);

                // Moved controls are registered first, and only afterwards are the stored deltas
                // reset.
                _dashboardEditInteractionService.RegisterMovedControls();

                _dashboardSelectionService.ResetControlDeltas();
            }

            // In edit mode the event is marked handled so it does not bubble on to parent
            // elements.
            if (Данные.Состояние_приложения?.Редактирование_пульта ?? false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Decides between hover feedback, dragging and resizing. With the button released only the
        /// cursor shape is updated. With the button held and no edge zone under the cursor, the
        /// selection is moved. With an edge zone under the cursor, the current control is resized.
        /// </summary>
        private void Обновить_курсор_размер_позицию_контрола(object sender, MouseEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl))
                return;

            if (e == null)
                return;

            // Если кнопка мыши НЕ зажата
            if (e.LeftButton == MouseButtonState.Released)
            {
                _dashboardCursorService.UpdateCursor(sender as FrameworkElement, e);
                return;
            }

            // Если дошли сюда, кнопка мыши ЗАЖАТА
            if (Данные.Текущий_курсор == Позиция_курсора.Не_определён)
            {
                // OldX or OldY equal to -1 marks that start positions are not yet recorded. On the
                // first drag step every selected control copies its current position into OldX and
                // OldY. With no current control the comparison is false and nothing is copied.
                if (Данные.Текущий_контрол?.OldX == -1 || Данные.Текущий_контрол?.OldY == -1)
                {
                    // Сбрасываем старую позицию выделенных контролов
                    var выделенные = Данные.Контролы_пульта.Where(c => c.Выделенный).ToList();

                    foreach (var selected_control in выделенные)
                    {
                        selected_control.OldX = selected_control.Позиция_x;
                        selected_control.OldY = selected_control.Позиция_y;
                    }
                }

                Обновить_позицию(e);
            }
            else if (Данные.Текущий_контрол != null)
            {
                // A grid control is resizable only when its Кнопка equals "Кнопка 1". Lamp,
                // caption and text indicator controls are never resized here.
                if (Данные.Текущий_контрол.Тип != Тип_контрола.Сетка ||
                    Данные.Текущий_контрол.Кнопка == "Кнопка 1")
                {
                    if (Данные.Текущий_контрол.Тип != Тип_контрола.Лампочка_1 &&
                        Данные.Текущий_контрол.Тип != Тип_контрола.Подпись &&
                        Данные.Текущий_контрол.Тип != Тип_контрола.Текстовый_индикатор)
                    {
                        // Resizing also needs either no selection area or one in current-control
                        // work mode.
                        if (Данные.Выделенная_область_пульта == null ||
                            Данные.Выделенная_область_пульта.Работа_с_текущим_контролом)
                        {
                            Изменить_размер(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Edit mode sends the event to the drag and resize logic. Outside edit mode the cursor is
        /// reset, so edit cursors do not linger.
        /// </summary>
        private void Контрол_пульта_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (sender == null)
                return;

            if (Данные.Состояние_приложения?.Редактирование_пульта == true && e != null)
            {
                Обновить_курсор_размер_позицию_контрола(sender, e);
                return;
            }

            _dashboardCursorService.ResetCursor(sender as FrameworkElement);
        }

        /// <summary>
        /// For a current slider found by its tag, the Thumb drag start and end get hooked to the
        /// dashboard button drag handlers.
        /// </summary>
        private void Вертикальный_Click(object sender, RoutedEventArgs e)
        {
            string значение_тэга = Данные.Текущий_контрол?.Тэг;
            if (значение_тэга != null && Данные.Текущий_контрол.Тип == Тип_контрола.Слайдер &&
                Найденный_контрол_по_тэгу(значение_тэга) is Slider слайдер)
            {
                // Applying the template builds the slider's visual parts, so GetThumb can find the
                // Thumb even before the slider has been rendered.
                слайдер.ApplyTemplate();
                Thumb ползунок = GetThumb(слайдер);
                if (ползунок == null) return;
                ползунок.DragStarted += new DragStartedEventHandler(Новая_кнопка_пульта_DragStarted);
                ползунок.DragCompleted += new DragCompletedEventHandler(Новая_кнопка_пульта_DragCompleted);
            }
        }

        /// <summary>
        /// Assigning null stores an empty collection instead, so bindings never see a null tree.
        /// Each assignment raises PropertyChanged.
        /// </summary>
        public ObservableCollection<ControlTreeNode> Отображаемое_дерево_контролов
        {
            get { return _отображаемое_дерево_контролов; }
            private set
            {
                _отображаемое_дерево_контролов = value ?? new ObservableCollection<ControlTreeNode>();
                NotifyPropertyChanged(nameof(Отображаемое_дерево_контролов));
            }
        }

        /// <summary>
        /// Subscribes first, so that changes made after the initial build also reach the tree.
        /// </summary>
        private void Инициализация_дерева_контролов()
        {
            Подписаться_на_коллекцию_контролов();
            Обновить_дерево_контролов();
        }

        /// <summary>
        /// While the suspension counter is above zero, only the stale flag is set and the work is
        /// skipped. Otherwise the whole tree is rebuilt and then filtered.
        /// </summary>
        public void Обновить_дерево_контролов()
        {
            if (_приостановка_дерева_контролов > 0)
            {
                _дерево_контролов_устарело = true;
                return;
            }

            _полное_дерево_контролов = Построить_полное_дерево_контролов();
            Применить_фильтр_дерева_контролов();
        }

        /// <summary>
        /// Each call raises the counter, so nested suspensions stack. The returned object is
        /// intended for a using block around bulk changes.
        /// </summary>
        public IDisposable Приостановить_обновление_дерева_контролов()
        {
            _приостановка_дерева_контролов++;
            return new Возобновление_дерева_контролов(this);
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when this runs more
        /// than once; removing a handler that is not attached does nothing. A null collection fails
        /// the type test and also ends the method before the per-control loop.
        /// </summary>
        private void Подписаться_на_коллекцию_контролов()
        {
            if (Данные.Контролы_пульта is INotifyCollectionChanged коллекция)
            {
                коллекция.CollectionChanged -= Контролы_пульта_CollectionChanged;
                коллекция.CollectionChanged += Контролы_пульта_CollectionChanged;
            }

            if (Данные.Контролы_пульта == null)
                return;

            foreach (Класс_контрола контрол in Данные.Контролы_пульта.Where(контрол => контрол != null))
            {
                Подписаться_на_контрол(контрол);
            }
        }

        /// <summary>
        /// Removed controls are unsubscribed and added ones subscribed, then the tree is rebuilt.
        /// The rebuild happens for every kind of collection change, including moves.
        /// </summary>
        private void Контролы_пульта_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e?.OldItems != null)
            {
                foreach (Класс_контрола контрол in e.OldItems.OfType<Класс_контрола>())
                {
                    Отписаться_от_контрола(контрол);
                }
            }

            if (e?.NewItems != null)
            {
                foreach (Класс_контрола контрол in e.NewItems.OfType<Класс_контрола>())
                {
                    Подписаться_на_контрол(контрол);
                }
            }

            Обновить_дерево_контролов();
        }

        /// <summary>
        /// Remove then add, so a control already subscribed is not subscribed twice.
        /// </summary>
        private void Подписаться_на_контрол(Класс_контрола контрол)
        {
            if (контрол == null)
                return;

            контрол.PropertyChanged -= Контрол_пульта_PropertyChanged;
            контрол.PropertyChanged += Контрол_пульта_PropertyChanged;
        }

        private void Отписаться_от_контрола(Класс_контрола контрол)
        {
            if (контрол == null)
                return;

            контрол.PropertyChanged -= Контрол_пульта_PropertyChanged;
        }

        /// <summary>
        /// Only name and tab-membership properties trigger a rebuild. Other properties, such as
        /// positions changing during a drag, leave the tree alone.
        /// </summary>
        private void Контрол_пульта_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null)
                return;

            switch (e.PropertyName)
            {
                case nameof(Класс_контрола.Наименование):
                case nameof(Класс_контрола.Название):
                case nameof(Класс_контрола.Кнопка):
                case nameof(Класс_контрола.TabGuid):
                case nameof(Класс_контрола.Вкладка):
                    Обновить_дерево_контролов();
                    break;
            }
        }

        /// <summary>
        /// Builds a root node holding controls with no resolvable tab, then one node per non-null
        /// tab in Number order. Controls are sorted once by display name, case-insensitive under
        /// the current culture, so each group's children keep that order. A control whose tab
        /// cannot be resolved lands under the root.
        /// </summary>
        private ObservableCollection<ControlTreeNode> Построить_полное_дерево_контролов()
        {
            ObservableCollection<ControlTreeNode> новые_узлы = new ObservableCollection<ControlTreeNode>();
            List<Класс_контрола> контролы = (Данные.Контролы_пульта ?? new ObservableCollection<Класс_контрола>())
                .Where(контрол => контрол != null)
                .OrderBy(Получить_имя_узла_контрола, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            ControlTreeNode корень = new ControlTreeNode("Корень", ControlTreeNodeKind.Root)
            {
                TabGuid = Guid.Empty,
                LegacyTabIndex = -1,
                IsExpanded = true
            };

            foreach (Класс_контрола контрол in контролы.Where(контрол => Получить_вкладку_контрола_для_дерева(контрол) == null))
            {
                корень.Children.Add(Создать_узел_контрола(контрол));
            }

            новые_узлы.Add(корень);

            if (_tabs != null)
            {
                foreach (TabClass tab in _tabs.Where(tab => tab != null).OrderBy(tab => tab.Number))
                {
                    ControlTreeNode узел_вкладки = new ControlTreeNode(tab.Название_вкладки, ControlTreeNodeKind.Tab)
                    {
                        TabGuid = tab.Guid,
                        LegacyTabIndex = tab.Number,
                        Tab = tab,
                        IsExpanded = true
                    };

                    // Grouping uses the Guid of the resolved tab, so a control found through its
                    // legacy tab number still appears under that tab.
                    foreach (Класс_контрола контрол in контролы.Where(контрол => Получить_вкладку_контрола_для_дерева(контрол)?.Guid == tab.Guid))
                    {
                        узел_вкладки.Children.Add(Создать_узел_контрола(контрол));
                    }

                    новые_узлы.Add(узел_вкладки);
                }
            }

            return новые_узлы;
        }

        /// <summary>
        /// Stores the control, its raw tab identifiers and the resolved tab. LegacyTabIndex is -1
        /// for a null control.
        /// </summary>
        private ControlTreeNode Создать_узел_контрола(Класс_контрола контрол)
        {
            return new ControlTreeNode(Получить_имя_узла_контрола(контрол), ControlTreeNodeKind.Control)
            {
                Control = контрол,
                TabGuid = контрол?.TabGuid ?? Guid.Empty,
                LegacyTabIndex = контрол?.Вкладка ?? -1,
                Tab = Получить_вкладку_контрола_для_дерева(контрол)
            };
        }

        /// <summary>
        /// Resolves the control's tab by TabGuid first and falls back to the legacy Вкладка number.
        /// Example: a TabGuid that matches no tab with Вкладка = 2 returns the tab numbered 2. With
        /// Вкладка = -1 it returns null and the control goes to the root. It also returns null when
        /// there are no tabs.
        /// </summary>
        private TabClass Получить_вкладку_контрола_для_дерева(Класс_контрола контрол)
        {
            if (контрол == null || _tabs == null || _tabs.Count == 0)
                return null;

            if (контрол.TabGuid != Guid.Empty)
            {
                TabClass вкладка_по_guid = _tabs.FirstOrDefault(tab => tab != null && tab.Guid == контрол.TabGuid);
                if (вкладка_по_guid != null)
                    return вкладка_по_guid;
            }

            if (контрол.Вкладка < 0)
                return null;

            return _tabs.FirstOrDefault(tab => tab != null && tab.Number == контрол.Вкладка);
        }

        /// <summary>
        /// Uses the first non-blank value among Наименование, Название and Кнопка; whitespace-only
        /// counts as blank. A null control or all-blank fields give "Контрол".
        /// </summary>
        private static string Получить_имя_узла_контрола(Класс_контрола контрол)
        {
            if (контрол == null)
                return "Контрол";

            if (!string.IsNullOrWhiteSpace(контрол.Наименование))
                return контрол.Наименование;

            if (!string.IsNullOrWhiteSpace(контрол.Название))
                return контрол.Название;

            if (!string.IsNullOrWhiteSpace(контрол.Кнопка))
                return контрол.Кнопка;

            return "Контрол";
        }

        /// <summary>
        /// Rebuilds the visible tree from the full tree: each top-level node that passes the filter
        /// is replaced by its filtered copy. The new collection is swapped in as a whole.
        /// </summary>
        private void Применить_фильтр_дерева_контролов()
        {
            string строка_поиска = Нормализовать_текст_поиска_дерева_контролов();
            ObservableCollection<ControlTreeNode> отфильтрованные_узлы = new ObservableCollection<ControlTreeNode>();

            foreach (ControlTreeNode узел in _полное_дерево_контролов)
            {
                if (узел != null && Попробовать_отфильтровать_узел_дерева(узел, строка_поиска, out ControlTreeNode отфильтрованный_узел))
                {
                    отфильтрованные_узлы.Add(отфильтрованный_узел);
                }
            }

            // The suppression flag is raised around the swap so tree handlers can tell a
            // programmatic replacement from a user action.
            _подавить_обработку_дерева_контролов = true;
            Отображаемое_дерево_контролов = отфильтрованные_узлы;
            _подавить_обработку_дерева_контролов = false;
        }
    }
}
