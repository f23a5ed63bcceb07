using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MViewer.MrpJournal.ViewModels;
using MViewer.Themes;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Wpf;
using LineSeries = OxyPlot.Series.LineSeries;
using Xceed.Wpf.Toolkit;

namespace MViewer.MrpJournal.Views;

/// <summary>
/// Логика взаимодействия для MrpJournalWindow.xaml
/// </summary>
public partial class MrpJournalWindow : ViewerWindow
{
    /// <summary>
    /// A press that moves less than this many pixels stays a click. It does not pan, capture the
    /// mouse or hide the tracker.
    /// </summary>
    private const double LineDragStartThreshold = 4;
    /// <summary>
    /// Set on press over a line. _isDraggingLineSeries turns true only once the pointer passes
    /// LineDragStartThreshold.
    /// </summary>
    private LineSeries? _draggedLineSeries;
    private ScreenPoint? _dragStartPosition;
    private ScreenPoint? _previousDragPosition;
    private bool _isDraggingLineSeries;

    /// <summary>
    /// Инициализирует окно просмотра журнала МРП.
    /// </summary>
    public MrpJournalWindow()
    {
        // The hook needs the window handle, which only exists once the source is initialized.
        SourceInitialized += Window_SourceInitialized;
        InitializeComponent();

        // Вставки в текстовые поля внутри элементов с тегом коэффициента проходят числовую нормализацию,
        // остальные вставки обработчик не затрагивает.
        DataObject.AddPastingHandler(
            this,
            CoefficientDoubleUpDown_OnPasting);

        // DataContext must already be an MrpJournalViewModel when the window loads, otherwise the
        // cast throws.
        Loaded += (_, _) =>
        {
            ((MrpJournalViewModel)DataContext).DataGridReference = TableViewDataGrid;
        };
    }

    /// <summary>
    /// Обрабатывает прокрутку колеса мыши над графиком журнала МРП.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события прокрутки колеса мыши.</param>
    private void JournalPlotView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
        // Per-line zoom and drag work only when each line has its own axis. Otherwise the plot
        // keeps its default behaviour.
        if (sender is not PlotView plotView
            || DataContext is not MrpJournalViewModel viewModel
            || !viewModel.SeparateAxes)
        {
            return;
        }

        var position = e.GetPosition(plotView);
        var screenPosition = new ScreenPoint(position.X, position.Y);

        if (!viewModel.TryGetInteractiveLineSeries(screenPosition, out var lineSeries))
        {
            return;
        }

        // The wheel event is marked handled only when a zoom was applied. In every other case it
        // still reaches the plot.
        if (!viewModel.ZoomLineYAxis(lineSeries, screenPosition, e.Delta))
        {
            return;
        }

        e.Handled = true;
    }

    /// <summary>
    /// Начинает перетаскивание линии графика по вертикально под курсором.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события нажатия кнопки мыши.</param>
    private void JournalPlotView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not PlotView plotView
            || DataContext is not MrpJournalViewModel viewModel
            || !viewModel.SeparateAxes)
        {
            return;
        }

        var position = e.GetPosition(plotView);
        var screenPosition = new ScreenPoint(position.X, position.Y);

        if (!viewModel.TryGetInteractiveLineSeries(screenPosition, out var lineSeries))
        {
            return;
        }

        // The press is not marked handled, so the plot still receives it. Dragging starts later,
        // in the move handler, after the threshold is passed.
        _draggedLineSeries = lineSeries;
        _dragStartPosition = screenPosition;
        _previousDragPosition = screenPosition;
        plotView.Cursor = Cursors.SizeNS;
    }

    /// <summary>
    /// Перемещает выбранную линию графика по вертикальной оси.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события перемещения мыши.</param>
    private void JournalPlotView_PreviewMouseMove(object sender, MouseEventArgs e)
    {
        if (sender is not PlotView plotView
            || DataContext is not MrpJournalViewModel viewModel)
        {
            return;
        }

        // Turning off separate axes in the middle of a drag drops the drag state and releases
        // capture.
        if (!viewModel.SeparateAxes)
        {
            ResetLineDragState(plotView);
            return;
        }

        var position = e.GetPosition(plotView);
        var screenPosition = new ScreenPoint(position.X, position.Y);

        // The button was released without the up handler resetting state, so the stale drag is
        // dropped. The code then falls through to the hover cursor update.
        if (_draggedLineSeries is not null
            && e.LeftButton != MouseButtonState.Pressed)
        {
            ResetLineDragState(plotView);
        }

        if (_draggedLineSeries is not null
            && _previousDragPosition is not null
            && e.LeftButton == MouseButtonState.Pressed)
        {
            if (!_isDraggingLineSeries)
            {
                // Example: a move of 3 px right and 2 px down gives a distance of about 3.6, which
                // is under 4, so no drag starts yet.
                if (_dragStartPosition is null
                    || GetDistance(_dragStartPosition.Value, screenPosition) < LineDragStartThreshold)
                {
                    plotView.Cursor = Cursors.SizeNS;
                    return;
                }

                _isDraggingLineSeries = true;
                // Capture keeps move and up events coming when the pointer leaves the plot. The
                // tracker is hidden while the line moves.
                plotView.CaptureMouse();
                plotView.Cursor = Cursors.SizeNS;
                plotView.HideTracker();
            }

            // Panning is incremental, from the last applied point. If the pan is refused, the
            // previous point stays, and the next move pans by the accumulated offset.
            if (viewModel.PanLineYAxis(_draggedLineSeries, _previousDragPosition.Value, screenPosition))
            {
                _previousDragPosition = screenPosition;
                e.Handled = true;
                return;
            }
        }

        // Hover feedback: a vertical-resize cursor appears over any line that can be dragged.
        plotView.Cursor = viewModel.TryGetInteractiveLineSeries(screenPosition, out _)
            ? Cursors.SizeNS
            : null;
    }

    /// <summary>
    /// Завершает перетаскивание линии графика.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события отпускания кнопки мыши.</param>
    private void JournalPlotView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is not PlotView plotView)
        {
            return;
        }

        // Every release resets, including a press that never became a drag. The event is left
        // unhandled for the plot.
        ResetLineDragState(plotView);
    }

    /// <summary>
    /// Сбрасывает состояние перетаскивания линии графика.
    /// </summary>
    /// <param name="plotView">График, в котором сбрасывается состояние перетаскивания.</param>
    private void ResetLineDragState(PlotView? plotView)
    {
        _draggedLineSeries = null;
        _dragStartPosition = null;
        _previousDragPosition = null;
        _isDraggingLineSeries = false;
        plotView?.ReleaseMouseCapture();

        if (plotView is not null)
        {
            plotView.Cursor = null;
        }
    }

    /// <summary>
    /// Возвращает расстояние между двумя экранными точками.
    /// </summary>
    /// <param name="start">Начальная экранная точка.</param>
    /// <param name="end">Конечная экранная точка.</param>
    /// <returns>Расстояние между точками в пикселях.</returns>
    private static double GetDistance(ScreenPoint start, ScreenPoint end)
    {
        var deltaX = end.X - start.X;
        var deltaY = end.Y - start.Y;

        return Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
    }

    /// <summary>
    /// Обновляет источник привязки поля номера страницы по нажатию "Enter".
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события нажатия клавиши.</param>
    private void PageNumberTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            var bindingExpression = ((TextBox)sender).GetBindingExpression(TextBox.TextProperty);
            bindingExpression?.UpdateSource();
            Keyboard.ClearFocus();
        }
    }

    /// <summary>
    /// Проверяет текст, вводимый в поле коэффициента с клавиатуры.
    /// Точка и запятая заменяются десятичным разделителем текущей культуры;
    /// разрешается только один десятичный разделитель.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события ввода текста.</param>
    private void CoefficientDoubleUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (e.OriginalSource is not TextBox textBox)
        {
            return;
        }

        // Only "." and "," are intercepted. Digits, signs and other characters go to the control
        // unchanged.
        if (e.Text is not (".") and not (","))
        {
            return;
        }

        // Both keys insert the culture's separator. Under ru-RU, for example, pressing "." inserts
        // ",".
        var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        var candidateText = BuildCandidateText(textBox, decimalSeparator);

        // Example: text "1,5" with the caret at the end plus a separator gives "1,5,", so the key
        // is swallowed.
        if (!HasSingleDecimalSeparator(candidateText, decimalSeparator))
        {
            e.Handled = true;
            return;
        }

        // The event is marked handled so the TextBox does not also insert the raw typed character.
        InsertText(textBox, decimalSeparator);
        e.Handled = true;
    }

    /// <summary>
    /// Обрабатывает вставку через буфер обмена в поля коэффициента.
    /// Текст нормализуется к числовому формату текущей культуры: пробелы удаляются,
    /// "," и "." заменяются на настроенный десятичный разделитель,
    /// допускается только один десятичный разделитель, отрицательные числа разрешены.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события вставки текста.</param>
    private void CoefficientDoubleUpDown_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        // The handler is registered on the whole window, so it sees pastes from every text box.
        // The tag check limits it to coefficient inputs.
        if (e.OriginalSource is not TextBox textBox)
        {
            return;
        }

        if (!IsInsideTaggedParent(textBox, "ScalingFactorInput"))
        {
            return;
        }

        // Non-text clipboard content is left to the default paste handling.
        if (!e.DataObject.GetDataPresent(DataFormats.UnicodeText))
        {
            return;
        }

        if (e.DataObject.GetData(DataFormats.UnicodeText) is not string pastedText || string.IsNullOrWhiteSpace(pastedText))
        {
            e.CancelCommand();
            return;
        }

        var normalizedText = NormalizeNumberText(pastedText);

        if (normalizedText is null)
        {
            e.CancelCommand();
            return;
        }

        InsertText(textBox, normalizedText);
        // The default paste is cancelled because the normalized text has already been inserted by
        // hand.
        e.CancelCommand();
    }

    /// <summary>
    /// Нормализует текст, приходящий из буфера обмена, к формату числа текущей культуры:
    /// удаляет пробелы, заменяет "," и "." на десятичный разделитель,
    /// настроенный для текущей культуры, проверяет правильность числа и возвращает нормализованный текст.
    /// </summary>
    /// <param name="text">Исходный текст из буфера обмена.</param>
    /// <returns>Нормализованная строка числа или <c>null</c>, если текст нельзя привести к числу.</returns>
    private string? NormalizeNumberText(string text)
    {
        var decimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        // Spaces are stripped because they can act as digit-group separators, for example "1
        // 234,5" becomes "1234,5".
        var cleanedText = text.Trim().Replace(" ", string.Empty); // Пробелы
        // A grouping comma is also turned into a separator. Under en-US, "1,234.5" becomes
        // "1.234.5", which has two separators and is rejected.
        var normalizedText = cleanedText.Replace("\u00A0", string.Empty) // Неразрывный пробел
            .Replace("\u202F", string.Empty) // Узкий неразрывный пробел
            .Replace(",", decimalSeparator)
            .Replace(".", decimalSeparator);

        if (!HasSingleDecimalSeparator(normalizedText, decimalSeparator))
        {
            return null;
        }

        // NumberStyles.Float allows a leading sign and an exponent but no group separators. For
        // example, "-2,5e3" parses under ru-RU.
        if (double.TryParse(normalizedText, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
        {
            return normalizedText;
        }

        return null;
    }

    /// <summary>
    /// Проверяет, находится ли объект внутри визуального дерева, в одном из родителей которого
    /// установлен <c>Tag</c>, равный требуемому значению.
    /// </summary>
    /// <param name="child">Исходный объект.</param>
    /// <param name="requiredTag">Значение тега, которое определяет требуемую группу.</param>
    /// <returns>True, если объект или один из его родителей имеет искомый тег, иначе False.</returns>
    private bool IsInsideTaggedParent(DependencyObject child, string requiredTag)
    {
        DependencyObject? parent = child;

        while (parent is not null)
        {
            // The check starts at the element itself. Tag must equal the string value; a Tag of
            // another type never matches.
            if (parent is FrameworkElement element && Equals(element.Tag, requiredTag))
            {
                return true;
            }

            // The walk follows the visual tree, so a TextBox inside a control template reaches the
            // tagged control around it.
            parent = VisualTreeHelper.GetParent(parent);
        }

        return false;
    }

    /// <summary>
    /// Проверяет, содержит ли текст не более одного десятичного разделителя.
    /// </summary>
    /// <param name="text">Проверяемый текст.</param>
    /// <param name="separator">Настроенный десятичный разделитель.</param>
    /// <returns>True, если в тексте один или ноль разделителей, иначе False.</returns>
    private bool HasSingleDecimalSeparator(string text, string separator)
    {
        // With an empty separator there is nothing to count, so any text passes.
        if (string.IsNullOrEmpty(separator))
        {
            return true;
        }

        var firstIndex = text.IndexOf(separator, StringComparison.Ordinal);

        if (firstIndex < 0)
        {
            return true;
        }

        // The second search starts past the whole first match, so separators longer than one
        // character are counted correctly.
        var secondIndex = text.IndexOf(separator, firstIndex + separator.Length, StringComparison.Ordinal);

        return secondIndex < 0;
    }

    /// <summary>
    /// Строит предполагаемый текст с учетом удаляемого выделения и вставляемого разделителя.
    /// </summary>
    /// <param name="textBox">Текстовое поле ввода.</param>
    /// <param name="insertedText">Вставляемый текст.</param>
    /// <returns>Предполагаемый текст после вставки.</returns>
    private string BuildCandidateText(TextBox textBox, string insertedText)
    {
        // This is the same edit InsertText performs, but only computed, so the result can be
        // checked before changing the box.
        return textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength)
            .Insert(textBox.SelectionStart, insertedText);
    }

    /// <summary>
    /// Вставляет текст в позицию курсора с заменой выделения.
    /// </summary>
    /// <param name="textBox">Текстовое поле ввода.</param>
    /// <param name="text">Вставляемый текст.</param>
    private void InsertText(TextBox textBox, string text)
    {
        var caretIndex = textBox.SelectionStart;
        // Assigning Text resets the selection, so the caret is put back after the inserted text.
        textBox.Text = textBox.Text.Remove(caretIndex, textBox.SelectionLength)
            .Insert(caretIndex, text);
        textBox.SelectionStart = caretIndex + text.Length;
    }

    /// <summary>
    /// Регистрирует обработку сообщений Windows перед отображением окна.
    /// </summary>
    /// <param name="sender">Объект, отправивший событие.</param>
    /// <param name="e">Данные события.</param>
    private void Window_SourceInitialized(object? sender, EventArgs e)
    {
        var helper = new System.Windows.Interop.WindowInteropHelper(this);
        System.Windows.Interop.HwndSource.FromHwnd(helper.Handle)?.AddHook(WindowProc);
    }

    /// <summary>
    /// Обрабатывает сообщения окна для системного ограничения минимального размера.
    /// </summary>
    /// <param name="hwnd">Дескриптор окна.</param>
    /// <param name="msg">Код сообщения Windows.</param>
    /// <param name="wParam">Первый параметр сообщения.</param>
    /// <param name="lParam">Второй параметр сообщения.</param>
    /// <param name="handled">Признак обработки сообщения.</param>
    /// <returns>Результат обработки сообщения Windows.</returns>
    private nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        const int WM_GETMINMAXINFO = 0x0024;

        // The minimum tracking size is taken from MinWidth and MinHeight. Marking the message
        // handled stops default processing of it.
        if (msg == WM_GETMINMAXINFO)
        {
            Native.WmGetMinMaxInfo(hwnd, lParam, MinWidth, MinHeight);
            handled = true;
        }

        return IntPtr.Zero;
    }
}
