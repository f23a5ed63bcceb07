/*
 * A dialog view model for entering non-blank text under a given title. A validation rule rejects
 * empty or whitespace text, and Submit is enabled only while the text is valid. Submit closes the
 * dialog with Success set, which lets success callbacks run; Cancel closes it without. Disposing
 * releases the validation rule.
 */
using MViewer.Design.Dialogs;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using System;
using System.Windows.Input;

namespace MViewer.Bootloader.ViewModels.Settings
{
    public class RenameDialogViewModel : ReactiveValidationObject
    {
        public RenameDialogViewModel(string title, DialogManager dialogManager)
        {
            // Starts empty, so the rule marks the dialog invalid until the caller or the user
            // supplies text.
            Text = string.Empty;
            _dialogManager = dialogManager;
            Title = title;
            _disposable = this.ValidationRule(x => x.Text,
                                              s => !string.IsNullOrWhiteSpace(s),
                                              "Значение не может быть пустым");

            SubmitCommand = ReactiveCommand.Create(Submit, this.IsValid());
            CancelCommand = ReactiveCommand.Create(Cancel);
        }

        private readonly DialogManager _dialogManager;
        private readonly IDisposable _disposable;

        [Reactive]
        public string Title { get; set; }

        [Reactive]
        public string Text { get; set; }

        public ICommand SubmitCommand { get; }
        public ICommand CancelCommand { get; }

        private void Submit()
        {
            _dialogManager.Close(this, new CloseDialogOptions() { Success = true });
        }

        private void Cancel()
        {
            _dialogManager.Close(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _disposable.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
