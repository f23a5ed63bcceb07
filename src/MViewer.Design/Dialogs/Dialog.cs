namespace MViewer.Design.Dialogs;

/// <summary>
/// One dialog of a DialogManager, set up with the With... methods and opened by Show.
/// </summary>
public sealed class Dialog
{
    private readonly DialogManager _manager;
    private readonly List<DialogButton> _buttons = new();
    private Action _success;

    internal Dialog(DialogManager manager, object content, string title, string message)
    {
        _manager = manager;
        Content = content;
        Title = title;
        Message = message;
    }

    /// <summary>
    /// The view model shown, or null for a message dialog.
    /// </summary>
    public object Content { get; }

    public string Title { get; }

    public string Message { get; }

    public double MaxWidth { get; private set; } = double.PositiveInfinity;

    public IReadOnlyList<DialogButton> Buttons => _buttons;

    /// <summary>
    /// Set by whatever shows the dialog, to take its view away when the dialog closes.
    /// </summary>
    internal Action CloseView { get; set; }

    public Dialog WithSuccessCallback(Action callback)
    {
        _success = callback;
        return this;
    }

    public Dialog WithMaxWidth(double maxWidth)
    {
        MaxWidth = maxWidth;
        return this;
    }

    /// <summary>
    /// A button that runs the action and closes the dialog as successful.
    /// </summary>
    public Dialog WithButton(string text, Action action)
    {
        _buttons.Add(new DialogButton(text, action, false));
        return this;
    }

    /// <summary>
    /// A button that runs the action and closes the dialog without success; the action also runs
    /// when the dialog is dismissed without a button.
    /// </summary>
    public Dialog WithCancelButton(string text, Action action)
    {
        _buttons.Add(new DialogButton(text, action, true));
        return this;
    }

    public void Show() => _manager.Open(this);

    /// <summary>
    /// Closes the dialog for the button and runs its action; does nothing once it is closed.
    /// </summary>
    public void Press(DialogButton button)
    {
        if (!_manager.Dialogs.Contains(this))
        {
            return;
        }

        _manager.Close(this, new CloseDialogOptions { Success = !button.IsCancel });
        button.Action?.Invoke();
    }

    /// <summary>
    /// Dismisses the dialog as its cancel button would (the user closed its view).
    /// </summary>
    public void Cancel()
    {
        if (!_manager.Dialogs.Contains(this))
        {
            return;
        }

        var cancel = _buttons.FirstOrDefault(x => x.IsCancel);
        if (cancel != null)
        {
            Press(cancel);
        }
        else
        {
            _manager.Close(this);
        }
    }

    internal void OnClosed(CloseDialogOptions options)
    {
        CloseView?.Invoke();
        if (options.Success)
        {
            _success?.Invoke();
        }
    }
}

public sealed class DialogButton
{
    internal DialogButton(string text, Action action, bool isCancel)
    {
        Text = text;
        Action = action;
        IsCancel = isCancel;
    }

    public string Text { get; }

    public Action Action { get; }

    public bool IsCancel { get; }
}
