/*
 * Turns a parameter config string into a view (number base), a value type and a set of flags, and
 * writes them back as MT_ and M_ tokens. When configType is Options the string is read as NF_,
 * VT_, DT_ and M_ tokens, and otherwise as MT_ tokens; SetTypeDefault and ParameterFlags.SetFlags
 * branch on the same test. Tokens are found by substring search, so the order of each else-if
 * chain decides which token wins when several appear. ToString does not look at configType, so an
 * Options-dialect input is written back in the MT_ dialect.
 */
using System;

namespace MViewer.Конструктор.Models;

public class ParameterConfig
{
    /// <summary>
    /// A mutable struct kept in a field, so Flags.SetFlags in the constructor changes this
    /// instance; as a property, the call would change a copy.
    /// </summary>
    public ParameterFlags Flags;
    public ParameterType Type;
    public ParameterView View;

    private const string DecimalPattern = "MT_DEC";
    private const string StringPattern = "MT_STR";
    private const string UnionPattern = "MT_UNION";
    private const string TimePattern = "MT_TIME";
    private const string DatePattern = "MT_DATE";
    private const string BinaryPattern = "MT_BIN";
    private const string HexadecimalPattern = "MT_HEX";
    private const string ReservedTypePattern = "MT_RSVD";
    private const string FloatPattern = "MT_FLOAT";
    private const string IpPattern = "MT_IP";
    private const string MacPattern = "MT_MAC";
    private readonly Type _configType;

    public ParameterConfig(string config, Type configType)
    {
        // Defaults kept when no token matches: decimal view and a plain number.
        View = ParameterView.Decimal;
        Type = ParameterType.Number;
        Flags = new ParameterFlags();
        _configType = configType;

        SetTypeDefault(config);
        Flags.SetFlags(config, configType);
    }

    private void SetTypeDefault(string config)
    {
        if (_configType == typeof(Options))
        {
            // NF_ tokens set only the view; a VT_MAC or M_MAC match below overrides it to
            // hexadecimal.
            if (config.Contains(Конструктор.Models.NumberFormat.Bin))
            {
                View = ParameterView.Binary;
            }
            else if (config.Contains(Конструктор.Models.NumberFormat.Hex))
            {
                View = ParameterView.Hexadecimal;
            }

            // The first matching branch wins; CharArray is tested before Array because
            // "M_ARRAY_CH" contains "M_ARRAY".
            if (config.Contains(ViewType.String) || config.Contains(Macros.String))
            {
                Type = ParameterType.String;
            }
            else if (config.Contains(Macros.CharArray))
            {
                Type = ParameterType.CharArray;
            }
            else if (config.Contains(Macros.Array))
            {
                // An array of any other data type keeps Type Number.
                if (config.Contains(DataType.UInt16))
                {
                    Type = ParameterType.UInt16Array;
                }
                else if (config.Contains(DataType.Int16))
                {
                    Type = ParameterType.Int16Array;
                }
                else if (config.Contains(DataType.Float))
                {
                    Type = ParameterType.FloatArray;
                }
            }
            else if (config.Contains(ViewType.Union) || config.Contains(Macros.Union))
            {
                Type = ParameterType.Union;
            }
            else if (config.Contains(ViewType.Time))
            {
                Type = ParameterType.Time;
            }
            else if (config.Contains(ViewType.Date))
            {
                Type = ParameterType.Date;
            }
            else if (config.Contains(Конструктор.Models.Flags.Hide))
            {
                // Hide is tested before Float, so "DT_FLOAT|M_HIDE" gives Reserved.
                Type = ParameterType.Reserved;
            }
            else if (config.Contains(DataType.Float))
            {
                Type = ParameterType.Float;
            }
            else if (config.Contains(ViewType.Ip) || config.Contains(Macros.Ip))
            {
                Type = ParameterType.Ip;
            }
            else if (config.Contains(ViewType.Mac) || config.Contains(Macros.Mac))
            {
                Type = ParameterType.Mac;
                View = ParameterView.Hexadecimal;
            }

            // Options configs stop here, so MT_ tokens are not read for them.
            return;
        }

        if (config.Contains(BinaryPattern))
        {
            View = ParameterView.Binary;
        }
        else if (config.Contains(HexadecimalPattern))
        {
            View = ParameterView.Hexadecimal;
        }

        if (config.Contains(StringPattern))
        {
            Type = ParameterType.String;
        }
        else if (config.Contains(UnionPattern))
        {
            Type = ParameterType.Union;
        }
        else if (config.Contains(TimePattern))
        {
            Type = ParameterType.Time;
        }
        else if (config.Contains(DatePattern))
        {
            Type = ParameterType.Date;
        }
        else if (config.Contains(ReservedTypePattern) || config.Contains(ParameterFlags.ReservedPattern))
        {
            // Either MT_RSVD or M_RSVD gives Reserved; ParameterFlags also turns M_RSVD into
            // read-only.
            Type = ParameterType.Reserved;
        }
        else if (config.Contains(FloatPattern))
        {
            Type = ParameterType.Float;
        }
        else if (config.Contains(IpPattern))
        {
            Type = ParameterType.Ip;
        }
        else if (config.Contains(MacPattern))
        {
            Type = ParameterType.Mac;
        }
    }

    /// <summary>
    /// Joins the view token and type token with no separator, then adds "|" and the flags when they
    /// are not empty; Hexadecimal, Float, IsLong and IsSigned give "MT_HEXMT_FLOAT|M_LONG|M_SIGN".
    /// Number and the array types add no type token.
    /// </summary>
    public override string ToString()
    {
        var config = string.Empty;

        config += View switch
        {
            ParameterView.Decimal => DecimalPattern,
            ParameterView.Binary => BinaryPattern,
            ParameterView.Hexadecimal => HexadecimalPattern,
            _ => ""
        };

        config += Type switch
        {
            ParameterType.String => StringPattern,
            ParameterType.Union => UnionPattern,
            ParameterType.Time => TimePattern,
            ParameterType.Date => DatePattern,
            ParameterType.Reserved => ReservedTypePattern,
            ParameterType.Float => FloatPattern,
            ParameterType.Ip => IpPattern,
            ParameterType.Mac => MacPattern,
            _ => ""
        };

        return !string.IsNullOrEmpty(Flags.ToString()) ? $"{config}|{Flags}" : config;
    }
}
