/*
 * Writes a parsed device to disk under the user's device folder. The overload that takes a parse
 * result only unpacks it. The other overload derives a folder from the device file name,
 * optionally writes an .xls parameter table and a .dfi file into a subfolder, and always writes an
 * .mvd file, then marks Данные.Конструктор as successful. A blank file name marks the constructor
 * as failed and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MViewer.Классы.Конструктор;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Core.Helpers;
using MViewer.LogService;

namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Создание файлов и пакета устройства
    /// </summary>
    static class ConstructorDevicePackageService
    {
        /// <summary>
        /// Создание пакета по результату разбора
        /// </summary>
        public static void CreateDevicePackage(ProjectParseResult parseResult)
        {
            if (parseResult == null)
            {
                return;
            }

            CreateDevicePackage(parseResult.DeviceFileName, parseResult.Parameters);
        }

        /// <summary>
        /// Создание файла
        /// </summary>
        public static void CreateDevicePackage(string deviceFileName, IReadOnlyCollection<Parameter> parameters)
        {
            if (Данные.Конструктор == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(deviceFileName))
            {
                Данные.Конструктор.Успешно = false;
                Logger.Warn("Не удалось создать устройство. Не задано название или версия");
                return;
            }

            // A null parameter list becomes an empty array, so the table writer always receives an
            // array.
            var paramListArr = parameters?.ToArray() ?? Array.Empty<Parameter>();
            // The folder name is the file name up to its last underscore, so dev_v1.2 gives folder
            // dev. With no underscore, or one only at index 0, the whole name is used.
            string versionPath = ProjectInformationHelper.MyDevicesDirectory + @"\" +
                deviceFileName.Substring(0, deviceFileName.LastIndexOf("_") > 0
                ? deviceFileName.LastIndexOf("_")
                : deviceFileName.Length);
            string devicePath = versionPath + @"\" + deviceFileName;

            if (!Directory.Exists(versionPath))
            {
                Directory.CreateDirectory(versionPath);
            }

            // The extra files go into a subfolder named after the full file name, e.g.
            // dev\dev_v1.2\dev_v1.2.xls, and only when the Excel option is set.
            if (Данные.Конструктор.Создать_таблицу_Excel)
            {
                if (!Directory.Exists(devicePath))
                {
                    Directory.CreateDirectory(devicePath);
                }

                FileDevice.SaveParametersTableInternal(devicePath + @"\" + deviceFileName + ".xls", paramListArr);
                FileDevice.WriteDfiInternal(devicePath + @"\" + deviceFileName + ".dfi");
            }

            bool append = true;
            // The .mvd file sits beside that subfolder, e.g. dev\dev_v1.2.mvd. Успешно becomes
            // true only if this write returns without an exception.
            FileDevice.SaveData(devicePath + ".mvd", ref append);
            Данные.Конструктор.Успешно = true;
        }
    }
}
