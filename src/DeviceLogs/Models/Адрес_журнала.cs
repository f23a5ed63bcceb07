using System;

namespace MViewer.DeviceLogs.Models;

/// <summary>
/// Address of one journal parameter in device registers.
/// </summary>
[Serializable]
public class Адрес_журнала
{
    /// <summary>
    /// Флаг, обозначающий что регистр содержит только один байт данных
    /// </summary>
	public bool Один_байт = false;
    /// <summary>
    /// Номер байта, если это требуется для списка регистров, который предварительно запрашивается из устройства
    /// </summary>
	public ushort Номер_байта = 0;
    /// <summary>
    /// Адрес переменной в устройстве
    /// </summary>
	public ulong Адрес_регистра = 0;
    /// <summary>
    /// Количество регистров для переменной
    /// </summary>
	public ushort Количество_регистров = 0;

	public Адрес_журнала()
	{
	}

	/// <summary>
	/// Optional arguments default to a full multi-byte register with byte number 0.
	/// </summary>
	public Адрес_журнала(ulong адрес_регистра, ushort количество_регистров, bool один_байт = false, ushort номер_байта = 0)
	{
		Адрес_регистра = адрес_регистра;
		Количество_регистров = количество_регистров;
		Один_байт = один_байт;
		Номер_байта = номер_байта;
    }
}
