// Stand-in for the ReactiveUI.Validation package (not served by any registry here):
// a ReactiveObject whose rules report their failures through INotifyDataErrorInfo.
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers
{
    public abstract class ReactiveValidationObject : ReactiveObject, IValidatableViewModel, INotifyDataErrorInfo, IDisposable
    {
        private readonly Func<string, string> _formatter;

        /// <param name="formatter">Shapes each message GetErrors returns; without one the messages are returned as written.</param>
        protected ReactiveValidationObject(Func<string, string> formatter = null)
        {
            _formatter = formatter ?? (message => message);
            ValidationContext.RuleChanged += OnRuleChanged;
        }

        public ValidationContext ValidationContext { get; } = new ValidationContext();

        public bool HasErrors => !ValidationContext.IsValid;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>The messages of the failing rules of a property; of all failing rules when no name is given.</summary>
        public IEnumerable GetErrors(string propertyName) =>
            ValidationContext.Rules
                .Where(rule => !rule.IsValid && (string.IsNullOrEmpty(propertyName) || rule.PropertyName == propertyName))
                .Select(rule => _formatter(rule.Message))
                .ToList();

        private void OnRuleChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            this.RaisePropertyChanged(nameof(HasErrors));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ValidationContext.RuleChanged -= OnRuleChanged;
                ValidationContext.Dispose();
            }
        }
    }
}
