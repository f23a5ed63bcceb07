/*
 * Turns a CommunicationError into a short display label and into a coarse CommunicationErrorKind.
 * Format checks timeouts first, then Modbus exception codes, then custom-function exceptions, then
 * the error category. Protocol errors are labelled by searching exception messages for known
 * phrases. Classify ranks device-reported Modbus exceptions ahead of the category.
 */
using System.Globalization;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Modbus;
using NModbus;

namespace MViewer.Services.Protocols;

public static class CommunicationErrorFormatter
{
    /// <summary>
    /// Checked in order and the first match wins, so the specific phrases must stay ahead of the
    /// generic "Unexpected" entry.
    /// </summary>
    private static readonly (string Needle, string Label)[] ProtocolErrorLabels =
    [
        ("Checksums failed to match", "CRC"),
        ("unexpected Function Code", "Чужая функция"),
        ("неожиданным кодом функции", "Чужая функция"),
        ("slave address does not match", "Чужой адрес"),
        ("expected transaction ID", "Чужой ID"),
        ("Read resulted in 0 bytes", "Обрыв чтения"),
        ("Unexpected byte count", "Длина ответа"),
        ("Unexpected", "Неверный ответ"),
        ("not supported", "Не поддерж.")
    ];


    public static string? Format(
        CommunicationError? error,
        int timeoutMilliseconds,
        bool fullModbusNames = false)
    {
        if (error == null)
            return null;

        switch (error.Category)
        {
            case CommunicationErrorCategory.Timeout:
                // Timeouts are handled before any Modbus code check. The label adds seconds with
                // up to three decimals: 2500 ms gives "Таймаут 2.5 с", while zero or a negative
                // value gives the bare word.
                return timeoutMilliseconds <= 0
                    ? "Таймаут"
                    : "Таймаут " + (timeoutMilliseconds / 1000.0).ToString("0.###", CultureInfo.InvariantCulture) + " с";
        }

        // A Modbus exception code is shown as hex: code 2 gives "0x02", or "0x02 - ILLEGAL DATA
        // ADDRESS" when full names are requested.
        if (ModbusExceptionCodes.TryGet(error.Exception, out byte code))
            return FormatModbusCode(code, fullModbusNames);

        if (error.Exception is ModbusCustomFunctionException)
            return "Mb";

        return error.Category switch
        {
            CommunicationErrorCategory.Canceled => "Отмена",
            CommunicationErrorCategory.TransportDisconnected => "Нет связи",
            CommunicationErrorCategory.DeviceUnavailable => "Недоступно",
            CommunicationErrorCategory.ProtocolError => FormatProtocolError(error.Exception),
            CommunicationErrorCategory.CorruptedResponse => "Битый ответ",
            CommunicationErrorCategory.UnsupportedAddress => "Нет адреса",
            CommunicationErrorCategory.InterfaceSettingsConflict => "Конфликт",
            _ => "Ошибка"
        };
    }

    public static CommunicationErrorKind? Classify(CommunicationError? error)
    {
        if (error == null)
            return null;

        // Exceptions reported by the device count as device errors unless they are gateway errors,
        // which fall through to the category mapping.
        if ((error.Exception is SlaveException || error.Exception is ModbusAcknowledgeException ||
             error.Exception is ModbusCustomFunctionException)
            && !ModbusExceptionCodes.IsGatewayError(error.Exception))
        {
            return CommunicationErrorKind.DeviceError;
        }

        return error.Category switch
        {
            CommunicationErrorCategory.Timeout => CommunicationErrorKind.Timeout,
            CommunicationErrorCategory.TransportDisconnected
                or CommunicationErrorCategory.DeviceUnavailable
                or CommunicationErrorCategory.InterfaceSettingsConflict => CommunicationErrorKind.NoConnection,
            CommunicationErrorCategory.ProtocolError
                or CommunicationErrorCategory.CorruptedResponse => CommunicationErrorKind.InvalidResponse,
            CommunicationErrorCategory.UnsupportedAddress => CommunicationErrorKind.UnsupportedAddress,
            _ => CommunicationErrorKind.Other
        };
    }

    private static string FormatModbusCode(byte code, bool fullName)
    {
        if (fullName)
        {
            string? name = ModbusExceptionName(code);
            if (name != null)
                return $"0x{code:X2} - {name}";
        }

        // Codes with no known name, such as 7 or 9, fall back to the bare hex form even when full
        // names are requested.
        return $"0x{code:X2}";
    }

    private static string? ModbusExceptionName(byte code) => code switch
    {
        1 => "ILLEGAL FUNCTION",
        2 => "ILLEGAL DATA ADDRESS",
        3 => "ILLEGAL DATA VALUE",
        4 => "SERVER DEVICE FAILURE",
        5 => "ACKNOWLEDGE",
        6 => "SERVER DEVICE BUSY",
        8 => "MEMORY PARITY ERROR",
        10 => "GATEWAY PATH UNAVAILABLE",
        11 => "GATEWAY TARGET DEVICE FAILED TO RESPOND",
        _ => null
    };

    private static string FormatProtocolError(Exception? exception)
    {
        // Walks from the outer exception inward and tries every phrase on each level before moving
        // to its inner exception. With no match, a NotSupportedException still gets the "Не
        // поддерж." label.
        for (Exception? current = exception; current is not null; current = current.InnerException)
        {
            foreach ((string needle, string label) in ProtocolErrorLabels)
            {
                if (current.Message.IndexOf(needle, StringComparison.OrdinalIgnoreCase) >= 0)
                    return label;
            }
        }

        return exception is NotSupportedException ? "Не поддерж." : "Протокол";
    }
}
