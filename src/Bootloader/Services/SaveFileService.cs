/*
 * Writes projects, their devices and the devices' selected connection settings back to a text file
 * in the labelled "Label: [value]" layout that LoadFileService reads. Each project gets a numbered
 * header, then each of its devices with its file name and one block per selected interface, then a
 * fixed list of twelve bootloader addresses. The address keys and interface names are chosen so
 * the loader can map them back.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using MViewer.Bootloader.Extensions;
using MViewer.Bootloader.Model;
using MViewer.Connection.Models;

namespace MViewer.Bootloader.Services
{
    static class SaveFileService
    {
        /// <summary>
        /// The whole text is built in memory first, and the file is opened only afterwards. The
        /// file is then overwritten, not appended to.
        /// </summary>
        public static void SaveUniqueIniFile(this IReadOnlyList<ProjectModel> projectModels, string path)
        {
            var uniqueIni = SerializeUniqueIni(projectModels);
            using var writer = new StreamWriter(path, false);
            writer.Write(uniqueIni);
        }

        private static string SerializeUniqueIni(IReadOnlyList<ProjectModel> projectModels)
        {
            var stringBuilder = new StringBuilder();

            for (var projectIndex = 0; projectIndex < projectModels.Count; projectIndex++)
            {
                var project = projectModels[projectIndex];
                var projectName = project.Name;
                // Numbers are 1-based and only for readability; the loader's regex ignores them.
                stringBuilder.AppendLine($"{projectIndex + 1}. Название проекта: [{projectName}]");

                for (var deviceIndex = 0; deviceIndex < project.Devices.Count; deviceIndex++)
                {
                    var device = project.Devices[deviceIndex];
                    var deviceName = device.Name;

                    // The tab indentation only shows nesting; the loader finds labels anywhere in
                    // a line and does not read indentation.
                    stringBuilder.AppendLine(
                        $"\t{projectIndex + 1}.{deviceIndex + 1} Название устройства: [{deviceName}]");
                    stringBuilder.AppendLine($"\t\tНазвание файла: [{device.FileName}]");

                    AppendConnectionSettings(stringBuilder, device);
                }

                // No loader pattern matches this header line. The values below are written in
                // decimal, which is what the loader's ushort.TryParse expects.
                stringBuilder.AppendLine("\tАдреса (DEC):");
                stringBuilder.AppendLine(
                    $"\t\tа) Статус: [{project.BootAddresses.GetAddress("Статус")}]");
                stringBuilder.AppendLine(
                    $"\t\tб) Ключ: [{project.BootAddresses.GetAddress("Ключ")}]");
                stringBuilder.AppendLine(
                    $"\t\tв) Сдвиг: [{project.BootAddresses.GetAddress("Сдвиг")}]");
                stringBuilder.AppendLine(
                    $"\t\tг) Максимальный размер файла: [{project.BootAddresses.GetAddress("Максимальный размер файла")}]");
                stringBuilder.AppendLine(
                    $"\t\tд) Размер файла: [{project.BootAddresses.GetAddress("Размер файла")}]");
                // The file label "Размер пакета" is written for the key "Размер посылки". The
                // loader maps the label back to that key, so the two names must stay paired in
                // both files.
                stringBuilder.AppendLine(
                    $"\t\tе) Размер пакета: [{project.BootAddresses.GetAddress("Размер посылки")}]");
                stringBuilder.AppendLine(
                    $"\t\tж) Команды: [{project.BootAddresses.GetAddress("Команды")}]");
                // Likewise, "Версия бута" in the file is paired with the key "Версия загрузчика".
                stringBuilder.AppendLine(
                    $"\t\tз) Версия бута: [{project.BootAddresses.GetAddress("Версия загрузчика")}]");
                stringBuilder.AppendLine(
                    $"\t\tи) Начальный адрес буфера на запись: [{project.BootAddresses.GetAddress("Буфер на запись")}]");
                stringBuilder.AppendLine(
                    $"\t\tк) Начальный адрес буфера на верификацию: [{project.BootAddresses.GetAddress("Буфер на чтение")}]");
                stringBuilder.AppendLine(
                    $"\t\tл) Проверка бута: [{project.BootAddresses.GetAddress("Проверка загрузчика")}]");
                stringBuilder.AppendLine(
                    $"\t\tм) Переход в бут: [{project.BootAddresses.GetAddress("Переход в режим загрузчика")}]");
            }

            return stringBuilder.ToString();
        }

        private static void AppendConnectionSettings(StringBuilder stringBuilder, DeviceModel device)
        {
            var protocolConfig = device.ProtocolConfig;

            // One interface block is written for each selected index, in the order held by
            // SelectedIndexes. An index for which GetModel returns null is skipped.
            foreach (var protocolIndex in protocolConfig.SelectedIndexes)
            {
                var protocol = protocolConfig.GetModel(protocolIndex);

                if (protocol is null)
                    continue;

                // When the loader stored no byte limit for this protocol, 100 is written instead.
                if (!device.PackageByteSize.TryGetValue(protocol, out var maxBytesCount))
                    maxBytesCount = 100;

                switch (protocol)
                {
                    case ModbusRtuConfigModel rs485Settings:
                        // "RS-485" with a dash is accepted because the loader strips dashes before
                        // matching "RS485".
                        stringBuilder.AppendLine("\t\tИнтерфейс: [RS-485]");
                        stringBuilder.AppendLine($"\t\t\tID: [{rs485Settings.UnitId}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tBaudRate: [{rs485Settings.SerialPortConfig.BaudRate}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tParity: [{rs485Settings.SerialPortConfig.ParityIndex}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tStopBits: [{rs485Settings.SerialPortConfig.StopBitsIndex}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tМаксимальное количество передаваемых байт: [{maxBytesCount}]");
                        break;
                    case ModbusTcpConfigModel modbusTcpConfig:
                        stringBuilder.AppendLine("\t\tИнтерфейс: [Ethernet]");
                        stringBuilder.AppendLine($"\t\t\tID: [{modbusTcpConfig.UnitId}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tIP Адресс: [{modbusTcpConfig.EthernetConfig.Address}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tПорт: [{modbusTcpConfig.EthernetConfig.Port}]");
                        stringBuilder.AppendLine(
                            $"\t\t\tМаксимальное количество передаваемых байт: [{maxBytesCount}]");
                        break;
                    case CanConfigModel canConfig:
                        // The CANable model is also a CanConfigModel, so it is told apart inside
                        // this case. Its block has the same fields as the others but is labelled
                        // "CANable".
                        if (canConfig is CanCanableConfigModel canCanableConfigModel)
                        {
                            stringBuilder.AppendLine($"\t\tИнтерфейс: [CANable]");
                            stringBuilder.AppendLine(
                                $"\t\t\tМаксимальное количество передаваемых байт: [{maxBytesCount}]");
                            stringBuilder.AppendLine(
                                $"\t\t\tСкорость, Кбит/с: [{canCanableConfigModel.BusSpeed}]");
                            stringBuilder.AppendLine(
                                $"\t\t\tРазмер ID, бит: [{(canCanableConfigModel.IsExtendedId ? 29 : 11)}]");
                            stringBuilder.AppendLine(
                                $"\t\t\tID запроса: [{canCanableConfigModel.RequestIdHex}]");
                            stringBuilder.AppendLine(
                                $"\t\t\tID ответа: [{canCanableConfigModel.ResponseIdHex}]");
                        }
                        else
                        {
                            // "CAN-3" becomes "CAN3" when the loader strips the dash, and that
                            // selects the CAN-3 model before the plain "CAN" check is reached.
                            stringBuilder.AppendLine(canConfig is Can3ConfigModel
                                ? $"\t\tИнтерфейс: [CAN-3]"
                                : "\t\tИнтерфейс: [CAN]");
                            stringBuilder.AppendLine(
                                $"\t\t\tМаксимальное количество передаваемых байт: [{maxBytesCount}]");
                            stringBuilder.AppendLine($"\t\t\tСкорость, Кбит/с: [{canConfig.BusSpeed}]");
                            // IsExtendedId is written as a bit width: 29 for extended IDs and 11
                            // otherwise. The loader sets the flag back only for 29.
                            stringBuilder.AppendLine(
                                $"\t\t\tРазмер ID, бит: [{(canConfig.IsExtendedId ? 29 : 11)}]");
                            stringBuilder.AppendLine($"\t\t\tID запроса: [{canConfig.RequestIdHex}]");
                            stringBuilder.AppendLine($"\t\t\tID ответа: [{canConfig.ResponseIdHex}]");

                            // The channel line is written only for CAN-3, because the loader reads
                            // it only into a Can3ConfigModel.
                            if (canConfig is Can3ConfigModel can3Config)
                            {
                                stringBuilder.AppendLine($"\t\t\tКанал: [{can3Config.ChannelNumber}]");
                            }
                        }

                        break;
                }
            }
        }
    }
}
