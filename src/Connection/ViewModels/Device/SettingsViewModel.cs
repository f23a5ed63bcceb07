/*
 * Holds the editable connection settings for a device: four numeric limits plus one view model per
 * protocol model, with the chosen protocol stored in the model as its position in Protocols. The
 * constructor copies values from SettingsModel, wraps each protocol model in a matching view
 * model, restores the selection and wires up validation. ChangeModel writes edits back to the
 * model, and RevertModel reloads them from it. Property changes inside protocol view models are
 * raised again on this object, and one CompositeDisposable owns the subscriptions and the protocol
 * view models.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;
using MViewer.Base;
using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Protocol;
using MViewer.Connection.ViewModels.Transport;
using MViewer.Core.Extensions;
using MoreLinq;

namespace MViewer.Connection.ViewModels.Device;

public class SettingsViewModel: ReactiveValidationObject, IViewModel<SettingsModel>
{
    #region Private properties

    /// <summary>
    /// Owns every subscription, validation rule and protocol view model created in the constructor,
    /// so one Dispose call releases them all.
    /// </summary>
    private readonly CompositeDisposable _disposables = new();
    
    #endregion // Private properties
    
    #region Properties

    /// <summary>
    /// Количество попыток переподключения
    /// </summary>
    [Reactive]
    public int RetriesCount { get; set; }

    /// <summary>
    /// Пауза между запросами
    /// </summary>
    [Reactive]
    public int RequestPause { get; set; }

    /// <summary>
    /// Максимальное количество байт при запросе
    /// </summary>
    [Reactive]
    public int MaxReadBytes { get; set; }
    
    /// <summary>
    /// Время ожидания ответа на запрос
    /// </summary>
    [Reactive]
    public int ConnectionTimeout { get; set; }
    
    /// <summary>
    /// Выбранный протокол и его параметры
    /// </summary>
    [Reactive]
    public IProtocolViewModel? SelectedProtocol { get; set; }
    
    /// <summary>
    /// Объект, отвечающий за валидацию настроек
    /// </summary>
    [Reactive]
    public bool IsValidSettings { get; private set; }
    
    /// <summary>
    /// Объект, отвечающий за валидацию настроек протоколов
    /// </summary>
    [Reactive]
    public bool IsValidProtocolSettings { get; private set; }

    /// <summary>
    /// Объект, отвечающий за валидацию настроек интерфейсов
    /// </summary>
    [Reactive]
    public bool IsValidTransportSettings { get; private set; }

    /// <summary>
    /// Список настроек протоколов
    /// </summary>
    public ObservableCollection<IProtocolViewModel> Protocols { get; }

    /// <summary>
    /// Модель настроек
    /// </summary>
    public SettingsModel Model { get; }
    
    #endregion // Properties

    #region Methods

    /// <summary>
    /// Перенесите значения из модели просмотра в модель данных
    /// </summary>
    public void ChangeModel()
    {
        // Values are copied as they stand; the ranges checked in the constructor are only reported
        // through validation and are not enforced here.
        Model.RetriesCount = RetriesCount;
        Model.RequestPause = RequestPause;
        Model.MaxReadBytes = MaxReadBytes;
        Model.ConnectionTimeout = ConnectionTimeout;
        
        // Clearing first leaves exactly one entry, so the reading code only ever looks at index 0.
        Model.ProtocolConfig.SelectedIndexes.Clear();
        // IndexOf returns -1 when nothing is selected, and RevertModel and the constructor map a
        // negative index to the first protocol.
        Model.ProtocolConfig.SelectedIndexes.Add(Protocols.IndexOf(SelectedProtocol));
        
        foreach (var protocol in Protocols)
        {
            // Every protocol, not just the selected one, pushes its edits into its own model.
            protocol?.ChangeModel();
        }
    }

    /// <summary>
    /// Перенести значения из модели данных в модель просмотра
    /// </summary>
    public void RevertModel()
    {
        // Unsaved edits are discarded by reading every value back from Model.
        RetriesCount = Model.RetriesCount;
        RequestPause = Model.RequestPause;
        MaxReadBytes = Model.MaxReadBytes;
        ConnectionTimeout = Model.ConnectionTimeout;
        
        var selectedIndexes = Model.ProtocolConfig.SelectedIndexes;
        
        // The stored index is clamped into range: with 4 protocols, 7 selects the last one, -1 the
        // first, and 2 selects Protocols[2].
        if (selectedIndexes.Count > 0)
        {
            if (selectedIndexes[0] >= Protocols.Count)
            {
                SelectedProtocol = Protocols.LastOrDefault();
            }
            else if (selectedIndexes[0] < 0)
            {
                SelectedProtocol = Protocols.FirstOrDefault();
            }
            else
            {
                SelectedProtocol = Protocols[selectedIndexes[0]];
            }
        }
        else
        {
            SelectedProtocol = SelectedProtocol;
        }
        
        // Each protocol view model reloads its own values and transports from its model.
        foreach (var protocol in Protocols)
        {
            protocol?.RevertModel();
        }
    }
    #endregion // Methods
    
    #region IDisposable

    /// <summary>
    /// The selected protocol is disposed first, then the composite with all subscriptions and
    /// protocol view models, then the base validation object.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        SelectedProtocol?.Dispose();
        _disposables.Dispose();

        base.Dispose(disposing);
    }
    
    #endregion // IDisposable
    
    #region Constructors

    public SettingsViewModel(SettingsModel model): base(null)
    {
        // Модель настроек прибора
        Model = model;

        // Количество попыток переподключения
        RetriesCount = model.RetriesCount;

        // Пауза между запросами
        RequestPause = model.RequestPause;

        // Максимальное количество байт при запросе
        MaxReadBytes = model.MaxReadBytes;

        // Время ожидания ответа на запрос
        ConnectionTimeout = model.ConnectionTimeout;

        // Список настроек подключения
        Protocols = new ObservableCollection<IProtocolViewModel>();
        
        // Копирование списка настроек подключения
        for (var i = 0; i < ProtocolConfig.Names.Length; i++)
        {
            // Can3ConfigModel derives from CanConfigModel, so its arm has to come before the
            // CanConfigModel arm or CAN 3 models would get the plain CAN view model; models of an
            // unmatched type become null.
            var viewModel = model.ProtocolConfig.GetModel(i) switch
            {
                ModbusRtuConfigModel  m => (IProtocolViewModel) new ModbusRtuConfigViewModel  (m),
                ModbusTcpConfigModel  m => new ModbusTcpConfigViewModel  (m),
                CanCanableConfigModel m => new CanCanableConfigViewModel (m),
                Can3ConfigModel       m => new Can3ConfigViewModel       (m),
                CanConfigModel        m => new CanConfigViewModel        (m),
                _                       => null,
            };

            // Null results are skipped, so positions in Protocols count only the added view
            // models, and SelectedIndexes refer to these positions.
            if (viewModel is ReactiveObject r)
            {
                // Для последовательного порта подключения каналы CAN адаптеров должны иметь общие настройки
                viewModel.Transports
                    .OfType<SerialPortConfigViewModel>()
                    .ForEach(x => x.WithSharedConfig());
                
                // Обратная связь изменения модели
                r.Changed.Subscribe(x => this.RaisePropertyChanged(x.PropertyName))
                    .DisposeWith(_disposables);
            
                // Список настроек протоколов
                Protocols.Add(viewModel);

                // Освобождение модели просмотра протокола 
                _disposables.Add(viewModel);
            }
        }

        // Same clamping as in RevertModel; when no index was stored, the first protocol is chosen,
        // or null if the list is empty.
        var index = model.ProtocolConfig.SelectedIndexes;
        
        // Выбранный для подключения протокол и его параметры
        SelectedProtocol = (index.Count > 0) switch
        {
            true when index[0] >=  Protocols.Count =>  Protocols.Last (),
            true when index[0] <  0                =>  Protocols.First(),
            true                                   =>  Protocols[index[0]],
            false                                  =>  Protocols.FirstOrDefault()
        };
        
        // Проверка правильности заполнения количества попыток переподключения
        IObservable<bool> validRetryObservable = 
            this.WhenAnyValue(x => x.RetriesCount, (int x) => x >= 0 && x <= 10);

        // The message appears while the observable reports false; here RetriesCount must lie in
        // 0..10, both ends included.
        this.ValidationRule(
                x => x.RetriesCount,
                validRetryObservable,
                "Значение должно быть в диапазоне от 0 до 10")
            .DisposeWith(_disposables);

        // Проверка правильности заполнения паузы между запросами 
        var validRequestPauseObservable =
            this.WhenAnyValue(x => x.RequestPause, (x) => x >= 0 && x <= 60000);

        // RequestPause passes from 0 through 60000; for example 60001 marks the field invalid.
        this.ValidationRule(
                x => x.RequestPause,
                validRequestPauseObservable,
                "Значение должно быть в диапазоне от 0 до 60000")
            .DisposeWith(_disposables);

        // Проверка правильности заполнения количества байт запроса
        var validMaxReadBytesObservable =
            this.WhenAnyValue(x => x.MaxReadBytes, (int x) => x >= 2 && x <= 240);

        // MaxReadBytes must be 2..240, so 1 fails and 240 passes.
        this.ValidationRule(
                x => x.MaxReadBytes,
                validMaxReadBytesObservable,
                "Значение должно быть в диапазоне от 2 до 240")
            .DisposeWith(_disposables);

        // Проверка правильности заполнения времени ожидания ответа на запрос
        var validChunkSendingIntervalObservable =
            this.WhenAnyValue(x => x.ConnectionTimeout, (int x) => x >= 1 && x <= 60000);

        // ConnectionTimeout must be at least 1, so a zero timeout is rejected.
        this.ValidationRule(
                x => x.ConnectionTimeout,
                validChunkSendingIntervalObservable,
                "Значение должно быть в диапазоне от 1 до 60000")
            .DisposeWith(_disposables);

        // Проверка правильности заполнения настроек протоколов
        var validProtocolObservable = 
            Protocols
                .Select(protocol => protocol.IsValid())
                .ToList()
                .Let(validObservables =>
                {
                    // CombineLatest waits until every protocol's observable has emitted once, and
                    // All yields true only if each is valid; with no protocols,
                    // Observable.Return(true) supplies a single true instead.
                    return validObservables.Count != 0
                        ? validObservables.CombineLatest().Select(results => results.All(x => x))
                        : Observable.Return(true);
                });

        // The result is mirrored into IsValidProtocolSettings so that views can bind to a plain
        // property.
        validProtocolObservable
            .Subscribe(x => IsValidProtocolSettings = x)
            .DisposeWith(_disposables);
        
        // Being tied to no property, this rule affects only the object's overall validation state
        // and message list.
        this.ValidationRule(
                validProtocolObservable,
                "Некорректная конфигурация одного или нескольких протоколов")
            .DisposeWith(_disposables);

        // Проверка правильности заполнения настроек интерфейсов
        var validTransportObservable = 
            Protocols
                .SelectMany(protocol => protocol.Transports)
                .Select(transport => transport.IsValid())
                .ToList()
                .Let(validObservables =>
                {
                    // Transports are gathered from all protocols, not only the selected one, so an
                    // invalid transport on an unselected protocol still makes this false.
                    return validObservables.Count != 0
                        ? validObservables.CombineLatest().Select(results => results.All(x => x))
                        : Observable.Return(true);
                });

        // The result is mirrored into IsValidTransportSettings for binding.
        validTransportObservable
            .Subscribe(x => IsValidTransportSettings = x)
            .DisposeWith(_disposables);
        
        // The IsValidSettings combination below uses only the four numeric checks; protocol and
        // transport validity are published only through their own flags and rules.
        this.ValidationRule(
                validTransportObservable,
                "Некорректная конфигурация одного или нескольких интерфейсов")
            .DisposeWith(_disposables);

        // Проверка всех условий валидации 
        new[] 
        {
            validRetryObservable,
            validRequestPauseObservable,
            validMaxReadBytesObservable,
            validChunkSendingIntervalObservable,
        }
            .CombineLatest()
            .Select(values => values.All(valid => valid))
            .Subscribe(valid => IsValidSettings = valid)
            .DisposeWith(_disposables);
    }
    #endregion // Constructors
}
