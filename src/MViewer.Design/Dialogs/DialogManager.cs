using System.Collections.ObjectModel;
using MViewer.Design.WPF.Dialogs;

namespace MViewer.Design.Dialogs;

/// <summary>
/// Opens and closes the dialogs of one window. A dialog shows either a view model (its view is
/// found by name) or a title and a message with buttons; Dialogs holds the open ones, the last on
/// top.
/// </summary>
public class DialogManager
{
    private readonly Action<Dialog> _present;

    public DialogManager() : this(DialogWindows.Present)
    {
    }

    internal DialogManager(Action<Dialog> present)
    {
        _present = present;
    }

    public ObservableCollection<Dialog> Dialogs { get; } = new();

    /// <summary>
    /// A dialog for a view model, which later closes it through Close(viewModel, ...).
    /// </summary>
    public Dialog CreateDialog(object viewModel) => new(this, viewModel, null, null);

    public Dialog CreateDialog(string title, string message) => new(this, null, title, message);

    /// <summary>
    /// Closes the open dialog of the view model (or the dialog itself). The success callback runs
    /// only when options say Success; closing a dialog that is not open does nothing.
    /// </summary>
    public void Close(object viewModel, CloseDialogOptions options = null)
    {
        var dialog = Dialogs.LastOrDefault(x => x == viewModel || (x.Content != null && x.Content == viewModel));
        if (dialog is null)
        {
            return;
        }

        Dialogs.Remove(dialog);
        dialog.OnClosed(options ?? new CloseDialogOptions());
    }

    internal void Open(Dialog dialog)
    {
        if (Dialogs.Contains(dialog))
        {
            return;
        }

        Dialogs.Add(dialog);
        _present(dialog);
    }
}
