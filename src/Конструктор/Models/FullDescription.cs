/*
 * Splits a parameter caption into name, unit and description, where the unit follows a {U} marker
 * and the description follows a {D} marker. The string constructor scans marker and text pairs
 * with a regex and stores each text. It then strips each marker and its text out of Name, so Name
 * ends as the caption without them. With no markers, Name is the whole input and Unit and
 * Description stay empty.
 */
using System;
using System.Text.RegularExpressions;

namespace MViewer.Конструктор.Models;

public class FullDescription
{
    public string Name { get; } = string.Empty;
    public string Unit { get; } = string.Empty;
    public string Description { get; } = string.Empty;

    public FullDescription(string name, string unit, string description)
    {
        Name = name;
        Unit = unit;
        Description = description;
    }

    public FullDescription(string value)
    {
        var unitSymbol = "{" + SpecialSymbols.UnitSymbol + "}";
        var descriptionSymbol = "{" + SpecialSymbols.DescriptionSymbol + "}";

        // Group 1 is a braced marker of U's then D's, such as {U} or {D}; group 2 is the text
        // after it up to the next brace, without leading whitespace.
        var pattern = @"({" + $"{SpecialSymbols.UnitSymbol}*" + $"{SpecialSymbols.DescriptionSymbol}*" + "})\\s*([^{}]*)";

        Name = value;

        var matches = Regex.Matches(value, pattern);

        if (matches.Count > 0)
        {
            foreach (Match match in matches)
            {
                if (match.Groups[1].Value.Equals(unitSymbol))
                {
                    Unit = match.Groups[2].Value.Trim();
                    if (Unit.Contains(descriptionSymbol))
                    {
                        var symbolIndex = Unit.IndexOf(descriptionSymbol, StringComparison.Ordinal);
                        if (symbolIndex >= 0)
                        {
                            Description = Unit.Substring(symbolIndex + descriptionSymbol.Length, Unit.Length - (symbolIndex + descriptionSymbol.Length));
                            Description = Description.Trim();
                            Unit = Unit.Substring(0, symbolIndex);
                            Unit = Unit.Trim();
                        }
                    }
                }
                else if (match.Groups[1].Value.Equals(descriptionSymbol))
                {
                    Description = match.Groups[2].Value.Trim();
                    if (Description.Contains(unitSymbol))
                    {
                        var symbolIndex = Description.IndexOf(unitSymbol, StringComparison.Ordinal);
                        if (symbolIndex >= 0)
                        {
                            unitSymbol = Description.Substring(symbolIndex + unitSymbol.Length, Unit.Length - (symbolIndex + unitSymbol.Length));
                            unitSymbol = unitSymbol.Trim();
                            Description = Description.Substring(0, symbolIndex);
                            Description = Description.Trim();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Unit))
                {
                    // Only a marker followed by no space or one space before its text is removed;
                    // for "Voltage {U} V {D} supply", the loop leaves Unit "V", Description
                    // "supply" and Name "Voltage" after trimming.
                    Name = Name.Replace(unitSymbol + Unit, "").Replace(unitSymbol + " " + Unit, "").Trim();
                }

                if (!string.IsNullOrEmpty(Description))
                {
                    Name = Name.Replace(descriptionSymbol + Description, "").Replace(descriptionSymbol + " " + Description, "").Trim();
                }
            }
        }
    }

    private struct SpecialSymbols
    {
        public const char UnitSymbol = 'U';
        public const char DescriptionSymbol = 'D';
        public const char ArrayIndexSymbol = 'N';
    }
}
