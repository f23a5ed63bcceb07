/*
 * Keeps a stack of view models, resolved from the DI container or passed in, whose top is the
 * current one. CurrentViewModelChanged is raised after every push and every successful pop.
 */
using Microsoft.Extensions.DependencyInjection;
using MViewer.Base;

namespace MViewer.Services;

public class NavigationService(IServiceProvider serviceProvider) : INavigationService
{
    private readonly Stack<object> _navigationStack = [];

    /// <summary>
    /// Needs more than one entry, so GoBack never removes the root view model.
    /// </summary>
    public bool CanGoBack => _navigationStack.Count > 1;
    public event Action? CurrentViewModelChanged;

    public object? CurrentViewModel
    {
        get
        {
            if (_navigationStack.Count <= 0)
                return null;

            return _navigationStack.Peek();
        }
    }

    public void NavigateTo<TViewModel>(Action<TViewModel>? setup = null) where TViewModel : ViewModelBase
    {
        var vm = serviceProvider.GetRequiredService<TViewModel>();
        // Setup runs before the push, so handlers of CurrentViewModelChanged see an already
        // configured view model.
        setup?.Invoke(vm);

        _navigationStack.Push(vm);

        CurrentViewModelChanged?.Invoke();
    }

    public void NavigateTo<TViewModel>(TViewModel viewModel, Action<TViewModel>? setup = null) where TViewModel : ViewModelBase
    {
        setup?.Invoke(viewModel);
        
        _navigationStack.Push(viewModel);

        CurrentViewModelChanged?.Invoke();
    }

    public void NavigateTo(Type viewModelType)
    {
        // Unlike the generic overloads, this one doesn't check that the type is a ViewModelBase.
        var vm = serviceProvider.GetRequiredService(viewModelType);
        _navigationStack.Push(vm);

        CurrentViewModelChanged?.Invoke();
    }

    public void GoBack()
    {
        if (!CanGoBack)
            return;
        
        _navigationStack.Pop();
        CurrentViewModelChanged?.Invoke();
    }
}
