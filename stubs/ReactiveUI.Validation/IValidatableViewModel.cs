// Stand-in for the ReactiveUI.Validation package (not served by any registry here):
// the view models that carry validation rules.
using ReactiveUI.Validation.Contexts;

namespace ReactiveUI.Validation.Abstractions
{
    /// <summary>A view model that holds its validation rules in a context.</summary>
    public interface IValidatableViewModel
    {
        ValidationContext ValidationContext { get; }
    }
}
