using System;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Events;

namespace MViewer.Services.Protocols;

/// <summary>
/// Интерфейс для описания протоколов, использующихся в приложении
/// </summary>
public interface IApplicationProtocol: IDisposable
{
    /// <summary> Протокол коммуникации</summary>
    ICommunicationProtocol CommunicationProtocol { get; }
    
    /// <summary> Признак освобождения ресурсов</summary>
    bool IsDisposed { get; }
    
    /// <summary> Событие завершения выполнения операции</summary>
    IObservable<ProtocolEventArgs> OperationComplete { get; }

    /// <summary> Количество попыток</summary>
    int RetriesCount { get; set; }

    /// <summary> Пауза между попытками </summary>
    int WaitToRetryMilliseconds { get; set; }
    
    /// <summary> Прочитать значения регистров устройства</summary>
    byte[] ReadHoldingRegisters(ushort address, ushort registersCount);

    /// <summary> Записать значение в регистр устройства</summary>
    void WriteSingleRegister(ushort address, ushort value);

    /// <summary> Записать значение в несколько регистров устройства</summary>
    ProtocolEventArgs WriteMultipleRegisters(ushort address, byte[] data);

    /// <summary> Прочитать информацию об устройстве</summary>
    byte[] ReadDeviceInformation();
    
    /// <summary> Прочитать файловые данные</summary>
    byte[] ReadFileRecord(uint recordNumber, byte recordLength);

    /// <summary> Прочитать файловые данные</summary>
    CommunicationResult<byte[]> TryReadFileRecord(uint recordNumber, byte recordLength);
}
