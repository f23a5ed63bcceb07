using MViewer.Классы.Конструктор;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Сonstructors
{
    ///<summary>
    ///Контекст разбора: путь до проекта и тип проекта
    /// </summary>
    sealed class ProjectParseContext
    {
        /// <summary>
        /// Создание контекста разбора
        /// </summary>
        public ProjectParseContext(string projectPath, ConstructorProjectType projectType)
        {
            ProjectPath = projectPath;
            ProjectType = projectType;
        }

        /// <summary>
        /// Путь к проекту
        /// </summary>
        public string ProjectPath { get; }

        /// <summary>
        /// Тип проекта
        /// </summary>
        public ConstructorProjectType ProjectType { get; }
    }
}
