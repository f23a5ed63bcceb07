/*
 * Chooses a parser for a parse context, runs it, and on success hands the result to the package
 * service to write the device. ParseAsync asks the registered parsers in order and uses the first
 * whose CanParse accepts the context. A failed parse also clears the shared success flag, and a
 * successful Keil parse also fills the oscilloscope settings. ToLegacyInvalidParams flattens a
 * result's issues and error message into the line-number-to-message dictionary used by the older
 * error reporting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using BackgroundWorkers;
using MViewer.Классы.Приложение;
using MViewer.Константы;
using MViewer.LogService;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HSSF.Util;
using MViewer.Core.Helpers;
using MViewer.Классы.Конструктор;
using MViewer.Классы.Устройство.Канал;
using MViewer.Классы.Устройство.Фильтр;
using MViewer.Классы.Устройство.Реле;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Уставка;


namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Разбор проекта и создание устройства
    /// </summary>
    static class ConstructorImportService
    {
        ///<summary>
        ///Доступные парсеры проектов
        /// </summary>
        private static readonly IConstructorProjectParser[] Parsers = new IConstructorProjectParser[]
        {
            new KeilProjectParser(),
            new MexBiosProjectParser()
        };

        /// <summary>
        /// Получение и применение проекта
        /// </summary>
        public static async Task<ProjectParseResult> ParseAsync(ProjectParseContext context, CancellationToken cancellationToken = default)
        {
            // The order of Parsers decides which parser wins when several accept the context; with
            // none, a failed result is returned without touching the shared flag.
            var parser = Parsers.FirstOrDefault(p => p.CanParse(context));
            if (parser == null)
            {
                return ProjectParseResult.Failed("Не найден парсер, подходящий под тип проекта.", null);
            }

            var result = await parser.ParseAsync(context, cancellationToken);
            if (!result.IsSuccess)
            {
                if (Данные.Конструктор != null)
                {
                    Данные.Конструктор.Успешно = false;
                }

                return result;
            }

            // Oscilloscope settings are filled only for Keil and only after a successful parse.
            if (parser.Type == ConstructorProjectType.Keil)
            {
                KeilOscilloscopeMetadataService.FillOscilloscopeSettings();
            }

            return result;
        }

        /// <summary>
        /// Разбор проекта и создание пакета устройства
        /// </summary>
        public static async Task<ProjectParseResult> ParseAndCreateDeviceAsync(ProjectParseContext context, CancellationToken cancellationToken = default)
        {
            var parseResult = await ParseAsync(context, cancellationToken);
            if (parseResult.IsSuccess)
            {
                // The package is written only on success, but the result is returned either way so
                // callers can read IsSuccess and ErrorMessage.
                ConstructorDevicePackageService.CreateDevicePackage(parseResult);
            }

            return parseResult;
        }


        /// <summary>
        /// Если ошибки в конструкторе
        /// </summary>
        public static Dictionary<int, string> ToLegacyInvalidParams(ProjectParseResult result)
        {
            var legacyResult = new Dictionary<int, string>();
            if (result == null)
            {
                return legacyResult;
            }

            if (result.Issues != null)
            {
                int syntheticLine = 1;
                foreach (var issue in result.Issues)
                {
                    int line = issue.LineNumber ?? syntheticLine++;
                    if (!legacyResult.ContainsKey(line))
                    {
                        legacyResult.Add(line, issue.Message);
                    }
                }
            }

            // The overall error message goes under key 0, unless an issue already uses 0.
            if (!string.IsNullOrWhiteSpace(result.ErrorMessage) && !legacyResult.ContainsKey(0))
            {
                legacyResult.Add(0, result.ErrorMessage);
            }

            return legacyResult;
        }
    }
}
