/*
 * Reads a device's identification block and the event-log settings it points to, and builds the
 * device-selection widgets of the main window. Первая_версия_11_команды drives the read: it takes
 * the bytes from Массив_ID, fills the device's version, serial number, date, name and description,
 * then creates the log with its configuration address, reads the log version at that address,
 * fills the log addresses for version 1 and reads the maximum record size. Each step relies on the
 * one before, and any failed read leaves the later steps skipped with a log message. Register
 * reads go through Считанный_массив_байт to the connection's protocol, and failures come back as
 * null, an empty array or 0 rather than exceptions. The rest builds the connect LED button and the
 * device menu into the last row of the device grid, binds the table and tree to the selected
 * device, and maps device numbers to Данные.Устройства, where -1 means the project menu.
 */
using MViewer.DeviceLogs.Models;
using MViewer.Design.Styles.Controls;
using MViewer.LogService;
using MViewer.Services.Protocols;
using MViewer.Классы.Дерево;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using static MViewer.MainWindow;

namespace MViewer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        //Поиск устройства и считывание его параметров
        private byte[] Массив_ID(ConnectionViewModel настройки)
        {
            byte[] массив_11_команды = Array.Empty<byte>();

            // No read is tried unless the connection has been checked and has a protocol; an empty
            // array then tells Первая_версия_11_команды the answer is missing.
            if (настройки == null ||
                !настройки.HasCheckedConnect ||
                настройки.Protocol == null)
            {
                return массив_11_команды;
            }

            // Any failure of the read is swallowed, so callers only ever see the bytes or an empty
            // array.
            try
            {
                return настройки.Protocol.ReadDeviceInformation();
            }
            catch (Exception)
            {
                return Array.Empty<byte>();
            }
        }
        private void Первая_версия_11_команды(byte[] Массив_11_команды, Устройство текущее_устройство)
        {
            // The layout read below ends with the two bytes at offsets 82 and 83, so 86 bytes is
            // the minimum accepted answer; an empty array from Массив_ID lands here and is logged
            // as 0 bytes.
            if (Массив_11_команды == null ||
                Массив_11_команды.Length < 86 ||
                текущее_устройство == null)
            {
                Logger.Warn(
                    $"Некорректный ответ 0x11: {(Массив_11_команды == null ? 0 : Массив_11_команды.Length)} байт, ожидалось не меньше 86");
                return;
            }

            Получить_название_и_описание_устройства(Массив_11_команды, текущее_устройство);

            // Bytes 82 and 83 hold the register address of the log configuration block.
            var values = RegisterInt16.ToArray(new byte[] { Массив_11_команды[82], Массив_11_команды[83] });
            if (values == null || values.Length == 0)
                return;

            // The order is required: the version read needs Адрес_конфигурации set here, and the
            // size read needs the Адреса that the version read fills in.
            Проинициализировать_журнал_событий(текущее_устройство, values);
            Считать_версию_журнала(текущее_устройство);
            Считать_максимальный_размер_записи_журнала(текущее_устройство);
        }

        private void Получить_название_и_описание_устройства(byte[] Массив_11_команды, Устройство текущее_устройство)
        {
            if (Массив_11_команды == null ||
                Массив_11_команды.Length < 86 ||
                текущее_устройство == null)
            {
                return;
            }

            // Byte layout used: 1–2 version, 3–4 serial number, 5–8 date, 9–29 name (21 bytes),
            // 30–81 description (52 bytes).
            byte[] массив_даты = new byte[4];
            Array.Copy(Массив_11_команды, 5, массив_даты, 0, массив_даты.Length);

            byte[] названиеByte = new byte[21];
            Array.Copy(Массив_11_команды, 9, названиеByte, 0, названиеByte.Length);

            byte[] описаниеByte = new byte[52];
            Array.Copy(Массив_11_команды, 30, описаниеByte, 0, описаниеByte.Length);

            // The two bytes are passed swapped, so on a little-endian host byte 1 is the high
            // byte: bytes 0x01, 0x02 give 258.
            текущее_устройство.Information.Version =
                BitConverter.ToUInt16(
                    new byte[] { Массив_11_команды[2], Массив_11_команды[1] },
                    0).ToString();

            текущее_устройство.Information.SerialNumber =
                BitConverter.ToUInt16(
                    new byte[] { Массив_11_команды[4], Массив_11_команды[3] },
                    0).ToString();

            // The date bytes are reversed (offsets 8, 7, 6, 5) before conversion; the empty
            // byte-order string below makes Поправка_значения_на_порядок_байт use this array.
            byte[] dataValueArray = new byte[]
            {
                массив_даты[3],
                массив_даты[2],
                массив_даты[1],
                массив_даты[0]
            };

            double значение_преобразованное =
                Поправка_значения_на_порядок_байт("", dataValueArray, dataValueArray);

            текущее_устройство.Information.ProductDate =
                Строка_DATE(значение_преобразованное);

            // Name and description are decoded as windows-1251 and the zero padding of their
            // fixed-size fields is removed.
            текущее_устройство.Information.DeviceName =
                Encoding.GetEncoding("windows-1251")
                        .GetString(названиеByte)
                        .Replace("\0", "");

            текущее_устройство.Information.Description =
                Encoding.GetEncoding("windows-1251")
                        .GetString(описаниеByte)
                        .Replace("\0", "");
        }

        private static void Проинициализировать_журнал_событий(Устройство текущее_устройство, short[] values)
        {
            if (текущее_устройство == null ||
                values == null ||
                values.Length == 0)
            {
                return;
            }

            // An existing log object is kept and only updated; a missing one is created.
            текущее_устройство
                .ЖурналСобытий ??= new Класс_журнала();
            текущее_устройство.ЖурналСобытий.Журнал_присутствует = true;

            // The signed register value is taken as unsigned: -1 becomes 65535 and -32768 becomes
            // 32768, while positive values pass unchanged.
            текущее_устройство.ЖурналСобытий.Адрес_конфигурации =
                (uint)(values[0] < 0 ? values[0] + 65535 + 1 : values[0]);
        }

        private void Считать_версию_журнала(Устройство текущее_устройство)
        {
            Logger.Debug($"Чтение версии журнала");

            var Журнал = текущее_устройство?.ЖурналСобытий;
            if (Журнал != null && Журнал.Журнал_присутствует)
            {
                // The version is reset first, so a failed read leaves 0 and no addresses are
                // filled for it.
                Журнал.Версия_журнала = 0;

                // One register is read at the configuration address; only an answer of exactly two
                // bytes is accepted, and its second byte is the version.
                byte[] Массив = Считанный_массив_байт(1, Журнал.Адрес_конфигурации.ToString(),
                    текущее_устройство.Connection);
                if (Массив != null && Массив.Length == 2)
                {
                    Журнал.Версия_журнала = Массив[1];
                    Logger.Debug($"Версия журнала = {Журнал.Версия_журнала}");
                    Заполнить_адреса_журнала(Журнал);
                }
                else
                {
                    Logger.Error($"Не удалось считать версию журнала");
                }
            }
            else
            {
                Logger.Debug($"Журнал отсутствует");
            }
        }

        private static void Заполнить_адреса_журнала(Класс_журнала Журнал)
        {
            if (Журнал == null)
                return;

            // Only version 1 has a known layout; any other version leaves Адреса as it was, which
            // makes the maximum-size read below log a warning when Адреса is still null.
            if (Журнал.Версия_журнала == 1)
            {
                Журнал.Адреса = Новые_адреса_журнала_версии_1(Журнал.Адрес_конфигурации);
            }
        }

        private static Адреса_журнала Новые_адреса_журнала_версии_1(ulong Адрес_конфигурации)
        {
            // Every entry sits at a fixed offset from the configuration address: 0, 1, 2, 3, 5 and
            // 7.
            return new Адреса_журнала()
            {
                Команда = new Адрес_журнала(Адрес_конфигурации,
                                            1,
                                            true,
                                            1),

                Максимальный_размер_записи_в_байтах = new Адрес_журнала(Адрес_конфигурации + 1,
                                                                        1),

                Количество_элементов_конфигурации = new Адрес_журнала(Адрес_конфигурации + 2,
                                                                      1),

                Текущее_количество_записей_в_журнале = new Адрес_журнала(Адрес_конфигурации + 3,
                                                                          2),

                Текущее_количество_записей_в_журнале_2 = new Адрес_журнала(Адрес_конфигурации + 5,
                                                                            2),

                Элементы_конфигурации = new Адрес_журнала(Адрес_конфигурации + 7,
                                                          4)
            };
        }

        public ulong Значение_параметра_журнала(Адрес_журнала адрес_журнала, ConnectionViewModel Настройки_устройства)
        {
            if (адрес_журнала == null)
                return 0;

            // The answer must hold exactly two bytes per register; a short, long, null or empty
            // answer gives 0, the same as a genuine zero value.
            byte[] Массив = Считанный_массив_байт(адрес_журнала.Количество_регистров,
                адрес_журнала.Адрес_регистра.ToString(), Настройки_устройства);
            if (Массив == null)
                return 0;

            if (Массив.Length != адрес_журнала.Количество_регистров * 2)
                return 0;

            // Only 1, 2 or 4 registers are decoded; any other count gives 0.
            switch (адрес_журнала.Количество_регистров)
            {
                case 1:
                    return Значение_переменной_журнала_с_одним_регистром(адрес_журнала, Массив);
                case 2:
                    return Значение_переменной_журнала_с_двумя_регистрами(Массив);
                case 4:
                    return Значение_переменной_журнала_с_четыремя_регистрами(Массив);
            }

            return 0;
        }

        private static ulong Значение_переменной_журнала_с_одним_регистром(Адрес_журнала адрес_журнала, byte[] Массив)
        {
            if (адрес_журнала == null || Массив == null)
                return 0;

            // A one-byte entry returns just the byte at Номер_байта, provided the answer is long
            // enough; otherwise the whole register is used.
            if (адрес_журнала.Один_байт && Массив.Length > адрес_журнала.Номер_байта)
                return Массив[адрес_журнала.Номер_байта];

            var values = RegisterInt16.ToArray(Массив);
            if (values == null || values.Length == 0)
                return 0;

            // A negative 16-bit value is shifted by 65536, so -2 becomes 65534.
            return values[0] >= 0 ? (ulong)values[0] : (ulong)(values[0] + 65535 + 1);
        }

        private static ulong Значение_переменной_журнала_с_двумя_регистрами(byte[] Массив)
        {
            if (Массив == null || Массив.Length < 4)
                return 0;

            // The two registers are swapped before conversion, bytes 2–3 going first, and a
            // negative result is shifted by 2^32.
            var values = RegisterInt64.ToArray(new byte[] { Массив[2], Массив[3], Массив[0], Массив[1] });
            if (values == null || values.Length == 0)
                return 0;

            return values[0] >= 0 ? (ulong)values[0] : (ulong)(values[0] + 4294967295 + 1);
        }

        private static ulong Значение_переменной_журнала_с_четыремя_регистрами(byte[] Массив)
        {
            if (Массив == null || Массив.Length < 8)
                return 0;

            // The registers are swapped within each pair, giving byte order 2, 3, 0, 1, 6, 7, 4,
            // 5; a negative result is reinterpreted bit for bit as unsigned.
            var values = RegisterInt64.ToArray(new byte[] { Массив[2], Массив[3], Массив[0], Массив[1],
                                    Массив[6], Массив[7], Массив[4], Массив[5] });
            if (values == null || values.Length == 0)
                return 0;

            return values[0] >= 0 ? (ulong)values[0] : unchecked((ulong)values[0]);
        }

        private void Считать_максимальный_размер_записи_журнала(Устройство текущее_устройство)
        {
            Logger.Debug($"Чтение максимального размера записи журнала");

            // Runs only when the log exists and its addresses were filled, which after
            // Считать_версию_журнала means a version 1 log was read.
            if (текущее_устройство?.ЖурналСобытий?.Адреса?.Максимальный_размер_записи_в_байтах != null &&
                текущее_устройство.ЖурналСобытий.Журнал_присутствует)
            {
                var Адрес = текущее_устройство.ЖурналСобытий.Адреса.Максимальный_размер_записи_в_байтах;
                // The value is cut to 16 bits and then doubled, so a register value of 64 gives
                // 128; the result is also kept as text in maxDeviceConfigurationStringSize.
                текущее_устройство.ЖурналСобытий.Максимальный_размер_строки_журнала =
                    (ushort)Значение_параметра_журнала(Адрес, текущее_устройство.Connection);

                текущее_устройство.ЖурналСобытий.Максимальный_размер_строки_журнала *= 2;
                Logger.Debug($"Максимальный размер строки = {текущее_устройство.ЖурналСобытий.Максимальный_размер_строки_журнала}");
                maxDeviceConfigurationStringSize = текущее_устройство.ЖурналСобытий.Максимальный_размер_строки_журнала.ToString();
            }
            else
            {
                Logger.Warn($"Отсутствует журнал либо адрес максимального размера записи");
            }
        }




        private byte[] Считанный_массив_байт(ushort Количество_регистров, string текущий_адрес, ConnectionViewModel Настройки_устройства)
        {
            // Returns null before any I/O when the connection is unchecked, the address is blank
            // or no registers are asked for; callers treat null and an empty array alike.
            if (Настройки_устройства == null ||
                !Настройки_устройства.HasCheckedConnect ||
                string.IsNullOrWhiteSpace(текущий_адрес) ||
                Количество_регистров <= 0)
            {
                return null;
            }

            return Считанный_массив_байт_модбас(Настройки_устройства, Количество_регистров, текущий_адрес);
        }

        private static byte[] Считанный_массив_байт_модбас(ConnectionViewModel settings, ushort registersCount, string addressString)
        {
            byte[] Результат = Array.Empty<byte>();
            var protocol = settings.Protocol;
            if (protocol == null)
                return Результат;

            try
            {
                // The address must parse as a 16-bit number; text that is not a number or exceeds
                // 65535 gives an empty array instead of a read.
                if (!ushort.TryParse(addressString, out ushort address))
                    return Результат;

                // A disposed protocol is not used; the empty array reports it the same way as a
                // failed read.
                if (protocol.IsDisposed)
                    return Результат;

                Результат = protocol.ReadHoldingRegisters(address, registersCount);
                return Результат;
            }
            catch
            {
                return Результат;
            }
        }

        private static double Поправка_значения_на_порядок_байт(
            string Порядок_байт,
            byte[] byteArr,
            byte[] Массив)
        {
            // Fewer than four bytes in either array gives NaN, which later turns into the "нет
            // данных" date text.
            if (byteArr == null || byteArr.Length <= 3 ||
                Массив == null || Массив.Length <= 3)
            {
                return double.NaN;
            }

            // A blank order string or "Прямой" converts byteArr; any other order string converts
            // Массив instead.
            if (!string.IsNullOrWhiteSpace(Порядок_байт) &&
                Порядок_байт != "Прямой")
            {
                return System.Convert.ToDouble(
                    RegisterInt64.ToArray(Массив)[0]);
            }

            return System.Convert.ToDouble(
                RegisterInt64.ToArray(byteArr)[0]);
        }

        private static string Строка_DATE(double значение)
        {
            return Дни_месяцы_года_из_строки(Битовая_строка(значение));
        }

        private static string Дни_месяцы_года_из_строки(string line)
        {
            // Bit strings longer than 32 characters, such as those of negative numbers, are
            // rejected along with null.
            if (string.IsNullOrWhiteSpace(line) || line.Length != 32)
                return "нет данных";

            // The lowest 5 bits come first, the next 4 bits second, and bits 9–15 follow "20";
            // each is padded to two digits, and bits 16–31 are ignored. Example: 12465 has 24 in
            // bits 9–15, 5 in bits 5–8 and 17 in bits 0–4, giving "17.05.2024".
            string год = Convert.ToInt64(line.Remove(0, 27), 2).ToString("D2");
            string месяц = Convert.ToInt64(line.Remove(0, 23).Remove(4), 2).ToString("D2");
            string день = Convert.ToInt64(line.Remove(0, 16).Remove(7), 2).ToString("D2");

            return $"{год}.{месяц}.20{день}";
        }

        private static string Битовая_строка(double value)
        {
            // NaN and values with a fraction fail to parse as long and give null.
            if (!long.TryParse(
                value.ToString(CultureInfo.InvariantCulture),
                out long number))
                return null;

            string бинарнаяСтрока = Convert.ToString(number, 2);

            if (бинарнаяСтрока.Length >= 32)
                return бинарнаяСтрока;

            // Shorter binary strings are padded on the left with zeros to 32 characters, so the
            // bit positions used above stay fixed.
            return new string('0', 32 - бинарнаяСтрока.Length) + бинарнаяСтрока;
        }

        private static Устройство Новое_меню_проекта()
        {
            // Every collection and helper object of the project-menu device is created empty, so
            // bindings and lookups on it find empty values instead of null.
            return new Устройство
            {
                Название = "Личное меню",
                ЛичноеМеню = new Класс_личного_меню(true),
                ОтображаемыеПараметры = new ObservableCollection<MViewer.Классы.Устройство.Параметр.Parameter>(),
                Connection = new ConnectionViewModel(),
                Параметры = new ObservableCollection<MViewer.Классы.Устройство.Параметр.Parameter>(),
                Ветви = new MViewer.Классы.Дерево.Нод_коллекция(),
                Прогресс = new Прогресс_класс(),
                СчитатьЗаписатьВсё = new Чтение_запись_всего(),
                ЖурналСобытий = new Класс_журнала(),
                Осцилл = new Класс_осциллографа()
            };
        }

        private void Привязка_таблицы_и_дерева_параметров()
        {
            // Nothing is rebound when no device is selected, and the controls keep their previous
            // sources.
            if (Выделенное_устройство == null)
                return;

            if (Таблица_устройства_главного_окна != null)
            {
                Таблица_устройства_главного_окна.ItemsSource =
                    Выделенное_устройство.ОтображаемыеПараметры;
            }

            if (Дерево_параметров_главного_окна != null)
            {
                // The project menu shows its personal menu items in the tree, falling back to
                // Ветви when those are null; any other device shows its Ветви.
                Дерево_параметров_главного_окна.ItemsSource =
                    (Выделенное_устройство == Классы.Приложение.Данные.Меню_проекта)
                        ? Выделенное_устройство?.ЛичноеМеню?.Пункты ?? Выделенное_устройство.Ветви
                        : Выделенное_устройство.Ветви;
            }
            Привязать_активность_пунктов_контекстного_меню(Выделенное_устройство?.ЛичноеМеню);

            // The device name button is bound to the Название of the device selected at this
            // moment.
            Классы.График.Класс_графика.Установить_привязку_после_удаления(
                Кнопка_названия_устройства_главного_окна,
                ContentProperty,
                Привязка_выделенного_устройства("Название"));

            Привязка_прогресса(Выделенное_устройство?.Прогресс);
        }

        private Binding Привязка_выделенного_устройства(string свойство)
        {
            // The Binding holds the device selected at creation time, so selecting another device
            // needs a new binding.
            return new Binding
            {
                Source = Выделенное_устройство,
                Path = new PropertyPath(свойство),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }


        private static void Коррекция_нового_номера_устройства(Устройство device)
        {
            // Each parameter gets the index of the last device in Данные.Устройства, so this must
            // be called after the device has been appended: the third device added gets number 2.
            var parameters = device.Параметры;
            if (parameters == null)
                return;

            foreach (var a in parameters)
            {
                if (a == null)
                    continue;

                a.Номер_устройства =
                    Данные.Устройства.Count - 1;
            }
        }

        private void SynchronizeDeviceTablesAfterSorting(Устройство selectedDevice)
        {
            // Does nothing unless the selection panel holds a Grid; otherwise the buttons are
            // rebuilt in the current order of Данные.Устройства.
            if (Выбор_окна?.Child is not Grid devicesGrid)
                return;

            Очистить_список_кнопок_устройств();

            foreach (var device in Данные.Устройства)
            {
                if (device == null)
                    continue;

                Добавить_компоненты_на_поле_выбора_устройств(device);
            }

            // The previous selection is restored only if that device is still in the list.
            if (selectedDevice != null &&
                Данные.Устройства.Contains(selectedDevice))
            {
                Выделить_устройство(selectedDevice);
            }
        }

        private static Устройство Устройство_по_номеру(int Номер)
        {
            // -1 is the number of the project menu; any other negative or too-large number gives
            // null.
            if (Номер == -1)
                return Данные.Меню_проекта;

            if (Номер < 0 ||
                Данные.Устройства == null ||
                Данные.Устройства.Count <= Номер)
            {
                return null;
            }

            return Данные.Устройства[Номер];
        }

        // ---------- мелкие uI-хелперы ----------
        private Node Ветка_всех_параметров(Устройство устройство)
        {
            if (устройство == null)
                return null;

            // The root's children are the personal menu items for the project menu and the
            // device's branches otherwise.
            var ветвь = (устройство == Данные.Меню_проекта)
                ? Данные.Меню_проекта?.ЛичноеМеню?.Пункты
                : устройство.Ветви;

            // The root takes the device number of the first parameter, or -1 for the project menu
            // and for a device with no parameters or a null first parameter.
            var номер = (устройство == Данные.Меню_проекта)
                ? -1
                : устройство?.Параметры is { Count: > 0 } p && p[0] != null
                    ? p[0].Номер_устройства
                    : -1;

            // The root's own parameter has an empty name and is collapsed, so it shows as a
            // container only.
            var параметр = new MViewer.Классы.Устройство.Параметр.Parameter
            {
                Название = "",
                Полный_параметр = Visibility.Collapsed
            };

            return new Node { Параметр = параметр, Nodes = ветвь, Имя = "", Номер = номер, Тэг = "0" };
        }

        public static Binding Привязка_текста_кнопки_Название(Устройство устройство)
        {
            // The button text follows ViewName on the device, not Название.
            return new Binding
            {
                Source = устройство,
                Path = new PropertyPath("ViewName"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        private static LedControl Новая_кнопка_подключение()
        {
            // The initial Content is shown until something else sets it; the lamp itself follows
            // the binding set in Добавить_кнопку_подключения.
            return new LedControl
            {
                Content = "Disabled OFF",
                IsEnabled = true,
                Margin = new Thickness(5, 6, 2, 9),
                ToolTip = "Кнопка подключения/отключения устройства"
            };
        }

        private static Binding Привязка_кнопки_подключение(ConnectionViewModel настройки)
        {
            // One-way, so the lamp only reflects the connection's LedState and never writes back.
            return new Binding
            {
                Source = настройки,
                Path = new PropertyPath("LedState"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        private void Добавить_кнопку_подключения(Устройство настройки)
        {
            // Does nothing without a device or when the selection panel holds no Grid.
            if (настройки == null || Выбор_окна?.Child is not Grid в_сетке)
                return;

            var кнопкаВкл = Новая_кнопка_подключение();
            if (кнопкаВкл == null)
                return;

            кнопкаВкл.SetBinding(
                LedControl.StateProperty,
                Привязка_кнопки_подключение(настройки.Connection));

            // The button goes into the last grid row, column 2, so the row for this device must
            // already exist.
            var ряд = в_сетке.RowDefinitions.Count - 1;

            Grid.SetRow(кнопкаВкл, ряд);
            Grid.SetColumn(кнопкаВкл, 2);

            в_сетке.Children.Add(кнопкаВкл);

            // With a Command set, LedControl.OnClick no longer toggles the lamp itself, leaving
            // State to the binding above.
            кнопкаВкл.Command = ReactiveCommand.Create(() => ConnectButtonClick(кнопкаВкл, настройки));
        }

        private static Binding Привязка_кнопки_Подключено(ConnectionViewModel настройки)
        {
            // One-way binding to HasCheckedConnect, for showing whether the connection has been
            // checked.
            return new Binding
            {
                Source = настройки,
                Path = new PropertyPath("HasCheckedConnect"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }




        private MenuItem Новая_Кнопка_контекст_Меню_Устройства((string Название, string Подсказка) Название_и_подсказка, ConnectionViewModel настройки)
        {
            // Returns null when settings are missing or the name is blank, and the whole device
            // menu is then dropped.
            if (настройки == null || string.IsNullOrWhiteSpace(Название_и_подсказка.Название))
                return null;

            var Кнопка = new MenuItem
            {
                Header = Название_и_подсказка.Название,
                BorderBrush = null,
                Background = null,
                ToolTip = Название_и_подсказка.Подсказка
            };

            // The item's name and settings are passed on together to attach its click handling.
            Добавить_событие_кнопке_меню_устройства(Кнопка, Название_и_подсказка.Название, настройки);

            return Кнопка;
        }

        private MenuItem Заготовка_кнопки_меню_устройства()
        {
            var Кнопка = new MenuItem
            {
                Icon = Новая_иконка(),
                BorderBrush = null,
                Background = null,
                Foreground = new SolidColorBrush(Colors.White),
                Height = 30,
                ToolTip = "Действия с параметрами устройства"
            };
            return Кнопка;
        }

        private static IEnumerable<(string Название, string Подсказка)> Названия_пунктов_меню_устройства()
        {
            // Eight items, in menu order: the read, write, import, export, edit, rename and info
            // actions.
            return new (string Название, string Подсказка)[]
            {
                ("Считать всё", "Считать все параметры устройства"),
                ("Записать всё", "Записать в устройство все считанные (либо открытые из таблицы) параметры"),
                ("Записать заводские", "Записать в устройство все параметры из столбца \"Заводские\""),
                ("Открыть", "Импорт значений всех параметров устройства из таблицы *.xls"),
                ("Сохранить", "Сохранить значения всех параметров устройства в таблицу *.xls"),
                ("Редактировать", "Открыть окно редактора таблицы параметров устройства."),
                ("Переименовать", "Переименовать устройство в проекте."),
                ("Об устройстве", "Отобразить информацию о подключенном устройстве")
            };
        }

        private MenuItem Новая_Кнопка_Меню_устройства(ConnectionViewModel настройки)
        {
            var Основная_кнопка = Заготовка_кнопки_меню_устройства();
            var Пункты_кнопки_меню = Названия_пунктов_меню_устройства()
                .Select(название => Новая_Кнопка_контекст_Меню_Устройства(название, настройки))
                .ToList();

            // A single null item drops the whole menu, which with these fixed names happens only
            // when settings are null.
            if (Пункты_кнопки_меню.Any(пункт => пункт == null))
                return null;

            foreach (var Пункт_кнопки_меню in Пункты_кнопки_меню)
            {
                Основная_кнопка.Items.Add(Пункт_кнопки_меню);
            }

            return Основная_кнопка;
        }

        private void Добавить_Меню_устройства(ConnectionViewModel настройки)
        {
            var Кнопка_меню_устройства = Новая_Кнопка_Меню_устройства(настройки);
            if (Кнопка_меню_устройства == null || Выбор_окна?.Child is not Grid в_сетке)
                return;

            // The MenuItem is placed in a Menu, which lets WPF open its submenu from the header.
            var контейнер = new Menu
            {
                Background = null
            };
            контейнер.Items.Add(Кнопка_меню_устройства);

            в_сетке.Children.Add(контейнер);
            // Placed in the last grid row, column 3, beside the connect button of the same row.
            Grid.SetRow(контейнер, в_сетке.RowDefinitions.Count - 1);
            Grid.SetColumn(контейнер, 3);
        }



        private static bool Условие_записи_цикла_чтения_параметров(out Устройство Выбранное_устройство, out MViewer.Классы.Устройство.Параметр.Parameter Текущий_параметр)
        {
            Выбранное_устройство = null;
            Текущий_параметр = null;

            // Only the first queued writable parameter is looked at; no parameter or a device
            // number beyond the list gives false.
            var записываемыйПараметр = Данные.Записываемые_параметры?.FirstOrDefault();
            var параметр = записываемыйПараметр?.Параметр;
            if (параметр == null ||
                Данные.Устройства == null ||
                Данные.Устройства.Count <= параметр.Номер_устройства)
            {
                return false;
            }

            var устройство = Данные.Устройства[параметр.Номер_устройства];
            if (устройство == null)
                return false;

            // Both out values are set only on success and stay null on every false return.
            Выбранное_устройство = устройство;
            Текущий_параметр = параметр;
            return true;
        }
    }
}
