/*
 * Pairs a resource name with a WPF DataTemplate built from the root element factory passed to the
 * constructor.
 */
using System.Windows;

namespace MViewer.Классы.Устройство.Параметр
{
    public class Класс_шаблона
    {
        public DataTemplate Шаблон;
        public string Название_ресурса;

        public Класс_шаблона(string название_ресурса, FrameworkElementFactory узел)
        {
            Название_ресурса = название_ресурса;
            Корневой_узел_шаблона = узел;
        }
        /// <summary>
        /// Write-only: a null factory yields a template with no visual tree.
        /// </summary>
        public FrameworkElementFactory Корневой_узел_шаблона
        {
            set{ Шаблон = value == null ? new DataTemplate() : new DataTemplate{VisualTree = value};}
        }
    }
}
