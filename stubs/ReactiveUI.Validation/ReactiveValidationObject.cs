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
        protected ReactiveValidationObject()
        {
            ValidationContext.RuleChanged += OnRuleChanged;
        }

        public ValidationContext ValidationContext { get; } = new ValidationContext();

        public bool HasErrors => !ValidationContext.IsValid;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        /// <summary>The messages of the failing rules of a property; of all failing rules when no name is given.</summary>
        public IEnumerable GetErrors(string propertyName) =>
            ValidationContext.Rules
                .Where(rule => !rule.IsValid && (string.IsNullOrEmpty(propertyName) || rule.PropertyName == propertyName))
                .Select(rule => rule.Message)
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
