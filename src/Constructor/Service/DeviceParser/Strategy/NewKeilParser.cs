using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Constructor.Service.DeviceParser.Strategy;

public class NewKeilParser : Model.DeviceParser, IDeviceParser
{
    protected override string GroupPattern =>
     @"^\s*/\*\*<\s*(?<groupName>[a-zA-Zа-яёА-ЯЁ]+\.\s*.+?)\s*(?=\*/)\s*\*/\s*$";

    protected override string SubGroupPattern =>
        @"^\s*/\*\*<\s*(?<subGroupName>[a-zA-Zа-яёА-ЯЁ]+\d+\.\s*.+?(?=\s*\*))\s*\*/\s*$";

    /// <summary>
    /// Captures the second to sixth SET_PARAM arguments as minimum, maximum, default, config token
    /// and address. The numeric fields accept only integer literals, so a decimal or a macro there
    /// keeps the line from counting as a parameter. The name runs up to the first "{" or "*", and
    /// the rest keeps the {U}/{D} markers.
    /// </summary>
    protected override string ParameterPattern =>
        @"SET_PARAM\([^,]+,\s*(?<minValue>[+-]?\d+?),\s*(?<maxValue>[+-]?\d+?),\s*(?<defaultValue>[+-]?\d+?),\s*(?<config>[^,\s]+),\s*(?<address>\d+?)\),\s*/\*\*<\s*(?<parameterName>[^{*]+)\s*(?<rest>.*?)\s*\*/\s*$";

    /// <summary>
    /// Matches a line such as "// [DeviceName] {Pump}", capturing the text between the braces.
    /// </summary>
    protected override string DeviceNamePattern => @"\/\/\s*\[DeviceName\]\s*\{(.*?)\}";

    public (bool success, List<string> files) TryParse(string projectPath)
    {
        try
        {
            var parameterFiles = new List<string>();
            // Only files named exactly menu_config.c are considered, at any depth.
            var array = Directory.GetFiles(projectPath, "menu_config.c", SearchOption.AllDirectories);
            foreach (var filePath in array)
            {
                using var streamReader = new StreamReader(filePath, EncodingDetectorHelper.DetectEncoding(filePath));
                string line;
                while ((line = streamReader.ReadLine()) != null)
                {
                    if (!Regex.IsMatch(line, GroupPattern))
                    {
                        continue;
                    }

                    // One group heading is enough to accept the file, so reading stops at the
                    // first match.
                    parameterFiles.Add(filePath);
                    break;
                }
            }

            return parameterFiles.Count switch
            {
                0 => (false, null),
                _ => (true, parameterFiles)
            };
        }
        catch (Exception)
        {
            // An unreadable folder or file aborts the whole search with (false, null), even if
            // earlier files had matched.
            return (false, null);
        }
    }

    public Task<ParseContext> ParseAsync(string filePath)
    {
        var saveObject = ConstructorItemsBuilderHelper.InitializeSaveObject();
        var context = new ParseContext(saveObject, saveObject.Устройства[0]);

        var encoding = EncodingDetectorHelper.DetectEncoding(filePath);
        var lines = File.ReadAllLines(filePath, encoding);

        // Table strings come from the whole file before the main pass, so a parameter can use
        // strings defined after it.
        var tableStrings = ParseTableStrings(lines);

        // Each line goes to at most one handler, tested in this order; lines matching none are
        // ignored. An exception from ApplyParameterConfig is not caught here and leaves
        // ParseAsync.
        foreach (var line in lines)
        {
            if (Regex.IsMatch(line, DeviceNamePattern))
            {
                HandleName(line, context);
            }
            else if (Regex.IsMatch(line, GroupPattern))
            {
                HandleGroup(line, context);
            }
            else if (Regex.IsMatch(line, SubGroupPattern))
            {
                HandleSubGroup(line, context);
            }
            else if (Regex.IsMatch(line, ParameterPattern))
            {
                HandleParameter(line, context, tableStrings);
            }
        }

        return Task.FromResult(context);
    }

    /// <summary>
    /// Resets the subgroup and parameter indices to -1 so their next increments give 0. It also
    /// drops any current or pending subgroup, so later parameters attach directly to this group
    /// until a subgroup heading appears.
    /// </summary>
    private void HandleGroup(string line, ParseContext context)
    {
        var match = Regex.Match(line, GroupPattern);

        if (!match.Success) return;

        context.GroupIndex++;
        context.SubGroupIndex = -1;
        context.ParameterIndex = -1;
        context.CurrentSubGroup = null;
        context.PendingSubGroupParameter = null;

        var parameter = new Parameter()
        {
            Запись = false,
            Тэг = context.GroupIndex.ToString(),
            Название = match.Groups["groupName"].Value,
            Полный_параметр = Visibility.Hidden
        };

        var node = new Node(parameter);

        context.Устройство.Ветви.Add(node);
        context.CurrentGroup = node;
    }

    /// <summary>
    /// The subgroup node is kept pending and inserted only when its first kept parameter arrives. A
    /// subgroup whose parameters are all hidden or reserved therefore never appears, though its
    /// index is still used up.
    /// </summary>
    private void HandleSubGroup(string line, ParseContext context)
    {
        var match = Regex.Match(line, SubGroupPattern);

        if (!match.Success) return;

        context.SubGroupIndex++;
        context.ParameterIndex = -1;

        var pendingSubGroup = new Parameter()
        {
            Запись = false,
            Тэг = $"{context.GroupIndex}.{context.SubGroupIndex}",
            Название = match.Groups["subGroupName"].Value,
            Полный_параметр = Visibility.Hidden
        };

        context.PendingSubGroupParameter = pendingSubGroup;

        context.CurrentSubGroup = null;
    }

    private void HandleParameter(
    string line,
    ParseContext context,
    List<TableString> tableStrings)
    {
        var match = Regex.Match(line, ParameterPattern);

        if (!match.Success) return;

        // The index grows before the hide and reserved checks, so skipped entries still use a
        // number: if entry 0 of subgroup 1.0 is hidden, the next kept one is tagged 1.0.1.
        context.ParameterIndex++;

        var parameter = ConstructorItemsBuilderHelper.CreateFullParameter(false);

        var config = match.Groups["config"].Value;
        var parameterConfig = string.IsNullOrEmpty(config)
            ? null
            : new ParameterConfig(config, typeof(Microsoft.Extensions.Options.Options));

        if (parameterConfig != null && parameterConfig.Flags.IsHide)
        {
            return;
        }

        if (parameterConfig != null && parameterConfig.Type == ParameterType.Reserved)
        {
            return;
        }

        Node? parentNode;
        Нод_коллекция? target;

        // A parameter goes into the current subgroup once one has been announced under a group,
        // else directly under the group, else at the device's top level. A subgroup heading before
        // any group falls through to the top-level branch.
        if (context is
            {
                SubGroupIndex: >= 0,
                CurrentGroup: not null
            })
        {
            // The pending subgroup is materialised on first use; later parameters of the same
            // subgroup find CurrentSubGroup already set.
            if (context.CurrentSubGroup == null && context.PendingSubGroupParameter != null)
            {
                var currentGroup = context.CurrentGroup;
                currentGroup.Nodes ??= new Нод_коллекция();

                context.CurrentSubGroup = new Node(context.PendingSubGroupParameter);
                context.CurrentGroup.Nodes.Add(context.CurrentSubGroup);
            }

            parentNode = context.CurrentSubGroup;
            target = parentNode == null ? null : parentNode.Nodes ??= new Нод_коллекция();
            parameter.Тэг = $"{context.GroupIndex}.{context.SubGroupIndex}.{context.ParameterIndex}";
        }
        else if (context.CurrentGroup != null)
        {
            parentNode = context.CurrentGroup;
            target = parentNode.Nodes ??= new Нод_коллекция();
            parameter.Тэг = $"{context.GroupIndex}.{context.ParameterIndex}";
        }
        else
        {
            target = context.Устройство.Ветви;
            parameter.Тэг = context.ParameterIndex.ToString();
        }

        // For "Speed {U}rpm {D}Motor speed", rawName is "Speed", unit "rpm" and description "Motor
        // speed"; FullDescription receives these three and supplies the final texts.
        var rest = match.Groups["rest"].Value;
        var unitMatch = Regex.Match(rest, @"{U}(?<unit>[^{*}]+)");
        var descriptionMatch = Regex.Match(rest, @"{D}(?<description>[^{*}]+)");

        var rawName = match.Groups["parameterName"].Value.Trim();
        var unit = unitMatch.Success ? unitMatch.Groups["unit"].Value.Trim() : string.Empty;
        var description = descriptionMatch.Success ? descriptionMatch.Groups["description"].Value : string.Empty;

        var descriptor = new FullDescription(rawName, unit, description);

        parameter.Название = descriptor.Name;
        parameter.Подсказка = descriptor.Description;
        parameter.Единица_измерения = descriptor.Unit;

        target?.Add(new Node(parameter));

        if (parameterConfig != null)
        {
            ApplyParameterConfig(parameter, parameterConfig);
        }

        // Values are applied after ApplyParameterConfig because their scaling depends on the
        // precision it sets.
        parameter.Адрес = match.Groups["address"].Value;
        ApplyParameterValues(parameter, match);

        if (parameterConfig != null)
        {
            parameter.SetStrings(parameterConfig, tableStrings);
        }
    }

    /// <summary>
    /// The call with false is made only once at least one table string has been collected, so lines
    /// before the first table string are tried only with true.
    /// </summary>
    private static List<TableString> ParseTableStrings(IEnumerable<string> lines)
    {
        var tableStrings = new List<TableString>();
        foreach (var line in lines)
        {
            if (!KeilSourceTextService.TryParseString(line, tableStrings, true))
            {
                if (tableStrings.Count > 0)
                {
                    KeilSourceTextService.TryParseString(line, tableStrings, false);
                }
            }
        }

        return tableStrings;
    }

    /// <summary>
    /// When several name lines exist, the last one wins.
    /// </summary>
    private void HandleName(string line, ParseContext context)
    {
        var match = Regex.Match(line, DeviceNamePattern);
        if (!match.Success) return;

        context.Устройство.Название = match.Groups[1].Value;
    }

    private void ApplyParameterConfig(Parameter parameter, ParameterConfig parameterConfig)
    {
        parameter.Запись = !parameterConfig.Flags.IsReadOnly;
        // 0xFF marks no precision and is stored as 0.
        parameter.Коэффициент = parameterConfig.Flags.Precision != 0xFF ? parameterConfig.Flags.Precision : 0;

        // Size is in bytes: 2 per element for short values, 4 for long ones. An array of 8 long
        // elements gives "32", which is also added to the choice list so it can be selected.
        if (parameterConfig.Flags.IsArray)
        {
            var value = (parameterConfig.Flags.ArrayLength *
                (!parameterConfig.Flags.IsLong ? 2 : 4)).ToString();
            parameter.Размер.Элементы.Add(value);
            parameter.Размер.Текущий_элемент = value;
        }
        else
        {
            parameter.Размер.Текущий_элемент = !parameterConfig.Flags.IsLong ? "2" : "4";

        }

        // Views other than these three keep the current choice.
        parameter.Вид.Текущий_элемент = parameterConfig.View switch
        {
            ParameterView.Decimal => "DEC",
            ParameterView.Hexadecimal => "HEX",
            ParameterView.Binary => "BIN",
            _ => parameter.Вид.Текущий_элемент
        };

        // Except for Ip and Mac, a null value-format object returns at once; since this switch is
        // the last step, that only skips the format choice. Ip and Mac replace the size chosen
        // above with 4 and 6 bytes. An unlisted type throws.
        switch (parameterConfig.Type)
        {
            case ParameterType.Number:
                if (parameter.Значение_и_формат == null) return;
                // Signed and long gives INT32, signed only INT16, long only UINT32, neither
                // UINT16.
                parameter.Значение_и_формат.Формат.Текущий_элемент = parameterConfig.Flags switch
                {
                    { IsSigned: true, IsLong: true } => "INT32",
                    { IsSigned: true } => "INT16",
                    { IsLong: true } => "UINT32",
                    _ => "UINT16"
                };

                break;
            case ParameterType.String:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "STR";

                break;
            case ParameterType.CharArray:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "CHAR_ARRAY";

                break;
            case ParameterType.UInt16Array:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "UINT16_ARRAY";

                break;
            case ParameterType.Int16Array:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "INT16_ARRAY";

                break;
            case ParameterType.FloatArray:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "FLOAT_ARRAY";

                break;
            case ParameterType.UInt32Array:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "UINT32_ARRAY";

                break;
            case ParameterType.Int32Array:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "INT32_ARRAY";

                break;
            case ParameterType.Union:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "UNION";

                break;
            case ParameterType.Time:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "TIME";

                break;
            case ParameterType.Date:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "DATE";

                break;
            case ParameterType.Reserved:
                break;
            case ParameterType.Float:
                if (parameter.Значение_и_формат == null) return;
                parameter.Значение_и_формат.Формат.Текущий_элемент = "FLOAT";

                break;
            case ParameterType.Ip:
                if (parameter.Значение_и_формат != null)
                {
                    parameter.Значение_и_формат.Формат.Текущий_элемент = "IP";
                }
                parameter.Размер.Текущий_элемент = "4";

                break;
            case ParameterType.Mac:
                if (parameter.Значение_и_формат != null)
                {
                    parameter.Значение_и_формат.Формат.Текущий_элемент = "MAC";
                }
                parameter.Размер.Текущий_элемент = "6";

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ApplyParameterValues(Parameter parameter, Match match)
    {
        // Raw values are scaled integers: with precision 2, a default of 1500 becomes 15 and a
        // minimum of -50 becomes -0.5.
        var scale = Math.Pow(10, -1 * parameter.Коэффициент);

        if (double.TryParse(match.Groups["minValue"].Value, out var minValue))
        {
            parameter.Мин = minValue * scale;
        }

        if (double.TryParse(match.Groups["maxValue"].Value, out var maxValue))
        {
            parameter.Макс = maxValue * scale;
        }

        if (double.TryParse(match.Groups["defaultValue"].Value, out var defaultValue))
        {
            parameter.Заводские = defaultValue * scale;
        }
    }
}
