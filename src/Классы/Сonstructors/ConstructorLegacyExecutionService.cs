/*
 * Runs the constructor synchronously for Keil or MexBIOS and records failures in a dictionary
 * keyed by source path. ExecuteKeil reads the source path from Путь_к_проекту, and ExecuteMexBios
 * reads it from Путь_к_параметрам. Both delegate to Execute, which parses the project and writes
 * the device through ConstructorImportService. Execute turns a missing path, a failed result or an
 * exception into an entry mapping line numbers to messages; when invalidFiles is null, errors only
 * clear the flag and are logged.
 */
using System;
using System.Collections.Generic;
using MViewer.Классы.Приложение;
using MViewer.LogService;

namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Запуск конструктора и отлов ошибок
    /// </summary>
    static class ConstructorLegacyExecutionService
    {
        /// <summary>
        /// Отлов ошибок парсинга проектов Keil
        /// </summary>
        public static void ExecuteKeil(Dictionary<string, Dictionary<int, string>> invalidFiles)
        {
            string sourcePath = Данные.Конструктор?.Путь_к_проекту;
            Execute(invalidFiles, sourcePath, ConstructorProjectType.Keil, "<project>", "Не задан путь к проекту Keil.", "Ошибка создания устройства Keil.");
        }
        /// <summary>
        /// Отлов ошибок парсинга проектов MexBIOS
        /// </summary>
        public static void ExecuteMexBios(Dictionary<string, Dictionary<int, string>> invalidFiles)
        {
            string sourcePath = Данные.Конструктор?.Путь_к_параметрам;
            Execute(invalidFiles, sourcePath, ConstructorProjectType.MexBios, "<parameters>", "Не задан путь к параметрам MexBIOS.", "Ошибка создания устройства MexBIOS.");
        }

        /// <summary>
        /// Разбор проекта, создание устройства и сбор ошибок
        /// </summary>
        private static void Execute(
            Dictionary<string, Dictionary<int, string>> invalidFiles,
            string sourcePath,
            ConstructorProjectType projectType,
            string emptyPathKey,
            string emptyPathMessage,
            string errorLogPrefix)
        {
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                if (invalidFiles != null)
                {
                    invalidFiles[emptyPathKey] = new Dictionary<int, string>
                    {
                        { 0, emptyPathMessage }
                    };
                }

                if (Данные.Конструктор != null)
                {
                    Данные.Конструктор.Успешно = false;
                }

                return;
            }

            try
            {
                // Blocks the calling thread until the asynchronous parse and package write finish.
                var parseResult = ConstructorImportService
                    .ParseAndCreateDeviceAsync(new ProjectParseContext(sourcePath, projectType))
                    .GetAwaiter()
                    .GetResult();

                if (!parseResult.IsSuccess && invalidFiles != null)
                {
                    // Assigning by index replaces any earlier entry for the same path with the
                    // converted issues.
                    invalidFiles[sourcePath] = ConstructorImportService.ToLegacyInvalidParams(parseResult);
                }
            }
            catch (Exception exception)
            {
                if (invalidFiles != null)
                {
                    invalidFiles[sourcePath] = new Dictionary<int, string>
                    {
                        { 0, exception.Message }
                    };
                }

                if (Данные.Конструктор != null)
                {
                    Данные.Конструктор.Успешно = false;
                }

                Logger.Error($"{errorLogPrefix} {exception}");
            }
        }
    }
}
