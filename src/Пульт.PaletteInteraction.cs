/*
 * Handles two mouse interactions on the dashboard canvas Область_пульта: the selection frame with
 * eight resize thumbs drawn over each control, and dragging a new control out of the palette. Each
 * frame is a separate Canvas child whose position, size, rotation and visibility come from
 * bindings to the control's model and rendered view, so it follows the control without code; thumb
 * drags go to _dashboardResizeService and the finished drag goes to _undoRedoService. A palette
 * drag keeps its state in the _paletteDrag* fields across press, move and release: press records
 * the button, move past the system drag distance creates a translucent preview, and release inside
 * the canvas commits it or removes it. Every path out of a drag ends in
 * Сбросить_перетаскивание_контрола_из_палитры. The rest adds controls to a canvas through
 * _dashboardControlFactory, with an optional undo entry.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MViewer.Классы.Пульт;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;

namespace MViewer
{
    public partial class Пульт
    {
        /// <summary>
        /// Runs on a thumb's DragCompleted. The Old* fields use -1 to mean "not recorded", so a
        /// change is registered only when both old values of a pair are set and at least one
        /// differs from the current value. Example: OldX=10, OldY=20, Позиция_x=25, Позиция_y=20
        /// gives one position entry, while OldWidth=-1 gives no size entry. Position and size go to
        /// separate undo entries.
        /// </summary>
        private void Завершить_изменение_размера(Класс_контрола control)
        {
            if (control == null)
            {
                return;
            }

            // The undo service takes a list, but at most this one control is ever added to it.
            var positionChanges = new System.Collections.Generic.List<Класс_контрола>();
            if (control.OldX != -1 && control.OldY != -1)
            {
                if (control.OldX != control.Позиция_x || control.OldY != control.Позиция_y)
                {
                    positionChanges.Add(control);
                }
            }

            if (positionChanges.Count > 0)
            {
                _undoRedoService.RegisterChangedPosition(positionChanges);
            }

            var sizeChanges = new System.Collections.Generic.List<Класс_контрола>();
            if (control.OldWidth != -1 && control.OldHeigth != -1)
            {
                if (control.OldWidth != control.Ширина || control.OldHeigth != control.Высота)
                {
                    sizeChanges.Add(control);
                }
            }

            if (sizeChanges.Count > 0)
            {
                _undoRedoService.RegisterChangedSize(sizeChanges);
            }

            // Resetting to the sentinel stops a later completion that had no recorded start from
            // registering a stale change.
            control.OldX = -1;
            control.OldY = -1;
            control.OldWidth = -1;
            control.OldHeigth = -1;
        }

        /// <summary>
        /// ApplyResize is not given the control, so the control is made the current control before
        /// the raw drag delta, the thumb direction and the canvas's rendered size are passed on.
        /// </summary>
        private void Обработать_изменение_размера(Класс_контрола control, Позиция_курсора direction, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (control == null || e == null || Область_пульта == null)
            {
                return;
            }

            MViewer.Классы.Приложение.Данные.Текущий_контрол = control;
            _dashboardResizeService.ApplyResize(
                new Vector(e.HorizontalChange, e.VerticalChange),
                direction,
                Область_пульта.ActualWidth,
                Область_пульта.ActualHeight);
        }

        /// <summary>
        /// Left and Top come from the model's position through converters that also receive the
        /// control as parameter. Width and Height come from the component's
        /// ActualWidth/ActualHeight, which is its rendered size rather than the model's
        /// Ширина/Высота. RenderTransform follows Угол_поворота so the frame turns with the
        /// control.
        /// </summary>
        private void Привязать_рамку_позицию(FrameworkElement element, FrameworkElement component, Класс_контрола control)
        {
            if (element == null || component == null || control == null)
            {
                return;
            }

            element.SetBinding(Canvas.LeftProperty, Привязка_свойства_контрола_с_параметром(control, nameof(Класс_контрола.Позиция_x), new Выделение_Рамка_Позиция_X_Converter(), control));
            element.SetBinding(Canvas.TopProperty, Привязка_свойства_контрола_с_параметром(control, nameof(Класс_контрола.Позиция_y), new Выделение_Рамка_Позиция_Y_Converter(), control));
            element.SetBinding(WidthProperty, new Binding
            {
                Source = component,
                Path = new PropertyPath(ActualWidthProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new Выделение_Рамка_Размер_Converter()
            });
            element.SetBinding(HeightProperty, new Binding
            {
                Source = component,
                Path = new PropertyPath(ActualHeightProperty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new Выделение_Рамка_Размер_Converter()
            });
            element.SetBinding(RenderTransformProperty, ControlPropertiesBinding(control, nameof(Класс_контрола.Угол_поворота), BindingMode.OneWay, new Угол_поворота_Converter()));
        }

        /// <summary>
        /// The frame's visibility is worked out by the converter from three sources together: the
        /// control's Выделенный flag, the application's Редактирование_пульта state and the
        /// component's own Visibility. A change in any one of them re-evaluates it.
        /// </summary>
        private static void Привязать_видимость_рамки(FrameworkElement element, FrameworkElement component, Класс_контрола control)
        {
            if (element == null || component == null || control == null)
            {
                return;
            }

            element.SetBinding(VisibilityProperty, new MultiBinding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new Выделение_Рамка_Visibility_Converter(),
                Bindings =
                {
                    new Binding
                    {
                        Source = control,
                        Path = new PropertyPath(nameof(Класс_контрола.Выделенный)),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    new Binding
                    {
                        Source = MViewer.Классы.Приложение.Данные.Состояние_приложения,
                        Path = new PropertyPath("Редактирование_пульта"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    },
                    new Binding
                    {
                        Source = component,
                        Path = new PropertyPath("Visibility"),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    }
                }
            });
        }

        /// <summary>
        /// A thumb is placed by the overlay's rendered width and height plus a position code such
        /// as "LT" or "R", so thumbs move when the frame is resized. Each thumb needs two calls,
        /// one with leftBinding true for Canvas.Left and one with false for Canvas.Top.
        /// </summary>
        private void Привязать_положение_ручки(Thumb thumb, Canvas overlay, string position, bool leftBinding)
        {
            if (thumb == null || overlay == null)
            {
                return;
            }

            var multiBinding = new MultiBinding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = leftBinding ? (IMultiValueConverter)new Выделение_Ручка_Left_Converter() : new Выделение_Ручка_Top_Converter(),
                ConverterParameter = position
            };
            multiBinding.Bindings.Add(new Binding
            {
                Source = overlay,
                Path = new PropertyPath(nameof(ActualWidth)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            multiBinding.Bindings.Add(new Binding
            {
                Source = overlay,
                Path = new PropertyPath(nameof(ActualHeight)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            if (leftBinding)
            {
                BindingOperations.SetBinding(thumb, Canvas.LeftProperty, multiBinding);
            }
            else
            {
                BindingOperations.SetBinding(thumb, Canvas.TopProperty, multiBinding);
            }
        }

        /// <summary>
        /// Returns null only when an argument is null. The thumb is square, gets the cursor for its
        /// direction, and is not focusable, so clicking it does not move keyboard focus. A drag
        /// calls Начать_изменение_размера when it starts, forwards each delta to the action, and
        /// calls Завершить_изменение_размера when it completes.
        /// </summary>
        private Thumb Создать_ручку_выделения(Класс_контрола control, Canvas overlay, Позиция_курсора direction, string position, Action<System.Windows.Controls.Primitives.DragDeltaEventArgs> action)
        {
            if (control == null || overlay == null || action == null)
            {
                return null;
            }

            var thumb = new Thumb
            {
                Width = Размер_ручки_выделения,
                Height = Размер_ручки_выделения,
                Background = Brushes.White,
                BorderBrush = Brushes.DeepSkyBlue,
                BorderThickness = new Thickness(1),
                Cursor = Курсор_для_ручки(direction),
                Focusable = false
            };
            thumb.DragStarted += (_, __) => Начать_изменение_размера(control);
            thumb.DragDelta += (_, e) => action(e);
            thumb.DragCompleted += (_, __) => Завершить_изменение_размера(control);
            Привязать_положение_ручки(thumb, overlay, position, true);
            Привязать_положение_ручки(thumb, overlay, position, false);
            return thumb;
        }

        /// <summary>
        /// The overlay's Tag is built from the control's Тэг by Тэг_рамки_выделения, and
        /// Удалить_рамку_выделения rebuilds the same tag to find this overlay again.
        /// RenderTransformOrigin (.5, .5) makes the bound rotation turn about the centre.
        /// </summary>
        private Canvas Создать_рамку_выделения(FrameworkElement component, Класс_контрола control)
        {
            if (component == null || control == null)
            {
                return null;
            }

            var overlay = new Canvas
            {
                Tag = Тэг_рамки_выделения(control.Тэг),
                ClipToBounds = false,
                Focusable = false,
                SnapsToDevicePixels = true,
                RenderTransformOrigin = new Point(.5, .5)
            };
            Привязать_видимость_рамки(overlay, component, control);
            Привязать_рамку_позицию(overlay, component, control);
            // Int32.MaxValue - 1 puts the frame above canvas children with a lower z-index.
            Canvas.SetZIndex(overlay, Int32.MaxValue - 1);

            // IsHitTestVisible is false so clicks on the outline pass through to what lies
            // beneath, and only the thumbs take drags.
            var border = new Border
            {
                BorderBrush = Brushes.DeepSkyBlue,
                BorderThickness = new Thickness(2),
                Background = Brushes.Transparent,
                IsHitTestVisible = false,
                CornerRadius = new CornerRadius(1),
                SnapsToDevicePixels = true
            };
            // The border is sized to the overlay, which is itself bound to the component's
            // rendered size.
            border.SetBinding(WidthProperty, new Binding
            {
                Source = overlay,
                Path = new PropertyPath(nameof(ActualWidth)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            border.SetBinding(HeightProperty, new Binding
            {
                Source = overlay,
                Path = new PropertyPath(nameof(ActualHeight)),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            overlay.Children.Add(border);

            // The eight thumbs go clockwise from top-left. Each one's direction, position code and
            // the direction in its resize lambda must name the same corner or edge; otherwise the
            // thumb is drawn in one place and resizes another.
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Лево_Верх, "LT", e => Обработать_изменение_размера(control, Позиция_курсора.Лево_Верх, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Верх, "T", e => Обработать_изменение_размера(control, Позиция_курсора.Верх, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Право_Верх, "RT", e => Обработать_изменение_размера(control, Позиция_курсора.Право_Верх, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Право, "R", e => Обработать_изменение_размера(control, Позиция_курсора.Право, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Право_Низ, "RB", e => Обработать_изменение_размера(control, Позиция_курсора.Право_Низ, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Низ, "B", e => Обработать_изменение_размера(control, Позиция_курсора.Низ, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Лево_Низ, "LB", e => Обработать_изменение_размера(control, Позиция_курсора.Лево_Низ, e)));
            overlay.Children.Add(Создать_ручку_выделения(control, overlay, Позиция_курсора.Лево, "L", e => Обработать_изменение_размера(control, Позиция_курсора.Лево, e)));

            return overlay;
        }

        /// <summary>
        /// A frame is added only when the canvas is the same object as Область_пульта. Any other
        /// canvas, including a different sender in a drop, gets no frame.
        /// </summary>
        private void Добавить_рамку_выделения(FrameworkElement component, Класс_контрола control, Canvas canvas)
        {
            if (canvas == null || !ReferenceEquals(canvas, Область_пульта))
            {
                return;
            }

            var frame = Создать_рамку_выделения(component, control);
            if (frame == null)
            {
                return;
            }

            canvas.Children.Add(frame);
        }

        /// <summary>
        /// Blank tags are ignored. Only the first child whose string Tag equals the derived overlay
        /// tag is removed, after its own bindings are cleared.
        /// </summary>
        private void Удалить_рамку_выделения(string tag)
        {
            if (Область_пульта?.Children == null || string.IsNullOrWhiteSpace(tag))
            {
                return;
            }

            var overlayTag = Тэг_рамки_выделения(tag);
            if (overlayTag == null)
            {
                return;
            }
            var frame = Область_пульта.Children
                .OfType<FrameworkElement>()
                .FirstOrDefault(element => element?.Tag is string elementTag && elementTag == overlayTag);
            if (frame == null)
            {
                return;
            }

            BindingOperations.ClearAllBindings(frame);
            Область_пульта.Children.Remove(frame);
        }

        /// <summary>
        /// Uses the sender as the start of the button search, while the palette preview handler
        /// uses OriginalSource. If both run for one press, the second call returns early because
        /// _paletteDragSourceButton is already set.
        /// </summary>
        private void Control_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DependencyObject source) || e == null)
            {
                return;
            }

            Начать_перетаскивание_контрола_из_палитры(source, e);
        }

        private void Панель_контролов_палитры_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            Начать_перетаскивание_контрола_из_палитры(e.OriginalSource as DependencyObject, e);
        }

        /// <summary>
        /// Moves are ignored unless the left button is held.
        /// </summary>
        private void Панель_контролов_палитры_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Обновить_перетаскивание_контрола_из_палитры(e);
        }

        private void Панель_контролов_палитры_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            Завершить_перетаскивание_контрола_из_палитры(e);
        }

        /// <summary>
        /// Capture can be lost without a button release, for example when another element takes it.
        /// If a drag is still pending, the preview is removed and the state reset. After a normal
        /// release the state is reset before capture is released, so this handler then does
        /// nothing.
        /// </summary>
        private void Панель_контролов_палитры_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (!_paletteDragPending)
            {
                return;
            }

            Удалить_предпросмотр_контрола_из_палитры();
            Сбросить_перетаскивание_контрола_из_палитры();
        }

        /// <summary>
        /// Walks up the visual tree from the source, checking the source itself first, and returns
        /// the nearest Button or null.
        /// </summary>
        private static Button Найти_кнопку_палитры(DependencyObject source)
        {
            while (source != null)
            {
                if (source is Button button)
                {
                    return button;
                }

                source = VisualTreeHelper.GetParent(source);
            }

            return null;
        }

        /// <summary>
        /// The palette name is the text of the first TextBlock found inside the button, or null if
        /// there is none.
        /// </summary>
        private static string Получить_название_контрола_палитры(Button button)
        {
            if (button == null)
            {
                return null;
            }

            var textBlock = Найти_дочерний_элемент<TextBlock>(button);
            return textBlock?.Text;
        }

        /// <summary>
        /// Depth-first search in which each child is tested before its own subtree. Example: for
        /// Button → Border → ContentPresenter → TextBlock, the TextBlock is returned after three
        /// levels of descent.
        /// </summary>
        private static T Найти_дочерний_элемент<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T result)
                {
                    return result;
                }

                var nested = Найти_дочерний_элемент<T>(child);
                if (nested != null)
                {
                    return nested;
                }
            }

            return null;
        }

        /// <summary>
        /// Only one palette drag can exist at a time: a press while _paletteDragSourceButton is set
        /// is ignored.
        /// </summary>
        private void Начать_перетаскивание_контрола_из_палитры(DependencyObject source, MouseButtonEventArgs e)
        {
            if (source == null || e == null || Область_пульта == null)
            {
                return;
            }

            var button = Найти_кнопку_палитры(source);
            if (button == null)
            {
                return;
            }

            if (_paletteDragSourceButton != null)
            {
                return;
            }

            _paletteDragSourceButton = button;
            // Uses the button's TextBlock text, or failing that its Name with "Кнопка_" removed,
            // so "Кнопка_X" gives "X".
            _paletteDragControlName = Получить_название_контрола_палитры(button) ?? button.Name?.Replace("Кнопка_", string.Empty);
            // The start point is taken relative to Область_пульта, not the palette, so it compares
            // directly with the positions read during moves.
            _paletteDragStartPoint = e.GetPosition(Область_пульта);
            _paletteDragPending = true;
            _paletteDragActive = false;
            _paletteDragCreatedControl = null;
            // Capturing on the palette panel keeps move and release events coming to it after the
            // pointer leaves the palette. Marking the press handled stops it from going further
            // along its route.
            Mouse.Capture(Панель_контролов_палитры);
            e.Handled = true;
        }

        /// <summary>
        /// Nothing is created until the pointer has moved at least the system drag distance on one
        /// axis. With a minimum of 4, a move of (2, 3) returns, while (5, 1) creates the preview.
        /// </summary>
        private void Обновить_перетаскивание_контрола_из_палитры(MouseEventArgs e)
        {
            if (!_paletteDragPending || string.IsNullOrWhiteSpace(_paletteDragControlName) || Область_пульта == null)
            {
                return;
            }

            var point = e.GetPosition(Область_пульта);
            var deltaX = Math.Abs(point.X - _paletteDragStartPoint.X);
            var deltaY = Math.Abs(point.Y - _paletteDragStartPoint.Y);

            if (!_paletteDragActive)
            {
                if (deltaX < SystemParameters.MinimumHorizontalDragDistance &&
                    deltaY < SystemParameters.MinimumVerticalDragDistance)
                {
                    return;
                }

                Создать_предпросмотр_контрола_из_палитры(point);
                // The drag becomes active only if the preview was really created. If it failed,
                // the next move tries again.
                _paletteDragActive = _paletteDragCreatedControl != null;
            }

            if (_paletteDragActive)
            {
                Обновить_позицию_предпросмотра_контрола_из_палитры(point);
            }
        }

        /// <summary>
        /// The inside test includes the edges: with a canvas of 500×300, (500, 300) counts as
        /// inside. Without a canvas the point is (-1, -1), which always counts as outside. A press
        /// that never became active creates nothing and only resets.
        /// </summary>
        private void Завершить_перетаскивание_контрола_из_палитры(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            var point = (Область_пульта != null) ? e.GetPosition(Область_пульта) : new Point(-1, -1);
            var isInsideCanvas = Область_пульта != null &&
                                 point.X >= 0 &&
                                 point.Y >= 0 &&
                                 point.X <= Область_пульта.ActualWidth &&
                                 point.Y <= Область_пульта.ActualHeight;

            if (_paletteDragActive)
            {
                if (_paletteDragCreatedControl?.Model != null && _paletteDragCreatedControl.View != null)
                {
                    if (isInsideCanvas)
                    {
                        // Committing restores hit testing and full opacity, which the preview had
                        // turned off, before the control is selected on the current tab, given a
                        // frame and shown in the property panel.
                        _paletteDragCreatedControl.View.IsHitTestVisible = true;
                        _paletteDragCreatedControl.View.Opacity = 1;
                        MViewer.Классы.Приложение.Данные.Текущий_контрол = _paletteDragCreatedControl.Model;
                        _dashboardSelectionService?.SelectSingleControl(_paletteDragCreatedControl.Model, _selectTab?.Guid);
                        Добавить_рамку_выделения(_paletteDragCreatedControl.View, _paletteDragCreatedControl.Model, Область_пульта);
                        Название_текущего_контрола = _paletteDragCreatedControl.Model.Наименование;
                        Задать_свойства_текущего_контрола();
                        if (Поле_свойств_пульта != null)
                        {
                            Поле_свойств_пульта.IsEnabled = true;
                        }

                        // The undo entry is recorded only for a committed control, so a cancelled
                        // drag leaves nothing to undo.
                        _undoRedoService?.RegisterNewControl(_paletteDragCreatedControl.Model);
                    }
                    else
                    {
                        // Released outside the canvas, the preview is taken off the canvas and out
                        // of Контролы_пульта.
                        Удалить_предпросмотр_контрола_из_палитры();
                    }
                }
            }

            // State is reset before capture is released. The release fires LostMouseCapture, which
            // then sees no pending drag and leaves the committed control alone.
            Сбросить_перетаскивание_контрола_из_палитры();
            Mouse.Capture(null);
            e.Handled = true;
        }

        private void Создать_предпросмотр_контрола_из_палитры(Point point)
        {
            if (Область_пульта == null || string.IsNullOrWhiteSpace(_paletteDragControlName))
            {
                return;
            }

            // The factory gets the pointer position and no existing model. A failed creation
            // leaves _paletteDragCreatedControl null, and the caller then keeps the drag inactive.
            var createdControl = _dashboardControlFactory?.Create(_paletteDragControlName, point.X, point.Y, null);
            if (createdControl?.Model == null || createdControl.View == null)
            {
                return;
            }

            _paletteDragCreatedControl = createdControl;
            // Without hit testing the preview does not catch mouse input while it follows the
            // pointer. An opacity of 0.85 marks it as not yet placed.
            _paletteDragCreatedControl.View.IsHitTestVisible = false;
            _paletteDragCreatedControl.View.Opacity = 0.85;
            Область_пульта.Children.Add(_paletteDragCreatedControl.View);

            Обновить_позицию_предпросмотра_контрола_из_палитры(point);
        }

        /// <summary>
        /// Centres the model on the pointer, snaps it to the grid if that option is checked, then
        /// clamps it inside the canvas. Example: pointer (100, 80) and a 40×20 control give (80,
        /// 70). On a 500-wide canvas maxX is 460, so x=480 becomes 460. A control wider than the
        /// canvas gets maxX 0 and is pinned at the left edge.
        /// </summary>
        private void Обновить_позицию_предпросмотра_контрола_из_палитры(Point point)
        {
            if (_paletteDragCreatedControl?.Model == null)
            {
                return;
            }

            var control = _paletteDragCreatedControl.Model;
            var x = point.X - control.Ширина / 2;
            var y = point.Y - control.Высота / 2;

            if (Чек_привязка_к_сетке?.IsChecked == true)
            {
                // A missing grid size field falls back to a step of 1.
                x = Привязка_координаты_к_сетке(x, Convert.ToDouble(Ширина_сетки?.Value ?? 1));
                y = Привязка_координаты_к_сетке(y, Convert.ToDouble(Высота_сетки?.Value ?? 1));
            }

            var maxX = Math.Max(0, (Область_пульта?.ActualWidth ?? 0) - control.Ширина);
            var maxY = Math.Max(0, (Область_пульта?.ActualHeight ?? 0) - control.Высота);

            control.Позиция_x = Math.Max(0, Math.Min(maxX, x));
            control.Позиция_y = Math.Max(0, Math.Min(maxY, y));
        }

        /// <summary>
        /// Removes the preview view from the canvas and its model from Контролы_пульта, each only
        /// if it is present, so calling it twice causes no problem.
        /// </summary>
        private void Удалить_предпросмотр_контрола_из_палитры()
        {
            if (_paletteDragCreatedControl?.View == null)
            {
                return;
            }

            if (Область_пульта?.Children.Contains(_paletteDragCreatedControl.View) == true)
            {
                Область_пульта.Children.Remove(_paletteDragCreatedControl.View);
            }

            if (_paletteDragCreatedControl.Model != null &&
                MViewer.Классы.Приложение.Данные.Контролы_пульта?.Contains(_paletteDragCreatedControl.Model) == true)
            {
                MViewer.Классы.Приложение.Данные.Контролы_пульта.Remove(_paletteDragCreatedControl.Model);
            }
        }

        /// <summary>
        /// Clears only the fields. Releasing mouse capture is left to the callers.
        /// </summary>
        private void Сбросить_перетаскивание_контрола_из_палитры()
        {
            _paletteDragSourceButton = null;
            _paletteDragControlName = null;
            _paletteDragPending = false;
            _paletteDragActive = false;
            _paletteDragCreatedControl = null;
        }

        //Реакция на перетаскивание контрола на холст пульта с панели контролов
        private void ControlPanelArea_Drop(object sender, DragEventArgs e)
        {
            // The drop point is taken relative to the canvas that raised the event.
            Canvas currentCanvas = (sender as Canvas);
            var point = e.GetPosition(currentCanvas);

            try
            {
                // The drag data under "Control" must be a TextBlock. A missing or different object
                // throws here and ends in the message box below.
                var obj = ((TextBlock)e.Data.GetData("Control")).Text;
                var createdControl = _dashboardControlFactory?.Create(obj.ToString(), point.X, point.Y, null);
                if (createdControl?.View == null || createdControl.Model == null)
                {
                    return;
                }

                currentCanvas.Children.Add(createdControl.View);
                // The frame appears only if this canvas is Область_пульта.
                Добавить_рамку_выделения(createdControl.View, createdControl.Model, currentCanvas);

                _undoRedoService.RegisterNewControl(createdControl.Model);
            }
            catch (Exception) 
            {
                MessageBox.Show("Не удалось распознать контрол", "Пульт");
            }
        }

        /// <summary>
        /// Rebuilds a view for an existing model through the factory, at (0, 0). The model the
        /// factory returns replaces the argument and is used from then on.
        /// </summary>
        private void MoveControlOnForm(string controlType, Класс_контрола control, Canvas canvas, bool registerUndo = true)
        {
            var createdControl = _dashboardControlFactory?.Create(controlType, 0, 0, control);
            if (createdControl == null || canvas == null)
            {
                return;
            }

            control = createdControl.Model;
            var child = createdControl.View;
            canvas.Children.Add(child);
            Добавить_рамку_выделения(child, control, canvas);
            // A "Битовая группа" control shown as a ListBox gets its items directly from the
            // model's Элементы_битовой_группы.
            if (controlType == "Битовая группа" && control?.Элементы_битовой_группы != null)
            {
                if (child is ListBox listBox)
                {
                    listBox.ItemsSource = control.Элементы_битовой_группы;
}
            }
            // Callers pass registerUndo false to add the control without an undo entry.
            if (registerUndo && control != null)
            {
                _undoRedoService.RegisterNewControl(control);
            }

            LogService.Logger.Info($"Добавлен контрол {controlType}");
        }

        /// <summary>
        /// Like MoveControlOnForm, but always targets Область_пульта, times the creation and
        /// placement steps through замер, and reports the total elapsed time under the control
        /// name. Returns false when creation fails or the canvas is missing, and true otherwise.
        /// </summary>
        private bool AddControlOnForm(string name, Класс_контрола control, bool registerUndo = true, DashboardLoadTimings замер = null)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            var createdControl = замер.Замерить("создание", () => _dashboardControlFactory?.Create(name, 0, 0, control));
            if (createdControl == null || Область_пульта == null)
            {
                return false;
            }

            control = createdControl.Model;
            var newControl = createdControl.View;
            замер.Замерить("добавление на форму", () =>
            {
                Область_пульта.Children.Add(newControl);
                Добавить_рамку_выделения(newControl, control, Область_пульта);
            });
            if (name == "Битовая группа" && control?.Элементы_битовой_группы != null)
            {
                if (newControl is ListBox listBox)
                {
                    listBox.ItemsSource = control.Элементы_битовой_группы;
                }
            }
            if (registerUndo && control != null)
            {
                _undoRedoService.RegisterNewControl(control);
            }

            замер?.Тип(name, sw.Elapsed);
            LogService.Logger.Debug($"Добавлен контрол {name}");
            return true;
        }

        //Паттерн формирования кнопок
        private FrameworkElement ReturnButtonPattern(string title, string tag)
        {
            if (string.IsNullOrWhiteSpace(title))
            {
                return null;
            }

            switch (title)
            {
                case "Кнопка 1":
                    return CreateButton_1(tag);

                case "Кнопка 2":
                    return CreateButton_2(tag);
            }

            return null;
        }
    }
}
