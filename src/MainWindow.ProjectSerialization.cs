/*
 * Saves the project to a file and loads it back. Saving first copies live state from Данные into
 * the Сохранение object held in Данные.Сохраняемые_данные, then writes that object as XML with one
 * cached XmlSerializer that knows every type listed in ClassesTypes. Loading reads the file's
 * first line: a "utf-8" XML declaration means XML, and anything else goes to a BinaryFormatter.
 * Restoring rebuilds the control panel controls, the read and write queues and the code file tree
 * from the loaded object. Window helpers show a window, restore it from minimized or bring it to
 * the front.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using MViewer.DeviceLogs.Models;
using MViewer.DeviceLogs.ViewModels;
using MViewer.LogService;
using NuGet.Packaging;
using Microsoft.Extensions.DependencyInjection;
using DataGrid = System.Windows.Controls.DataGrid;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Node = MViewer.Классы.Дерево.Node;
using Размер = MViewer.Классы.Приложение.Размер;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Устройство;
using MViewer.Классы.Пульт;
using System.Diagnostics.Tracing;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Карта_сети;
using MViewer.Классы.Дерево;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Журнал.Лог_MViewer;


namespace MViewer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private void Ввод_в_ячейку_заморозить_параметр(object sender, bool начало_ввода)
        {
            // Runs at the start of cell input with true and at the end with false, so the
            // parameter stays frozen only while the cell is being edited; any error is logged and
            // not rethrown.
            try
            {
                Parameter? параметр;
                Определение_номера_устройства_и_индекса_параметра(sender, out _, out параметр);
                if (параметр != null)
                {
                    параметр.Заморожена = начало_ввода;
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"Ошибка запрета ввода в ячейку: {exception}");
            }
        }
        private void Установить_сохраняемые_данные_по_умолчанию()
        {
            // Nothing is reset when no Сохранение object exists yet.
            if (Данные.Сохраняемые_данные is null) return;

            Данные.Сохраняемые_данные.Данные_для_пульта = new();

            Данные.Сохраняемые_данные.События_журнала = new ObservableCollection<Классы.Журнал.Журнал_устройства.Класс_события>();

            // The new state object is created on the UI thread through a synchronous Invoke; if
            // the window has no Dispatcher, the old state is kept.
            Dispatcher?.Invoke(() => Данные.Сохраняемые_данные.Состояние_приложения = new Классы.Приложение.Состояние());

            Данные.Сохраняемые_данные.Идёт_запись = false;
            Данные.Сохраняемые_данные.Идёт_чтение = false;
            Данные.Сохраняемые_данные.Обновление_параметров = false;
            Данные.Сохраняемые_данные.Данные_графика = new Классы.График.Класс_графика();
            Данные.Сохраняемые_данные.Меню_проекта = null;
            Данные.Сохраняемые_данные.Модель_лога = new Конфигуратор_лога_ViewModel();
            Данные.Сохраняемые_данные.DeviceLog_VM = new DeviceLogs_ViewModel();

            // The saved version number is set only when an updater object exists; otherwise the
            // previous value stays.
            if (Данные.Обновление_программы != null)
            {
                Данные.Сохраняемые_данные.Номер_версии = Данные.Обновление_программы.Текущая_версия;
            }
        }

        /// <summary>
        /// Extra types handed to the project XmlSerializer, so it can write and read every type
        /// that can appear inside the Сохранение graph; a new array is built on each call.
        /// </summary>
        public static Type[] ClassesTypes()
        {
            var types = new Type[]
            {
                typeof(Классы.Устройство.Устройство),
                typeof(Класс_Комбо),
                typeof(Нод_коллекция),
                typeof(ObservableCollection<Parameter>),
                typeof(List<Элемент_Комбо>),
                typeof(Читаемый_Записываемый_параметр),
                typeof(Размер),
                typeof(Интерфейсы),
                typeof(Node),
                typeof(Parameter),
                typeof(Элемент_Комбо),
                typeof(Класс_Комбо),
                typeof(Шрифт),
                typeof(FontWeight),
                typeof(SolidColorBrush),
                typeof(MatrixTransform),
                typeof(Сохранение),
                typeof(Классы.График.Класс_графика),
                typeof(Классы.График.Класс_выделенная_линия),
                typeof(Классы.График.Класс_линии_графика),
                typeof(Сохраняемые_кнопки_графика),
                typeof(Классы.Осциллограф.Класс_осциллографа),
                typeof(Классы.Осциллограф.Класс_кейса),
                typeof(Класс_контрола),
                typeof(Point),
                typeof(Класс_параметра_пульта),
                typeof(Состояние_индикатора),
                typeof(TimeSpan),
                typeof(Элемент_дерева_карты),
                typeof(Контрол_карты),
                typeof(Коллекция_элементов_карты),
                typeof(Класс_линии_связи_элементов),
                typeof(Класс_календаря),
                typeof(Класс_фильтра_лога),
                typeof(Класс_элемента_лога),
                typeof(Лог_Context),
                typeof(Логируемый_параметр),
                typeof(Строка_лога),
                typeof(DeviceLog),
                typeof(Адрес_журнала),
                typeof(Адреса_журнала),
                typeof(Класс_журнала),
                typeof(Классы.Журнал.Журнал_устройства.Класс_события),
                typeof(JournalRow),
                typeof(JournalRowCollection),
                typeof(OxyPlot.DataPoint)
            };
            return types;
        }

        /// <summary>
        /// UTF-8 with indentation; the UTF-8 encoding makes the XML declaration name "utf-8", and
        /// CheckFileType relies on that when it picks the loader.
        /// </summary>
        private static XmlWriterSettings SetSerializerEncoding() => new() { Encoding = Encoding.UTF8, Indent = true };

        /// <summary>
        /// Returns the JSON text of a device's server template, or null when the number is
        /// negative, past the end of the list or points to a null entry; for example, with 3
        /// templates, number 3 gives null.
        /// </summary>
        private static string? Шаблон_для_сервера(int Номер_устройства)
        {

            if (Номер_устройства >= 0 && Данные.Шаблоны_для_сервера != null && Данные.Шаблоны_для_сервера.Count > Номер_устройства &&
                Данные.Шаблоны_для_сервера[Номер_устройства] != null)
            {
                // The length and depth limits are raised to int.MaxValue, so a large or deeply
                // nested template does not throw on serialization.
                JavaScriptSerializer jsSerializer = new() { MaxJsonLength = int.MaxValue, RecursionLimit = int.MaxValue };

                return jsSerializer.Serialize(Данные.Шаблоны_для_сервера[Номер_устройства]);
            }
            else return null;
        }

        /// <summary>
        /// Built once and kept in _сериализатор_проекта: an XmlSerializer created with extra types
        /// is not cached by .NET, so building it again on every save and load would repeat that
        /// cost.
        /// </summary>
        public static XmlSerializer Сериализатор_проекта()
            => _сериализатор_проекта ??= new XmlSerializer(typeof(Сохранение), ClassesTypes());

        /// <summary>
        /// Writes the Сохранение object with the same XML serializer and writer settings as
        /// XMLSerialize.
        /// </summary>
        private static void JsonSerialize(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || Данные.Сохраняемые_данные is null) return;

            using var writer = XmlWriter.Create(fileName, SetSerializerEncoding());

            Сериализатор_проекта().Serialize(writer, Данные.Сохраняемые_данные);
        }

        private static void XMLSerialize(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || Данные.Сохраняемые_данные is null) return;

            using var writer = XmlWriter.Create(fileName, SetSerializerEncoding());

            Сериализатор_проекта().Serialize(writer, Данные.Сохраняемые_данные);
        }

        /// <summary>
        /// createDevice chooses the writer on entry and is set to true on exit when the name is
        /// blank, nothing is loaded or writing throws; SaveData reads it to decide whether to
        /// report success.
        /// </summary>
        private static void Serialize(ref bool createDevice, string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || Данные.Сохраняемые_данные is null)
            {
                createDevice = true;
                return;
            }
            try
            {
                if (createDevice) JsonSerialize(fileName);
                else XMLSerialize(fileName);

                Logger.Debug($"Файл \"{fileName}\" сериализован");
            }
            catch (Exception exception)
            {
                Logger.Error($"Не удалось сериализовать данные. Ошибка: {exception}");
                createDevice = true;
            }
        }
        private void Сохранить_размеры_окна()
        {
            // Sizes are kept only when the control panel window and the size record both exist.
            if (Окно_пульта is null || Данные.Размеры_элементов is null)
            {
                return;
            }
            Данные.Размеры_элементов.Высота_окна_пульта = Окно_пульта.ActualHeight;
            Данные.Размеры_элементов.Ширина_окна_пульта = Окно_пульта.ActualWidth;
        }
        /// <summary>
        /// Copies the current flags, sizes, project menu and state from Данные into the Сохранение
        /// object just before it is serialized.
        /// </summary>
        private static void Сохранить_остальные_данные()
        {
            if (Данные.Сохраняемые_данные is null) return;

            Данные.Сохраняемые_данные.Состояние_приложения = Данные.Состояние_приложения;
            Данные.Сохраняемые_данные.Идёт_запись = Данные.Идёт_запись;
            Данные.Сохраняемые_данные.Идёт_чтение = Данные.Идёт_чтение;
            Данные.Сохраняемые_данные.Обновление_параметров = Данные.Обновление_параметров;
            Данные.Сохраняемые_данные.Размеры_элементов = Данные.Размеры_элементов;
            Данные.Сохраняемые_данные.Меню_проекта = Данные.Меню_проекта;

            if (Данные.Обновление_программы != null)
            {
                Данные.Сохраняемые_данные.Номер_версии = Данные.Обновление_программы.Текущая_версия;
            }
        }
        /// <summary>
        /// Returns what the project stores as its code: null with no current file, a fresh copy for
        /// a single file and the current item itself for a folder.
        /// </summary>
        public static Файл_кода? Сохраняемый_файл_кода()
        {

            if (Данные.Модель_редактора_кода?.Текущий_файл == null)
            {
                return null;
            }
            if (Данные.Модель_редактора_кода.Текущий_файл.Папка == false)
            {
                // A single file is stored at the root: a file named Main.cs gets the path
                // \Main.cs, with its code text copied across.
                return new Файл_кода(Данные.Модель_редактора_кода.Текущий_файл.Наименование, false, null)
                {
                    Текст_кода = Данные.Модель_редактора_кода.Текущий_файл.Текст_кода,
                    Путь = @"\" + Данные.Модель_редактора_кода.Текущий_файл.Наименование
                };
            }
            else
            {
                return Данные.Модель_редактора_кода.Текущий_файл;
            }
        }

        /// <summary>
        /// Stores the compile flag, the code tree from Сохраняемый_файл_кода and the start class in
        /// the control panel data, creating that data if it is missing.
        /// </summary>
        private void Сохранить_данные_редактора_кода()
        {
            if (Данные.Модель_редактора_кода is null) return;

            var saved = Данные.Сохраняемые_данные;

            saved.Данные_для_пульта ??= new();

            Данные.Сохраняемые_данные.Данные_для_пульта.Компилировать_код = Данные.Модель_редактора_кода.Сохранять_код_в_проект;
            Данные.Сохраняемые_данные.Данные_для_пульта.Компилируемый_проект = Сохраняемый_файл_кода();
            Данные.Сохраняемые_данные.Данные_для_пульта.Название_стартового_класса = Данные.Модель_редактора_кода.Стартовый_класс;
        }

        private void Сохранить_все_данные()
        {
            // Each part writes its own section into the same Сохранение object; nothing is filled
            // when there is no such object.
            if (Данные.Сохраняемые_данные is null) return;

            Сохранить_устройства();
            Сохранить_данные_графика();
            Сохранить_данные_пульта();
            Сохранить_данные_редактора_кода();
            Сохранить_данные_лога();
            Сохранить_остальные_данные();
        }

        private static void SerializeSavedData(string fileName, ref bool createDevice)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;

            // The old file is deleted before writing, so if serialization then fails, the previous
            // version is not left on disk.
            if (File.Exists(fileName)) File.Delete(fileName);
            Serialize(ref createDevice, fileName);
        }

        /// <summary>
        /// Marks a save as in progress, fills and writes the data, and shows a success message only
        /// when createDevice is still false after writing.
        /// </summary>
        public void SaveData(string fileName, ref bool createDevice)
        {
            if (Данные.Состояние_приложения != null) Данные.Состояние_приложения.Открытие_сохранение_проекта = true;
            try
            {
                FillSavedData(createDevice);
                SerializeSavedData(fileName, ref createDevice);
                if (createDevice == false)
                {
                    Logger.Info($"Файл устройства {fileName} сохранен");
                    System.Windows.MessageBox.Show("Файл успешно сохранён", "Устройство", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception exception)
            {
                System.Windows.MessageBox.Show("Произошла ошибка при сохранении файла \"" + fileName.Split('\\').Last() + "\":\n\n" + exception.Message, "Сохранение проекта", MessageBoxButton.OK, MessageBoxImage.Warning);
                Logger.Warn($"Произошла ошибка при сохранении файла {fileName} :\n{exception.Message}");
                createDevice = true;
            }

            // The save timer is enabled again whatever the outcome.
            if (Таймер_сохранение_проекта != null) Таймер_сохранение_проекта.Enabled = true;
        }
        private static void XMLDeserialize(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            using var reader = new StreamReader(fileName, Encoding.UTF8);
            XmlSerializer xmlSerializer = Сериализатор_проекта();
            // The XmlResolver is null, so the reader resolves no external resources named in the
            // file.
            XmlTextReader xmlTextReader = new(reader) { XmlResolver = null };
            // Данные.Сохраняемые_данные is replaced only when deserialization finishes without
            // throwing.
            Данные.Сохраняемые_данные = (Сохранение)xmlSerializer.Deserialize(xmlTextReader);
        }
        private static void BinaryDeserialize(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;

            BinaryFormatter formatter = new BinaryFormatter();
            // The whole file is read as text only to look for the MViewer_2 marker, which selects
            // the binder that maps the stored type names onto current types.
            if (File.ReadAllText(fileName).Contains("MViewer_2"))
            {
                formatter.Binder = new MViewer_2_To_MViewer_DeserializationBinder();
            }
            else formatter.Binder = new Binary_DeserializationBinder();
            using var fs = new FileStream(fileName, FileMode.Open);
            Данные.Сохраняемые_данные = (Сохранение)formatter.Deserialize(fs);
        }
        /// <summary>
        /// Does nothing for a blank name or a missing file; a failed load is only logged and leaves
        /// Данные.Сохраняемые_данные as it was.
        /// </summary>
        private static void Deserialize(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName)) return;
            try
            {
                if (CheckFileType(fileName)) XMLDeserialize(fileName);
                else BinaryDeserialize(fileName);
                Logger.Debug($"Файл \"{fileName}\" десериализован");
            }
            catch (Exception exception)
            {
                Logger.Error($"Не удалось десериализовать файл \"{fileName}\". Ошибка: {exception}");
            }
        }

        /// <summary>
        /// True when the first line contains "utf-8", as the declaration written by
        /// SetSerializerEncoding does; the test is case-sensitive, and an empty or missing first
        /// line gives false.
        /// </summary>
        private static bool CheckFileType(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName)) return false;

            bool result = false;
            using var reader = new StreamReader(fileName, Encoding.UTF8);
            string? firstLine = reader.ReadLine();
            if (string.IsNullOrWhiteSpace(firstLine) == false && firstLine.Contains("utf-8")) result = true;

            return result;
        }

        /// <summary>
        /// Empties the device list, the control panel's parameter tree and the device button list
        /// before a project is loaded.
        /// </summary>
        private void Очистить_главное_окно()
        {
            ClearCollection(Данные.Устройства);
            ClearCollection(Окно_пульта?.Дерево_параметров);
            Очистить_список_кнопок_устройств();
        }

        private void Восстановить_остальные_данные()
        {
            if (Данные.Сохраняемые_данные is null) return;

            // The saved controls replace the current ones, and each one resizes itself to fit its
            // caption.
            Данные.Контролы_пульта ??= new ObservableCollection<Класс_контрола>();

            if (Данные.Контролы_пульта.Count > 0) Данные.Контролы_пульта.Clear();

            Восстановить_названия_контролов();

            if (Данные.Сохраняемые_данные?.Контролы_пульта != null)
            {
                Данные.Контролы_пульта.AddRange(Данные.Сохраняемые_данные.Контролы_пульта);
                foreach (var контрол in Данные.Контролы_пульта)
                {
                    контрол.Корректировка_размера_контрола_с_подписью();
                }
            }

            // The read and write queues and the list of devices to remove start empty, while the
            // writing, reading and update flags come from the saved data.
            Данные.Записываемые_параметры = [];
            Данные.Идёт_запись = Данные.Сохраняемые_данные.Идёт_запись;
            Данные.Идёт_чтение = Данные.Сохраняемые_данные.Идёт_чтение;
            Данные.Индексы_удаляемых_устройств = [];
            Данные.Обновление_параметров = Данные.Сохраняемые_данные.Обновление_параметров;
            Данные.Считываемые_параметры = [];
            // The control panel edit mode is restored only when both the current and the saved
            // state objects exist.
            if (Данные.Состояние_приложения != null && Данные.Сохраняемые_данные.Состояние_приложения != null)
            {
                Данные.Состояние_приложения.Редактирование_пульта = Данные.Сохраняемые_данные.Состояние_приложения.Редактирование_пульта;
            }
            Восстановить_события_журнала();
        }
        /// <summary>
        /// Removes, at every level, each branch whose parameter belongs to the given device; a
        /// branch with no parameter is skipped together with its children.
        /// </summary>
        private void Удаление_параметров_устройства_из_личного_меню(Нод_коллекция Дерево, int номер_устройства)
        {
            if (Дерево == null || Дерево.Count <= 0 || номер_устройства < 0) return;

            for (int i = Дерево.Count, j = 0; j < i; j++)
            {
                Node ветвь_дерева = Дерево[j];
                if (ветвь_дерева?.Параметр == null) continue;
                if (ветвь_дерева.Параметр.Номер_устройства == номер_устройства)
                {
                    // After RemoveAt, both the count and the index step back, so the next branch,
                    // which shifts into slot j, is still checked: with 3 branches and a match at
                    // 0, i becomes 2 and j returns to 0.
                    Дерево.RemoveAt(j);
                    i--;
                    j--;
                    continue;
                }
                Удаление_параметров_устройства_из_личного_меню(ветвь_дерева.Nodes, номер_устройства);
            }
        }
        /// <summary>
        /// Closes every open window of the application except this one.
        /// </summary>
        private void CloseSecondaryWindows()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window == this) continue;

                window.Close();
            }
        }

        /// <summary>
        /// Depth-first search for the file or folder with the same path, name and folder flag; the
        /// first match in tree order is returned, or null when none matches.
        /// </summary>
        private static Файл_кода? Найденный_исходник(Файл_кода искомый, Файл_кода источник)
        {
            if (источник.Путь == искомый.Путь && источник.Наименование == искомый.Наименование && источник.Папка == искомый.Папка)
            {
                return источник;
            }
            if (источник.Файлы != null && источник.Файлы.Count > 0)
            {
                foreach (Файл_кода исходник in источник.Файлы)
                {
                    Файл_кода? результат = Найденный_исходник(искомый, исходник);
                    if (результат != null)
                    {
                        return результат;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gives each child its containing folder as Предыдущий_элемент, down the whole tree.
        /// </summary>
        private void Восстановить_предыдущие_элементы_файлов_и_папок(Файл_кода? файл_папка)
        {
            ObservableCollection<Файл_кода>? файлы = файл_папка?.Файлы;
            if (файлы == null || файлы.Count == 0)
            {
                return;
            }
            foreach (Файл_кода файл in файлы)
            {
                файл.Предыдущий_элемент = файл_папка;
                Восстановить_предыдущие_элементы_файлов_и_папок(файл);
            }
        }
        /// <summary>
        /// Binds two-way to Ширина_колонки_редактирования_пульта through Отображение_Converter and
        /// writes back on every change; the source is the size record held when the binding is
        /// created.
        /// </summary>
        private static Binding Привязка_ширины_колонки_редактирования()
            => new()
            {
                Source = Данные.Размеры_элементов,
                Path = new PropertyPath("Ширина_колонки_редактирования_пульта"),
                Converter = new Отображение_Converter(),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

        private void Перенос_ширины_и_высоты_поля_пульта()
        {
            // Skipped when no size is stored, when either axis is NaN or zero (for example 0 by
            // 600), or when the window or its width and height fields are missing.
            if (Данные.Сохраняемые_данные?.Данные_для_пульта?.Размер_окна is not Point size || double.IsNaN(size.X) || double.IsNaN(size.Y) ||
                size.X == default || size.Y == default || Окно_пульта?.Ширина_поля == null || Окно_пульта.Высота_поля == null) return;

            Окно_пульта.Ширина_поля.Value = size.X;
            Окно_пульта.Высота_поля.Value = size.Y;
        }
        private void Перенос_условия_полноэкранного_режима_exe()
        {
            // Applies the full-screen flag only when the control panel data is a Класс_файла.
            if (Данные.Сохраняемые_данные?.Данные_для_пульта is not Класс_файла file) return;

            var полнэкранный_режим = Окно_пульта.Во_весь_экран;
            if (полнэкранный_режим is null) return;

            полнэкранный_режим.IsChecked = file.На_весь_экран;
        }
        /// <summary>
        /// Applies the saved field size, window size, grid size and full-screen flag to the control
        /// panel window, in that order.
        /// </summary>
        private void Перенос_размеров_окна_пульта()
        {
            Перенос_ширины_и_высоты_поля_пульта();
            Перенос_ширины_и_высоты_окна_пульта();
            Перенос_размеров_сетки();
            Перенос_условия_полноэкранного_режима_exe();
        }
        /// <summary>
        /// Returns null for a null or empty list; otherwise each name becomes an unprotected tab
        /// that is not in view mode.
        /// </summary>
        private static List<Класс_вкладки>? Вкладки_из_названий(List<string>? названия_вкладок)
        {
            return названия_вкладок != null && названия_вкладок.Count > 0 ? [.. названия_вкладок.Select(название => new Класс_вкладки { Защищена = false, Название_вкладки = название, Режим_просмотра = false })] : null;
        }
        /// <summary>
        /// Points each branch of the tree, at every level, at the matching instance in the given
        /// collection.
        /// </summary>
        private static void Перенос_личного_меню(Нод_коллекция Дерево, ObservableCollection<Parameter> параметры)
        {
            if (Дерево == null || Дерево.Count <= 0 || параметры == null || параметры.Count <= 0)
            {
                return;
            }
            foreach (var ветвь in Дерево)
            {
                Присвоить_ветви_параметр_личного_меню(ветвь, параметры);
                Перенос_личного_меню(ветвь?.Nodes, параметры);
            }
        }
        private static void Присвоить_ветви_параметр_личного_меню(Node? ветвь, ObservableCollection<Parameter> параметры)
        {
            Parameter? параметр_ветви = ветвь?.Параметр;
            if (параметр_ветви != null)
            {
                // A match needs both the same index among all parameters and the same device
                // number; the first match is used, and a branch with no match keeps its own
                // parameter.
                Parameter? параметр = параметры?.FirstOrDefault(параметр => параметр != null
                                                                     && параметр.Индекс_среди_всех_параметров == параметр_ветви.Индекс_среди_всех_параметров
                                                                     && параметр.Номер_устройства == параметр_ветви.Номер_устройства);
                if (параметр != null)
                {
                    ветвь!.Параметр = параметр;
                }
            }
        }
        public System.Windows.RoutedEventHandler? Текст_поиска_GotFocus { get; set; }

        private static void Показать_окно(Window? окно)
        {
            if (окно == null) return;

            окно.Show();
            if (окно.WindowState == WindowState.Minimized) окно.WindowState = WindowState.Normal;
        }

        private static void Окно_на_передний_план(Window? окно, UIElement? контрол)
        {
            if (окно == null) return;

            // Setting Topmost and then clearing it lifts the window above the others without
            // leaving it always on top; the control then receives focus.
            окно.Topmost = true;
            окно.Topmost = false;
            контрол?.Focus();
        }

        /// <summary>
        /// A visible but minimized window is only restored, a visible one is brought to the front,
        /// and a hidden one is shown; the opening is logged in every case.
        /// </summary>
        public static void Выбор_окна_в_меню(Window? окно, UIElement? контрол, string Название_окна)
        {
            if (окно == null) return;

            if (окно.IsVisible)
            {
                if (окно.WindowState == WindowState.Minimized) окно.WindowState = WindowState.Normal;
                else Окно_на_передний_план(окно, контрол);
            }
            else Показать_окно(окно);

            Logger.Info("Открыто окно " + Название_окна);
        }

        private void Window_PreviewKeyUp(object? sender, KeyEventArgs? e)
        {
            // Releasing Enter clears the pressed flag.
            if (e != null && e.Key == Key.Enter)
            {
                Данные.Нажата_клавиша_Enter = false;
            }
        }

        /// <summary>
        /// Each call builds new arguments carrying ToggleButton.CheckedEvent or UncheckedEvent, so
        /// a Handled flag set during one raise does not carry over to the next.
        /// </summary>
        private static RoutedEventArgs Событие_нажатия_кнопки() => new(ToggleButton.CheckedEvent);
        private static RoutedEventArgs Событие_отжатия_кнопки() => new(ToggleButton.UncheckedEvent);
    }
}
