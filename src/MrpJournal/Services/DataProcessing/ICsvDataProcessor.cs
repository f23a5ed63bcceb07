using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MViewer.MrpJournal.ViewModels;

namespace MViewer.MrpJournal.Services.DataProcessing;

/// <summary> Поставщик данных из CSV файла</summary>
public interface ICsvDataProcessor
{
    /// <summary> Получить количество строк в файле</summary>
    /// <param name="filePath">Путь к файлу</param>
    Task<int> GetLineCountAsync(string filePath);
    
    /// <summary> Обработка файла CSV</summary>
    /// <param name="filePath">Путь к файлу</param>
    /// <param name="devices">Коллекция устройств</param>
    /// <param name="progress">Прогресс загрузки CSV файла </param>
    Task<(bool IsSuccessful, string ErrorMessage)> ProcessFileAsync(
        string filePath, ObservableCollection<MrpDeviceDataViewModel> devices, IProgress<int> progress);
}
