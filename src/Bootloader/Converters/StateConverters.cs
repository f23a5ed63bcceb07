/*
 * Turns the current state-machine state into UI values: whether the device counts as disconnected,
 * the inverse of that, and a display label.
 */
using MViewer.Bootloader.Services.StateMachine.States;
using MViewer.Design.Converters;
using MViewer.Services.FSM;

namespace MViewer.Bootloader.Converters;

public class StateConverters
{
    /// <summary>
    /// Для отображения отключён устройства
    /// </summary>
    public static FuncValueConverter<FiniteState, bool> Disconnected { get; } =
        new(x => x is null or DisconnectState);

    /// <summary>
    /// This is the exact negation of Disconnected: it is true only for a non-null state other than
    /// DisconnectState.
    /// </summary>
    public static FuncValueConverter<FiniteState, bool> InverseDisconnected { get; } =
        new(x => x is not null and not DisconnectState);
    
    /// <summary>
    /// IdleState and ConnectState share one label. Null, DisconnectState and any state not listed
    /// fall to the default disconnected label.
    /// </summary>
    public static FuncValueConverter<FiniteState, string> ToStringState { get; } =
        new(x => x switch
        {
            IdleState or ConnectState => "Подключено",
            FirmwareState => "Прошивка",
            VerificationState => "Верификация",
            CancelOperationState => "Отменено",
            RestartProcessorState => "Перезапуск процессора",
            StartProjectState => "Запуск проекта",
            ClearMemoryState => "Очистка",
            _ => "Отключено",
        });
}
