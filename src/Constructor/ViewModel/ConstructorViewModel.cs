/*
 * Turns a project folder into a device file. Each change of SelectedPath is throttled, parsed on
 * the thread pool by a parser from DeviceParserFactory, and passed to HandleParseResult, which
 * stores that parser and refills AvailableFiles. ConfirmCommand is enabled once a file is chosen
 * while a parser is held. ConfirmAsync then builds the device through ConstructorFluentBuilder and
 * can register it with the settings view model. Folders that validate from the browser move to the
 * top of the remembered list in settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Base;
using MViewer.Connection.ViewModels;
using MViewer.Constructor.Service.DeviceParser;
using MViewer.Constructor.Service.DeviceParser.Model;
using MViewer.Классы.Приложение;
using MViewer.Properties;
using MViewer.Устройства.Models;
using ReactiveUI;
using Ookii.Dialogs.Wpf;
using System.Windows;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Constructor.ViewModel;

public class ConstructorViewModel : ViewModelBase
{
    [Reactive] public bool SaveAsTable { get; set; }
    [Reactive] public bool AddDevice { get; set; }
    [Reactive] public string SelectedPath { get; set; }
    [Reactive] public string SelectedFile { get; set; }

    public ReactiveCommand<Unit, Unit> ProjectBrowseCommand { get; }
    public ReactiveCommand<Unit, Unit> ConfirmCommand { get; }
    public ReactiveCommand<Unit, Unit> CancelCommand { get; }

    public ObservableCollection<string> AvailablePaths { get; } = new();
    public ObservableCollection<string> AvailableFiles { get; } = new();

    public event EventHandler RequestClose;

    /// <summary>
    /// Null after a parse that found no files or threw; canConfirm and ConfirmAsync both read it.
    /// </summary>
    private IDeviceParser _currentParser;
    private readonly IObservable<ParseResult> _parseResultObservable;

    /// <summary>
    /// Files and Parser are null on every failure path except one: the parser reports failure but
    /// still returns files.
    /// </summary>
    private sealed class ParseResult
    {
        public ParseResult(bool success, string errorMessage, System.Collections.Generic.List<string> files, IDeviceParser parser)
        {
            Success = success;
            ErrorMessage = errorMessage;
            Files = files;
            Parser = parser;
        }

        public bool Success { get; }
        public string ErrorMessage { get; }
        public System.Collections.Generic.List<string> Files { get; }
        public IDeviceParser Parser { get; }
    }

    public ConstructorViewModel()
    {
        ProjectBrowseCommand = ReactiveCommand.CreateFromTask(ProjectBrowse);

        // Re-evaluated only when SelectedFile changes, reading _currentParser at that moment.
        // HandleParseResult assigns the parser before touching SelectedFile, so this check sees
        // the new parser.
        var canConfirm = this.WhenAnyValue(x => x.SelectedFile)
            .Select(file => !string.IsNullOrEmpty(file) && _currentParser != null)
            .ObserveOn(RxApp.MainThreadScheduler);

        ConfirmCommand = ReactiveCommand.CreateFromTask(ConfirmAsync, canConfirm);
        CancelCommand = ReactiveCommand.Create(() => RequestClose?.Invoke(this, EventArgs.Empty));

        // Throttle waits for 100 ms without a change, so quick successive selections parse only
        // the last path. Switch drops a pending parse when a newer path arrives. Results arrive on
        // the UI thread because HandleParseResult edits bound collections.
        _parseResultObservable = this.WhenAnyValue(x => x.SelectedPath)
            .Throttle(TimeSpan.FromMilliseconds(100))
            .Select(path => System.Reactive.Linq.Observable.FromAsync(() => ParsePathAsync(path)))
            .Switch()
            .ObserveOn(RxApp.MainThreadScheduler)
            .Publish()
            .RefCount();

        // Subscribing before InitializePaths lets the path chosen from settings, or the
        // placeholder, reach the parser.
        _parseResultObservable.Subscribe(HandleParseResult);

        InitializePaths();
        // ParsePathAsync treats this placeholder text like an empty path.
        if (AvailablePaths.Count == 0)
        {
            SelectedPath = "Проект не выбран";
        }
    }

    /// <summary>
    /// Parser errors come back as a failed ParseResult rather than an exception, so the
    /// subscription in the constructor keeps reacting to later paths.
    /// </summary>
    private async Task<ParseResult> ParsePathAsync(string path)
    {
        if (string.IsNullOrEmpty(path) || path == "Проект не выбран")
        {
            return new ParseResult(false, "Путь не указан", null, null);
        }

        return await Task.Run(() =>
        {
            try
            {
                var parser = DeviceParserFactory.CreateDeviceParser(path);
                var (success, files) = parser.TryParse(path);

                // A missing or empty file list counts as failure even if TryParse succeeded, and
                // the parser is discarded.
                if (files == null || files.Count == 0)
                {
                    return new ParseResult(false, "Не найдены файлы проекта", null, null);
                }

                // If TryParse fails but still returns files, those files and the parser are still
                // passed on, but no file is auto-selected.
                return new ParseResult(success, success ? null : "Не удалось определить тип проекта", files, parser);
            }
            catch (Exception)
            {
                return new ParseResult(false, "Не удалось определить тип проекта", null, null);
            }
        });
    }

    /// <summary>
    /// The list and SelectedFile are cleared first, so files from the previous folder do not
    /// survive. Example: a successful result with the single file "a" selects "a"; with two files
    /// the user must choose.
    /// </summary>
    private void HandleParseResult(ParseResult result)
    {
        _currentParser = result.Parser;

        AvailableFiles.Clear();
        SelectedFile = null;

        if (result.Files != null)
        {
            foreach (var file in result.Files)
            {
                AvailableFiles.Add(file);
            }
        }

        if (result.Success && AvailableFiles.Count == 1)
        {
            SelectedFile = AvailableFiles.First();
        }
    }

    /// <summary>
    /// Skips empty entries and selects the first remembered path. An exception stops loading
    /// silently, keeping the paths already added.
    /// </summary>
    private void InitializePaths()
    {
        var settings = MViewer.Properties.Settings.Default;
        if (settings == null)
        {
            return;
        }

        try
        {
            settings.ConstructorProjectPath ??= new System.Collections.Specialized.StringCollection();

            foreach (string p in settings.ConstructorProjectPath)
            {
                if (!string.IsNullOrEmpty(p))
                {
                    AvailablePaths.Add(p);
                }
            }

            if (AvailablePaths.Count > 0)
            {
                SelectedPath = AvailablePaths[0];
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Parses the chosen folder directly instead of through SelectedPath, so a folder that fails is
    /// reported and never added to the remembered list.
    /// </summary>
    private async Task ProjectBrowse()
    {
        var dlg = new VistaFolderBrowserDialog
        {
            Description = "Выберите папку с проектом",
            UseDescriptionForTitle = true
        };

        if (!dlg.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        var selectedPath = dlg.SelectedPath;
        var parseRes = await ParsePathAsync(selectedPath);

        // Moves the result onto the UI thread before touching bound collections or showing a
        // message box. HandleParseResult runs in both outcomes, so a failed folder also clears the
        // file list and parser.
        System.Reactive.Linq.Observable.Return(parseRes)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(res => {
                HandleParseResult(res);
                if (res.Success)
                {
                    // If this changes SelectedPath, the throttled pipeline parses the same folder
                    // again.
                    InsertPathAtTop(selectedPath);
                }
                else
                {
                    System.Windows.MessageBox.Show(res.ErrorMessage, "Ошибка валидации проекта", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            });
    }

    private async Task ConfirmAsync()
    {
        if (_currentParser == null || string.IsNullOrEmpty(SelectedFile))
        {
            System.Windows.MessageBox.Show("Парсер не определен или файл не выбран.", "Ошибка", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            return;
        }

        var parser = new ConstructorFluentBuilder();

        try
        {
            var deviceName = await parser
                .WithParser(_currentParser, SelectedPath)
                .WithOscilloscope()
                .WithSaveAsTable(SaveAsTable)
                .ParseAsync(SelectedFile);

            if (AddDevice)
            {
                // SavedMvdPath is read from the same builder after ParseAsync. A missing path or
                // file goes to the catch below.
                var savedMvdPath = parser.SavedMvdPath;
                if (string.IsNullOrEmpty(savedMvdPath) || !System.IO.File.Exists(savedMvdPath))
                {
                    throw new System.IO.FileNotFoundException("Не найден созданный файл устройства.", savedMvdPath);
                }

                var savedFile = new System.IO.FileInfo(savedMvdPath);
                var device = ViewerDeviceFileParser.Instance.ParseFileDevice(savedFile);
                if (device == null)
                {
                    throw new InvalidOperationException("Не удалось прочитать созданный файл устройства.");
                }

                // Only branches whose Nodes list is empty are dropped. A null Nodes list is kept,
                // because the null-conditional comparison is false for it.
                device.Ветви.RemoveAll(branch => branch.Nodes?.Count == 0);
                var settingsVm = Locator.ServiceProvider.GetRequiredService<SettingsWindowViewModel>();

                // Every existing device is added with flag false before the new one with flag
                // true; settings are saved only after that.
                if (Данные.Устройства != null)
                {
                    foreach (var existingDevice in Данные.Устройства)
                    {
                        settingsVm.AddDevice(existingDevice, false);
                    }
                }

                settingsVm.AddDevice(device, true);
                settingsVm.SaveSettingsWithNotify();
            }

            System.Windows.MessageBox.Show("Успешно создано устройство " + deviceName, "Конструктор устройства");
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // Any failure, including the file checks above, only shows a message and leaves the
            // dialog open; RequestClose is raised only on success.
            System.Windows.MessageBox.Show("Ошибка при создании устройства: " + ex.Message, "Конструктор устройства");
        }
    }

    /// <summary>
    /// Keeps most-recently-used order without duplicates. Example: [A, B, C] with C gives [C, A,
    /// B], and with D gives [D, A, B, C]. The settings collection is reordered the same way and
    /// saved.
    /// </summary>
    private void InsertPathAtTop(string path)
    {
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        if (AvailablePaths.Contains(path))
        {
            AvailablePaths.Move(AvailablePaths.IndexOf(path), 0);
        }
        else
        {
            AvailablePaths.Insert(0, path);
        }

        SelectedPath = path;

        var settings = MViewer.Properties.Settings.Default;
        if (settings == null)
        {
            return;
        }

        settings.ConstructorProjectPath ??= new System.Collections.Specialized.StringCollection();

        if (settings.ConstructorProjectPath.Contains(path))
        {
            settings.ConstructorProjectPath.Remove(path);
        }
        settings.ConstructorProjectPath.Insert(0, path);

        MViewer.Properties.Settings.Default.Save();
    }
}
