using System;
using ReactiveUI;

namespace MViewer.DeviceLogs.Models;

/// <summary>
/// Journal state read from a device. Only Версия_журнала raises change notifications; the other
/// setters assign silently, so bindings to them do not refresh.
/// </summary>
[Serializable]
public class Класс_журнала : ReactiveObject
{
	private bool _isExist = false;
	private uint _rowsCount = 0;
	private byte _logVersion = 0;
	private ushort _rowMaxSize = 0;
	private uint _configAddress = 0;
	private ushort _configItemsCount = 0;
	
	public byte Версия_журнала
	{
		get => _logVersion;
		set
		{
			this.RaiseAndSetIfChanged(ref _logVersion, value);
		}
	}
    /// <summary>
    /// Адреса настройки журнала в устройстве
    /// </summary>
    public Адреса_журнала Адреса
	{
        get => _addresses;
        set => _addresses = value;
    }
    /// <summary>
    /// Null until addresses are built for a supported version.
    /// </summary>
    private Адреса_журнала _addresses = null;
    /// <summary>
    /// Начальный адрес конфигурации журнала в устройстве
    /// </summary>
    public uint Адрес_конфигурации 
    {
        get => _configAddress; 
        set
        {
            _configAddress = value;
        } 
    }
	/// <summary>
	/// Признак наличия журнала в устройстве
	/// </summary>
	public bool Журнал_присутствует 
	{
        get => _isExist;
        set 
        { 
            _isExist = value;
        } 
    }
	/// <summary>
	/// Количество записей в журнале
	/// </summary>
	public uint Количество_записей_журнала 
	{ 
        get => _rowsCount;
		set 
        {
            _rowsCount = value;

        } 
    }
	/// <summary>
	/// Количество элементов в конфигурации
	/// </summary>
	public ushort Количество_элементов_конфигурации 
    {
        get => _configItemsCount;
        set 
        { 
            _configItemsCount = value;
        } 
    }
	/// <summary>
	/// Максимальный размер строки журнала
	/// </summary>
	public ushort Максимальный_размер_строки_журнала 
    { 
        get => _rowMaxSize;
		set 
        {
            _rowMaxSize = value;

        } 
    }
}
