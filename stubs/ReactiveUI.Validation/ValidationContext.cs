// Stand-in for the ReactiveUI.Validation package (not served by any registry here):
// the set of rules of one view model and their combined state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI.Validation.Helpers;

namespace ReactiveUI.Validation.Contexts
{
    /// <summary>The rules of one view model; valid while every rule is valid.</summary>
    public sealed class ValidationContext : IDisposable
    {
        private readonly object _gate = new object();
        private readonly List<ValidationHelper> _rules = new List<ValidationHelper>();
        private readonly BehaviorSubject<bool> _valid = new BehaviorSubject<bool>(true);

        /// <summary>Called with the property name of a rule whose state changed (null for a rule of the whole object).</summary>
        internal event Action<string> RuleChanged;

        /// <summary>The current state, then each change.</summary>
        internal IObservable<bool> Valid => _valid.DistinctUntilChanged();

        internal bool IsValid => _valid.Value;

        internal IReadOnlyList<ValidationHelper> Rules
        {
            get { lock (_gate) return _rules.ToList(); }
        }

        internal void Add(ValidationHelper rule)
        {
            lock (_gate) _rules.Add(rule);
            Update(rule.PropertyName);
        }

        internal void Remove(ValidationHelper rule)
        {
            bool removed;
            lock (_gate) removed = _rules.Remove(rule);
            if (removed) Update(rule.PropertyName);
        }

        internal void Update(string propertyName)
        {
            bool valid;
            lock (_gate) valid = _rules.All(r => r.IsValid);
            _valid.OnNext(valid);
            RuleChanged?.Invoke(propertyName);
        }

        /// <summary>Removes and ends every rule.</summary>
        internal void Clear()
        {
            foreach (var rule in Rules) rule.Dispose();
        }

        public void Dispose()
        {
            Clear();
            _valid.OnCompleted();
        }
    }
}
