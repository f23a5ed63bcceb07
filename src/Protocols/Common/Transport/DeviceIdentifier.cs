/*
 * Names one device on a shared channel by kind and number; two identifiers are equal only when
 * both match, and the default value has Kind.None, which ToString shows as a dash.
 */
namespace MViewer.Protocols.Common.Transport;

/// <summary> Адрес устройства на общем канале: Modbus Unit ID или идентификатор ответа CAN </summary>
public readonly struct DeviceIdentifier : IEquatable<DeviceIdentifier>
{
    public enum Kind : byte
    {
        None,
        ModbusUnit,
        Can
    }

    private DeviceIdentifier(Kind type, uint value)
    {
        Type = type;
        Value = value;
    }

    public Kind Type { get; }

    public uint Value { get; }

    public static DeviceIdentifier ModbusUnit(byte unitId) => new(Kind.ModbusUnit, unitId);

    public static DeviceIdentifier Can(uint responseId) => new(Kind.Can, responseId);

    public bool Equals(DeviceIdentifier other) => Type == other.Type && Value == other.Value;

    public override bool Equals(object obj) => obj is DeviceIdentifier other && Equals(other);

    /// <summary>
    /// Kind lands in bits 29 and 30, so for numbers below 2^29 a Modbus unit and a CAN ID with the
    /// same number hash differently.
    /// </summary>
    public override int GetHashCode() => ((int)Type << 29) ^ (int)Value;

    public override string ToString() => Type == Kind.None ? "-" : $"{Type} {Value}";
}
