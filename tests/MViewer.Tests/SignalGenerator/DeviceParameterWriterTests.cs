using System.Collections.ObjectModel;
using System.Reflection;
using MViewer.SignalGenerator.Generators;
using MViewer.SignalGenerator.Models;
using MViewer.SignalGenerator.Services;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using Xunit;

namespace MViewer.Tests.SignalGenerator;

/// <summary>
/// A step waveform run by the scheduler, built as the main window builds it, reaches the device
/// parameter through DeviceParameterWriter and the program's write queue.
/// </summary>
public class DeviceParameterWriterTests
{
    [Fact]
    public void Ступенчатый_сигнал_уходит_в_очередь_записи_параметра() => WpfLoadContext.Run(typeof(DeviceParameterWriterTests), nameof(Запись_сигнала));

    private static async Task Запись_сигнала()
    {
        var параметр = new Parameter("Уставка", "S", 0) { Макс = 8 };
        var устройство = new Устройство("Привод");
        // A connected device; set past the property, whose port watch needs the WPF dispatcher.
        typeof(ConnectionViewModel).GetField("<HasCheckedConnect>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(устройство.Connection, true);
        Данные.Устройства = new ObservableCollection<Устройство> { устройство };
        Данные.Записываемые_параметры = new List<Читаемый_Записываемый_параметр>();
        MainWindow.Поток_записи = null; // no write worker takes the queue
        var планировщик = new SignalScheduler(new ISignalGenerator[] { new StepSignalGenerator() },
            new DeviceParameterWriter(), new SignalValidationService(), new SignalLogService());
        var остановлен = new TaskCompletionSource<string>();
        планировщик.RuntimeStopped += (_, e) => остановлен.TrySetResult(e.Reason);

        // Steps of 3 every 0.125 s from 0 to 10; the parameter's maximum clamps the last two.
        await планировщик.StartAsync(устройство, параметр, new SignalProfile
        {
            Type = SignalType.Step, StepStartValue = 0, StepEndValue = 10, StepValue = 3, StepHoldSeconds = 0.125, WriteFrequencyHz = 8
        });

        Assert.Equal(SignalScheduler.ProfileCompletedReason, await остановлен.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.Equal(new[] { "0", "3", "6", "8", "8" }, Данные.Записываемые_параметры.Select(з => з.Строковое_значение));
        Assert.All(Данные.Записываемые_параметры, з => Assert.True(з.Параметр == параметр && з.Без_лога_записи));
    }
}
