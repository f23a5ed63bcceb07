// Stand-in for the ReactiveUI.Validation package (not served by any registry here):
// the calls the view models use to add, clear and observe rules.
using System;
using System.Linq.Expressions;
using ReactiveUI.Validation.Abstractions;
using ReactiveUI.Validation.Helpers;

namespace ReactiveUI.Validation.Extensions
{
    public static class ValidatableViewModelExtensions
    {
        /// <summary>A property is valid while its value passes the check.</summary>
        public static ValidationHelper ValidationRule<TViewModel, TProperty>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property,
            Func<TProperty, bool> isPropertyValid,
            string message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            Add(viewModel, NameOf(property), viewModel.WhenAnyValue(property), isPropertyValid, _ => message);

        /// <summary>A property is valid while the observable last said so.</summary>
        public static ValidationHelper ValidationRule<TViewModel, TProperty>(
            this TViewModel viewModel,
            Expression<Func<TViewModel, TProperty>> property,
            IObservable<bool> isValid,
            string message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            Add(viewModel, NameOf(property), isValid, valid => valid, _ => message);

        /// <summary>The whole object is valid while the observable last said so.</summary>
        public static ValidationHelper ValidationRule<TViewModel>(
            this TViewModel viewModel,
            IObservable<bool> isValid,
            string message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            Add(viewModel, null, isValid, valid => valid, _ => message);

        /// <summary>The whole object is valid while the last value passes the check.</summary>
        public static ValidationHelper ValidationRule<TViewModel, TValue>(
            this TViewModel viewModel,
            IObservable<TValue> source,
            Func<TValue, bool> isValid,
            Func<TValue, string> message)
            where TViewModel : IReactiveObject, IValidatableViewModel =>
            Add(viewModel, null, source, isValid, message);

        /// <summary>The state of all rules now, then each change.</summary>
        public static IObservable<bool> IsValid<TViewModel>(this TViewModel viewModel)
            where TViewModel : IValidatableViewModel =>
            viewModel.ValidationContext.Valid;

        /// <summary>Removes every rule, so the view model is valid again.</summary>
        public static void ClearValidationRules<TViewModel>(this TViewModel viewModel)
            where TViewModel : IValidatableViewModel =>
            viewModel.ValidationContext.Clear();

        private static ValidationHelper Add<TViewModel, TValue>(
            TViewModel viewModel, string propertyName, IObservable<TValue> source,
            Func<TValue, bool> isValid, Func<TValue, string> message)
            where TViewModel : IValidatableViewModel
        {
            var rule = new ValidationHelper(viewModel.ValidationContext, propertyName);
            rule.Start(source, isValid, message);
            return rule;
        }

        private static string NameOf<TViewModel, TProperty>(Expression<Func<TViewModel, TProperty>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return (body as MemberExpression)?.Member.Name;
        }
    }
}
