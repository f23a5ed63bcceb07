/*
 * Fills the name, version and paths in Данные.Конструктор from a Keil project folder or a MexBIOS
 * parameter file, and returns the file name the device package will use. Both methods return false
 * with an empty file name when there is no constructor state, the path is blank, or no name can be
 * derived.
 */
using System.IO;
using System.Linq;
using MViewer.Классы.Приложение;
using MViewer.LogService;

namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Заполнение Версии и Названия устройства
    /// </summary>
    static class ConstructorProjectMetadataService
    {
        /// <summary>
        /// Инициализация Кейл-устройства
        /// </summary>
        public static bool TryInitializeKeilMetadata(string projectPath, out string deviceFileName)
        {
            deviceFileName = string.Empty;

            if (Данные.Конструктор == null || string.IsNullOrWhiteSpace(projectPath))
            {
                return false;
            }

            var directory = new DirectoryInfo(projectPath);
            // Among all project_Version.h files below the folder, the most recently written one is
            // used; with none found, an empty path is passed to GetDeviceVersion.
            var versionFile = directory.GetFiles("project_Version.h", SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault();

            Данные.Конструктор.Путь_к_проекту = projectPath;
            Данные.Конструктор.Версия = FileDevice.GetDeviceVersion(versionFile?.FullName ?? string.Empty);
            // The device name is the folder's own name, e.g. D:\p\dev gives dev.
            Данные.Конструктор.Название = directory.Name;

            if (string.IsNullOrWhiteSpace(Данные.Конструктор.Название))
            {
                Logger.Error("Не удалось добавить устройство. Не задано название.");
                return false;
            }

            // Folder dev with version 1.2 gives dev_v1.2.
            deviceFileName = Данные.Конструктор.Название + "_v" + Данные.Конструктор.Версия;
            return !string.IsNullOrWhiteSpace(deviceFileName);
        }

        /// <summary>
        /// Инициализация MexBIOS-устройства
        /// </summary>
        public static bool TryInitializeMexBiosMetadata(string parametersPath, out string deviceFileName)
        {
            deviceFileName = string.Empty;

            if (Данные.Конструктор == null || string.IsNullOrWhiteSpace(parametersPath))
            {
                return false;
            }

            Данные.Конструктор.Путь_к_параметрам = parametersPath;
            Данные.Конструктор.Путь_к_проекту = Path.GetDirectoryName(parametersPath) ?? parametersPath;

            // Unlike the Keil case, a name already set is kept; only a blank name is taken from
            // the file name.
            if (string.IsNullOrWhiteSpace(Данные.Конструктор.Название))
            {
                Данные.Конструктор.Название = Path.GetFileNameWithoutExtension(parametersPath);
            }

            if (string.IsNullOrWhiteSpace(Данные.Конструктор.Название))
            {
                Logger.Error("Не удалось добавить устройство. Не задано название.");
                return false;
            }

            // MexBIOS devices get no version, so the file name is just the device name.
            Данные.Конструктор.Версия = string.Empty;
            deviceFileName = Данные.Конструктор.Название;
            return true;
        }
    }
}
