// Stand-in for the ReactiveUI.Validation package (not served by any registry here):
// one validation rule, fed by an observable; disposing it removes the rule.
using System;
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Helpers
{
    /// <summary>One rule of a validation context.</summary>
    public sealed class ValidationHelper : IDisposable
    {
        private readonly ValidationContext _context;
        private IDisposable _subscription;

        internal ValidationHelper(ValidationContext context, string propertyName)
        {
            _context = context;
            PropertyName = propertyName;
        }

        /// <summary>The property the rule checks, or null for a rule of the whole object.</summary>
        internal string PropertyName { get; }

        /// <summary>Valid until its source says otherwise.</summary>
        internal bool IsValid { get; private set; } = true;

        /// <summary>The message while the rule fails, else empty.</summary>
        internal string Message { get; private set; } = string.Empty;

        internal void Start<TValue>(IObservable<TValue> source, Func<TValue, bool> isValid, Func<TValue, string> message)
        {
            _context.Add(this);
            _subscription = source.Subscribe(value =>
            {
                IsValid = isValid(value);
                Message = IsValid ? string.Empty : message(value);
                _context.Update(PropertyName);
            });
        }

        public void Dispose()
        {
            _subscription?.Dispose();
            _subscription = null;
            _context.Remove(this);
        }
    }
}
