/*
 * Adapts the MexBIOS table parser to the project parser interface. It accepts only MexBIOS
 * contexts that point at an existing file, runs the table parse synchronously, and flattens the
 * nested issue dictionaries into one issue list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MViewer.Классы.Сonstructors
{
    internal sealed class MexBiosProjectParser : IConstructorProjectParser
    {
        public ConstructorProjectType Type => ConstructorProjectType.MexBios;

        /// <summary>
        /// Returns true only for a MexBIOS context whose path is non-blank and names an existing
        /// file.
        /// </summary>
        public bool CanParse(ProjectParseContext context)
        {
            return context != null &&
                   context.ProjectType == ConstructorProjectType.MexBios &&
                   !string.IsNullOrWhiteSpace(context.ProjectPath) &&
                   File.Exists(context.ProjectPath);
        }

        /// <summary>
        /// The work runs synchronously and an already completed task is returned. A failed parse is
        /// passed through without issues. Otherwise each inner entry becomes an issue whose text is
        /// prefixed with its outer key, so key "dev" and text "msg" give "dev: msg", and the
        /// entry's integer key is passed alongside.
        /// </summary>
        public Task<ProjectParseResult> ParseAsync(ProjectParseContext context, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (!CanParse(context))
                return Task.FromResult(ProjectParseResult.Failed("Некорректный контекст парсинга MexBIOS-проекта.", null));

            Dictionary<string, Dictionary<int, string>> invalidParams = new Dictionary<string, Dictionary<int, string>>();
            ProjectParseResult result = MexBiosTableParsingService.ParseProject(context.ProjectPath, invalidParams);
            if (!result.IsSuccess)
                return Task.FromResult(result);

            List<ProjectParseIssue> issues = invalidParams
                .SelectMany(file => file.Value.Select(issue => new ProjectParseIssue(file.Key + ": " + issue.Value, issue.Key)))
                .ToList();

            return Task.FromResult(ProjectParseResult.Success(result.DeviceFileName, result.Parameters, issues));
        }
    }
}
