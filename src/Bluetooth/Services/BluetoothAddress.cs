namespace MViewer.Bluetooth.Services;

/// <summary>
/// Адрес Bluetooth устройства (48 бит): сравнивается с числовым адресом Windows и выводится в
/// журнал как AA:BB:CC:DD:EE:FF.
/// </summary>
public readonly struct BluetoothAddress
{
    private readonly ulong _value;

    public BluetoothAddress(ulong value) => _value = value;

    /// <summary> Шесть байт адреса, старший первым </summary>
    public byte[] ToByteArrayBigEndian()
    {
        var bytes = new byte[6];
        for (var i = 0; i < 6; i++)
            bytes[i] = (byte)(_value >> (8 * (5 - i)));
        return bytes;
    }

    public static implicit operator ulong(BluetoothAddress address) => address._value;

    public override string ToString() => string.Join(":", ToByteArrayBigEndian().Select(b => b.ToString("X2")));
}
