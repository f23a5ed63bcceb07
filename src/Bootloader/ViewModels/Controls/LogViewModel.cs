/*
 * Holds log entries in an observable collection for binding and offers a command that clears them
 * all; other code adds entries through the public collection.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using MViewer.Base;
using MViewer.Bootloader.Model.Logger;

namespace MViewer.Bootloader.ViewModels.Controls;

public class LogViewModel : ViewModelBase
{
    public ObservableCollection<LogEntry> LogEntries { get; } = new();

    #region Конструктор

    public LogViewModel()
    {
        ClearCommand = ReactiveCommand.Create(Clear);
    }

    #endregion

    #region Реализация интерфейса ICommand

    public ICommand ClearCommand { get; }

    #endregion

    #region Методы

    private void Clear()
    {
        LogEntries.Clear();
    }

    #endregion
}
