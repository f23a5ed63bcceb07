using System;

namespace MViewer.DeviceLogs.Models;

/// <summary>
/// Register addresses of the journal settings; every field stays null until a version handler fills
/// it.
/// </summary>
[Serializable]
public class Адреса_журнала
{
    /// <summary>
    /// Адрес параметра Команда
    /// </summary>
	public Адрес_журнала Команда = null;
	/// <summary>
	/// Адрес параметра Элементы конфигурации
	/// </summary>
	public Адрес_журнала Элементы_конфигурации = null;
	/// <summary>
	/// Адрес параметра Количество элементов конфигурации
	/// </summary>
	public Адрес_журнала Количество_элементов_конфигурации = null;
	/// <summary>
	/// Адрес параметра Максимальный размер записи в байтах
	/// </summary>
	public Адрес_журнала Максимальный_размер_записи_в_байтах = null;
	/// <summary>
	/// Адрес параметра Текущее количество записей в журнале
	/// </summary>
	public Адрес_журнала Текущее_количество_записей_в_журнале = null;
	/// <summary>
	/// Адрес параметра Текущее количество записей в журнале 2
	/// </summary>
	public Адрес_журнала Текущее_количество_записей_в_журнале_2 = null;

}
