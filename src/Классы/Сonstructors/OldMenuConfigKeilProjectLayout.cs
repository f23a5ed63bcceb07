/*
 * Recognises projects whose menu_config.c uses the oldest table format, and hosts the shared
 * routine that the core_MenuParams.h layout reuses. The routine finds the file, parses its rows,
 * rereads its text and builds parameters. It fails at the first empty step so the next layout can
 * be tried.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Конструктор.Models;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class OldMenuConfigKeilProjectLayout : IKeilProjectLayout
    {
        public string TemplateName => "menu_config.c legacy";

        public Task<KeilProjectLayoutResult> TryParseAsync(
            DirectoryInfo projectDirectory,
            string projectPath,
            Нод_коллекция nodes,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            return TryParseOldestLayoutAsync(projectDirectory, projectPath, nodes, "menu_config.c", TemplateName);
        }

        /// <summary>
        /// When several files share the name, the one most recently written (UTC) is taken;
        /// templateName is echoed in the result whether it succeeds or fails.
        /// </summary>
        internal static async Task<KeilProjectLayoutResult> TryParseOldestLayoutAsync(
            DirectoryInfo projectDirectory,
            string projectPath,
            Нод_коллекция nodes,
            string fileName,
            string templateName)
        {
            FileInfo sourceFile = projectDirectory.GetFiles(fileName, SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTimeUtc)
                .FirstOrDefault();
            if (sourceFile == null)
            {
                return KeilProjectLayoutResult.Failed(templateName);
            }

            IReadOnlyList<ParserRow> rows = await FileDevice.ParseOldestMenu(sourceFile.FullName);
            // An empty row list means the file does not follow this format.
            if (rows?.Count <= 0)
            {
                return KeilProjectLayoutResult.Failed(templateName);
            }

            // ReadFileContentAsync searches projectPath by the same name and takes the newest
            // copy, so with the same folder it returns the text of the file just parsed.
            string menuContent = await KeilSourceTextService.ReadFileContentAsync(
                projectPath,
                sourceFile.Name);
            // Only a non-empty parameter list counts as success.
            List<Parameter> parameters = FileDevice.CreateOldestParameters(rows, nodes, menuContent);
            return parameters.Count > 0
                ? KeilProjectLayoutResult.Success(templateName, parameters)
                : KeilProjectLayoutResult.Failed(templateName);
        }
    }
}
