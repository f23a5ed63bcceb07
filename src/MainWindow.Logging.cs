/*
 * Moves log settings and device-log events between the live view models in Данные and the saved
 * data. It also writes parameter values into the log on a timer or after a user edit.
 * Сохранить_данные_лога copies live state out, and Восстановить_события_журнала and
 * Восстановить_модель_лога copy saved state back in, so the log view models must exist first,
 * which Инициализация_окна_Лога ensures. Timer logging follows the Логирование_по_таймеру flag and
 * edit logging follows Логирование_изменений, both read from Данные.Модель_лога. The network map
 * window is also built here and bound to its own view model.
 */
using MViewer.DeviceLogs.ViewModels;
using MViewer.LogService;
using MViewer.MrpJournal.Views;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using NuGet.Packaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Окно карты сети
        /// </summary>
        public Карта_сети Окно_карта_сети;

        /// <summary>
        /// Copies live log state out to the saved-data objects. The event list is assigned as the
        /// same collection object, while the filter list is copied into a new List by ToList. The
        /// interval is stored as milliseconds, so a 5 second interval is saved as 5000.
        /// </summary>
        private static void Сохранить_данные_лога()
        {
            if (Данные.DeviceLog_VM != null && Данные.DeviceLog_VM.Список_событий is not null &&
                Данные.Сохраняемые_данные != null)
            {
                Данные.Сохраняемые_данные.События_журнала = Данные.DeviceLog_VM.Список_событий;
            }

            // Without a log model the settings below are skipped, though the event list may
            // already have been saved above.
            if (Данные.Модель_лога == null)
            {
                return;
            }

            // Created on demand so the settings below always have a target.
            Данные.Данные_для_пульта ??= new Класс_файла();
            Данные.Данные_для_пульта.Интервал_лога = Данные.Модель_лога.Интервал_лога.TotalMilliseconds;
            Данные.Данные_для_пульта.Лог_по_таймеру = Данные.Модель_лога.Лог_по_времени;
            Данные.Данные_для_пульта.Лог_по_изменению = Данные.Модель_лога.Лог_по_изменению_пользователем;
            Данные.Данные_для_пульта.Лог_активен = Данные.Модель_лога.Лог_активен;
            Данные.Данные_для_пульта.Список_фильтров = Данные.Модель_лога.Список_фильтров?.ToList();
            Данные.Данные_для_пульта.Макс_размер_папки_лога = Данные.Модель_лога.Макс_размер_папки_лога;
            Данные.Данные_для_пульта.Остаток_места_лога = Данные.Модель_лога.Остаток_места_лога;
            Данные.Данные_для_пульта.Остаток_места_на_диске = Данные.Модель_лога.Остаток_места_на_диске;
            Данные.Данные_для_пульта.Отображать_изменённые_параметры = Данные.Модель_лога.Отображать_изменённые_параметры;
        }

        /// <summary>
        /// Replaces the device-log events with the saved ones. The target is cleared and refilled
        /// in place rather than replaced, so bindings to Список_событий keep the same object. If
        /// the saved list or the view model is missing, nothing changes.
        /// </summary>
        private static void Восстановить_события_журнала()
        {
            ObservableCollection<Класс_события>? источник = Данные.Сохраняемые_данные?.События_журнала;
            ObservableCollection<Класс_события>? цель = Данные.DeviceLog_VM?.Список_событий;
            if (источник is null || цель is null) return;

            ClearCollection(цель);
            if (источник.Count > 0)
            {
                цель.AddRange(источник);
            }
        }

        /// <summary>
        /// Copies a saved log configuration into the live model field by field. A missing saved
        /// model, or one with a zero interval, is not applied, and the current settings stay as
        /// they were.
        /// </summary>
        private void Восстановить_модель_лога()
        {
            Конфигуратор_лога_ViewModel? модель = Данные.Модель_лога;
            if (модель is null || Данные.Сохраняемые_данные is null) return;

            Конфигуратор_лога_ViewModel? сохранённая_модель = Данные.Сохраняемые_данные.Модель_лога;
            if (сохранённая_модель is null) return;

            if (сохранённая_модель.Интервал_лога == TimeSpan.Zero) return;

            // Filters are cleared first so the saved list replaces the current one instead of
            // extending it; a null or empty saved list leaves no filters.
            ClearCollection(модель.Список_фильтров);
            if (сохранённая_модель.Список_фильтров is { Count: > 0 } сохранённые_фильтры)
            {
                модель.Список_фильтров.AddRange(сохранённые_фильтры);
            }

            модель.Логирование_изменений = сохранённая_модель.Логирование_изменений;
            модель.Лог_по_времени = сохранённая_модель.Лог_по_времени;
            модель.Лог_по_изменению_пользователем = сохранённая_модель.Лог_по_изменению_пользователем;
            модель.Логирование_по_таймеру = сохранённая_модель.Логирование_по_таймеру;
            модель.Интервал_лога = сохранённая_модель.Интервал_лога;
            модель.Лог_активен = сохранённая_модель.Лог_активен;
            модель.Макс_размер_папки_лога = сохранённая_модель.Макс_размер_папки_лога;
            модель.Остаток_места_лога = сохранённая_модель.Остаток_места_лога;
            модель.Остаток_места_на_диске = сохранённая_модель.Остаток_места_на_диске;
            модель.Отображать_изменённые_параметры = сохранённая_модель.Отображать_изменённые_параметры;

            // The configurator window is pointed at this model again so it shows the values just
            // copied in.
            if (Данные.Окно_лог != null)
            {
                Данные.Окно_лог.DataContext = модель;
            }
        }

        /// <summary>
        /// Removes the log events of device number i, drops null events, and renumbers the rest so
        /// device numbers stay continuous. A list with at most one event is left as it is. Example:
        /// events for devices 1, 2 and 3 with i = 2 become events for devices 1 and 2, where the
        /// former device 3 is now numbered 2.
        /// </summary>
        private static void Удалить_события_журнала_с_параметрами_устройства(int i)
        {
            ObservableCollection<Класс_события>? коллекция_событий = Данные.Модель_лога?.Список_событий;
            if (коллекция_событий is null || коллекция_событий.Count <= 1) return;

            List<Класс_события> события = коллекция_событий.ToList();
            события.RemoveAll(событие => событие == null || событие.Номер_устройства == i);
            // The model's Список_событий now refers to a new ObservableCollection object.
            Данные.Модель_лога.Список_событий = new ObservableCollection<Класс_события>(события);

            // Events of devices numbered after the removed one have their device numbers shifted
            // down by one, wherever they stand in the list.
            for (int j = 0; j < Данные.Модель_лога.Список_событий.Count; j++)
            {
                Класс_события? событие = Данные.Модель_лога.Список_событий[j];
                if (событие != null && событие.Номер_устройства > i)
                {
                    событие.Номер_устройства--;
                }
            }
        }

        /// <summary>
        /// Writes one row per parameter with the source "таймер", but only when timer logging is on
        /// and the list is not empty.
        /// </summary>
        private static void Записать_массив_параметров_в_лог(List<Логируемый_параметр>? параметры)
        {
            if (!Условие_записи_в_лог_по_таймеру() || параметры == null || параметры.Count <= 0)
            {
                return;
            }

            // The time is taken once, so every row in this batch has the same timestamp.
            DateTime время = DateTime.Now;
            List<Строка_лога>? строки = параметры.Select(параметр => new Строка_лога(время, параметр)).ToList();
            Классы.Журнал.Лог_MViewer.Запись_лога.Записать(
                строки!,
                "таймер");
        }

        private static bool Условие_записи_в_лог_по_таймеру()
        {
            return Данные.Модель_лога != null && Данные.Модель_лога.Логирование_по_таймеру;
        }

        private static bool Условие_записи_в_лог_по_изменению()
        {
            return Данные.Модель_лога != null && Данные.Модель_лога.Логирование_изменений;
        }

        /// <summary>
        /// When timer logging is on, moves the parameters queued for the log into the list of
        /// parameters being read. Distinct drops duplicates and produces a new list object. The
        /// queue is then cleared, so a second call adds nothing until the queue is filled again.
        /// </summary>
        private static void Добавить_параметры_лога_в_считываемые()
        {
            List<Читаемый_Записываемый_параметр>? логируемые_параметры = Данные.Модель_лога?.Считываемые_параметры_лога;
            if (логируемые_параметры == null || !Условие_записи_в_лог_по_таймеру() || логируемые_параметры.Count <= 0 || Данные.Считываемые_параметры == null)
            {
                return;
            }

            Данные.Считываемые_параметры.AddRange(логируемые_параметры);
            Данные.Считываемые_параметры = Данные.Считываемые_параметры.Distinct().ToList();
            логируемые_параметры.Clear();
        }

        private static Логируемый_параметр Логируемый_параметр_разрыва_связи()
        {
            return new Логируемый_параметр
            {
                Reason = ParamsLogReason.Crash,
                Название_параметра = "Связь",
                Значение = "разорвана"
            };
        }

        /// <summary>
        /// Records a value written to a device parameter. It always goes to the application log,
        /// and it also becomes an Editing row in the parameter log when change logging is on.
        /// Passing true for без_лога_записи skips both.
        /// </summary>
        private static void Зафиксировать_в_логе_запись_параметра(Устройство Выбранное_устройство, Parameter Текущий_параметр, string Строковое_значение, bool без_лога_записи = false)
        {
            if (Текущий_параметр == null || Выбранное_устройство == null || без_лога_записи)
            {
                return;
            }

            Logger.Info("В параметр " + Текущий_параметр.Название + " записано значение " + Строковое_значение + " (устройство " + Выбранное_устройство.Название + ").");
            if (Условие_записи_в_лог_по_изменению())
            {
                Классы.Журнал.Лог_MViewer.Запись_лога.Записать(
                    new Строка_лога(DateTime.Now, new Логируемый_параметр(Текущий_параметр, ParamsLogReason.Editing)),
                    "редактирование параметра");
            }
        }

        /// <summary>
        /// The view models are created before the windows, so each window gets its DataContext at
        /// construction. They are stored in Данные, where the save and restore methods above read
        /// them.
        /// </summary>
        private static void Инициализация_окна_Лога()
        {
            Данные.DeviceLog_VM = new DeviceLogs_ViewModel();
            Данные.Модель_лога = new Конфигуратор_лога_ViewModel();
            Данные.Календарь_лога = new Класс_календаря();

            Данные.Окно_лог = new Конфигуратор_лога
            {
                DataContext = Данные.Модель_лога
            };

            Данные.DeviceLogWindow = new DeviceLogWindow
            {
                DataContext = Данные.DeviceLog_VM
            };

            Данные.MrpJournalWindow = new MrpJournalWindow();

            DeviceLogs_ViewModel.Инициализация_шаблонов();
        }

        /// <summary>
        /// The map model is initialised before the window is built, so the tree and the map field
        /// are bound to its collections after Инициализация_модели_карты_сети has run.
        /// </summary>
        private void Инициализация_окна_карта_сети()
        {
            Данные.Модель_карты_сети = new Карта_сети_ViewModel();
            Данные.Модель_карты_сети.Инициализация_модели_карты_сети();

            Окно_карта_сети = new Карта_сети
            {
                DataContext = Данные.Модель_карты_сети,
                Дерево_элементов_карты =
                {
                    ItemsSource = Данные.Модель_карты_сети.Элементы_карты
                },
                Поле_карты = { ItemsSource = Данные.Модель_карты_сети.Поле_контролов }
            };
        }
    }
}
