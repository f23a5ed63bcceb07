/*
 * Shows a characteristic's value as text: Read fetches the bytes for Uuid through BleService and
 * decodes them as UTF-8 into Content.
 */
using MViewer.Base;
using MViewer.Bluetooth.Services;
using ReactiveUI.Fody.Helpers;
using System;
using System.Text;
using System.Threading.Tasks;

namespace MViewer.Bluetooth.Templates;

public class TextBlockViewModel : ViewModelBase, ICharacteristicViewModel
{
    public TextBlockViewModel()
    {
        Header = string.Empty;
        Content = string.Empty;
    }

    [Reactive] public string Header { get; set; }

    [Reactive] public string Content { get; private set; }

    public bool IsVisible => true;

    public Guid Uuid { get; set; }
    public BleService BleService { get; set; }

    public async Task Read()
    {
        // Read does nothing until BleService is assigned, and a null result from ReadAsync leaves
        // the previous Content unchanged.
        if (BleService is null)
        {
            return;
        }

        var data = await BleService.ReadAsync(Uuid);
        if (data is null)
        {
            return;
        }

        Content = Encoding.UTF8.GetString(data);
    }
}
