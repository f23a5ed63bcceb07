using MViewer.Классы.Приложение;

namespace MViewer.Core.ViewModel.Command;

/// <summary>
/// Команда из двух делегатов (выполнение и проверка доступности); то же, что RelayCommand.
/// </summary>
public class LambdaCommand(Action<object> execute, Func<object, bool> canExecute = null)
    : RelayCommand(execute, canExecute);
