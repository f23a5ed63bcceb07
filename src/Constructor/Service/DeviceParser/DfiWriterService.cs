/*
 * Writes the oscilloscope settings of the first device in a save object as a DFI text file.
 * WriteDfi checks its inputs, builds the lines with CreateDfi, and replaces any existing file.
 * Failures are logged and returned as false; they are not thrown.
 */
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.LogService;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MViewer.Constructor.Service.DeviceParser;

public static class DfiWriterService
{
    /// <summary> Сделать запись *.dfi файла </summary>
    /// <param name="dfiFilePath"> Путь к dfi файлу </param>
    /// <param name="сохранение"> Объект сохранения </param>
    /// <param name="version"> Версия ПО </param>
    public static bool WriteDfi(
        string dfiFilePath,
        Сохранение сохранение,
        string version)
    {
        // A null or blank path, or an empty device list, stops the write before any file is
        // touched.
        if (string.IsNullOrWhiteSpace(dfiFilePath) ||
            сохранение.Устройства == null ||
            сохранение.Устройства.Count == 0)
        {
            Logger.Error("Не удалось записать DFI. Отсутствуют данные устройства.");
            return false;
        }

        // Only the first device is written; any others are ignored.
        var device = сохранение.Устройства[0];
        if (string.IsNullOrWhiteSpace(device.Название))
        {
            Logger.Error("Не удалось записать DFI. Не задано название устройства.");
            return false;
        }

        var oscilloscope = device.Осцилл;
        if (oscilloscope == null)
        {
            Logger.Error("Не удалось записать DFI. Отсутствуют данные осциллографа.");
            return false;
        }

        // The description is always passed as an empty string, so the written line reads
        // "Description = ".
        var dfiLines = CreateDfi(
            device.Название!,
            version,
            string.Empty,
            oscilloscope);

        // Null entries are dropped, so an empty result here means CreateDfi produced no lines at
        // all.
        dfiLines.RemoveAll(line => line == null);

        if (dfiLines.Count == 0)
        {
            Logger.Error("Не удалось записать DFI. Отсутствуют данные DFI.");
            return false;
        }

        try
        {
            // Если файл существует, удаляем его
            if (File.Exists(dfiFilePath))
            {
                // Any existing file is removed and an empty one created before the lines are
                // written.
                File.Delete(dfiFilePath);
            }

            // Создаем новый пустой файл
            using (var fs = File.Create(dfiFilePath))
            {
                fs.Close();
            }

            // Записываем строки в файл
            File.WriteAllLines(dfiFilePath, dfiLines);
            Logger.Info($"DFI файл успешно записан: {dfiFilePath}");
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"Не удалось записать DFI файл {dfiFilePath}: {ex.Message}");
            return false;
        }
    }

    /// <summary> Сделать запись *.dfi файла </summary>
    /// <returns> Список строк в стиле DFI </returns>
    private static List<string> CreateDfi(
        string deviceName,
        string version,
        string description,
        Класс_осциллографа oscilloscope)
    {
        // The capacity of 29 equals the number of fixed header lines below; per-case Scr lines
        // grow the list past it.
        var result = new List<string>(29)
        {
            "[General]",
            String.Empty,
            $"DeviceName = {deviceName}",
            $"SoftVersion = {version}",
            $"Description = {description}",
            String.Empty,
            String.Empty,
            "[DataLog]",
            String.Empty,
            $"Ch1_StartAddress = {oscilloscope.Адрес_первого_канала}",
            $"Ch2_StartAddress = {oscilloscope.Адрес_второго_канала}",
            $"Ch3_StartAddress = {oscilloscope.ThirdChannelAddress}",
            $"Ch4_StartAddress = {oscilloscope.FourthChannelAddress}",
            $"Ch5_StartAddress = {oscilloscope.FifthChannelAddress}",
            $"Ch6_StartAddress = {oscilloscope.SixthChannelAddress}",
            $"BufferSize = {oscilloscope.Размер_буфера}",
            "AddressSetScreen = " + oscilloscope.Адрес_кейса,
            "AddressSetPeriod = " + oscilloscope.Адрес_децимации,
            $"NumberOfScreens = {oscilloscope.Кейсы.Count}",
            String.Empty,
            $"BufferReadyAddress = {oscilloscope.BufferReadyAddress}",
            $"TriggerActivationAddress = {oscilloscope.TriggerActivationAddress}",
            $"TriggerChannelAddress = {oscilloscope.TriggerChannelAddress}",
            $"TriggerShiftAddress = {oscilloscope.TriggerShiftAddress}",
            $"TriggerMinLevelAddress = {oscilloscope.TriggerMinLevelAddress}",
            $"TriggerMaxLevelAddress = {oscilloscope.TriggerMaxLevelAddress}",
            $"TriggerModeAddress = {oscilloscope.TriggerModeAddress}",
            String.Empty,
            String.Empty,
        };

        // For case number 3 with line names ["U", "", "I"] this adds "Scr[3.0] = U" and "Scr[3.2]
        // = I".
        foreach (var cases in oscilloscope.Кейсы)
        {
            var sigInCase = 0;
            // Empty names are skipped; the index stays positional.
            while (sigInCase < cases.LineNames.Count())
            {
                if (cases.LineNames[sigInCase] != String.Empty)
                    result.Add(
                        $"Scr[{cases.Номер_кейса}.{sigInCase}] = {cases.LineNames[sigInCase]}");
                sigInCase++;
            }
        }

        return result;
    }
}
