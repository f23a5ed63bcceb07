/*
 * Turns a device project (a file or a folder) into saved device data, and optionally into an
 * oscilloscope description file. First pick a parser with one of the three With* methods, which
 * also store the project path. Then optionally call WithOscilloscope and WithSaveAsTable. Last,
 * call one of the ParseAsync overloads. Both overloads run the same pipeline over the shared
 * _context: parse the device, read a Keil revision, merge oscilloscope data, rename the device
 * with a version suffix, save the MVD, and then, if requested, write the table and the DFI. Every
 * failure they catch is rethrown as InvalidOperationException carrying the inner message.
 */
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Constructor.Service.DeviceParser.Strategy;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MViewer.Constructor.Service.DeviceParser;

/// <summary>
/// Двигатель конструктора устройства, управляющий разбором данных устройства
/// </summary>
public class ConstructorFluentBuilder
{
    /// <summary>
    /// Set by WithAutoDetect, WithType or WithParser; both ParseAsync overloads throw
    /// InvalidOperationException while it is still null.
    /// </summary>
    private IDeviceParser? _parser;

    /// <summary>
    /// Stays null unless WithOscilloscope detects oscilloscope files; when non-null, ParseAsync
    /// merges oscilloscope data and may write a DFI file.
    /// </summary>
    private IOscilloscopeParser? _oscilloscopeParser;

    /// <summary>
    /// Taken from element 0 of the oscilloscope TryParse result; it only has meaning while
    /// _oscilloscopeParser is set.
    /// </summary>
    private string _addressesFilePath = null!;

    /// <summary>
    /// Taken from element 1 of the same TryParse result as _addressesFilePath.
    /// </summary>
    private string _casesFilePath = null!;

    /// <summary> Путь к папке проекта </summary>
    private string _projectPath = null!;

    /// <summary> Путь к исходному файлу проекта </summary>
    private string _filePath = null!;

    /// <summary> Содержимое файла проекта </summary>
    private ParseContext? _context;

    /// <summary> Необходимо сохранить исходные данные устройства в таблицу </summary>
    private bool _saveAsTable;

    /// <summary>
    /// ParseAsync sets this to null first and assigns it only after SaveAsMvd returns, so it stays
    /// null after any earlier failure.
    /// </summary>
    public string? SavedMvdPath { get; private set; }

    /// <summary> Автоматически определить, к какому типу устройства относится файл </summary>
    /// <param name="projectPath"> Путь к файлу или папке устройства </param>
    public ConstructorFluentBuilder WithAutoDetect(string projectPath)
    {
        // The factory runs the candidate parsers' TryParse on this path, so detection touches the
        // file system here rather than in ParseAsync.
        _parser = DeviceParserFactory.CreateDeviceParser(projectPath);
        _projectPath = projectPath;
        return this;
    }

    /// <summary> Задать тип устройства вручную </summary>
    /// <param name="type"> Тип устройства </param>
    /// <param name="projectPath"> Путь к папке устройства </param>        
    public ConstructorFluentBuilder WithType(DeviceParserType type, string projectPath)
    {
        _parser = DeviceParserFactory.CreateDeviceParser(type);
        _projectPath = projectPath;
        return this;
    }

    /// <summary> Задать парсер вручную </summary>
    public ConstructorFluentBuilder WithParser(IDeviceParser parser, string projectPath)
    {
        _parser = parser;
        _projectPath = projectPath;
        return this;
    }

    /// <summary> Активировать парсер осциллографа </summary>
    public ConstructorFluentBuilder WithOscilloscope()
    {
        var oscilloscopeParser = new OscilloscopeParser();

        // Reads _projectPath, so a parser-selecting With* call must come first; otherwise a null
        // path is probed.
        var (isParsed, parseResult) = oscilloscopeParser.TryParse(_projectPath);

        // On failed detection the builder keeps whatever oscilloscope state it already had.
        if (!isParsed)
            return this;

        _oscilloscopeParser = oscilloscopeParser;
        _addressesFilePath = parseResult![0];
        _casesFilePath = parseResult[1];

        return this;
    }

    /// <summary> Необходимо сохранить исходные данные устройства в таблицу </summary>
    public ConstructorFluentBuilder WithSaveAsTable(bool saveAsTable)
    {
        _saveAsTable = saveAsTable;
        return this;
    }

    /// <summary> Спарсить файл или папку проекта устройства и сохранить в MVD и DFI </summary>
    /// <returns> Имя устройства </returns>
    public async Task<string> ParseAsync()
    {
        SavedMvdPath = null;

        if (_parser == null)
            throw new InvalidOperationException("Не определён парсер");

        // Парсим устройство
        try
        {
            // TryParse is run again here only for its file list; Item1 is ignored.
            var parsedFilePaths = _parser.TryParse(_projectPath).Item2;

            // The project must resolve to exactly one parsable file; the bare exception is caught
            // just below and rewrapped, so callers see only InvalidOperationException.
            if (parsedFilePaths == null || parsedFilePaths.Count > 1 || parsedFilePaths.Count == 0)
                throw new Exception();

            _context = await _parser.ParseAsync(parsedFilePaths[0]);
            // Must run after _context is assigned, because ReadKeilVersion writes the version into
            // it.
            ReadKeilVersion();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Произошла ошибка конструктора устройства: " + ex.Message);
        }

        // Парсим осциллограф
        if (_oscilloscopeParser != null)
        {
            try
            {
                // Oscilloscope data is written into the same Сохранение object that was just
                // parsed, so it ends up in the MVD saved below.
                await _oscilloscopeParser.ParseAsync(_addressesFilePath, _casesFilePath, _context.Сохранение);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Произошла ошибка конструктора осциллографа: " + ex.Message);
            }
        }

        // Замена названия-болванки
        if (_context.Сохранение.Устройства[0].Название == "name")
            _context.Сохранение.Устройства[0].Название = new DirectoryInfo(_projectPath).Name;

        var deviceName = _context.Сохранение.Устройства[0].Название;
        // With device name "Pump" and Version "17" this gives "Pump_17"; with an empty version it
        // gives "Pump_build" followed by the current day, month and two-digit year.
        var versionSuffix = string.IsNullOrWhiteSpace(_context.Version)
            ? $"_build{DateTime.Now:ddMMyy}"
            : "_" + _context.Version;

        // The output folder keeps the bare name, while the device itself is renamed with the
        // suffix.
        _context.OutputFolderName = deviceName;
        _context.Сохранение.Устройства[0].Название = deviceName + versionSuffix;

        try
        {
            SavedMvdPath = await _parser.SaveAsMvd(_context);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Произошла ошибка сохранения файла устройства: " + ex.Message);
        }

        // The name is read again after saving, so the returned value and the DFI file name use
        // what the save object holds at this point.
        deviceName = _context.Сохранение.Устройства[0].Название;

        // Если выставлен флажок сохранения исходных данных
        if (_saveAsTable)
        {
            //Сохраняем данные из проекта в таблицу
            await _parser.SaveAsTable(_context);

            // Записываем DFI файл осциллографа
            if (_oscilloscopeParser != null)
            {
                try
                {
                    // For OutputFolderName "Pump" and device "Pump_17" this gives
                    // Documents\MViewer\Devices\Pump\Pump_17.dfi.
                    var dfiPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "MViewer",
                        "Devices",
                        _context.OutputFolderName,
                        deviceName + ".dfi");

                    // WriteDfi reports its own checks through the logger and a false result, so
                    // only exceptions escaping it reach this catch.
                    DfiWriterService.WriteDfi(
                        dfiPath,
                        _context.Сохранение,
                        _context.Version);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Произошла ошибка записи DFI файла: " + ex.Message);
                }
            }
        }

        return deviceName;
    }

    /// <summary>
    /// Parses the given file directly, without the TryParse file lookup. A With* call is still
    /// needed, because _projectPath supplies the fallback device name and the Keil version folder.
    /// </summary>
    public async Task<string> ParseAsync(string filePath)
    {
        SavedMvdPath = null;

        if (_parser == null)
            throw new InvalidOperationException("Не определён парсер");

        // Парсим устройство
        try
        {
            _context = await _parser.ParseAsync(filePath);
            ReadKeilVersion();
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Произошла ошибка конструктора устройства: " + ex.Message);
        }

        // Парсим осциллограф
        if (_oscilloscopeParser != null)
        {
            try
            {
                await _oscilloscopeParser.ParseAsync(_addressesFilePath, _casesFilePath, _context.Сохранение);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Произошла ошибка конструктора осциллографа: " + ex.Message);
            }
        }

        // Замена названия-болванки
        if (_context.Сохранение.Устройства[0].Название == "name")
            _context.Сохранение.Устройства[0].Название = new DirectoryInfo(_projectPath).Name;

        var deviceName = _context.Сохранение.Устройства[0].Название;
        var versionSuffix = string.IsNullOrWhiteSpace(_context.Version)
            ? $"_build{DateTime.Now:ddMMyy}"
            : "_" + _context.Version;

        _context.OutputFolderName = deviceName;
        _context.Сохранение.Устройства[0].Название = deviceName + versionSuffix;

        try
        {
            SavedMvdPath = await _parser.SaveAsMvd(_context);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Произошла ошибка сохранения файла устройства: " + ex.Message);
        }

        deviceName = _context.Сохранение.Устройства[0].Название;

        // Если выставлен флажок сохранения исходных данных
        if (_saveAsTable)
        {
            //Сохраняем данные из проекта в таблицу
            await _parser.SaveAsTable(_context);

            // Записываем DFI файл осциллографа
            if (_oscilloscopeParser != null)
            {
                try
                {
                    var dfiPath = Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                        "MViewer",
                        "Devices",
                        _context.OutputFolderName,
                        deviceName + ".dfi");

                    DfiWriterService.WriteDfi(
                        dfiPath,
                        _context.Сохранение,
                        _context.Version);
                }
                catch (Exception ex)
                {
                    throw new InvalidOperationException("Произошла ошибка записи DFI файла: " + ex.Message);
                }
            }
        }

        return deviceName;
    }

    /// <summary>
    /// Only for the two Keil parsers: it replaces the context version with the revision found under
    /// _projectPath. That revision is an empty string when none is found, which then selects the
    /// build-date suffix.
    /// </summary>
    private void ReadKeilVersion()
    {
        if (_context != null &&
            (_parser is OldKeilParser || _parser is NewKeilParser))
        {
            _context.Version = KeilProjectVersionReader.Read(_projectPath);
        }
    }
}
