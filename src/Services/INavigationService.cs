using System;
using MViewer.Base;

namespace MViewer.Services;

/// <summary>
/// Интерфейс сервиса навигации между ViewModel'ями в приложении
/// </summary>
public interface INavigationService
{
    /// <summary>
    /// Получает текущий активный ViewModel
    /// </summary>
    object CurrentViewModel { get; }
    
    /// <summary>
    /// Переходит к ViewModel указанного типа, создавая его через DI контейнер
    /// </summary>
    /// <typeparam name="TViewModel">Тип ViewModel для навигации</typeparam>
    /// <param name="setup">Метод для дополнительной инициализации созданного ViewModel</param>
    void NavigateTo<TViewModel>(Action<TViewModel> setup = null) where TViewModel : ViewModelBase;
    
    /// <summary>
    /// Переходит к существующему ViewModel экземпляру и выполняет его инициализацию
    /// </summary>
    /// <typeparam name="TViewModel">Тип ViewModel для навигации</typeparam>
    /// <param name="viewModel">Существующий экземпляр ViewModel для навигации</param>
    /// <param name="setup">Метод для дополнительной инициализации ViewModel</param>
    void NavigateTo<TViewModel>(TViewModel viewModel, Action<TViewModel> setup = null) where TViewModel : ViewModelBase;
    
    /// <summary>
    /// Переходит к ViewModel по типа созданного через DI контейнер
    /// </summary>
    /// <param name="viewModelType"></param>
    void NavigateTo(Type viewModelType);
    
    /// <summary>
    /// Возвращается к предыдущему ViewModel в истории навигации (при его наличии)
    /// </summary>
    void GoBack();
    
    /// <summary>
    /// Событие, возникающее при изменении текущего активного ViewModel
    /// </summary>
    event Action CurrentViewModelChanged;
}
