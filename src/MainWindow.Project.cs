/*
 * Handles the project lifecycle of the main window: opening a project file in progress-reported
 * stages, saving it through dialogs or to the stored path, asking whether to save before opening
 * or exiting, and keeping the recent-projects menu. Opening first goes through
 * Подготовить_текущий_проект_перед_открытием, which saves, stops devices and clears the current
 * project, and then Открыть_проект deserializes the file and restores log, editor, devices,
 * oscilloscope and panel state. Most methods share the static Данные object, where
 * Состояние_приложения holds the current path. The remaining helpers rebuild chart line points,
 * panel control parameters and the control-panel parameter tree from saved data.
 */
namespace MViewer;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using ToolTip = System.Windows.Controls.ToolTip;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using OxyPlot;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.LogService;
using MViewer.Connection.ViewModels;
using MViewer.Core.Classes;

public partial class MainWindow
{
    //Работа с проектом
    #region Работа с проектом

    private void Удалить_прежние_исходники(MViewer.Классы.Редактор_кода.Файл_кода проект,
    ObservableCollection<MViewer.Классы.Редактор_кода.Файл_кода> файлы,
    MViewer.Классы.Редактор_кода.Файл_кода исходник)
    {
        // The path is the macros directory joined with the item's relative path. A folder item
        // deletes that whole directory recursively. A file item deletes the same path with ".cs"
        // appended, so a Путь of "A\\B" removes "A\\B.cs".
        string old_path = MViewer.Core.Helpers.ProjectInformationHelper.MyMacrosDirectory + "\\" + проект.Путь;
        if (проект.Папка)
        {
            if (Directory.Exists(old_path))
            {
                Directory.Delete(old_path, true);
            }
        }
        else
        {
            if (File.Exists(old_path + ".cs"))
            {
                File.Delete(old_path + ".cs");
            }
        }

        // The source entry is removed from the list only when it is present, so calling this for
        // an item that was never listed only deletes from disk.
        if (файлы.Contains(исходник))
        {
            файлы.Remove(исходник);
        }
    }

    private void Добавить_проект_в_список_файлов(MViewer.Классы.Редактор_кода.Файл_кода проект,
        ObservableCollection<MViewer.Классы.Редактор_кода.Файл_кода> файлы,
        MViewer.Классы.Редактор_кода.Файл_кода предыдущий_элемент)
    {
        // The back-link is set before the item is added and before the previous-element chain is
        // rebuilt, so the restore step already sees the new item linked into the chain. The item
        // is then persisted through the code editor model.
        проект.Предыдущий_элемент = предыдущий_элемент;
        файлы.Add(проект);
        Восстановить_предыдущие_элементы_файлов_и_папок(проект);
        Данные.Модель_редактора_кода.Сохранить_файл_папку(проект);
    }

    private async Task Открыть_проект(string имя_файла)
    {
        // The progress object and the tree-update pause are both disposed when the method leaves,
        // even on exception. When Окно_пульта is null the pause is null, and the using statement
        // accepts that.
        using (ProjectLoadProgress ход = new ProjectLoadProgress(this, имя_файла))
        {
            using IDisposable пауза_дерева_контролов = Окно_пульта?.Приостановить_обновление_дерева_контролов();

            // The opening flag is set before the try block so that the finally block always clears
            // it, whichever stage throws.
            _идёт_открытие_проекта = true;
            try
            {
            // The second argument of each Этап call rises from stage to stage through the whole
            // open.
            await ход.Этап("Закрытие соединений", 0);
            if (Данные.Устройства != null)
            {
                // ToArray iterates a copy, so releasing a connection cannot break the loop if it
                // changes the device collection.
                foreach (Устройство устройство in Данные.Устройства.ToArray())
                {
                    Освободить_соединение(устройство);
                }
            }

            // This busy flag stays true for the whole open and is reset in finally. Read and write
            // activity flags are cleared before any data is replaced.
            if (Данные.Состояние_приложения != null)
                Данные.Состояние_приложения.Открытие_сохранение_проекта = true;
            Данные.Идёт_чтение = false;
            Данные.Идёт_запись = false;

            await ход.Этап("Очистка графика", 1);
            Удалить_данные_графика();
            await ход.Этап("Подготовка чтения файла", 2);
            // The serializer is prepared before Deserialize reads the file, and the version check
            // must come after reading because it inspects the deserialized data.
            Сериализатор_проекта();
            await ход.Этап("Чтение файла проекта", 4);
            Deserialize(имя_файла);
            await ход.Этап("Проверка версии проекта", 11);
            // When the version check fails, all restore steps and the recent-path update are
            // skipped. The connection-settings stage below still runs with whatever device list is
            // present.
            if (Проверка_версии_проекта())
            {
                await ход.Этап("Журнал и данные проекта", 12);
                Восстановить_модель_лога();
                Восстановить_остальные_данные();
                Восстановить_данные_редактора_кода();
                Очистить_главное_окно();
                await ход.Этап("Устройства и таблица параметров", 16);
                Восстановить_устройства();
                await ход.Этап("Осциллограф", 30);
                Перенос_данных_осциллографа();
                await Восстановить_окно_настроек_пульта_и_графика(имя_файла, ход);

                Данные.DeviceLog_VM.Devices.Clear();
                // A null device list becomes an empty collection here, and the current device is
                // the first device, or null when there are none. The log view model is given the
                // same current device.
                Данные.DeviceLog_VM.Devices.AddRange(Данные.Устройства ?? new ObservableCollection<Устройство>());
                Данные.Текущее_устройство = Данные.Устройства?.FirstOrDefault();
                Данные.DeviceLog_VM.Текущее_устройство = Данные.Текущее_устройство;

                Logger.Info($"Открыт проект \"{имя_файла}\"");
                // The path is remembered as the last project only after a successful version check
                // and restore.
                SetLastProjectPath(имя_файла);
            }

            await ход.Этап("Настройки подключения", 99);
            SettingsWindowViewModel ВМ_настроек = Locator.ServiceProvider.GetRequiredService<SettingsWindowViewModel>();
            // The settings view model is emptied and refilled from the loaded devices, the main
            // window's selected device is selected, and the settings are saved, so the connection
            // settings follow the opened project.
            ВМ_настроек.RemoveAllDevices();
            foreach (Устройство устройство in Данные.Устройства!)
            {
                ВМ_настроек.AddDevice(устройство, false);
            }

            ВМ_настроек.SelectDevice(Данные.Главное_окно!.Выделенное_устройство!);
            ВМ_настроек.SaveSettings();
            }
                finally
            {
                // Runs on success, on a failed version check and on exceptions alike. It clears
                // both busy flags and logs the summary that ход.Итог() returns.
                if (Данные.Состояние_приложения != null)
                    Данные.Состояние_приложения.Открытие_сохранение_проекта = false;
                _идёт_открытие_проекта = false;
                Logger.Info($"Открытие проекта \"{Path.GetFileName(имя_файла)}\": {ход.Итог()}");
            }
        }
    }

    public void Остановить_работу_проекта()
    {
        // Signal generators are stopped first, with the reason passed as text, then device reading
        // stops and each connection is released over a copy of the list. Parameter updating is
        // switched off last.
        Остановить_все_генераторы_сигналов("закрытие или перезапуск проекта");

        Остановить_чтение_устройств();
        if (Данные.Устройства != null)
        {
            foreach (Устройство устройство in Данные.Устройства.ToArray())
            {
                Освободить_соединение(устройство);
            }
        }

        Данные.Обновление_параметров = false;
        Logger.Debug("Обновление параметров выключено");
    }

    private static System.Windows.Forms.SaveFileDialog Новый_диалог_сохранить_проект()
    {
        string directory = MViewer.Core.Helpers.ProjectInformationHelper.MyProjectsDirectory;

        // The projects directory is created if missing, so the dialog always opens in an existing
        // folder. The filter offers only *.mv, and AddExtension appends it when the user omits it.
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        System.Windows.Forms.SaveFileDialog диалог = new()
        {
            Title = "Сохранить проект",
            Filter = @"*.mv|*.mv",
            AddExtension = true,
            FileName = @"",
            InitialDirectory = directory ?? ""
        };
        return диалог;
    }

    private void Запустить_процесс_сохранения_проекта(string имя_файла)
    {
        // SaveData reports failure through the ref flag: true means the save failed. Only on
        // success is the path stored in the application state and recorded as the last project.
        bool был = false;
        SaveData(имя_файла, ref был);
        if (был)
        {
            Logger.Warn("Не удалось сохранить проект");
            System.Windows.MessageBox.Show("Не удалось сохранить проект", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
            if (Данные.Состояние_приложения != null) Данные.Состояние_приложения.Путь_к_файлу = имя_файла;
            SetLastProjectPath(имя_файла);
        }
    }

    private void Сохранить_проект_Click(object sender, RoutedEventArgs e)
    {
        using (System.Windows.Forms.SaveFileDialog диалог = Новый_диалог_сохранить_проект())
        {
            // A cancelled dialog or a blank file name ends the handler without saving or showing a
            // message.
            if (диалог?.ShowDialog() != System.Windows.Forms.DialogResult.OK || string.IsNullOrWhiteSpace(диалог.FileName))
                return;

            if (string.IsNullOrWhiteSpace(диалог.FileName.Replace("\t", "")))
            {
                Logger.Warn("Имя файла не задано");
                System.Windows.MessageBox.Show("Имя файла не задано", "Проект");
                return;
            }

            Запустить_процесс_сохранения_проекта(диалог.FileName);
        }
    }

    private bool Сохранение_проекта_перед_открытием()
    {
        // Return value: false aborts the open (Cancel, or no application state), true lets it
        // continue (No, or after a save attempt).
        MessageBoxResult результат = System.Windows.MessageBox.Show("Сохранить текущий проект?", "Проект", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

        if (результат == MessageBoxResult.Cancel)
            return false;

        if (Данные.Состояние_приложения == null)
            return false;

        // No skips saving and lets the open proceed with unsaved changes discarded.
        if (результат == MessageBoxResult.No)
            return true;

        // The project is saved in place only when a path is flagged, non-blank and still exists on
        // disk. Otherwise the Save dialog is shown. A failed save reports through its own message
        // box, and this method still returns true.
        if (Данные.Состояние_приложения.Наличие_пути && !string.IsNullOrWhiteSpace(Данные.Состояние_приложения.Путь_к_файлу) && File.Exists(Данные.Состояние_приложения.Путь_к_файлу))
        {
            Запустить_процесс_сохранения_проекта(Данные.Состояние_приложения.Путь_к_файлу);
        }
        else
        {
            Диалог_сохранить_проект();
        }

        return true;
    }

    private System.Windows.Forms.OpenFileDialog Новый_диалог_открыть_проект()
    {
        string directory;
        // The last-used project directory is used only when remembering is enabled and the stored
        // value is neither empty nor null. Otherwise the default projects directory is used, and
        // it is created if missing.
        if (MViewer.Properties.Settings.Default.SaveLastProjectAndDeviceDir &&
            MViewer.Properties.Settings.Default.lastProjectDir != string.Empty &&
            MViewer.Properties.Settings.Default.lastProjectDir != null)
        {
            directory = MViewer.Properties.Settings.Default.lastProjectDir;
        }
        else
        {
            directory = MViewer.Core.Helpers.ProjectInformationHelper.MyProjectsDirectory;
        }

        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory);

        System.Windows.Forms.OpenFileDialog диалог = new()
        {
            Title = "Открыть проект",
            Filter = @"Файл проекта (*.mv;*.xml)|*.mv;*.xml|*.mv|*.mv*|*.xml|*.xml",
            AddExtension = true,
            FileName = "",
            InitialDirectory = directory ?? ""
        };

        return диалог;
    }

    private async void Открыть_проект_Click(object sender, RoutedEventArgs e)
    {
        // Opening continues only if the current project was saved or discarded. Otherwise the user
        // cancelled.
        if (!Подготовить_текущий_проект_перед_открытием())
            return;

        await OpenProjectFile();
    }

    private bool Подготовить_текущий_проект_перед_открытием()
    {
        // Only a project with a stored path triggers the save prompt, the stop and the clear. With
        // no path set, opening goes ahead at once without asking.
        if (Данные.Состояние_приложения != null &&
            !string.IsNullOrWhiteSpace(Данные.Состояние_приложения.Путь_к_файлу))
        {
            if (!Сохранение_проекта_перед_открытием())
                return false;

            Остановить_работу_проекта();
            Очистить_текущий_проект(false, false);
        }

        return true;
    }

    private async Task OpenProjectByPath(string fileName)
    {
        // The path is stored after Открыть_проект returns, even when its version check failed and
        // nothing was restored.
        await Открыть_проект(fileName);

        if (Данные.Состояние_приложения != null)
            Данные.Состояние_приложения.Путь_к_файлу = fileName;
    }

    private async void Последние_проекты_Click(object sender, RoutedEventArgs e)
    {
        // Each recent-project item carries its full path in Tag. Anything else, including the
        // disabled placeholder item, is ignored.
        if (sender is not MenuItem menuItem || menuItem.Tag is not string fileName)
            return;

        // A path that no longer exists is dropped from the recent list, the menu is rebuilt
        // without it, and an error is shown instead of opening.
        if (!File.Exists(fileName))
        {
            RemoveRecentProjectPath(fileName);
            Обновить_меню_последних_проектов();
            System.Windows.MessageBox.Show("Файл проекта не найден", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (!Подготовить_текущий_проект_перед_открытием())
            return;

        await OpenProjectByPath(fileName);
    }

    private bool Проект_сохранён(string Название_файла)
    {
        #region #Кнопка согласия на сохранения проекта при верных данных на форме 
        // Same save sequence as Запустить_процесс_сохранения_проекта, but it returns true on
        // success and false after showing the failure message, so callers can stop an exit.
        bool был = false;
        SaveData(Название_файла, ref был);
        if (!был)
        {
            if (Данные.Состояние_приложения != null)
                Данные.Состояние_приложения.Путь_к_файлу = Название_файла;

            SetLastProjectPath(Название_файла);

            return true;
        }
        else
        {
            Logger.Warn("Не удалось сохранить проект.");
            System.Windows.MessageBox.Show("Не удалось сохранить проект", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }
        #endregion
    }

    private bool Диалог_сохранить_проект()
    {
        #region #Реализация кнопки ОК для Формы сохранения проекта 
        Logger.Info("Открыто диалоговое окно Сохранить проект");
        using (System.Windows.Forms.SaveFileDialog диалог = Новый_диалог_сохранить_проект())
        {
            bool сохранён = false;
            // Returns false only when the user chose a file and the save failed. Cancelling the
            // dialog returns true, so callers treat a cancelled save as leave to continue.
            if (диалог == null) return true;
            if (диалог.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!Проект_сохранён(диалог.FileName))
                    return false;

                сохранён = true;
            }
            Logger.Info(сохранён ? $"Проект \"{диалог.FileName}\" сохранён" : "Отмена сохранения проекта");
            return true;
        }
        #endregion
    }

    private void Таймер_Проект_Tick(object sender, EventArgs e)
    {
        #region #Таймер ответа на сохранения файла, чтобы он сохранился один раз 
        // Disabling the timer on its first tick makes it fire only once per start.
        if (Таймер_сохранение_проекта != null)
            Таймер_сохранение_проекта.Enabled = false;
        #endregion
    }

    private bool Ошибка_сохранения_проекта(bool ошибка)
    {
        #region #Было ли ошибка при сохранения проекта по событию, открытия формы сохранения проекта до выхода 
        // Returns true only for a failed save, after logging it and showing an error.
        if (!ошибка) return false;
        Logger.Error("Не удалось сохранить проект");
        System.Windows.MessageBox.Show("Не удалось сохранить проект", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        return true;
        #endregion
    }

    private bool Согласие_на_сохранения_проекта_и_выход()
    {
        #region #Кнопка согласия на сохранения проекта при верных данных на форме и открытия формы сохранения проекта 
        // With a stored path, the project is saved there without a dialog. Otherwise the Save
        // dialog decides. False means the save failed and the exit should stop.
        if (Данные.Состояние_приложения != null && Данные.Состояние_приложения.Наличие_пути)
        {
            bool ошибка = false;
            SaveData(Данные.Состояние_приложения.Путь_к_файлу, ref ошибка);
            if (Ошибка_сохранения_проекта(ошибка)) return false;
        }
        else if (!Диалог_сохранить_проект()) return false;

        return true;
        #endregion
    }

    private bool Сохранить_проект_и_завершить_работу()
    {
        #region #Нажата кнопка закрытия окна MainWindow 
        MessageBoxResult результат = System.Windows.MessageBox.Show("Сохранить текущий проект?", "Проект", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

        // Cancel keeps the window open, Yes saves and exits only if saving did not fail, and No
        // exits without saving.
        return результат switch
        {
            MessageBoxResult.Cancel => false,
            MessageBoxResult.Yes => Согласие_на_сохранения_проекта_и_выход(),
            _ => true,
        };
        #endregion
    }

    private void Последние_проекты_SubmenuOpened(object sender, RoutedEventArgs e)
    {
        Обновить_меню_последних_проектов();
    }

    private void Обновить_меню_последних_проектов()
    {
        if (Последние_проекты == null)
            return;

        // The list is saved back to settings and persisted before the menu is rebuilt, so the
        // stored list matches what is shown.
        List<string> путиПроектов = ExistingRecentProjectPaths().ToList();
        SaveRecentProjectPaths(путиПроектов);
        MViewer.Properties.Settings.Default.Save();

        Последние_проекты.Items.Clear();
        // The menu stays enabled even when empty, so the disabled placeholder item can be seen.
        Последние_проекты.IsEnabled = true;

        if (путиПроектов.Count == 0)
        {
            Последние_проекты.Items.Add(new MenuItem
            {
                Header = "Нет последних проектов",
                IsEnabled = false
            });

            return;
        }

        // The header shows only the file name, while the tooltip and Tag keep the full path, which
        // the click handler reads from Tag.
        foreach (string путьПроекта in путиПроектов)
        {
            Последние_проекты.Items.Add(new MenuItem
            {
                Header = Path.GetFileName(путьПроекта),
                ToolTip = путьПроекта,
                Tag = путьПроекта,
                Style = (Style)FindResource("RecentProjectMenuItemStyle")
            });
        }

        // Click handlers are attached after all items are added. The placeholder path returns
        // earlier and gets none. Items are recreated on every rebuild, so handlers are never
        // subscribed twice to the same item.
        foreach (object item in Последние_проекты.Items)
            ((MenuItem)item).Click += Последние_проекты_Click;
    }

    private static void ClearLastProjectPath()
    {
        // Clearing stores an empty string as the last project path.
        SetLastProjectPath(string.Empty);
    }
    #endregion

    //Реагирование на кнопки в проекте
    #region Реагирование на кнопки в проекте
    #region Реагирование на кнопку закрыть проект

    private void Кнопка_закрыть_проект_Click(object sender, RoutedEventArgs e)
    {
        Закрыть_проект();
    }
    #endregion

    private void Кнопка_сохранить_проект_Click(object sender, RoutedEventArgs e)
    {
        #region #Нажата кнопка Сохранить в главном меню #2026.04.05
        Logger.Info("Нажата кнопка Сохранить проект");
        // Saves straight to the stored path with no dialog. If devices or application state are
        // missing, it does nothing. A failed save shows the error, and a successful one refreshes
        // the last-project path.
        if (Данные.Устройства == null || Данные.Состояние_приложения == null) return;
        bool ошибка = false;
        SaveData(Данные.Состояние_приложения.Путь_к_файлу, ref ошибка);
        if (!ошибка)
            SetLastProjectPath(Данные.Состояние_приложения.Путь_к_файлу);
        else
        {
            Logger.Warn("Не удалось сохранить проект");
            System.Windows.MessageBox.Show("Не удалось сохранить проект", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        #endregion
    }
    #endregion

    #region Пульт

    //Инициализация кода пульта
    #region Инициализация кода пульта
    private void Инициализация_окна_Пульт()
    {
        Окно_пульта = new Пульт();
    }
    #endregion
    #endregion

    #region Редактор кода

    //Инициализация кода окна редактор кода
    #region Инициализация кода окна редактор кода
    private static void Инициализация_окна_Редактор_кода()
    {
        // The view model is created first so the editor window receives it as its DataContext at
        // construction.
        Данные.Модель_редактора_кода = new Редактор_кода_ViewModel();
        Данные.Окно_редактор_кода = new Редактор_кода { DataContext = Данные.Модель_редактора_кода };
    }

    #endregion

    #endregion

    #region Пульт

    //Загрузить последние данные пульта
    #region Загрузить последние данные пульта
    //Восстановление данных выбранных переменных и данных линий на графике
    #region Восстановление данных выбранных переменных и данных линий на графике

    //Перенос списка точек  кнопки графика в класс линии графика.
    #region Перенос списка точек  кнопки графика в класс линии графика
    private static void Перенос_точек_линии_графика(List<MViewer.Классы.Сохраняемые_данные.Сохраняемые_кнопки_графика> кнопки_графика, MViewer.Классы.График.Класс_линии_графика линия_графика)
    {
        // Nothing changes when the line or saved list is null or empty, or when no saved button
        // matches. The match compares Индекс_на_графике with the line's ID as text, so ID 3
        // matches "3".
        if (линия_графика == null || кнопки_графика == null || кнопки_графика.Count == 0)
            return;

        MViewer.Классы.Сохраняемые_данные.Сохраняемые_кнопки_графика? сохранённая_кнопка =
            кнопки_графика.FirstOrDefault(кнопка => кнопка != null &&
                кнопка.Индекс_на_графике == линия_графика.ID.ToString());

        if (сохранённая_кнопка == null)
            return;

        // Null saved points are skipped. An empty or null saved list leaves the line's current
        // points untouched rather than clearing them.
        if (сохранённая_кнопка.Точки != null && сохранённая_кнопка.Точки.Count > 0)
        {
            линия_графика.Точки =
                сохранённая_кнопка.Точки
                    .Where(точка => точка != null)
                    .Select(точка => new OxyPlot.DataPoint(точка.X, точка.Y))
                    .ToList();
        }

        if (сохранённая_кнопка.Точки_функции != null && сохранённая_кнопка.Точки_функции.Count > 0)
        {
            линия_графика.Точки_функции =
                сохранённая_кнопка.Точки_функции
                    .Where(точка => точка != null)
                    .Select(точка => new OxyPlot.DataPoint(точка.X, точка.Y))
                    .ToList();
        }
    }
    #endregion

    //Перенос параметров одного контрола на пульт
    #region  Перенос параметров одного контрола на пульт
    public static void Перенос_параметров_на_пульт(MViewer.Классы.Пульт.Класс_контрола контрол)
    {
        // Nothing is transferred until devices are loaded. The rotation angle is checked before
        // the parameters are copied, and the phase-portrait step then handles its own control
        // type.
        if (Данные.Устройства == null || контрол == null)
            return;

        Проверка_угла_поворота_контрола(контрол);
        Перенос_параметров_контрола(контрол);
        Перенос_параметров_фазового_портрета(контрол);
    }
    #endregion

    //Перенос параметров фазового портрета
    #region Перенос параметров фазового портрета
    private static void Перенос_параметров_фазового_портрета(MViewer.Классы.Пульт.Класс_контрола контрол)
    {
        // Only phase-portrait controls with a parameter list are handled. The point collection is
        // replaced by an empty one before the points are transferred into it.
        if (контрол?.Данные_фазового_портрета?.Лист_параметров == null || контрол.Тип != Тип_контрола.Фазовый_портрет)
            return;

        контрол.Данные_фазового_портрета.Точки = new ObservableCollection<OxyPlot.DataPoint>();
        Перенос_точек_фазового_портрета(контрол.Данные_фазового_портрета);
        контрол.Данные_фазового_портрета.Лист_параметров = контрол.Данные_фазового_портрета.Лист_параметров;
    }
    #endregion

    #endregion

    //Восстановление состояния кнопки графика из сохранённого состояния пульта проекта.
    #region Восстановление состояния кнопки графика из сохранённого состояния пульта проекта
    private System.Windows.Controls.Primitives.ToggleButton? Сохранённая_кнопка_графика(MViewer.Классы.Сохраняемые_данные.Сохраняемые_кнопки_графика сохранённая_кнопка)
    {
        // Returns null when the saved button is null, its chart index is blank, or the
        // SpecToggleButton_2 resource is not found. The name is "Линия_" plus the index, so index
        // "5" gives "Линия_5", and Tag holds the parameter address. Each button starts unchecked.
        return сохранённая_кнопка != null &&
               !string.IsNullOrWhiteSpace(сохранённая_кнопка.Индекс_на_графике) &&
               TryFindResource("SpecToggleButton_2") != null
            ? new ToggleButton
            {
                Content = сохранённая_кнопка.Название,
                ToolTip = сохранённая_кнопка.Название,
                Style = (Style)FindResource("SpecToggleButton_ChartList"),
                Height = 30,
                Width = 175,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Colors.White),
                Name = "Линия_" + сохранённая_кнопка.Индекс_на_графике,
                Tag = сохранённая_кнопка.Адрес_параметра,
                IsChecked = false
            }
            : null;
    }
    #endregion
    #endregion

    #endregion

    #region Дерево параметров

    //Контекст кнопка-И-на-пульт click
    #region Контекст кнопка-И-на-пульт click
    private System.Windows.Controls.MenuItem Кнопка_дерева_пульта_Добавить_на_пульт()
    {
        // Builds the tree's only context-menu item, whose click is handled by
        // Контекст_кнопка_на_пульт_Click.
        System.Windows.Controls.MenuItem кнопка = new System.Windows.Controls.MenuItem
        {
            Header = "Добавить на пульт",
            Background = null,
            BorderBrush = null,
            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
        };
        кнопка.Click += Контекст_кнопка_на_пульт_Click;
        return кнопка;
    }
    #endregion

    #region Контекстное меню дерева параметров

    private System.Windows.Controls.ContextMenu Контекстное_меню_дерева_пульта()
    {
        return new ContextMenu
        {
            BorderBrush = null,

            Items =
                {
                    Кнопка_дерева_пульта_Добавить_на_пульт()
                }
        };
    }
    #endregion

    //И назначить источником дерево пульта
    #region И назначить источником дерево пульта
    private static FrameworkElementFactory Текст_названия_ветки_дерева()
    {
        // Each tree node's text is bound to the node's Имя property.
        FrameworkElementFactory текст = new FrameworkElementFactory(typeof(TextBlock));
        текст.SetBinding(TextBlock.TextProperty, new Binding("Имя"));

        return текст;
    }

    private void Назначить_источником_дерево_пульта(System.Windows.Controls.TreeView дерево)
    {
        if (Окно_пульта == null || дерево == null)
            return;

        Пульт пульт = Окно_пульта;
        // An empty node collection is created when the panel has none, so the tree always gets a
        // non-null ItemsSource. The template comes from Структура_дерева.
        пульт.Дерево_параметров ??= new MViewer.Классы.Дерево.Нод_коллекция();
        дерево.ItemTemplate = (DataTemplate)Структура_дерева();
        дерево.ItemsSource = Окно_пульта.Дерево_параметров;
    }

    private void Привязка_дерева_параметров_пульта()
    {
        // Nothing is bound when the panel window or its tree panel is missing.
        System.Windows.Controls.TreeView? дерево = Окно_пульта?.Панель_дерево_параметров;
        if (дерево == null)
            return;

        Назначить_источником_дерево_пульта(дерево);
        дерево.ContextMenu = Контекстное_меню_дерева_пульта();

        // Selection changes go to the panel window's handler, while double-click and context-menu
        // opening go to this window. Handlers are added with +=, so a second call would subscribe
        // them twice.
        if (Окно_пульта != null)
            дерево.SelectedItemChanged += Окно_пульта.Панель_дерево_параметров_SelectedItemChanged;

        дерево.MouseDoubleClick += Панель_дерево_параметров_MouseDoubleClick;
        дерево.ContextMenuOpening += Пульт_OnTreeViewContextMenuOpening;

    }


    #endregion
    #endregion
}
