/*
 * Finds core_MenuParams.h files that contain a group marker and turns one such file into a device
 * tree. Parsing first collects table strings from every line. It then checks each line against the
 * device-name, group, subgroup and parameter patterns in that order. Counters and the current
 * group and subgroup live in ParseContext. A group resets them. A subgroup is staged and only
 * becomes a node when a parameter is placed under it. Each parameter gets a dotted tag built from
 * the running indices. A parameter's config sets access, precision, size, view and format before
 * its min, max and default are scaled by that precision.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Constructor.Service.DeviceParser.Strategy
{
    public class OldKeilParser : Model.DeviceParser, IDeviceParser
    {
        /// <summary>
        /// Matches a line such as "// _B_ {Name} &lt;3&gt;"; HandleGroup reads only group 2, the
        /// name, and the digits in angle brackets are captured but not used.
        /// </summary>
        protected override string GroupPattern =>
            "//\\s*_(B)_\\s*\\{(.+?)\\}\\s*<(\\d+)>";

        /// <summary>
        /// Matches "// _M_ {Name}"; group 2 becomes the subgroup title.
        /// </summary>
        protected override string SubGroupPattern =>
            "//\\s*_(M)_\\s*{(.+?)\\}";

        protected override string ParameterPattern =>
            "\\s*\\/\\*\\s*_L_\\s*(?:\\[\\d*\\])?\\s*{(?<parameterName>[^{*]+)}\\s*(?:\\\"(?<unit>[^{*]+)\\\")?\\s*\\*/\\s*(?<min>[+-]?\\d+)\\s*,\\s*(?<max>[+-]?\\d+)\\s*,\\s*(?<default>[+-]?\\d+)\\s*,\\s*(?<config>[^{*]+),\\s*(?<address>\\d+)\\s*,\\s*/?/?\\s*?(?<description>.*)?";
        /// <summary>
        /// Matches "// [DeviceName] {Name}"; the lazy capture stops at the first closing brace.
        /// </summary>
        protected override string DeviceNamePattern =>
            "\\/\\/\\s*\\[DeviceName\\]\\s*\\{(.*?)\\}";

        /// <summary>
        /// Searches every subdirectory for core_MenuParams.h and keeps only the files with at least
        /// one group-marker line. It returns (false, null) when none qualify or when anything
        /// throws, for example on a missing directory. One match and several matches both succeed
        /// with the full list.
        /// </summary>
        public (bool success, List<string> files) TryParse(string projectPath)
        {
            try
            {
                var files = Directory.GetFiles(projectPath, "core_MenuParams.h", SearchOption.AllDirectories);
                var menuPath = new List<string>();
                foreach (var filePath in files)
                {
                    var readLine = string.Empty;
                    using (StreamReader streamReader = new StreamReader(filePath, EncodingDetectorHelper.DetectEncoding(filePath)))
                    {
                        // Reading stops at the first group line, so each file is added once at
                        // most.
                        while ((readLine = streamReader.ReadLine()) != null)
                        {
                            if (!Regex.IsMatch(readLine, GroupPattern))
                                continue;
                            menuPath.Add(filePath);
                            break;
                        }
                    }
                }
                return menuPath.Count switch
                {
                    0 => (false, null),
                    1 => (true, menuPath),
                    _ => (true, menuPath)
                };
            }
            catch (System.Exception)
            {
                return (false, null);
            }
        }

        /// <summary>
        /// Runs synchronously despite the async signature. Everything is written into the first
        /// device of a freshly initialised save object.
        /// </summary>
        public async Task<ParseContext> ParseAsync(string filePath)
        {
            var saveModel = ConstructorItemsBuilderHelper.InitializeSaveObject();
            var context = new ParseContext(saveModel, saveModel.Устройства[0]);

            var lines = File.ReadAllLines(filePath, EncodingDetectorHelper.DetectEncoding(filePath));

            // Table strings are gathered from the whole file before any parameter is handled, so a
            // parameter can use strings defined below it.
            var tableStrings = ParseTableStrings(lines);

            // The else-if chain means a line matching several patterns is handled only by the
            // first one that matches. Device names win over groups, and groups win over subgroups
            // and parameters.
            foreach (var line in lines)
            {
                if (Regex.IsMatch(line, DeviceNamePattern))
                    HandleName(line, context);

                else if (Regex.IsMatch(line, GroupPattern))
                    HandleGroup(line, context);

                else if (Regex.IsMatch(line, SubGroupPattern))
                    HandleSubGroup(line, context);

                else if (Regex.IsMatch(line, ParameterPattern))
                    HandleParameter(line, context, tableStrings);
            }

            return context;
        }
        /// <summary>
        /// Each line is first tried with true. The retry with false happens only once the list
        /// already holds an entry, so lines before the first accepted entry are never tried in the
        /// false mode.
        /// </summary>
        static List<TableString> ParseTableStrings(IEnumerable<string> lines)
        {
            var tableStrings = new List<TableString>();
            foreach (var line in lines)
            {
                if (!KeilSourceTextService.TryParseString(line, tableStrings,true))
                {
                    if (tableStrings.Count > 0)
                    {
                        KeilSourceTextService.TryParseString(line, tableStrings,false);
                    }
                }
            }

            return tableStrings;
        }

        private void HandleGroup(string line, ParseContext context)
        {
            var match = Regex.Match(line, GroupPattern);
            if (!match.Success)
                return;

            // Создаем новую группу
            var newGroup = new Node(new Parameter
            {
                Запись = false,
                Тэг = (++context.GroupIndex).ToString(),
                Название = match.Groups[2].Value,
                Полный_параметр = Visibility.Visible
            });

            context.Устройство.Ветви.Add(newGroup);
            context.CurrentGroup = newGroup;

            // Clearing the subgroup state makes parameters that follow a group directly attach to
            // the group itself, with ParameterIndex restarting at 0 on its next increment.
            context.SubGroupIndex = -1;
            context.ParameterIndex = -1;
            context.CurrentSubGroup = null;
            context.PendingSubGroupParameter = null;
        }

        private void HandleSubGroup(string line, ParseContext context)
        {
            var match = Regex.Match(line, SubGroupPattern);
            if (!match.Success)
                return;

            // The subgroup number counts up within the current group, and the parameter index
            // restarts so the first parameter under it ends in .0. For example, group 2 with its
            // first subgroup gives tag "2.0".
            context.SubGroupIndex++;
            context.ParameterIndex = -1;

            var newSubGroup = new Parameter
            {
                Запись = false,
                Тэг = $"{context.GroupIndex}.{context.SubGroupIndex}",
                Название = match.Groups[2].Value,
                Полный_параметр = Visibility.Visible
            };

            // The subgroup is only staged here. HandleParameter creates its node when the next
            // visible parameter arrives, so a subgroup holding only hidden or reserved parameters
            // never shows up. Clearing CurrentSubGroup forces that new node to be created.
            context.PendingSubGroupParameter = newSubGroup;
            context.CurrentSubGroup = null;
        }


        private void HandleParameter(string line, ParseContext context, List<TableString> tableStrings)
        {
            var match = Regex.Match(line, ParameterPattern);
            if (!match.Success)
                return;

            // The index grows before the hide and reserved checks, so skipped parameters leave
            // gaps. A visible, a hidden and a visible parameter under group 1 get tags 1.0 and
            // 1.2.
            context.ParameterIndex++;

            var parameter = ConstructorItemsBuilderHelper.CreateFullParameter(false);

            var config = match.Groups["config"].Value;
            ParameterConfig parameterConfig = !string.IsNullOrEmpty(config)
                ? new ParameterConfig(config, typeof(OldestOptions))
                : null;

            // Исключаем параметры, которые должны быть скрыты
            if (parameterConfig is { Flags: { IsHide: true } })
                return;

            // Исключаем зарезервированные параметры
            if (parameterConfig is { Type: ParameterType.Reserved })
                return;

            Нод_коллекция nodes;

            // There are three placements. With an open subgroup under a group the tag is
            // group.subgroup.parameter, for example "1.0.3". With only a group it is
            // group.parameter. Before any group the parameter goes to the device's top-level
            // branches with a bare index.
            if (context is { SubGroupIndex: >= 0, CurrentGroup: not null })
            {
                // Ленивое создание подгруппы
                if (context.CurrentSubGroup == null && context.PendingSubGroupParameter != null)
                {
                    var parentGroup = context.CurrentGroup;
                    parentGroup.Nodes ??= new();

                    context.CurrentSubGroup = new Node(context.PendingSubGroupParameter);
                    context.CurrentGroup.Nodes.Add(context.CurrentSubGroup);
                }

                nodes = context.CurrentSubGroup != null ? (context.CurrentSubGroup.Nodes ??= new()) : null;
                parameter.Тэг = $"{context.GroupIndex}.{context.SubGroupIndex}.{context.ParameterIndex}";
            }
            else if (context.CurrentGroup != null)
            {
                nodes = context.CurrentGroup.Nodes ?? (context.CurrentGroup.Nodes = new());
                parameter.Тэг = $"{context.GroupIndex}.{context.ParameterIndex}";
            }
            else
            {
                nodes = context.Устройство.Ветви;
                parameter.Тэг = context.ParameterIndex.ToString();
            }
            
            // The trimmed name, the optional unit and the trailing description are combined
            // through FullDescription, and its results fill the title, tooltip and unit.
            var name = match.Groups["parameterName"].Value.Trim();
            var unit = match.Groups["unit"].Value;
            var description = match.Groups["description"].Value;
            var fullDescription = new FullDescription(name, unit, description);
            parameter.Название = fullDescription.Name;
            parameter.Подсказка = fullDescription.Description;
            parameter.Единица_измерения = fullDescription.Unit;

            nodes?.Add(new Node(parameter));

            // The config must be applied before ApplyParameterValues because the scaling there
            // reads Коэффициент, which the config's precision sets.
            if (parameterConfig is not null)
                ApplyParameterConfig(parameter, parameterConfig);

            parameter.Адрес = match.Groups["address"].Value;

            ApplyParameterValues(parameter, match);

            // String tables are attached last, using the config and the strings collected before
            // the main loop.
            if (parameterConfig is not null)
                parameter.SetStrings(parameterConfig, tableStrings);
        }

        private void HandleName(string line, ParseContext context)
        {
            var match = Regex.Match(line, DeviceNamePattern);
            if (!match.Success) return;

            var deviceName = match.Groups[1].Value;
            context.Устройство.Название = deviceName;
        }

        /// <summary>
        /// Maps config flags onto the parameter. Write access is the inverse of IsReadOnly.
        /// Precision 255 means 0 decimals. Size is "2" registers, or "4" when IsLong. The view
        /// becomes DEC, HEX or BIN, and any other view keeps its current value. The format comes
        /// from the parameter type.
        /// </summary>
        private void ApplyParameterConfig(Parameter parameter, ParameterConfig parameterConfig)
        {
            parameter.Запись = !parameterConfig.Flags.IsReadOnly;

            parameter.Коэффициент = parameterConfig.Flags.Precision == 255
                ? 0
                : parameterConfig.Flags.Precision;

            parameter.Размер.Текущий_элемент = !parameterConfig.Flags.IsLong ? "2" : "4";

            parameter.Вид.Текущий_элемент = parameterConfig.View switch
            {
                ParameterView.Decimal => "DEC",
                ParameterView.Hexadecimal => "HEX",
                ParameterView.Binary => "BIN",
                _ => parameter.Вид.Текущий_элемент
            };

            switch (parameterConfig.Type)
            {
                case ParameterType.Number:
                    // Signedness and length choose the number format: signed and long give INT32,
                    // while unsigned and not long give UINT16.
                    if (parameter.Значение_и_формат is {} formatNumber)
                        formatNumber.Формат.Текущий_элемент = parameterConfig.Flags switch
                        {
                            { IsSigned: true, IsLong: true } => "INT32",
                            { IsSigned: true, IsLong: false } => "INT16",
                            { IsSigned: false, IsLong: true } => "UINT32",
                            { IsSigned: false, IsLong: false } => "UINT16"
                        };
                    break;
                case ParameterType.String:
                    if (parameter.Значение_и_формат is {} formatString)
                        formatString.Формат.Текущий_элемент = "STR";
                    break;
                // Array types and Reserved leave the format as it was.
                case ParameterType.CharArray:
                    break;
                case ParameterType.UInt16Array:
                    break;
                case ParameterType.Int16Array:
                    break;
                case ParameterType.FloatArray:
                    break;
                case ParameterType.UInt32Array:
                    break;
                case ParameterType.Int32Array:
                    break;
                case ParameterType.Union:
                    if (parameter.Значение_и_формат is {} formatUnion)
                        formatUnion.Формат.Текущий_элемент = "UNION";
                    break;
                case ParameterType.Time:
                    if (parameter.Значение_и_формат is {} formatTime)
                        formatTime.Формат.Текущий_элемент = "TIME";
                    break;
                case ParameterType.Date:
                    if (parameter.Значение_и_формат is {} formatDate)
                        formatDate.Формат.Текущий_элемент = "DATE";
                    break;
                case ParameterType.Reserved:
                    break;
                case ParameterType.Float:
                    if (parameter.Значение_и_формат is {} formatFloat)
                        formatFloat.Формат.Текущий_элемент = "FLOAT";
                    break;
                case ParameterType.Ip:
                    if (parameter.Значение_и_формат is {} formatIp)
                        formatIp.Формат.Текущий_элемент = "IP";
                    break;
                case ParameterType.Mac:
                    if (parameter.Значение_и_формат is {} formatMac)
                        formatMac.Формат.Текущий_элемент = "MAC";
                    // MAC overrides the 2 or 4 size set above with 6.
                    parameter.Размер.Текущий_элемент = "6";
                    break;
                default:
                    // Any type not listed throws. Nothing in ParseAsync catches it, so the
                    // exception reaches its caller.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Raw integers are scaled by 10^-Коэффициент: with precision 2, a max of "1500" becomes
        /// 15.0. A value that fails to parse leaves its property unchanged.
        /// </summary>
        private void ApplyParameterValues(Parameter parameter, Match match)
        {
            var divider = System.Math.Pow(10, -1.0 * parameter.Коэффициент);

            if (double.TryParse(match.Groups["min"].Value, out var minValue))
                parameter.Мин = minValue * divider;

            if (double.TryParse(match.Groups["max"].Value, out var maxValue))
                parameter.Макс = maxValue * divider;

            if (double.TryParse(match.Groups["default"].Value, out var defaultValue))
                parameter.Заводские = defaultValue * divider;
        }
    }
}
