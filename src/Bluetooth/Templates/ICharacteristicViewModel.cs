using System;
using System.Threading.Tasks;
using MViewer.Base;
using MViewer.Bluetooth.Services;
using ReactiveUI;
using Splat;

namespace MViewer.Bluetooth.Templates;

/// <summary>
/// Implementations combine a view model, ReactiveUI change notification and Splat logging in one
/// contract.
/// </summary>
public interface ICharacteristicViewModel: IViewModel, IReactiveObject, IEnableLogger
{
    /// <summary> Признак отображения характеристики</summary>
    bool IsVisible { get; }
    /// <summary> Заголовок характеристики</summary>
    string Header { get; set; }
    /// <summary> Идентификатор характеристики</summary>
    Guid Uuid { get; set; }
    /// <summary> Сервис управления bluetooth</summary>
    BleService BleService { get; set; }
    /// <summary> Чтение характеристики</summary>
    Task Read();
}
