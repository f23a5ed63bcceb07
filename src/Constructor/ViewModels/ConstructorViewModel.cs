/*
 * Holds the state of the constructor window, where the user picks a Keil project folder or a
 * MexBIOS parameter table and then builds a device from it. Configure must be called before use:
 * it resets the shared Данные.Конструктор object for the chosen branch, loads the stored Keil
 * paths and selects the first one. Every SelectedPath change is copied into Данные.Конструктор and
 * Данные.Пути_хэдера, and every change to AvailablePaths made through the helpers is mirrored into
 * Данные.Пути_хэдера.Элементы, so other code reading those shared objects sees the same selection.
 * Confirming a Keil project awaits the import service, which parses the project and writes the
 * device package, while confirming MexBIOS starts the main window's background worker. The MexBIOS
 * confirm always raises RequestClose; the Keil confirm raises it only after a successful build.
 */
using MViewer.Классы.Конструктор;
using MViewer.Классы.Приложение;
using MViewer.Константы;
using MViewer.LogService;
using MViewer.Constructor.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;


namespace MViewer.Constructor.ViewModels
{
    ///<summary>
    ///Состояние вьюшки для конструктора
    /// </summary>
    public sealed class ConstructorViewModel : ReactiveObject
    {

        private bool createExcelTable;
        private string selectedPath;
        /// <summary>
        /// Branch passed to Configure; it decides how Browse, Confirm and ApplySelectedPath treat
        /// the selected path.
        /// </summary>
        private Ветка currentBranch;
        private readonly ConstructorService service = new ConstructorService();

        /// <summary>
        /// Доступные пути к проекту
        /// </summary>
        public ObservableCollection<string> AvailablePaths { get; } = new ObservableCollection<string>();

        public ConstructorViewModel()
        {
            BrowseCommand = new RelayCommand(_ => Browse());
            // Confirm is enabled only while CanConfirm holds: constructor state exists and a
            // non-blank path is selected.
            ConfirmCommand = new RelayCommand(async _ => await ConfirmAsync(), _ => CanConfirm());
            CancelCommand = new RelayCommand(_ => RequestClose?.Invoke(this, EventArgs.Empty));

            // Settings collections and the shared header path holder are prepared here, before any
            // browse saves Keil paths or any selection writes into the holder.
            service.EnsureConstructorSettings();
            EnsureLegacyPathState();
        }

        public ICommand BrowseCommand { get; }
        public ICommand ConfirmCommand { get; }
        public ICommand CancelCommand { get; }

        public event EventHandler RequestClose;

        public string SelectedPath
        {
            get => selectedPath;
            set
            {
                // After storing the value, the path is pushed into the shared constructor state.
                // WPF is then asked to re-query command availability, so the Confirm button
                // follows the new selection.
                this.RaiseAndSetIfChanged(ref selectedPath, value);
                ApplySelectedPath(value);
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool CreateExcelTable
        {
            get => createExcelTable;
            set
            {
                this.RaiseAndSetIfChanged(ref createExcelTable, value);
                // The flag is copied into Данные.Конструктор only when that object exists; the
                // package service reads it there to decide whether to write the .xls and .dfi
                // files.
                if (Данные.Конструктор != null)
                {
                    Данные.Конструктор.Создать_таблицу_Excel = value;
                }
            }
        }

        /// <summary>
        /// Подстановка данных
        /// </summary>
        public void Configure(Ветка branch, System.Collections.Specialized.StringCollection storedPaths)
        {
            Logger.Debug("Configure constructor header selection window");

            currentBranch = branch;
            // Runs before the path list is filled, so the SelectedPath assignment below writes
            // into a freshly cleared constructor object.
            EnsureConstructorState(branch);

            // Only the Keil branch starts with stored paths; for MexBIOS the list stays empty
            // until the user browses a file.
            var paths = Ветка.Keil == branch
                ? service.GetStoredKeilPaths(storedPaths)
                : (IReadOnlyList<string>)Array.Empty<string>();

            ReplaceAvailablePaths(paths);

            CreateExcelTable = false;
            // Goes through the SelectedPath setter with the first path, or null for an empty list,
            // so the shared state is updated too.
            SelectedPath = AvailablePaths.FirstOrDefault();
        }
        /// <summary>
        /// Разрешение на подтверждение
        /// </summary>
        private bool CanConfirm()
        {
            return Данные.Конструктор != null && !string.IsNullOrWhiteSpace(SelectedPath);
        }

        private void Browse()
        {
            if (Данные.Конструктор == null)
            {
                return;
            }

            // Branches other than Keil and MexBIOS make Browse do nothing.
            switch (currentBranch)
            {
                case Ветка.Keil:
                    BrowseKeilProject();
                    break;

                case Ветка.MexBIOS:
                    BrowseMexBiosFile();
                    break;
            }
        }

        private async Task ConfirmAsync()
        {
            if (!CanConfirm() || Данные.Конструктор == null || string.IsNullOrWhiteSpace(SelectedPath))
            {
                return;
            }

            // The Keil build is awaited here, while the MexBIOS build is only started on the
            // background worker.
            switch (currentBranch)
            {
                case Ветка.Keil:
                    Logger.Info("Попытка собрать устройство для Keil");
                    await ConfirmKeilAsync(SelectedPath);
                    break;

                case Ветка.MexBIOS:
                    Logger.Info("Попытка собрать устройство для MexBIOS");
                    ConfirmMexBios(SelectedPath);
                    break;
            }
        }
        /// <summary>
        /// Выбор проекта Keil
        /// </summary>
        private void BrowseKeilProject()
        {
            Logger.Debug("Open Keil constructor dialog");

            string selectedPath = service.BrowseKeilProject();
            if (string.IsNullOrWhiteSpace(selectedPath))
            {
                return;
            }

            // With list {A, B}, choosing B gives {B, A}. That whole list is then saved, so the
            // newest choice is stored first.
            InsertPathAtTop(selectedPath);
            SelectedPath = selectedPath;

            service.SaveKeilPaths(AvailablePaths);
        }

        /// <summary>
        /// Выбор файла MexBIOS
        /// </summary>
        private void BrowseMexBiosFile()
        {
            Logger.Debug("Open MexBIOS constructor dialog");

            string selectedPath = service.BrowseMexBiosFile();
            if (string.IsNullOrWhiteSpace(selectedPath))
            {
                return;
            }

            // MexBIOS keeps only the picked file in the list, and it is not saved to settings
            // here.
            ReplaceAvailablePaths(new[] { selectedPath });
            SelectedPath = selectedPath;
        }
        /// <summary>
        /// Подтверждение для проектов Keil
        /// </summary>
        private async Task ConfirmKeilAsync(string projectPath)
        {
            try
            {
                // Успешно is reset before parsing so that any failure leaves it false.
                Данные.Конструктор.Успешно = false;
                Данные.Конструктор.Путь_к_проекту = projectPath;

                // Parses the project and, on success, writes the device package; default means no
                // cancellation token.
                var parseResult = await MViewer.Классы.Сonstructors.ConstructorImportService.ParseAndCreateDeviceAsync(
                    new MViewer.Классы.Сonstructors.ProjectParseContext(projectPath, MViewer.Классы.Сonstructors.ConstructorProjectType.Keil),
                    default);

                if (!parseResult.IsSuccess)
                {
                    // A failed parse becomes an exception so the catch below reports it the same
                    // way as any other error.
                    throw new System.IO.FileNotFoundException(parseResult.ErrorMessage ?? "Не удалось найти и распарсить таблицу параметров.");
                }

                MessageBoxResult result = MessageBox.Show("Успешно создано устройство " + Данные.Конструктор.Название + " (Версия " + Данные.Конструктор.Версия + ")");
                // The path is moved to the top and the list saved only after a successful build.
                MoveSelectedPathToTop(projectPath);

                if (result == MessageBoxResult.OK)
                {
                    RequestClose?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Ошибка при создании устройства: " + exception.Message);
            }
        }
        /// <summary>
        /// Подтверждение для проектов MexBIOS
        /// </summary>
        private void ConfirmMexBios(string filePath)
        {
            var constructorWorker = Данные.Главное_окно?.Поток_конструктора;
            // The build starts only when the worker exists and is idle; otherwise nothing is
            // built, yet the window still closes below.
            if (constructorWorker != null && !constructorWorker.IsBusy)
            {
                Данные.Конструктор.Успешно = false;
                // The device name is taken from the file name: D:\p\dev.xls gives dev.
                Данные.Конструктор.Название = System.IO.Path.GetFileNameWithoutExtension(filePath);
                constructorWorker.RunWorkerAsync();
            }

            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Чистка перед запуском
        /// </summary>
        private void EnsureConstructorState(Ветка branch)
        {
            if (Данные.Конструктор == null)
            {
                Данные.Конструктор = new MViewer.Классы.Конструктор.Класс_конструктора();
            }

            // The existing object is cleared and reused, so code holding a reference to
            // Данные.Конструктор keeps seeing the current state.
            Данные.Конструктор.Clear();
            Данные.Конструктор.Текущая_ветка = branch;
            Данные.Конструктор.Создать_таблицу_Excel = false;
        }


        /// <summary>
        /// Запись требуемых данных в параметры конструктора
        /// </summary>
        /// <param name="path"></param>
        private void ApplySelectedPath(string path)
        {
            EnsureLegacyPathState();
            // The header holder records every selection, including blank or null ones, before the
            // guard below.
            Данные.Пути_хэдера.Текущий_элемент = path;

            if (Данные.Конструктор == null || string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            switch (currentBranch)
            {
                case Ветка.Keil:
                    Данные.Конструктор.Путь_к_проекту = path;
                    break;

                // Any other branch treats the path as a parameter file. D:\p\dev.xls gives
                // Путь_к_параметрам D:\p\dev.xls, Путь_к_проекту D:\p and Название dev. When
                // GetDirectoryName returns null, for a root path, the path itself is used.
                default:
                    Данные.Конструктор.Путь_к_параметрам = path;
                    Данные.Конструктор.Путь_к_проекту = System.IO.Path.GetDirectoryName(path) ?? path;
                    Данные.Конструктор.Название = System.IO.Path.GetFileNameWithoutExtension(path);
                    break;
            }
        }
        /// <summary>
        /// Замена списка доступных путей
        /// </summary>
        private void ReplaceAvailablePaths(System.Collections.Generic.IEnumerable<string> paths)
        {
            AvailablePaths.Clear();

            // Blank entries are dropped and duplicates keep only their first position.
            foreach (string path in paths.Where(path => !string.IsNullOrWhiteSpace(path)).Distinct())
            {
                AvailablePaths.Add(path);
            }

            SyncLegacyPathCollection();
        }


        /// <summary>
        /// Вставка выбранного пути в начало для более удобного выделения
        /// </summary>
        private void InsertPathAtTop(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Any existing copy is removed first, so the path appears once and at index 0.
            int existingIndex = AvailablePaths.IndexOf(path);
            if (existingIndex >= 0)
            {
                AvailablePaths.RemoveAt(existingIndex);
            }

            AvailablePaths.Insert(0, path);
            SyncLegacyPathCollection();
        }

        /// <summary>
        /// Перемещение выбранного пути в начало списка и сохранение списка
        /// </summary>
        private void MoveSelectedPathToTop(string path)
        {
            int index = AvailablePaths.IndexOf(path);
            // Index 0 means the path is already first, and -1 means it is not in the list; in both
            // cases neither the list nor settings change.
            if (index <= 0)
            {
                return;
            }

            AvailablePaths.Move(index, 0);
            SyncLegacyPathCollection();
            service.SaveKeilPaths(AvailablePaths);
        }

        /// <summary>
        /// Создание коллекции путей хэдера, если её нет
        /// </summary>
        private void EnsureLegacyPathState()
        {
            if (Данные.Пути_хэдера == null)
            {
                Данные.Пути_хэдера = new MViewer.Классы.Устройство.Параметр.Класс_Комбо();
            }

            if (Данные.Пути_хэдера.Элементы == null)
            {
                Данные.Пути_хэдера.Элементы = new System.Collections.ObjectModel.ObservableCollection<string>();
            }
        }
        /// <summary>
        /// Синхронизация коллекции путей хэдера с доступными путями
        /// </summary>
        private void SyncLegacyPathCollection()
        {
            EnsureLegacyPathState();
            // The shared list is rebuilt from scratch, so after each helper call it matches
            // AvailablePaths in content and order.
            Данные.Пути_хэдера.Элементы.Clear();

            foreach (string path in AvailablePaths)
            {
                Данные.Пути_хэдера.Элементы.Add(path);
            }
        }
    }
}
