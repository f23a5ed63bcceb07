/*
 * Splits a labelled text into a name, a unit and a description, where the unit follows a {U}
 * marker and the description follows a {D} marker. The string constructor scans each brace marker
 * together with the text after it, up to the next brace. It fills Unit or Description from that
 * text, and after each match removes the marker and its text from Name, leaving the remaining
 * label.
 */
using System;
using System.Text.RegularExpressions;

namespace MViewer.Constructor.Service.DeviceParser.Model;

public class FullDescription
{
    /// <summary>
    /// Letters that, wrapped in braces, form the markers {U} and {D} matched below.
    /// </summary>
    private struct SpecialSymbols
    {
        public const char UnitSymbol = 'U';
        public const char DescriptionSymbol = 'D';
        public const char ArrayIndexSymbol = 'N';
    }

    public string Name { get; } = string.Empty;

    public string Unit { get; } = string.Empty;

    public string Description { get; } = string.Empty;

    /// <summary>
    /// Takes the three parts as given, without parsing.
    /// </summary>
    public FullDescription(string name, string unit, string description)
    {
        Name = name;
        Unit = unit;
        Description = description;
    }

    /// <summary>
    /// Example: "Speed {U} rpm {D} motor speed" matches "{U} rpm " and then "{D} motor speed",
    /// giving Unit "rpm", Description "motor speed" and Name "Speed". Text without markers stays
    /// whole in Name, with Unit and Description empty.
    /// </summary>
    public FullDescription(string value)
    {
        var unitFullName = $"{{{SpecialSymbols.UnitSymbol}}}";
        var descriptionFullName = $"{{{SpecialSymbols.DescriptionSymbol}}}";

        // Group 1 is the marker, a brace pair holding any run of U's followed by D's. Group 2 is
        // the text after it up to the next brace, so one marker's text never includes another
        // marker.
        var pattern = @$"({{{SpecialSymbols.UnitSymbol}*{SpecialSymbols.DescriptionSymbol}*}})" +
                      @$"\s*([^{{}}]*)";

        Name = value;

        var matches = Regex.Matches(value, pattern);
        if (matches.Count > 0)
        {
            foreach (Match match in matches)
            {
                // Markers other than exactly {U} or {D}, such as {UD}, set nothing.
                if (match.Groups[1].Value.Equals(unitFullName))
                {
                    Unit = match.Groups[2].Value.Trim();
                    if (Unit.Contains(descriptionFullName))
                    {
                        var idx = Unit.IndexOf(descriptionFullName, StringComparison.OrdinalIgnoreCase);
                        if (idx >= 0)
                        {
                            Description = Unit.Substring(idx + descriptionFullName.Length, Unit.Length - (idx + descriptionFullName.Length)).Trim();
                            Unit = Unit.Substring(0, idx).Trim();
                        }
                    }
                }
                else if (match.Groups[1].Value.Equals(descriptionFullName))
                {
                    Description = match.Groups[2].Value.Trim();
                    if (Description.Contains(unitFullName))
                    {
                        var idx = Description.IndexOf(unitFullName, StringComparison.OrdinalIgnoreCase);
                        if (idx >= 0)
                        {
                            unitFullName = Description.Substring(idx + unitFullName.Length, Unit.Length - (idx + unitFullName.Length)).Trim();
                            Description = Description.Substring(0, idx).Trim();
                        }
                    }
                }

                if (!string.IsNullOrEmpty(Unit))
                {
                    // Removes the marker whether it sits directly against the text or is separated
                    // by one space; the Trim drops the spaces left between the remaining pieces.
                    Name = Name.Replace(unitFullName + Unit, "").Replace(unitFullName + " " + Unit, "").Trim();
                }

                if (!string.IsNullOrEmpty(Description))
                {
                    Name = Name.Replace(descriptionFullName + Description, "")
                        .Replace(descriptionFullName + " " + Description, "").Trim();
                }
            }
        }
    }
}
