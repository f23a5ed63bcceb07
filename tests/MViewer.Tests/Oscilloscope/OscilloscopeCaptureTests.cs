/*
 * Parses a .dfi file that describes a device's oscilloscope, then captures both channels from a
 * Modbus TCP device on a local port through the main window's private read pass. The test fills
 * holding registers with known ramps and writes the .dfi into a temp folder beside the device's
 * .mvd path. It sets Данные.Устройства, Данные.Текущее_устройство, Данные.Состояние_приложения and
 * MainWindow.Поток_чтения. In finally it disposes the link, clears three of those statics and
 * deletes the folder.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using ModbusDevice;
using MViewer.Connection.Models;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Tests.Protocols;
using Xunit;

namespace MViewer.Tests.Oscilloscope;

/// <summary>
/// The oscilloscope of a device described by its .dfi, captured from the device stand-in by the read thread's pass.
/// </summary>
public class OscilloscopeCaptureTests
{
    [Fact]
    public void Dfi_читается_и_два_канала_снимаются_с_устройства() => WpfLoadContext.Run(typeof(OscilloscopeCaptureTests), nameof(Снимок));

    private static void Снимок()
    {
        // 2000 registers cover every address used here, the highest being 319.
        using var прибор = new ModbusTcpDevice(unitId: 7, registerCount: 2000);
        // Channel 1 at register 200 holds 0, 10 up to 190. Channel 2 at register 300 holds 1000
        // down to 981. The asserted min 0 and max 190 therefore come from channel 1's ramp.
        for (int i = 0; i < 20; i++)
        {
            прибор.HoldingRegisters[200 + i] = (ushort)(i * 10);
            прибор.HoldingRegisters[300 + i] = (ushort)(1000 - i);
        }
        // The .dfi names register 12 as BufferReadyAddress, and it holds 1 before either pass
        // runs.
        прибор.HoldingRegisters[12] = 1;
        var настройки = TcpSettings.For(прибор.Port);
        string папка = Directory.CreateTempSubdirectory().FullName;
        // The .dfi has the same base name and folder as the .mvd given in FullName. This is where
        // the parser finds it when UseDfiFile is on.
        File.WriteAllLines(Path.Combine(папка, "Привод.dfi"),
        [
            "[General]", "DeviceName = Привод", "[DataLog]", "Ch1_StartAddress = 200", "Ch2_StartAddress = 300", "BufferSize = 20",
            "AddressSetScreen = 10", "AddressSetPeriod = 11", "NumberOfScreens = 1", "BufferReadyAddress = 12", "Scr[2.0] = Ток", "Scr[2.1] = Напряжение",
        ]);
        var устройство = new Устройство("Привод", new ConnectionViewModel(настройки)) { FullName = Path.Combine(папка, "Привод.mvd") };
        устройство.Осцилл.UseDfiFile = true;
        Данные.Устройства = [устройство];
        Данные.Текущее_устройство = устройство;
        Данные.Состояние_приложения = new Состояние { Первая_кнопка_осциллографа_нажата = true, Вторая_кнопка_осциллографа_нажата = true };
        MainWindow.Поток_чтения = new BackgroundWorker();
        var окно = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
        var проход = typeof(MainWindow).GetMethod("Работа_работа_осциллографа", BindingFlags.Instance | BindingFlags.NonPublic)!;
        try
        {
            Осциллограф.DfiAndOscilloscopeParsing(устройство);
            var осцилл = устройство.Осцилл;
            Assert.Equal(((ushort)200, (ushort)300, 20), (осцилл.Адрес_первого_канала, осцилл.Адрес_второго_канала, осцилл.Размер_буфера));
            Assert.Equal(new[] { "Ток", "Напряжение" }, осцилл.Текущий_кейс.LineNames);

            // Without a link the settings write fails, and reading must not stay marked busy: writes wait on it.
            typeof(MainWindow).GetMethod("Запись_настроек_осциллографа", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(окно, null);
            Assert.False(Данные.Идёт_чтение);

            устройство.Connection.Connect();
            Assert.True(SpinWait.SpinUntil(() => устройство.Connection.HasCheckedConnect, 5000));
            // The first pass writes the case and its decimation, the next one reads the buffer.
            проход.Invoke(окно, null);
            // The Scr[2.x] lines make case 2 the current one. It is written to AddressSetScreen,
            // register 10, and decimation 1 goes to AddressSetPeriod, register 11.
            Assert.Equal(((ushort)2, (ushort)1), (прибор.HoldingRegisters[10], прибор.HoldingRegisters[11]));
            проход.Invoke(окно, null);

            var линии = осцилл.Линии_осциллографа;
            // X counts samples from 1 and Y is the raw register value, so channel 1 runs from (1,
            // 0) to (20, 190).
            Assert.Equal(Enumerable.Range(0, 20).Select(i => (i + 1.0, i * 10.0)), линии[0].Точки.Select(т => (т.X, т.Y)));
            Assert.Equal(Enumerable.Range(0, 20).Select(i => 1000.0 - i), линии[1].Точки.Select(т => т.Y));
            // A third line exists but holds no points, because the .dfi gives only two channel
            // addresses.
            Assert.Empty(линии[2].Точки);
            Assert.Equal((0.0, 190.0), (осцилл.Текущий_кейс.Линии_кейсов[0].Мин, осцилл.Текущий_кейс.Линии_кейсов[0].Макс));
        }
        finally
        {
            устройство.Connection.Dispose();
            MainWindow.Поток_чтения = null;
            Данные.Текущее_устройство = null;
            Данные.Состояние_приложения = null;
            // The recursive delete removes the .dfi together with the folder.
            Directory.Delete(папка, true);
        }
    }
}
