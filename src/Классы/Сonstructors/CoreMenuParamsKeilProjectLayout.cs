/*
 * Adapts the oldest menu-table parser to projects whose parameter table lives in
 * core_MenuParams.h, and reports results under its own template name. KeilProjectParser tries it
 * last, after both menu_config.c layouts.
 */
using System.IO;
using System.Threading.Tasks;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Конструктор.Models;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class CoreMenuParamsKeilProjectLayout : IKeilProjectLayout
    {
        public string TemplateName => "core_MenuParams.h legacy";

        public Task<KeilProjectLayoutResult> TryParseAsync(
            DirectoryInfo projectDirectory,
            string projectPath,
            Нод_коллекция nodes,
            System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Shares the whole search, parse and build sequence with the legacy menu_config.c
            // layout; only the file name searched for and the template name differ.
            return OldMenuConfigKeilProjectLayout.TryParseOldestLayoutAsync(
                projectDirectory,
                projectPath,
                nodes,
                "core_MenuParams.h",
                TemplateName);
        }
    }
}
