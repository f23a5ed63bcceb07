/*
 * Identifies a target parameter by device number, address, tag and global index, as a value with
 * equality and hashing, so a second signal on the same parameter can be detected. From builds the
 * key from a device and parameter, substituting -1 or empty strings for null objects or members.
 * The device name is stored and shown by ToString but takes no part in equality.
 */
using System;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.SignalGenerator.Models
{
    /// <summary>
    /// Стабильный ключ параметра для запрета запуска двух сигналов на одном параметре.
    /// </summary>
    public readonly struct SignalTargetKey : IEquatable<SignalTargetKey>
    {
        public SignalTargetKey(int deviceNumber, string deviceName, string parameterAddress, string parameterTag, int parameterIndex)
        {
            DeviceNumber = deviceNumber;
            // Null strings become empty, so equality and hashing of constructed keys never see
            // null.
            DeviceName = deviceName ?? string.Empty;
            ParameterAddress = parameterAddress ?? string.Empty;
            ParameterTag = parameterTag ?? string.Empty;
            ParameterIndex = parameterIndex;
        }

        public int DeviceNumber { get; }
        public string DeviceName { get; }
        public string ParameterAddress { get; }
        public string ParameterTag { get; }
        public int ParameterIndex { get; }

        public static SignalTargetKey From(Устройство device, Parameter parameter)
        {
            return new SignalTargetKey(
                parameter?.Номер_устройства ?? -1,
                device?.Название ?? string.Empty,
                parameter?.Адрес ?? string.Empty,
                parameter?.Тэг ?? string.Empty,
                parameter?.Индекс_среди_всех_параметров ?? -1);
        }

        /// <summary>
        /// Ordinal comparison means addresses or tags that differ only in case are different
        /// targets. DeviceName is ignored, so renaming a device does not change the key.
        /// </summary>
        public bool Equals(SignalTargetKey other)
        {
            return DeviceNumber == other.DeviceNumber
                   && ParameterIndex == other.ParameterIndex
                   && string.Equals(ParameterAddress, other.ParameterAddress, StringComparison.Ordinal)
                   && string.Equals(ParameterTag, other.ParameterTag, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is SignalTargetKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same fields as Equals, so equal keys hash equally; unchecked lets the
                // multiplications wrap instead of throwing.
                var hash = DeviceNumber;
                hash = hash * 397 ^ StringComparer.Ordinal.GetHashCode(ParameterAddress);
                hash = hash * 397 ^ StringComparer.Ordinal.GetHashCode(ParameterTag);
                hash = hash * 397 ^ ParameterIndex;
                return hash;
            }
        }

        public override string ToString()
        {
            return $"{DeviceNumber}|{DeviceName}|{ParameterAddress}|{ParameterTag}|{ParameterIndex}";
        }
    }
}
