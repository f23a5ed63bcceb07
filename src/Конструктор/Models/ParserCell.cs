/*
 * One captured value paired with the enum option that names its column, shown as "[Option] Value".
 */
using System;

namespace MViewer.Конструктор.Models;

public class ParserCell(string value, Enum option)
{
    public string Value { get; } = value;
    public Enum Option { get; } = option;

    public override string ToString()
    {
        return $"[{Option}] {Value}";
    }
}
