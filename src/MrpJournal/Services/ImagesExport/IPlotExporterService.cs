using MViewer.MrpJournal.ViewModels;
using OxyPlot;

namespace MViewer.MrpJournal.Services.ImagesExport;

/// <summary>
/// Сервис для экспорта графиков из OxyPlot PlotModel в изображения
/// </summary>
public interface IPlotExporterService
{
    /// <summary>
    /// Сохраняет указанную модель графика в файл в формате PNG.
    /// </summary>
    /// <param name="originalModel">Оригинальная модель графика OxyPlot, которая будет экспортирована.</param>
    /// <param name="filePath">Полный путь к файлу, куда будет сохранено изображение.</param>
    /// <param name="width">Ширина экспортируемого изображения в пикселях. По умолчанию 800.</param>
    /// <param name="height">Высота экспортируемого изображения в пикселях. По умолчанию 600.</param>
    void ExportToPng(PlotModel originalModel, string filePath, int width = 800, int height = 600);
}
