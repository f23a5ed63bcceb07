/*
 * Edits serial-port settings stored in one characteristic as three bytes, each an index into the
 * SerialPortExtensions baud rate, parity and stop-bits arrays. Read decodes the indices into
 * BaudRate, Parity and StopBits, and Write maps the current values back to indices and sends them.
 * CanWrite gates WriteCommand: any change to the three properties enables it, while a successful
 * read or write disables it.
 */
using DynamicData;
using MViewer.Base;
using MViewer.Bluetooth.Services;
using MViewer.Protocols.Common.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System;
using System.IO.Ports;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MViewer.Bluetooth.Templates;

public class UsartSettingsViewModel : ViewModelBase, ICharacteristicViewModel
{
    public UsartSettingsViewModel()
    {
        Header = string.Empty;
        BaudRate = 115200;
        Parity = Parity.None;
        StopBits = StopBits.One;

        WriteCommand = ReactiveCommand.CreateFromTask(Write, CanWrite);

        // WhenAnyValue also emits the current values when subscribed, so writing is enabled right
        // after construction.
        this.WhenAnyValue(x => x.BaudRate, x => x.Parity, x => x.StopBits)
            .Subscribe(_ =>
            {
                CanWrite.OnNext(true);
            });
    }

    private Subject<bool> CanWrite { get; } = new();

    [Reactive] public string Header { get; set; }

    [Reactive] public int BaudRate { get; set; }

    [Reactive] public Parity Parity { get; set; }

    [Reactive] public StopBits StopBits { get; set; }

    public bool IsVisible => true;

    public Guid Uuid { get; set; }

    public BleService BleService { get; set; }

    public ICommand WriteCommand { get; }

    public async Task Read()
    {
        if (BleService is null)
        {
            return;
        }

        var data = await BleService.ReadAsync(Uuid);
        if (data is null)
        {
            return;
        }

        // Any payload other than exactly three bytes is ignored. An index past the end of an array
        // gives the type's default through ElementAtOrDefault, so an out-of-range first byte sets
        // BaudRate to 0.
        if (data.Length != 3)
        {
            return;
        }
            
        BaudRate = SerialPortExtensions.BaudRatesArray.ElementAtOrDefault(data[0]);
        Parity = SerialPortExtensions.ParityArray.ElementAtOrDefault(data[1]);
        StopBits = SerialPortExtensions.StopBitsArray.ElementAtOrDefault(data[2]);
            
        // This has to come after the three assignments, because each assignment fires the
        // WhenAnyValue subscription and re-enables writing.
        CanWrite.OnNext(false);
    }

    private async Task Write()
    {
        if (BleService is null)
        {
            return;
        }

        var btrRateInt = Array.IndexOf(SerialPortExtensions.BaudRatesArray, BaudRate);
        var btrParity = SerialPortExtensions.ParityArray.IndexOf(Parity);
        var btrStopsBITS = SerialPortExtensions.StopBitsArray.IndexOf(StopBits);

        // A value that is not in its array gives -1, and then nothing is sent.
        if (btrRateInt == -1 || btrParity == -1 || btrStopsBITS == -1)
        {
            return;
        }

        var data = new byte[] { (byte)btrRateInt, (byte)btrParity, (byte)btrStopsBITS };
        var result = await BleService.WriteAsync(Uuid, data);
        if (result)
        {
            CanWrite.OnNext(false);
        }
    }
}
