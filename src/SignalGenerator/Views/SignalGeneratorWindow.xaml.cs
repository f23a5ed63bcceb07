/*
 * Code-behind for the signal generator window. The constructor sets the view model as the
 * DataContext, and most handlers cast the DataContext back to it and pass the work on. The
 * handlers manage a single written-values child window, the parameter picker dialog and
 * drag-and-drop reordering of cyclogram rows with their 1-based row numbers. They also normalise
 * typed and pasted decimal separators in numeric up-down controls. A window hook handles
 * `WM_GETMINMAXINFO`, and `ForceClose` skips the base closing logic.
 */
using MViewer.Themes;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Input;
using MViewer.SignalGenerator.ViewModels;
using MViewer.SignalGenerator.Models;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using OxyPlot.Wpf;

namespace MViewer.SignalGenerator.Views;

/// <summary>
/// Логика взаимодействия для XAML-файла SignalGeneratorWindow.xaml
/// </summary>
public partial class SignalGeneratorWindow : ViewerWindow
{
    /// <summary>
    /// Holds at most one live instance; the `Closed` handler resets it to null.
    /// </summary>
    private WrittenValuesWindow? _writtenValuesWindow;
    /// <summary>
    /// Set only by `ForceClose`; it makes `OnClosing` skip the base implementation.
    /// </summary>
    private bool _forceClose;
    private Point _cyclogramDragStartPoint;
    /// <summary>
    /// Captured on mouse down and cleared after a drag, so a move without a fresh press starts
    /// nothing.
    /// </summary>
    private CyclogramPoint? _draggedCyclogramPoint;
    /// <summary>
    /// Records the elements that already have a pasting handler, so repeated `Loaded` events do not
    /// attach it twice.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<FrameworkElement> _numericPasteHandlers = new();

    public SignalGeneratorWindow(SignalGeneratorWindowViewModel viewModel)
    {
        // Защита от Maximized: на некоторых машинах при флаге Maximized Windows
        // возвращает окно с координатами секундного монитора. Лучше отключить Maximized в XAML.
        SourceInitialized += Window_SourceInitialized;

        InitializeComponent();
        WindowDragRestoreBehavior.Attach(this);
        MultipleAxesPlotCommands.SetDefaultMultipleAxesCommands(PreviewPlotView);

        // The DataContext is set only after `InitializeComponent`, so XAML bindings resolve
        // against the view model once the tree exists.
        DataContext = viewModel;
    }

    private void Window_SourceInitialized(object? sender, System.EventArgs e)
    {
        // The window handle exists from `SourceInitialized` on, which is why the hook is added
        // here and not in the constructor.
        var hwnd = new WindowInteropHelper(this).Handle;
        var source = HwndSource.FromHwnd(hwnd);
        source?.AddHook(WindowProc);
    }

    private IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        // Lets `Native` fill the size limits using this window's `MinWidth` and `MinHeight`;
        // `handled` stops default processing of the message.
        if (msg == Native.WM_GETMINMAXINFO)
        {
            Native.WmGetMinMaxInfo(hwnd, lParam, this.MinWidth, this.MinHeight);
            handled = true;
        }
        return IntPtr.Zero;
    }
    
    public void SelectTarget(Устройство device, Parameter parameter)
    {
        if (DataContext is SignalGeneratorWindowViewModel viewModel)
        {
            viewModel.SelectTarget(device, parameter);
        }
    }

    /// <summary>
    /// The flag is set first so that `Close` passes through `OnClosing`; the child window is closed
    /// and the view model disposed before this window closes.
    /// </summary>
    public void ForceClose()
    {
        _forceClose = true;
        _writtenValuesWindow?.Close(); // Закрываем дочернее окно, если оно было открыто
        _writtenValuesWindow = null;

        if (DataContext is IDisposable disposable)
            disposable.Dispose();

        Close();
    }

    private void DoubleUpDown_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
        // NumericUpDown может генерировать события ввода для дубликатов элементов,
        // поэтому обработка вешается один раз в стиле.
        if (e.Text != "." && e.Text != ",") return;

        if (e.OriginalSource is not System.Windows.Controls.TextBox textBox) return;

        var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        ReplaceText(textBox, decimalSeparator);
        e.Handled = true;
    }

    private void NumericUpDown_Loaded(object sender, RoutedEventArgs e)
    {
        // Контрол уже существует в другом стиле/визуальном дереве, обработчики вешать на каждый из них не нужно.
        if (sender is not FrameworkElement element) return;

        // `HashSet.Add` returns false when the element is already registered.
        if (!_numericPasteHandlers.Add(element)) return;

        DataObject.AddPastingHandler(element, NumericUpDown_OnPasting);
    }

    private void NumericUpDown_OnPasting(object sender, DataObjectPastingEventArgs e)
    {
        // Перехватываем именно вставку до записи в Value: так корректируется только TextBox.Text.
        if (!e.DataObject.GetDataPresent(DataFormats.Text) || e.OriginalSource is not TextBox textBox)
            return;

        var clipboardText = e.DataObject.GetData(DataFormats.Text) as string;
        if (string.IsNullOrWhiteSpace(clipboardText)) return;

        string normalizedText;
        // Integer input is only trimmed. For double input both "." and "," are mapped to the
        // culture separator, so " 1.5 " becomes "1,5" where the separator is ",". Any other sender
        // keeps the default paste.
        if (sender is Xceed.Wpf.Toolkit.IntegerUpDown)
        {
            normalizedText = clipboardText.Trim();
        }
        else if (sender is Xceed.Wpf.Toolkit.DoubleUpDown)
        {
            var decimalSeparator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            normalizedText = clipboardText.Trim().Replace(",", decimalSeparator).Replace(".", decimalSeparator);
        }
        else
        {
            return;
        }

        ReplaceText(textBox, normalizedText);
        // The text has already been written by `ReplaceText`, so the default paste is cancelled to
        // avoid inserting it twice.
        e.CancelCommand();
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // A forced close always proceeds and bypasses whatever the base class does on closing.
        if (this._forceClose)
        {
            e.Cancel = false;
            return;
        }
        base.OnClosing(e);
    }

    private void OpenWrittenValuesWindow_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SignalGeneratorWindowViewModel viewModel) return;

        // A second click brings back the existing window, showing it if hidden, and does not
        // create another one.
        if (this._writtenValuesWindow != null)
        {
            if (!this._writtenValuesWindow.IsVisible)
                this._writtenValuesWindow.Show();

            this._writtenValuesWindow.Activate();
            return;
        }

        this._writtenValuesWindow = new WrittenValuesWindow(viewModel)
        {
            Owner = this
        };

        // Clearing the field on close lets the next click create a fresh window.
        this._writtenValuesWindow.Closed += (_, _) => this._writtenValuesWindow = null;
        this._writtenValuesWindow.Show();
        this._writtenValuesWindow.Activate();
    }

    private void ChooseParameter_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is not SignalGeneratorWindowViewModel viewModel) return;
        var items = viewModel.BuildParameterPickerItems();
        // An empty list means no dialog opens at all.
        if (items.Count == 0) return;

        var dialog = new ParameterPickerWindow(new ParameterPickerWindowViewModel(
            items,
            viewModel.FindSelectedParameterPickerItem(items))) { Owner = this };

        dialog.ShowDialog();
        // `ShowDialog` blocks until the dialog closes, and only a non-null accepted parameter is
        // applied.
        if (dialog.AcceptedParameter is not null) viewModel.ApplySelectedParameter(dialog.AcceptedParameter);
    }

    private void CyclogramDataGrid_InitializingNewItem(object sender, InitializingNewItemEventArgs e)
    {
        if (DataContext is not SignalGeneratorWindowViewModel viewModel ||
            e.NewItem is not CyclogramPoint point)
        {
            return;
        }

        viewModel.InitializeNewCyclogramPoint(point);
    }

    private void CyclogramDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // `GetPosition(null)` is relative to the window; the point is null when the press is
        // outside a row, which disables the drag.
        _cyclogramDragStartPoint = e.GetPosition(null);
        _draggedCyclogramPoint = FindCyclogramPointFromOriginalSource(e.OriginalSource as DependencyObject);
    }

    private void CyclogramDataGrid_MouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed || _draggedCyclogramPoint is null)
            return;

        var currentPoint = e.GetPosition(null);
        // A drag starts only once the movement reaches the system minimum drag distance on either
        // axis.
        if (Math.Abs(currentPoint.X - _cyclogramDragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
            Math.Abs(currentPoint.Y - _cyclogramDragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
        {
            return;
        }

        // `DoDragDrop` returns after the drop finishes, and the drag source is then cleared.
        DragDrop.DoDragDrop(CyclogramDataGrid, _draggedCyclogramPoint, DragDropEffects.Move);
        _draggedCyclogramPoint = null;
    }

    private void CyclogramDataGrid_Drop(object sender, DragEventArgs e)
    {
        if (DataContext is not SignalGeneratorWindowViewModel viewModel ||
            !e.Data.GetDataPresent(typeof(CyclogramPoint)))
        {
            return;
        }

        var draggedPoint = e.Data.GetData(typeof(CyclogramPoint)) as CyclogramPoint;
        var targetPoint = FindCyclogramPointFromOriginalSource(e.OriginalSource as DependencyObject);
        // Dropping outside any row, or dropping data that is not a cyclogram point, changes
        // nothing.
        if (draggedPoint is null || targetPoint is null)
            return;

        viewModel.MoveCyclogramPoint(draggedPoint, targetPoint);
        // Row headers are set only when rows load, so after a reorder they are renumbered at
        // `ContextIdle`, once the grid has processed the move.
        Dispatcher.BeginInvoke(new Action(RefreshCyclogramRowNumbers), System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    private void CyclogramDataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // Headers are 1-based: index 0 shows "1".
        e.Row.Header = (e.Row.GetIndex() + 1).ToString();
    }

    private void RefreshCyclogramRowNumbers()
    {
        // `Refresh` regenerates the rows and `UpdateLayout` realises their containers. Rows not
        // realised return null from `ContainerFromIndex` and get their numbers later through
        // `LoadingRow`.
        CyclogramDataGrid.Items.Refresh();
        CyclogramDataGrid.UpdateLayout();

        for (var i = 0; i < CyclogramDataGrid.Items.Count; i++)
        {
            if (CyclogramDataGrid.ItemContainerGenerator.ContainerFromIndex(i) is DataGridRow row)
                row.Header = (i + 1).ToString();
        }
    }

    private static CyclogramPoint? FindCyclogramPointFromOriginalSource(DependencyObject? source)
    {
        // Walks up the visual tree and returns the nearest element whose DataContext is a
        // `CyclogramPoint`, or null at the root.
        while (source is not null)
        {
            if (source is FrameworkElement element && element.DataContext is CyclogramPoint point)
                return point;

            source = System.Windows.Media.VisualTreeHelper.GetParent(source);
        }

        return null;
    }

    private static void ReplaceText(TextBox textBox, string text)
    {
        var selectionStart = textBox.SelectionStart;
        var selectionLength = textBox.SelectionLength;
        var currentText = textBox.Text ?? string.Empty;
        // Replaces the selection and puts the caret after the inserted text: for "12.5" with
        // selection start 2 and length 1, inserting "," gives "12,5" with the caret at 3.
        var newText = currentText.Remove(selectionStart, selectionLength).Insert(selectionStart, text);

        textBox.Text = newText;
        textBox.SelectionStart = selectionStart + text.Length;
        textBox.SelectionLength = 0;
    }

}
