namespace MViewer.Design.Dialogs;

/// <summary>
/// How a dialog was closed: only a successful close runs its success callback.
/// </summary>
public class CloseDialogOptions
{
    public bool Success { get; set; }
}
