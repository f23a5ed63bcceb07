/*
 * Holds the boolean flags and numeric arguments of one parameter, parsed from a config string by
 * SetFlags and written back by ToString as "|"-joined M_ tokens. When configType is Options,
 * SetFlags reads M_ flags, DT_ data types and macros with numbers in parentheses, and otherwise it
 * reads plain M_ tokens. SetFlags only sets fields and never clears them, so it adds to whatever
 * state is already there. Numeric fields use MaxValue to mean unset; ToString leaves unset values
 * out and never writes IsArray or ArrayLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MViewer.Конструктор.Models;

public struct ParameterFlags
{
    private const string ReadOnlyPattern = "M_RONLY";
    private const string HidePattern = "M_HIDE";
    private const string ProtectedPattern = "M_PWP";
    private const string LongPattern = "M_LONG";
    private const string MemoryPattern = "M_NVM";
    private const string SignedPattern = "M_SIGN";
    private const string PrecisionPattern = "M_PREC";
    private const string StringAddressPattern = "M_SADR";
    private const string IqPattern = "M_IQ";
    private const string ShowPattern = "M_SHOW";
    public const string ReservedPattern = "M_RSVD";
    private bool _isProtected;
    public bool IsLong;
    private bool _isMemory;
    public bool IsSigned;
    /// <summary>
    /// MaxValue means not given, so a parsed 255 looks the same as an absent value and ToString
    /// does not write it.
    /// </summary>
    public byte Precision;
    public ushort StringAddress;
    public ushort ArrayLength;
    public byte IqFormat;
    public bool IsReadOnly;
    public bool IsHide;
    public bool IsArray;

    /// <summary>
    /// Sets the sentinels; default(ParameterFlags) skips this constructor and leaves every numeric
    /// field 0, which ToString would then write, for example M_PREC(0).
    /// </summary>
    public ParameterFlags()
    {
        _isProtected = false;
        IsLong = false;
        _isMemory = false;
        IsSigned = false;
        Precision = byte.MaxValue;
        StringAddress = ushort.MaxValue;
        ArrayLength = ushort.MaxValue;
        IqFormat = byte.MaxValue;
        IsReadOnly = false;
        IsHide = false;
        IsArray = false;
    }

    public void SetFlags(string config, Type configType)
    {
        if (configType == typeof(Options))
        {
            if (config.Contains(Конструктор.Models.Flags.ReadOnly))
            {
                IsReadOnly = true;
            }

            if (config.Contains(Конструктор.Models.Flags.Hide))
            {
                IsHide = true;
            }

            if (config.Contains(Конструктор.Models.Flags.Password))
            {
                _isProtected = true;
            }

            // 32-bit and float types count as long; "DT_UINT32" does not contain "DT_INT32", so
            // the signed test below leaves unsigned types unsigned.
            if (config.Contains(DataType.Int32) ||
                config.Contains(DataType.UInt32) ||
                config.Contains(DataType.Float))
            {
                IsLong = true;
            }

            if (config.Contains(MemoryPattern))
            {
                _isMemory = true;
            }

            if (config.Contains(DataType.Int8) ||
                config.Contains(DataType.Int16) ||
                config.Contains(DataType.Int32) ||
                config.Contains(DataType.Float))
            {
                IsSigned = true;
            }

            if (config.Contains(Macros.Prec))
            {
                // For M_PREC(300), byte.TryParse fails and Precision stays 255; a bare M_PREC
                // without parentheses changes nothing.
                var precision = Regex.Match(config, $@"{Macros.Prec}\(([0-9]+)\)");
                if (precision.Success && byte.TryParse(precision.Groups[1].Value, out var value))
                {
                    Precision = value;
                }
            }

            // M_ARRAY_CH is tested first because it contains M_ARRAY; IsArray is set even without
            // a length, which leaves ArrayLength at 65535.
            if (config.Contains(Macros.CharArray))
            {
                IsArray = true;
                var arrayLength = Regex.Match(config, $@"{Macros.CharArray}\(([0-9]+)\)");
                if (arrayLength.Success && ushort.TryParse(arrayLength.Groups[1].Value, out var value))
                {
                    ArrayLength = value;
                }
            }
            else if (config.Contains(Macros.Array))
            {
                IsArray = true;
                var arrayLength = Regex.Match(config, $@"{Macros.Array}\(([0-9]+)\)");
                if (arrayLength.Success && ushort.TryParse(arrayLength.Groups[1].Value, out var value))
                {
                    ArrayLength = value;
                }
            }

            if (config.Contains(Macros.Iq))
            {
                // Accepts both M_IQ(24) and M_IQ24 and prefers the form with parentheses; any
                // digits found set signed and long, even when the number does not fit in a byte.
                var ipFormat = Regex.Match(config, $@"{Macros.Iq}\(([0-9]+)\)");
                var ipFormat2 = Regex.Match(config, $@"{Macros.Iq}([0-9]+)");
                var match = ipFormat.Success ? ipFormat :
                    ipFormat2.Success ? ipFormat2 : null;

                if (match != null)
                {
                    if (byte.TryParse(match.Groups[1].Value, out var value))
                        IqFormat = value;
                    IsSigned = true;
                    IsLong = true;
                }
            }

            // M_STRING takes precedence over M_UNION; either number goes into StringAddress, which
            // ToString writes as M_SADR(n).
            if (config.Contains(Macros.String))
            {
                var stringAddress = Regex.Match(config, $@"{Macros.String}\(([0-9]+)\)");
                if (stringAddress.Success && ushort.TryParse(stringAddress.Groups[1].Value, out var value))
                {
                    StringAddress = value;
                }
            }
            else if (config.Contains(Macros.Union))
            {
                var stringAddress = Regex.Match(config, $@"{Macros.Union}\(([0-9]+)\)");
                if (stringAddress.Success && ushort.TryParse(stringAddress.Groups[1].Value, out var value))
                {
                    StringAddress = value;
                }
            }

            // Options configs stop here, so M_LONG, M_SIGN, M_SADR, M_SHOW and M_RSVD are not read
            // for them.
            return;
        }

        if (config.Contains(ReadOnlyPattern))
        {
            IsReadOnly = true;
        }

        if (config.Contains(HidePattern))
        {
            IsHide = true;
        }

        if (config.Contains(ProtectedPattern))
        {
            _isProtected = true;
        }

        if (config.Contains(LongPattern))
        {
            IsLong = true;
        }

        if (config.Contains(MemoryPattern))
        {
            _isMemory = true;
        }

        if (config.Contains(SignedPattern))
        {
            IsSigned = true;
        }

        // M_SHOW and M_RSVD both reduce to read-only, which ToString writes back as M_RONLY.
        if (config.Contains(ShowPattern))
        {
            IsReadOnly = true;
        }

        if (config.Contains(ReservedPattern))
        {
            IsReadOnly = true;
        }

        if (config.Contains(PrecisionPattern))
        {
            var precision = Regex.Match(config, $@"{PrecisionPattern}\(([0-9]+)\)");
            if (precision.Success && byte.TryParse(precision.Groups[1].Value, out var value))
            {
                Precision = value;
            }
        }

        if (config.Contains(IqPattern))
        {
            var ипFormat = Regex.Match(config, $@"{IqPattern}\(([0-9]+)\)");
            var ipFormat2 = Regex.Match(config, $@"{IqPattern}([0-9]+)");
            var match = ипFormat.Success ? ипFormat :
                ipFormat2.Success ? ipFormat2 : null;

            if (match != null)
            {
                if (byte.TryParse(match.Groups[1].Value, out var value))
                    IqFormat = value;
                IsSigned = true;
                IsLong = true;
            }
        }

        if (config.Contains(StringAddressPattern))
        {
            var stringAddress = Regex.Match(config, $@"{StringAddressPattern}\(([0-9]+)\)");
            if (stringAddress.Success && ushort.TryParse(stringAddress.Groups[1].Value, out var value))
            {
                StringAddress = value;
            }
        }
    }

    /// <summary>
    /// Joins the set flags in the order below with "|" and removes the trailing separator;
    /// protected, read-only and Precision 2 give "M_PWP|M_RONLY|M_PREC(2)", and no flags give an
    /// empty string.
    /// </summary>
    public override string ToString()
    {
        var patterns = new List<string>();

        if (_isProtected)
        {
            patterns.Add(ProtectedPattern);
        }

        if (IsLong)
        {
            patterns.Add(LongPattern);
        }

        if (IsReadOnly)
        {
            patterns.Add(ReadOnlyPattern);
        }

        if (IsHide)
        {
            patterns.Add(HidePattern);
        }

        if (_isMemory)
        {
            patterns.Add(MemoryPattern);
        }

        if (IsSigned)
        {
            patterns.Add(SignedPattern);
        }

        if (Precision != byte.MaxValue)
        {
            patterns.Add($"{PrecisionPattern}({Precision})");
        }

        if (StringAddress != ushort.MaxValue)
        {
            patterns.Add($"{StringAddressPattern}({StringAddress})");
        }

        if (IqFormat != byte.MaxValue)
        {
            patterns.Add($"{IqPattern}({IqFormat})");
        }

        var result = patterns.Aggregate(string.Empty, (current, item) => current + item + "|");
        return result.Length > 0 ? result.Remove(result.Length - 1, 1) : result;
    }
}
