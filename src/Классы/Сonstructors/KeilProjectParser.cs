/*
 * Builds a device from a Keil uVision project folder by trying a fixed list of table layouts
 * against it. It first validates the context and the shared constructor instance, then initialises
 * metadata and a new device. It hands the device's branch collection to each layout in turn, and
 * the first success supplies the parameter list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class KeilProjectParser : IConstructorProjectParser
    {
        /// <summary>
        /// Order matters: the latest menu_config.c parser runs before the legacy one on the same
        /// file, and core_MenuParams.h comes last. The earliest layout that matches wins.
        /// </summary>
        private static readonly IKeilProjectLayout[] Layouts =
        {
            new LatestMenuKeilProjectLayout(),
            new OldMenuConfigKeilProjectLayout(),
            new CoreMenuParamsKeilProjectLayout()
        };

        public ConstructorProjectType Type => ConstructorProjectType.Keil;

        /// <summary>
        /// Requires the Keil project type and an existing directory; a null context returns false
        /// rather than throwing.
        /// </summary>
        public bool CanParse(ProjectParseContext context)
        {
            return context != null
                && context.ProjectType == ConstructorProjectType.Keil
                && !string.IsNullOrWhiteSpace(context.ProjectPath)
                && Directory.Exists(context.ProjectPath);
        }

        public async Task<ProjectParseResult> ParseAsync(ProjectParseContext context, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!CanParse(context))
            {
                return ProjectParseResult.Failed("Некорректный контекст парсинга Keil-проекта.", null);
            }

            if (Данные.Конструктор == null)
            {
                return ProjectParseResult.Failed("Экземпляр конструктора не инициализирован.", null);
            }

            Logger.Info("Создание устройства на основе проекта Keil uVision");
            List<Parameter> parameters = new List<Parameter>();

            string deviceFileName;
            // Also yields the device file name returned on success; failure here stops the parse
            // before any layout runs.
            if (!ConstructorProjectMetadataService.TryInitializeKeilMetadata(context.ProjectPath, out deviceFileName))
            {
                return ProjectParseResult.Failed("Не удалось создать устройство. Не задано название или версия.", null);
            }

            DirectoryInfo directory = new DirectoryInfo(context.ProjectPath);
            Устройство.Устройство newDevice = ConstructorDeviceBuilder.InitializeNewDevice();
            if (newDevice == null)
            {
                return ProjectParseResult.Failed("Не удалось создать устройство. Не задано название или версия.", null);
            }

            foreach (IKeilProjectLayout layout in Layouts)
            {
                // Cancellation is checked before each layout starts and surfaces as
                // OperationCanceledException.
                cancellationToken.ThrowIfCancellationRequested();

                // Every layout receives the same newDevice.Ветви collection as its node target.
                KeilProjectLayoutResult result = await layout.TryParseAsync(
                    directory,
                    context.ProjectPath,
                    newDevice.Ветви,
                    cancellationToken);
                if (result.IsSuccess)
                {
                    parameters = result.Parameters.ToList();
                    Logger.Info("Keil template detected: " + result.TemplateName);
                    break;
                }
            }

            // The shown layouts report success only with at least one parameter, so an empty list
            // here means no layout matched.
            if (parameters.Count == 0)
            {
                return ProjectParseResult.Failed("Не удалось найти и распарсить таблицу параметров. Ни один шаблон Keil не подошел.", null);
            }

            return ProjectParseResult.Success(deviceFileName, parameters, null);
        }
    }
}
