/*
 * Recognises projects that use the newest menu_config.c table format. It finds the latest such
 * file, parses its rows, rereads its text and builds parameters into the given nodes. It fails
 * when there is no file, no rows or no parameters built, which leaves the next layout to try.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Конструктор.Models;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class LatestMenuKeilProjectLayout : IKeilProjectLayout
    {
        public string TemplateName => "menu_config.c latest";

        public async System.Threading.Tasks.Task<KeilProjectLayoutResult> TryParseAsync(
            DirectoryInfo projectDirectory,
            string projectPath,
            Нод_коллекция nodes,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            FileInfo menuConfigFile = FindNewestFile(projectDirectory, "menu_config.c");
            if (menuConfigFile == null)
            {
                return KeilProjectLayoutResult.Failed(TemplateName);
            }

            IReadOnlyList<ParserRow> rows = await FileDevice.ParseLatestMenu(menuConfigFile.FullName);
            // An empty row list means the file is not in this format.
            if (rows?.Count <= 0)
            {
                return KeilProjectLayoutResult.Failed(TemplateName);
            }

            // The content is looked up again by file name under projectPath, using the same
            // newest-first rule. KeilProjectParser builds projectDirectory from projectPath, so
            // this resolves to the file just parsed.
            string menuContent = await KeilSourceTextService.ReadFileContentAsync(
                projectPath,
                menuConfigFile.Name);
            List<Parameter> parameters = FileDevice.CreateNewestParameters(rows, nodes, menuContent);
            return parameters.Count > 0
                ? KeilProjectLayoutResult.Success(TemplateName, parameters)
                : KeilProjectLayoutResult.Failed(TemplateName);
        }

        /// <summary>
        /// When copies exist in several subfolders, the one with the latest local write time wins.
        /// </summary>
        private static FileInfo FindNewestFile(DirectoryInfo projectDirectory, string fileName)
        {
            return projectDirectory.GetFiles(fileName, SearchOption.AllDirectories)
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault();
        }
    }
}
