using System.Collections.Generic;
using System.Threading.Tasks;
using MViewer.Классы.Сохраняемые_данные;

namespace MViewer.Constructor.Service.DeviceParser.Model;

/// <summary> Парсер для инициализации осциллографа</summary>
public interface IOscilloscopeParser
{
    /// <summary> Проверка, является ли файл проекта нужным для парсинга</summary>
    /// <param name="projectPath"></param>
    /// <returns>Является ли файл проекта нужным устройству(результат), результат проверки и список ошибок если файл не соответствует требованиям</returns>
    (bool Result, List<string> FilePath) TryParse(string projectPath);

    /// <summary> Считывание списка осциллограммы из проекта</summary>
    /// <param name="addressesFilePath">Путь до файла Address</param>
    /// <param name="casesFilePath">Путь до файла cases</param>
    /// <param name="device">Устройство для которого будет выгружена программа</param>
    Task ParseAsync(string addressesFilePath, string casesFilePath, Сохранение device);
}
