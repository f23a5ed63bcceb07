/*
 * Drives DialogManager with a show delegate that only records dialogs in _shown, so no window is
 * created. One test checks that a success callback runs once, and only on a successful close, and
 * that closing removes the dialog. The other checks that a button press runs only the chosen
 * action, and that dismissing a dialog runs the cancel button's action.
 */
using MViewer.Design.Dialogs;
using Xunit;

namespace MViewer.Tests.Design;

public class DialogManagerTests
{
    private readonly List<Dialog> _shown = new();
    private readonly DialogManager _manager;

    public DialogManagerTests()
    {
        // Passing _shown.Add as the show delegate means Show only appends the dialog to this list.
        _manager = new DialogManager(_shown.Add);
    }

    [Fact]
    public void RenameIsAppliedOnlyWhenTheDialogClosesWithSuccess()
    {
        var viewModel = new object();
        var renamed = 0;
        _manager.CreateDialog(viewModel).WithSuccessCallback(() => renamed++).Show();

        _manager.Close(viewModel, new CloseDialogOptions { Success = true });
        // The second Close for the same view model finds no dialog left, so renamed stays at one.
        _manager.Close(viewModel, new CloseDialogOptions { Success = true });

        Assert.Equal(1, renamed);
        Assert.Empty(_manager.Dialogs);

        var cancelled = new object();
        _manager.CreateDialog(cancelled).WithSuccessCallback(() => renamed++).Show();
        // Close without options is not a success, so the callback does not run, yet the dialog is
        // still removed.
        _manager.Close(cancelled);

        Assert.Equal(1, renamed);
        Assert.Empty(_manager.Dialogs);
    }

    [Fact]
    public void QuestionDialogRunsTheChosenButtonAndDismissalCountsAsCancel()
    {
        var answers = new List<string>();
        var dialog = _manager.CreateDialog("Отмена операции", "Отменить операцию?")
            .WithButton("Да", () => answers.Add("Да"))
            .WithCancelButton("Нет", () => answers.Add("Нет"));
        dialog.Show();

        Assert.Same(dialog, Assert.Single(_shown));
        dialog.Press(dialog.Buttons[0]);
        // Pressing the second button after the first adds nothing to answers, so only the first
        // press takes effect.
        dialog.Press(dialog.Buttons[1]);
        Assert.Equal(new[] { "Да" }, answers);

        var dismissed = _manager.CreateDialog("Отмена операции", "Отменить операцию?")
            .WithButton("Да", () => answers.Add("Да"))
            .WithCancelButton("Нет", () => answers.Add("Нет"));
        dismissed.Show();
        // Cancel with no button pressed runs the action of the button added by WithCancelButton.
        dismissed.Cancel();

        Assert.Equal(new[] { "Да", "Нет" }, answers);
        Assert.Empty(_manager.Dialogs);
    }
}
