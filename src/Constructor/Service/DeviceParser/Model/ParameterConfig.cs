/*
 * Turns a parameter's config string into a display view, a value type and flags by looking for
 * marker substrings, and turns them back into a string. The constructor sets decimal view and
 * number type as defaults, lets SetTypeDefault override them, and then hands the same string to
 * ParameterFlags. Two vocabularies are read: the NF_/VT_/M_/DT_ markers when the config type
 * passed in is Microsoft.Extensions.Options.Options, and the MT_ markers otherwise. ToString
 * writes only MT_ markers.
 */
using System;
using System.Windows;
using Microsoft.Extensions.Options;

namespace MViewer.Constructor.Service.DeviceParser.Model;

public class ParameterConfig
{
    /// <summary>
    /// These MT_ markers are read by the second branch of SetTypeDefault and written by ToString.
    /// MT_DEC is only written, because decimal is already the default view.
    /// </summary>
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

    public ParameterFlags Flags;
    public ParameterType Type;
    public ParameterView View;

    /// <summary>
    /// Selects which marker vocabulary SetTypeDefault reads; it is also passed on to
    /// ParameterFlags.SetFlags.
    /// </summary>
    private readonly Type _configType;

    public ParameterConfig(string config, Type configType)
    {
        View = ParameterView.Decimal;
        Type = ParameterType.Number;
        Flags = new ParameterFlags();

        _configType = configType;

        // Определяем настройки по умолчанию.
        SetTypeDefault(config);
        Flags.SetFlags(config, configType);
    }

    /// <summary>
    /// Each chain is an if/else, so the first marker found wins. View and type are chosen
    /// independently, and anything unmatched keeps the constructor defaults.
    /// </summary>
    private void SetTypeDefault(string config)
    {
        if (_configType == typeof(global::Microsoft.Extensions.Options.Options))
        {
            if (config.Contains($"{NumberFormat.Bin}"))
            {
                View = ParameterView.Binary;
            }
            else if (config.Contains($"{NumberFormat.Hex}"))
            {
                View = ParameterView.Hexadecimal;
            }

            // Example: "NF_HEX|M_ARRAY|DT_UINT16" gives Hexadecimal view and UInt16Array type,
            // while "M_HIDE|DT_FLOAT" gives Reserved because M_HIDE is tested before DT_FLOAT.
            if (config.Contains("VT_STRING") || config.Contains("M_STRING"))
            {
                Type = ParameterType.String;
            }
            else if (config.Contains("M_ARRAY_CH"))
            {
                // This test must come before the M_ARRAY one: "M_ARRAY" is a substring of
                // "M_ARRAY_CH" and would otherwise claim char arrays.
                Type = ParameterType.CharArray;
            }
            else if (config.Contains("M_ARRAY"))
            {
                // An array whose element marker is none of these five keeps the Number type.
                if (config.Contains("DT_UINT16"))
                {
                    Type = ParameterType.UInt16Array;
                }
                else if (config.Contains("DT_INT16"))
                {
                    Type = ParameterType.Int16Array;
                }
                else if (config.Contains("DT_FLOAT"))
                {
                    Type = ParameterType.FloatArray;
                }
                else if (config.Contains("DT_UINT32"))
                {
                    Type = ParameterType.UInt32Array;
                }
                else if (config.Contains("DT_INT32"))
                {
                    Type = ParameterType.Int32Array;
                }
            }
            else if (config.Contains("VT_UNION") || config.Contains("M_UNION"))
            {
                Type = ParameterType.Union;
            }
            else if (config.Contains("VT_TIME"))
            {
                Type = ParameterType.Time;
            }
            else if (config.Contains("VT_DATE"))
            {
                Type = ParameterType.Date;
            }
            else if (config.Contains("M_HIDE"))
            {
                Type = ParameterType.Reserved;
            }
            else if (config.Contains("DT_FLOAT"))
            {
                Type = ParameterType.Float;
            }
            else if (config.Contains("VT_IP") || config.Contains("M_IP"))
            {
                Type = ParameterType.Ip;
            }
            else if (config.Contains("VT_MAC") || config.Contains("M_MAC"))
            {
                // MAC also forces hexadecimal view, overriding an NF_BIN found above; the MT_
                // branch sets no view for MAC.
                Type = ParameterType.Mac;
                View = ParameterView.Hexadecimal;
            }

            // Returning here keeps the MT_ tests from also running on this vocabulary.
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
        else if (config.Contains(ReservedTypePattern) || config.Contains("M_RSVD"))
        {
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
    /// Concatenates the view and type markers with no separator, then appends "|" and the flags
    /// text when that text is nonempty; e.g. Hexadecimal with Float gives "MT_HEXMT_FLOAT". Types
    /// with no MT_ marker, such as Number or the array types, add nothing, so reading the string
    /// back through the MT_ branch yields Number.
    /// </summary>
    public override string ToString()
    {
        var result = string.Empty;

        var view = View switch
        {
            ParameterView.Decimal => DecimalPattern,
            ParameterView.Binary => BinaryPattern,
            ParameterView.Hexadecimal => HexadecimalPattern,
            _ => ""
        };

        result += view;

        var type = Type switch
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

        result += type;

        if (!string.IsNullOrEmpty(Flags.ToString()))
        {
            return $@"{result}|{Flags}";
        }

        return result;
    }
}
