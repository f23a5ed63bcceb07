/*
 * Parses a parameter's flag text into booleans and numeric attributes, and writes them back as a
 * pipe-joined flag string. SetFlags chooses one of two token dialects by the configType argument.
 * For typeof(Options), width and sign come from DT_ data-type tokens, and array lengths and string
 * or union addresses are read. Otherwise width and sign come from explicit M_LONG and M_SIGN
 * tokens. Numeric attributes use their type's MaxValue as an "unset" marker, and SetFlags only
 * ever sets values, so several calls on one instance accumulate.
 */
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MViewer.Constructor.Service.DeviceParser.Model;

/// <summary>
/// This is a mutable struct, so a copy made by assignment or by passing it by value has its own
/// fields, and SetFlags must be called on the instance that is later read. default(ParameterFlags)
/// and array elements skip the constructor below and start with zero numeric fields instead of
/// MaxValue, so ToString would then emit M_PREC(0), M_SADR(0) and M_IQ(0).
/// </summary>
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
    public byte Precision;
    public ushort StringAddress;
    public ushort ArrayLength;
    public byte IqFormat;
    public bool IsReadOnly;
    public bool IsHide;
    public bool IsArray;

    public ParameterFlags()
    {
        _isProtected = false;
        IsLong = false;
        _isMemory = false;
        IsSigned = false;
        // MaxValue marks Precision, StringAddress, ArrayLength and IqFormat as not given. ToString
        // compares Precision, StringAddress and IqFormat against this marker to leave them out.
        Precision = byte.MaxValue;
        StringAddress = ushort.MaxValue;
        ArrayLength = ushort.MaxValue;
        IqFormat = byte.MaxValue;
        IsReadOnly = false;
        IsHide = false;
        IsArray = false;
    }

    /// <summary>
    /// Each check is a plain substring test, so a token counts wherever it occurs in config, even
    /// inside a longer token. Numbers are written only when their argument parses, and nothing
    /// already set is cleared.
    /// </summary>
    public void SetFlags(string config, Type configType)
    {
        if (configType == typeof (Options))
        {
            if (config.Contains("M_RONLY"))
                IsReadOnly = true;
            if (config.Contains("M_HIDE"))
                IsHide = true;
            if (config.Contains("M_PWP"))
                _isProtected = true;
            // Here 32-bit and float types set IsLong, and signed types set IsSigned. DT_UINT32 is
            // long but not signed, while DT_UINT8 and DT_UINT16 set neither.
            if (config.Contains("DT_INT32") || config.Contains("DT_UINT32") || config.Contains("DT_FLOAT"))
                IsLong = true;
            if (config.Contains("M_NVM"))
                _isMemory = true;
            if (config.Contains("DT_INT8") || config.Contains("DT_INT16") || (config.Contains("DT_INT32") || config.Contains("DT_FLOAT")))
                IsSigned = true;
            if (config.Contains("M_PREC"))
            {
                // Only the bracketed form carries a value: "M_PREC(2)" sets Precision to 2, while
                // a bare M_PREC or a number over 255 leaves the marker in place.
                Match match = Regex.Match(config, "M_PREC\\(([0-9]+)\\)");
                byte result;
                if (match.Success && byte.TryParse(match.Groups[1].Value, out result))
                    Precision = result;
            }

            // M_ARRAY_CH is tested first because M_ARRAY is a substring of it. Either token sets
            // IsArray even without a length, and "M_ARRAY(8)" sets ArrayLength to 8.
            if (config.Contains("M_ARRAY_CH"))
            {
                IsArray = true;
                Match match = Regex.Match(config, "M_ARRAY_CH\\(([0-9]+)\\)");
                ushort result;
                if (match.Success && ushort.TryParse(match.Groups[1].Value, out result))
                    ArrayLength = result;
            }
            else if (config.Contains("M_ARRAY"))
            {
                IsArray = true;
                Match match = Regex.Match(config, "M_ARRAY\\(([0-9]+)\\)");
                ushort result;
                if (match.Success && ushort.TryParse(match.Groups[1].Value, out result))
                    ArrayLength = result;
            }

            if (config.Contains("M_IQ"))
            {
                // "M_IQ(15)" and "M_IQ15" both give IqFormat 15, with the bracketed form taking
                // priority. Any matched IQ form also forces IsSigned and IsLong, even when the
                // number does not fit in a byte.
                Match match1 = Regex.Match(config, "M_IQ\\(([0-9]+)\\)");
                Match match2 = Regex.Match(config, "M_IQ([0-9]+)");
                Match match3 = match1.Success ? match1 : (match2.Success ? match2 : null);
                if (match3 != null)
                {
                    byte result;
                    if (byte.TryParse(match3.Groups[1].Value, out result))
                        IqFormat = result;
                    IsSigned = true;
                    IsLong = true;
                }
            }

            // Both M_STRING and M_UNION feed StringAddress; when both appear, only the M_STRING
            // value is used.
            if (config.Contains("M_STRING"))
            {
                Match match = Regex.Match(config, "M_STRING\\(([0-9]+)\\)");
                ushort result;
                if (match.Success && ushort.TryParse(match.Groups[1].Value, out result))
                    StringAddress = result;
            }
            else if (config.Contains("M_UNION"))
            {
                Match match = Regex.Match(config, "M_UNION\\(([0-9]+)\\)");
                ushort result;
                if (match.Success && ushort.TryParse(match.Groups[1].Value, out result))
                    StringAddress = result;
            }
            return;
        }
        else
        {
            if (config.Contains("M_RONLY"))
                IsReadOnly = true;
            if (config.Contains("M_HIDE"))
                IsHide = true;
            if (config.Contains("M_PWP"))
                _isProtected = true;
            // In this dialect, width and sign come only from the explicit M_LONG and M_SIGN
            // tokens, and no array tokens are read.
            if (config.Contains("M_LONG"))
                IsLong = true;
            if (config.Contains("M_NVM"))
                _isMemory = true;
            if (config.Contains("M_SIGN"))
                IsSigned = true;
            // M_SHOW and M_RSVD have no field of their own; both mark the parameter read-only.
            if (config.Contains("M_SHOW"))
                IsReadOnly = true;
            if (config.Contains("M_RSVD"))
                IsReadOnly = true;
            if (config.Contains("M_PREC"))
            {
                Match match = Regex.Match(config, "M_PREC\\(([0-9]+)\\)");
                byte result;
                if (match.Success && byte.TryParse(match.Groups[1].Value, out result))
                    Precision = result;
            }

            if (config.Contains("M_IQ"))
            {
                Match match1 = Regex.Match(config, "M_IQ\\(([0-9]+)\\)");
                Match match2 = Regex.Match(config, "M_IQ([0-9]+)");
                Match match3 = match1.Success ? match1 : (match2.Success ? match2 : null);
                if (match3 != null)
                {
                    byte result;
                    if (byte.TryParse(match3.Groups[1].Value, out result))
                        IqFormat = result;
                    IsSigned = true;
                    IsLong = true;
                }
            }

            if (config.Contains("M_SADR"))
            {
                Match match = Regex.Match(config, "M_SADR\\(([0-9]+)\\)");
                ushort result;
                if (match.Success && ushort.TryParse(match.Groups[1].Value, out result))
                    StringAddress = result;
            }

        }
    }

    public override string ToString()
    {
        // Tokens are written in a fixed order and always in the M_LONG/M_SIGN form, whichever
        // dialect was parsed, and IsArray and ArrayLength are not written. For example, IsLong,
        // IsSigned and Precision 2 give "M_LONG|M_SIGN|M_PREC(2)".
        List<string> source = new List<string>();
        if (_isProtected)
            source.Add("M_PWP");
        if (IsLong)
            source.Add("M_LONG");
        if (IsReadOnly)
            source.Add("M_RONLY");
        if (IsHide)
            source.Add("M_HIDE");
        if (_isMemory)
            source.Add("M_NVM");
        if (IsSigned)
            source.Add("M_SIGN");
        if (Precision != byte.MaxValue)
            source.Add(string.Format("{0}({1})", "M_PREC", Precision));
        if (StringAddress != ushort.MaxValue)
            source.Add(string.Format("{0}({1})", "M_SADR", StringAddress));
        if (IqFormat != byte.MaxValue)
            source.Add(string.Format("{0}({1})", "M_IQ", IqFormat));
        string str = source.Aggregate(string.Empty, (Func<string, string, string>) ((current, item) => current + item + "|"));
        // Every item was followed by '|', so the last character is cut. An empty result is
        // returned as is, because Remove(-1, 1) would fail.
        if (str.Length == 0)
            return str;
        return str.Remove(str.Length - 1, 1);
    }
}
