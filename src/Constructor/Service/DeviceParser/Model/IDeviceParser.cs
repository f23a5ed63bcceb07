using System.Collections.Generic;
using System.Threading.Tasks;

namespace MViewer.Constructor.Service.DeviceParser.Model;

/// <summary> Парсер проекта устройства</summary>
public interface IDeviceParser
{
    /// <summary> Проверка, является ли файл проекта нужным для парсинга</summary>
    /// <param name="projectPath"></param>
    (bool success, List<string> files) TryParse(string projectPath);

    /// <summary> Считывание описания устройства из файла</summary>
    /// <param name="filePath">Путь до файла</param>
    Task<ParseContext> ParseAsync(string filePath);

    /// <summary> Сохранение результата в файл устройства</summary>
    Task<string> SaveAsMvd(ParseContext context);

    /// <summary> Сохранение результата в таблицу</summary>
    Task SaveAsTable(ParseContext context);
}
