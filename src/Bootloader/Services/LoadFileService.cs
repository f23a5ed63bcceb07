/*
 * Parses a text settings file of projects, devices, connection interfaces and bootloader addresses
 * into a list of ProjectModel objects. The file is read whole, split into non-empty lines, and
 * each line is tested against a fixed set of labelled "Label: [value]" patterns. A project line
 * starts a new project, a device line adds a device to the newest project, and later lines fill in
 * that newest device or project. An interface line picks a protocol model, and the settings lines
 * after it go to that model until another interface line replaces it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model;
using MViewer.Bootloader.Model.Settings;
using MViewer.Connection.Models;

namespace MViewer.Bootloader.Services
{
    static class LoadFileService
    {
        /// <summary>
        /// In each pattern, group 1 holds the optional whitespace and the last group holds the text
        /// inside the brackets. The greedy (.+) runs to the last ']' on the line. Regex.Match
        /// searches anywhere in the line, so leading tabs and numbering such as "1.2" before a
        /// label do not stop a match.
        /// </summary>
        private const string ProjectNamePattern = @"Название проекта:(\s*)\[(.+)\]";
        private const string DeviceNamePattern = @"Название устройства:(\s*)\[(.+)\]";
        private const string FileNamePattern = @"Название файла:(\s*)\[(.+)\]";
        /// <summary>
        /// \d+ accepts only decimal digits, so a sign or a hex value makes the whole line fail to
        /// match instead of failing later in TryParse.
        /// </summary>
        private const string IdentifierPattern = @"ID:(\s*)\[(\d+)\]";
        private const string InterfaceNamePattern = @"Интерфейс:(\s*)\[(.+)\]";
        private const string BaudRatePattern = @"BaudRate:(\s*)\[(\d+)\]";
        private const string ParityPattern = @"Parity:(\s*)\[(\d+)\]";
        private const string StopBitsPattern = @"StopBits:(\s*)\[(\d+)\]";
        private const string MaxBytesCountPattern = @"Максимальное количество передаваемых байт:(\s*)\[(\d+)\]";
        private const string CanBitRatePattern = @"Скорость, Кбит/с:(\s*)\[(\d+)\]";
        private const string CanIdLengthPattern = @"Размер ID, бит:(\s*)\[(\d+)\]";
        /// <summary>
        /// \w+ admits letters so that hex request IDs such as "7E0" match; ParseCanSettings then
        /// reads them as hexadecimal.
        /// </summary>
        private const string CanRequestIdPattern = @"ID запроса:(\s*)\[(\w+)\]";
        private const string CanResponseIdPattern = @"ID ответа:(\s*)\[(\w+)\]";
        private const string CanChannelPattern = @"Канал:(\s*)\[(\d+)\]";
        private const string EthernetIpPattern = @"IP Адресс:(\s*)\[(.+)\]";
        private const string EthernetPortPattern = @"Порт:(\s*)\[(.+)\]";
        private const string StatusAddressPattern = @"Статус:(\s*)\[(.+)\]";
        private const string KeyAddressPattern = @"Ключ:(\s*)\[(.+)\]";
        private const string ShiftAddressPattern = @"Сдвиг:(\s*)\[(.+)\]";
        private const string MaxFileSizeAddressPattern = @"Максимальный размер файла:(\s*)\[(.+)\]";
        /// <summary>
        /// Matching is case-sensitive, so "Размер файла:" with a capital letter does not match
        /// inside "Максимальный размер файла:". The longer label is also tested first in
        /// DeSerializeUniqueIni.
        /// </summary>
        private const string FileSizeAddressPattern = @"Размер файла:(\s*)\[(.+)\]";
        private const string PackageSizeAddressPattern = @"Размер пакета:(\s*)\[(.+)\]";
        private const string CommandAddressPattern = @"Команды:(\s*)\[(.+)\]";
        private const string BootVersionAddressPattern = @"Версия бута:(\s*)\[(.+)\]";
        private const string StartAddressWritePattern = @"Начальный адрес буфера на запись:(\s*)\[(.+)\]";
        private const string StartAddressVerificationPattern = @"Начальный адрес буфера на верификацию:(\s*)\[(.+)\]";
        private const string CheckBootAddressPattern = @"Проверка бута:(\s*)\[(.+)\]";
        private const string SwitchBootAddressPattern = @"Переход в бут:(\s*)\[(.+)\]";

        /// <summary>
        /// The file is read fully before parsing, and the reader is disposed before the models are
        /// returned. Errors from opening a missing or locked path are not caught here.
        /// </summary>
        public static IReadOnlyList<ProjectModel> LoadUniqueIniFile(string path)
        {
            using var reader = new StreamReader(path);
            return DeSerializeUniqueIni(reader.ReadToEnd());
        }

        static IReadOnlyList<ProjectModel> DeSerializeUniqueIni(string iniStrings)
        {
            // Splitting on both '\n' and '\r' and dropping empty pieces handles LF and CRLF
            // endings alike. Lines that hold only whitespace are kept; they match no pattern and
            // are ignored.
            var lines = iniStrings.Split(new[] {'\n', '\r'}).Where(x => !string.IsNullOrEmpty(x)).ToArray();

            var projectModels = new List<ProjectModel>();
            // Outlives a single iteration: it is set by an interface line and used for every later
            // settings line, including lines under later devices, until the next interface line
            // replaces it.
            IProtocolModel? selectedProtocol = null;

            foreach (var line in lines)
            {
                // Taken before the project-name check, so it is still the previous project on the
                // line that starts a new one. That does not matter, because that line continues at
                // once.
                var lastProject = projectModels.LastOrDefault();

                var projectNameRegex = Regex.Match(line, ProjectNamePattern);

                if (projectNameRegex.Success)
                {
                    projectModels.Add(new ProjectModel(projectNameRegex.Groups.Last().Value));

                    continue;
                }

                var deviceNameRegex = Regex.Match(line, DeviceNamePattern);

                // A device line that comes before any project line is not added; it falls through
                // and is skipped at the project-count check below.
                if (deviceNameRegex.Success && projectModels.Count > 0)
                {
                    lastProject?.Devices.Add(new DeviceModel(deviceNameRegex.Groups.Last().Value));

                    continue;
                }

                // Device-level parsing needs a device under the newest project. Lines that are not
                // consumed here fall through to the project-level address checks below.
                if (projectModels.Count > 0 && lastProject?.Devices.Count > 0)
                {
                    var currentDevice = lastProject.Devices.Last();

                    var protocolConfig = currentDevice.ProtocolConfig;
                    var selectedModels = protocolConfig.GetSelectedModels();

                    var fileNameRegex = Regex.Match(line, FileNamePattern);

                    if (fileNameRegex.Success)
                    {
                        currentDevice.FileName = fileNameRegex.Groups.Last().Value;

                        continue;
                    }

                    var identifierRegex = Regex.Match(line, IdentifierPattern);

                    // Only while the device has no selected protocol models yet, an ID line sets
                    // the unit ID of both the RTU and TCP models. Once a model is selected, the
                    // line falls through to ParseRs485Settings or ParseEthernetSettings instead.
                    // Under a CAN interface it is ignored.
                    if (identifierRegex.Success && selectedModels.Length == 0)
                    {
                        if (!byte.TryParse(identifierRegex.Groups.Last().Value, out var identifier))
                            continue;

                        protocolConfig.ModbusRtuConfig.UnitId = identifier;
                        protocolConfig.ModbusTcpConfig.UnitId = identifier;

                        continue;
                    }

                    var interfaceNameRegex = Regex.Match(line, InterfaceNamePattern);

                    if (interfaceNameRegex.Success)
                    {
                        // Dashes and spaces are stripped so that "RS-485" becomes "RS485" and
                        // "CAN-3" becomes "CAN3" before the substring checks in
                        // CompareConnectionSettingsName.
                        var interfaceName = interfaceNameRegex.Groups.Last().Value.Replace("-", "").Replace(" ", "");
                        // A value that names no known interface sets selectedProtocol to null, so
                        // the settings lines after it are ignored until a recognised interface
                        // line appears.
                        selectedProtocol = CompareConnectionSettingsName(currentDevice, interfaceName);
                        
                        continue;
                    }

                    var maxBytesCountRegex = Regex.Match(line, MaxBytesCountPattern);

                    // The limit is stored per protocol model in the device's dictionary. Values
                    // above 255 fail byte.TryParse and are not stored, so the saver later writes
                    // its default for that protocol.
                    if (selectedProtocol is not null && maxBytesCountRegex.Success &&
                        byte.TryParse(maxBytesCountRegex.Groups.Last().Value, out var maxBytesCount))
                    {
                        currentDevice.PackageByteSize[selectedProtocol] = maxBytesCount;
                    }

                    // This line is still passed to the parser for the current protocol even when
                    // it matched the max-bytes pattern. Each parser ignores lines that match none
                    // of its own patterns.
                    switch (selectedProtocol)
                    {
                        case ModbusRtuConfigModel rs485Settings:
                            ParseRs485Settings(rs485Settings, line);
                            break;
                        case ModbusTcpConfigModel modbusTcpConfig:
                            ParseEthernetSettings(modbusTcpConfig, line);
                            break;
                        case CanConfigModel canConfig:
                            ParseCanSettings(canConfig, line);
                            break;
                    }
                }

                // Bootloader addresses belong to the project rather than the device, so they are
                // accepted as soon as a project exists, even before it has any devices.
                if (projectModels.Count <= 0)
                    continue;

                var statusAddressRegex = Regex.Match(line, StatusAddressPattern);
                var bootAddresses = lastProject?.BootAddresses;

                if (statusAddressRegex.Success)
                {
                    if (ushort.TryParse(statusAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        // The keys passed to SetAddress are fixed strings that
                        // SaveFileService.GetAddress uses to read the same values back. Some keys
                        // differ from the file label: "Размер пакета" is stored as "Размер
                        // посылки" and "Версия бута" as "Версия загрузчика".
                        bootAddresses.SetAddress("Статус", address);
                    }

                    continue;
                }

                var keyAddressRegex = Regex.Match(line, KeyAddressPattern);

                if (keyAddressRegex.Success)
                {
                    if (ushort.TryParse(keyAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Ключ", address);
                    }

                    continue;
                }

                var shiftAddressRegex = Regex.Match(line, ShiftAddressPattern);

                if (shiftAddressRegex.Success)
                {
                    if (ushort.TryParse(shiftAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Сдвиг", address);
                    }

                    continue;
                }

                var maxFileSizeAddressRegex = Regex.Match(line, MaxFileSizeAddressPattern);

                if (maxFileSizeAddressRegex.Success)
                {
                    if (ushort.TryParse(maxFileSizeAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Максимальный размер файла", address);
                    }

                    continue;
                }

                var fileSizeAddressRegex = Regex.Match(line, FileSizeAddressPattern);

                if (fileSizeAddressRegex.Success)
                {
                    if (ushort.TryParse(fileSizeAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Размер файла", address);
                    }

                    continue;
                }

                var packageSizeAddressRegex = Regex.Match(line, PackageSizeAddressPattern);

                if (packageSizeAddressRegex.Success)
                {
                    if (ushort.TryParse(packageSizeAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        // Here the file label "Размер пакета" maps to the key "Размер посылки".
                        bootAddresses.SetAddress("Размер посылки", address);
                    }

                    continue;
                }

                var commandAddressRegex = Regex.Match(line, CommandAddressPattern);

                if (commandAddressRegex.Success)
                {
                    if (ushort.TryParse(commandAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Команды", address);
                    }

                    continue;
                }

                var bootVersionAddressRegex = Regex.Match(line, BootVersionAddressPattern);

                if (bootVersionAddressRegex.Success)
                {
                    if (ushort.TryParse(bootVersionAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        // Here the label "Версия бута" maps to the key "Версия загрузчика".
                        bootAddresses.SetAddress("Версия загрузчика", address);
                    }

                    continue;
                }

                var startAddressWriteRegex = Regex.Match(line, StartAddressWritePattern);

                if (startAddressWriteRegex.Success)
                {
                    if (ushort.TryParse(startAddressWriteRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Буфер на запись", address);
                    }

                    continue;
                }

                var startAddressVerificationRegex = Regex.Match(line, StartAddressVerificationPattern);

                if (startAddressVerificationRegex.Success)
                {
                    if (ushort.TryParse(startAddressVerificationRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Буфер на чтение", address);
                    }

                    continue;
                }

                var checkBootAddressRegex = Regex.Match(line, CheckBootAddressPattern);

                if (checkBootAddressRegex.Success)
                {
                    if (ushort.TryParse(checkBootAddressRegex.Groups.Last().Value, out var address) &&
                        bootAddresses is not null)
                    {
                        bootAddresses.SetAddress("Проверка загрузчика", address);
                    }

                    continue;
                }

                var switchBootAddressRegex = Regex.Match(line, SwitchBootAddressPattern);

                // This is the last check in the loop, so it needs no continue. A value outside
                // 0–65535 or one that is not a number is silently skipped, as in every address
                // branch.
                if (switchBootAddressRegex.Success
                    && ushort.TryParse(switchBootAddressRegex.Groups.Last().Value, out var switchToBootAddress)
                    && bootAddresses is not null)
                {
                    bootAddresses.SetAddress("Переход в режим загрузчика", switchToBootAddress);
                }
            }

            // A file with no project line yields an empty list; every line before the first
            // project line is discarded.
            return projectModels;
        }

        /// <summary>
        /// Checks one line against the RTU patterns in order and applies the first one that
        /// matches, returning early after it. A matched line whose value does not parse leaves the
        /// setting unchanged.
        /// </summary>
        private static void ParseRs485Settings(ModbusRtuConfigModel rs485Settings, string line)
        {
            var idRegex = Regex.Match(line, IdentifierPattern);

            if (idRegex.Success)
            {
                if (byte.TryParse(idRegex.Groups.Last().Value, out var id))
                {
                    rs485Settings.UnitId = id;
                }

                return;
            }

            var baudRateRegex = Regex.Match(line, BaudRatePattern);

            if (baudRateRegex.Success)
            {
                if (int.TryParse(baudRateRegex.Groups.Last().Value, out var baudRate))
                {
                    rs485Settings.SerialPortConfig.BaudRate = baudRate;
                }

                return;
            }

            var parityRegex = Regex.Match(line, ParityPattern);

            if (parityRegex.Success)
            {
                if (int.TryParse(parityRegex.Groups.Last().Value, out var parity))
                {
                    // Parity and stop bits are stored as indexes (byte), not as enum values; their
                    // meaning depends on the serial port configuration model.
                    rs485Settings.SerialPortConfig.ParityIndex = (byte)parity;
                }

                return;
            }

            var stopBitsRegex = Regex.Match(line, StopBitsPattern);

            if (!stopBitsRegex.Success)
                return;

            if (int.TryParse(stopBitsRegex.Groups.Last().Value, out var stopBits))
            {
                rs485Settings.SerialPortConfig.StopBitsIndex = (byte)stopBits;
            }
        }

        /// <summary>
        /// Handles the unit ID, IP address and port lines for a TCP model, one line at a time, in
        /// the same first-match way as ParseRs485Settings.
        /// </summary>
        private static void ParseEthernetSettings(ModbusTcpConfigModel modbusTcpConfig, string line)
        {
            var idRegex = Regex.Match(line, IdentifierPattern);

            if (idRegex.Success)
            {
                if (byte.TryParse(idRegex.Groups.Last().Value, out var id))
                {
                    modbusTcpConfig.UnitId = id;
                }

                return;
            }

            var ipRegex = Regex.Match(line, EthernetIpPattern);

            if (ipRegex.Success)
            {
                // The address is parsed and then written back through IPAddress.ToString, so the
                // stored text is the normalised form rather than the raw text from the file.
                if (System.Net.IPAddress.TryParse(ipRegex.Groups.Last().Value, out var ip))
                {
                    modbusTcpConfig.EthernetConfig.Address = ip.ToString();
                }

                return;
            }

            var portRegex = Regex.Match(line, EthernetPortPattern);

            if (!portRegex.Success)
                return;

            // Ports outside 0–65535 fail ushort.TryParse and leave the stored port unchanged.
            if (ushort.TryParse(portRegex.Groups.Last().Value, out var port))
            {
                modbusTcpConfig.EthernetConfig.Port = port;
            }
        }

        /// <summary>
        /// Serves every CAN model. The BaudRate, Parity and StopBits lines go to its serial port
        /// settings, and the channel line is read only when the model is a Can3ConfigModel.
        /// </summary>
        private static void ParseCanSettings(CanConfigModel canConfig, string line)
        {
            var baudRateRegex = Regex.Match(line, BaudRatePattern);

            if (baudRateRegex.Success)
            {
                if (int.TryParse(baudRateRegex.Groups.Last().Value, out var baudRate))
                {
                    canConfig.SerialPortConfig.BaudRate = baudRate;
                }

                return;
            }

            var parityRegex = Regex.Match(line, ParityPattern);

            if (parityRegex.Success)
            {
                if (int.TryParse(parityRegex.Groups.Last().Value, out var parity))
                {
                    canConfig.SerialPortConfig.ParityIndex = (byte)parity;
                }

                return;
            }

            var stopBitsRegex = Regex.Match(line, StopBitsPattern);

            if (stopBitsRegex.Success)
            {
                if (int.TryParse(stopBitsRegex.Groups.Last().Value, out var stopBits))
                {
                    canConfig.SerialPortConfig.StopBitsIndex = (byte)stopBits;
                }

                return;
            }

            var canBitRate = Regex.Match(line, CanBitRatePattern);

            if (canBitRate.Success)
            {
                // The pattern allows digits only, so the current culture's decimal separator never
                // affects this parse.
                if (double.TryParse(canBitRate.Groups.Last().Value, out var canBitRateValue))
                {
                    canConfig.BusSpeed = canBitRateValue;
                }

                return;
            }

            var canRequestIdRegex = Regex.Match(line, CanRequestIdPattern);

            if (canRequestIdRegex.Success)
            {
                // Parsed as hex and then formatted back with "X", which normalises the ID. For
                // example, "07e0" parses to 2016 and is stored as "7E0". Text with non-hex letters
                // fails to parse and leaves the ID unchanged.
                if (uint.TryParse(canRequestIdRegex.Groups.Last().Value,
                        NumberStyles.HexNumber | NumberStyles.AllowHexSpecifier, new NumberFormatInfo(),
                        out var canRequestId))
                {
                    canConfig.RequestIdHex = canRequestId.ToString("X");
                }

                return;
            }

            var canIdLengthRegex = Regex.Match(line, CanIdLengthPattern);

            if (canIdLengthRegex.Success)
            {
                if (int.TryParse(canIdLengthRegex.Groups.Last().Value, out var idLength))
                {
                    // Only 29 selects extended IDs; any other number, including 11, selects
                    // standard IDs. This matches the saver, which writes 29 or 11.
                    canConfig.IsExtendedId = idLength == 29;
                }

                return;
            }

            var canResponseIdRegex = Regex.Match(line, CanResponseIdPattern);

            if (canResponseIdRegex.Success)
            {
                if (uint.TryParse(canResponseIdRegex.Groups.Last().Value,
                        NumberStyles.HexNumber | NumberStyles.AllowHexSpecifier, new NumberFormatInfo(),
                        out var canResponseId))
                {
                    canConfig.ResponseIdHex = canResponseId.ToString("X");
                }

                return;
            }

            // The channel number exists only on CAN-3 models, so other CAN models stop here.
            if (canConfig is not Can3ConfigModel can3Config)
                return;

            var canChannelRegex = Regex.Match(line, CanChannelPattern);

            if (!canChannelRegex.Success)
                return;

            if (byte.TryParse(canChannelRegex.Groups.Last().Value, out var channel))
            {
                can3Config.ChannelNumber = channel;
            }
        }

        /// <summary>
        /// The order of the checks matters, because "CAN" is a substring of "CAN3" and "CANable".
        /// Testing the longer names first keeps "CAN3" from selecting the plain CAN model.
        /// </summary>
        private static IProtocolModel? CompareConnectionSettingsName(DeviceModel device, string interfaceName)
        {
            var protocolConfig = device.ProtocolConfig;
            var model = interfaceName.Replace("-", "").Replace(" ", "");
            IProtocolModel? selectedModel = null;

            if (model.Contains("RS485"))
            {
                selectedModel = protocolConfig.ModbusRtuConfig;
            }
            else if (model.Contains("Ethernet"))
            {
                selectedModel = protocolConfig.ModbusTcpConfig;
            }
            else if (model.Contains("CAN3"))
            {
                selectedModel = protocolConfig.Can3Config;
            }
            else if (model.Contains("CANable"))
            {
                selectedModel = protocolConfig.CanCanableConfig;
            }
            else if (model.Contains("CAN"))
            {
                selectedModel = protocolConfig.CanConfig;
            }

            if (selectedModel is null)
                return null;

            // A result of -1 is treated as meaning the model has no index in the protocol config.
            // In that case nothing is recorded and null is returned.
            var index = protocolConfig.GetIndex(selectedModel);

            if (index == -1)
                return null;

            // Recording the index is what marks the protocol as selected on the device.
            // SaveFileService later loops over these same indexes to write one interface block for
            // each.
            protocolConfig.SelectedIndexes.Add(index);

            return selectedModel;
        }

        /// <summary>
        /// For the patterns in this class, the collection holds the whole match, the whitespace
        /// group and the value group. For example, "ID: [5]" gives three groups, and the last one
        /// is "5".
        /// </summary>
        private static Group Last(this GroupCollection groupCollection)
        {
            if (groupCollection.Count <= 0)
            {
                throw new InvalidOperationException("Collection is empty");
            }

            return groupCollection[groupCollection.Count - 1];
        }
    }
}
