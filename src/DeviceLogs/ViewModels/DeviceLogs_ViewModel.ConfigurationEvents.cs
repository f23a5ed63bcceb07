/*
 * Reads and writes an event journal's configuration through device holding registers. Writing
 * stores the 8-byte items four bytes (two registers) at a time, then stores the item count, then
 * sends the apply command; each step runs only if the one before succeeded. Reading gets the item
 * count, reads each item in two 4-byte halves with retries, and decodes the halves into a device
 * ID, an event number and a parameter address. It then matches these to a device and parameter and
 * adds the built event to Список_событий. Problems while decoding come back as message strings,
 * while failed reads throw. Pauses between requests block the calling thread.
 */
using System;
using System.Linq;
using System.Threading;
using Serilog;

using MViewer.Base;
using MViewer.DeviceLogs.Models;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Приложение;
using MViewer.LogService;

namespace MViewer.DeviceLogs.ViewModels
{
    public partial class DeviceLogs_ViewModel : ViewModelBase
    {
        /// <summary>
        /// Writes the bytes to the register at the journal address plus ИнкрементАдреса, which
        /// counts registers, not bytes. Returns true only when the protocol result carries no
        /// exception; failures and thrown exceptions are logged and give false.
        /// </summary>
        private static bool Записать_массив_журнала(ConnectionViewModel Настройки, byte[] Массив, Адрес_журнала Адрес, uint ИнкрементАдреса)
        {
            if (Настройки == null || !Настройки.HasCheckedConnect || Массив == null || Адрес == null)
            {
                return false;
            }

            if (Настройки.Protocol == null || Адрес == null || Массив == null)
            {
                return false;
            }

            try
            {
                // The sum is cast to ushort, so an address past 65535 wraps around to the low end
                // of the register space.
                ushort startAddress = (ushort)(Адрес.Адрес_регистра + ИнкрементАдреса);
                var result = Настройки.Protocol.WriteMultipleRegisters(startAddress, Массив);
                if (result.Exception == null)
                {
                    return true;
                }

                Logger.Warn("Не удалось записать массив журнала: "
                            + result.Exception.Message);
            }
            catch (Exception Исключение)
            {
                Logger.Error($"Не удалось записать массив журнала по Modbus. Ошибка: {Исключение}");
            }

            return false;
        }

        /// <summary>
        /// Stores how many 8-byte items Массив holds, so Массив.Length must be a multiple of 8. A
        /// 24-byte array gives a count of 3.
        /// </summary>
        private bool Записать_количество_элементов_конфигурации(byte[] Массив)
        {
            var Настройки = Текущее_устройство?.Connection;

            if (Настройки != null && Настройки.HasCheckedConnect &&
                    Текущее_устройство.ЖурналСобытий?.Адреса?.Элементы_конфигурации?.Адрес_регистра != null &&
                    Текущее_устройство.ЖурналСобытий.Журнал_присутствует &&
                    Массив != null && (Массив.Length % 8) == 0)
            {
                // Only the bytes at index 2 and 3 of the converted value are sent, as a single
                // register holding the count.
                byte[] КолвоЭлементовМассив = MViewer.Services.Protocols.RegisterInt64.ToByteArray(Массив.Length / 8);
                if (КолвоЭлементовМассив != null && КолвоЭлементовМассив.Length > 3 &&
                    Записать_массив_журнала(Настройки, new byte[] { КолвоЭлементовМассив[2], КолвоЭлементовМассив[3] },
                                            Текущее_устройство.ЖурналСобытий.Адреса.Количество_элементов_конфигурации, 0))
                {
                    Logger.Debug("Количество элементов конфигурации журнала успешно записано");
                    return true;
                }
            }

            Logger.Debug("Не удалось записать количество элементов конфигурации");
            return false;
        }

        /// <summary>
        /// Writes each 4-byte group as two registers. The register offset is i / 2 because every
        /// register holds two bytes, so bytes 8..11 go to the base address plus 4. The first failed
        /// write stops the loop, and groups written before it stay on the device.
        /// </summary>
        private static bool Успешная_запись_массива_конфигурации_в_журнал(byte[] Массив, ConnectionViewModel настройки, Адрес_журнала адрес)
        {
            if (Массив == null)
            {
                return false;
            }

            for (int i = 0; i < Массив.Length; i += 4)
            {
                if (!Записать_массив_журнала(настройки,
                                            new byte[] { Массив[i + 0], Массив[i + 1], Массив[i + 2], Массив[i + 3] },
                                            адрес, (uint)i / 2))
                {
                    Logger.Debug("Не удалось записать массив конфигурации журнала");
                    return false;
                }
            }

            Logger.Debug("Массив конфигурации журнала успешно записан");
            return true;
        }

        /// <summary>
        /// Accepts only non-empty arrays whose length is a multiple of 4. The current device must
        /// still be in Данные.Устройства and must have a journal with a configuration-items
        /// address.
        /// </summary>
        private bool Успешная_запись_конфигурации(byte[] Массив)
        {
            if (Массив == null || Массив.Length == 0 || (Массив.Length % 4) != 0)
            {
                return false;
            }

            var адрес = Текущее_устройство?.ЖурналСобытий?.Адреса?.Элементы_конфигурации;
            var настройки = Текущее_устройство?.Connection;

            if (настройки == null || Данные.Главное_окно == null
                || Данные.Устройства == null || Данные.Устройства.Count <= 0
                || !Данные.Устройства.Contains(Текущее_устройство)
                || адрес == null || !Текущее_устройство.ЖурналСобытий.Журнал_присутствует)
            {
                return false;
            }

            // The && chain keeps the order: items first, then the count, then the apply command. A
            // step runs only after the ones before it have succeeded.
            return Успешная_запись_массива_конфигурации_в_журнал(Массив, настройки, адрес) &&
                    Записать_количество_элементов_конфигурации(Массив) && Отправить_команду_применить_конфигурацию();
        }

        /// <summary>
        /// Takes the first value decoded from the bytes and returns 0 when there is none. A
        /// negative value has 2^32 added to it, so -1 becomes 4294967295.
        /// </summary>
        private static long Значение_из_массива(byte[] Массив)
        {
            long[] Значения = MViewer.Services.Protocols.RegisterInt64.ToArray(Массив);

            return Значения == null || Значения.Length == 0
                        ? 0L : Значения[0] >= 0L ? Значения[0] : Значения[0] + uint.MaxValue + 1L;
        }

        /// <summary>
        /// Splits the timer value into whole milliseconds and a rounded-down time. For example,
        /// 61250 gives Миллисекунды 250 and Время 61 seconds.
        /// </summary>
        private static void Определить_свойства_события_Таймер(Класс_события событие, byte[] Вторая_часть_элемента)
        {
            if (событие == null)
            {
                return;
            }

            long значение = Значение_из_массива(Вторая_часть_элемента);

            событие.Миллисекунды = (uint)значение % 1000;
            событие.Время = TimeSpan.FromMilliseconds(значение - событие.Миллисекунды);
        }

        /// <summary>
        /// Asks the main window to render the second half as text for the selected parameter. The
        /// bytes are turned into nullable bytes because that method takes that form.
        /// </summary>
        private static void Определить_свойства_событий_сравнения(Класс_события событие, byte[] Вторая_часть_элемента,
                                                                    Parameter выбранный_параметр)
        {
            if (Данные.Главное_окно != null && событие?.Значение != null)
            {
                событие.Значение.Текущий_элемент = Данные.Главное_окно.Получение_строки_из_массива(выбранный_параметр,
                                                    Вторая_часть_элемента.Select(a => (byte?)a).ToArray(), true);
            }
        }

        /// <summary>
        /// Shows the value as a base-2 string, which the main window then formats as a 32-bit
        /// string.
        /// </summary>
        private static void Определить_свойства_битовых_событий(Класс_события событие, byte[] Вторая_часть_элемента)
        {
            if (Данные.Главное_окно == null || событие?.Значение == null)
            {
                return;
            }

            string строка_в_битах = Convert.ToString(Convert.ToInt64(Значение_из_массива(Вторая_часть_элемента)), 2);
            событие.Значение.Текущий_элемент = MainWindow.Форматированная_32_битная_строка(строка_в_битах);
        }

        /// <summary>
        /// Fills in Значение according to Тип_события, so the type must already be set before this
        /// is called. Types not listed in the switch are left unchanged.
        /// </summary>
        private static void Определить_свойства_текущего_события(Класс_события событие, byte[] Вторая_часть_элемента,
                                                                    Parameter выбранный_параметр)
        {
            if (событие == null)
            {
                return;
            }

            // Creates an empty Значение when none exists, so each branch below can set
            // Текущий_элемент without a null check.
            событие.Значение ??= new Класс_Комбо();

            switch (событие.Тип_события)
            {
                case Типы_событий.Таймер:
                    Определить_свойства_события_Таймер(событие, Вторая_часть_элемента);
                    break;

                case Типы_событий.Равно:
                case Типы_событий.Не_равно:
                case Типы_событий.По_фронту:
                case Типы_событий.По_спаду:
                    Определить_свойства_событий_сравнения(событие, Вторая_часть_элемента, выбранный_параметр);
                    break;

                // These types carry no value to show, so the displayed text is cleared.
                case Типы_событий.Любое_изменение:
                case Типы_событий.Id:
                case Типы_событий.Addr:
                case Типы_событий.Val:
                    событие.Значение.Текущий_элемент = string.Empty;
                    break;

                case Типы_событий.Любое_изменение_бита:
                case Типы_событий.Бит_1:
                case Типы_событий.Бит_0:
                    Определить_свойства_битовых_событий(событие, Вторая_часть_элемента);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Event numbers 10 to 19 are the combined form: the units digit is the type and Совместно
        /// is set. For example, 13 gives type 3 with Совместно true, while 5 gives type 5. The else
        /// branch does not reset Совместно.
        /// </summary>
        private static void Тип_события_по_номеру(Класс_события событие, int номер_события)
        {
            if (событие == null)
            {
                return;
            }

            if (номер_события / 10 == 1)
            {
                событие.Тип_события = (Типы_событий)(byte)(номер_события % 10);
                событие.Совместно = true;
            }
            else
            {
                событие.Тип_события = (Типы_событий)(byte)номер_события;
            }
        }

        /// <summary>
        /// When the list holds exactly one entry, a timer event replaces that entry instead of
        /// being added after it. Every other event is appended.
        /// </summary>
        private void Вставить_событие_в_список(Класс_события событие)
        {
            if (Список_событий == null || событие == null)
            {
                return;
            }

            if (Список_событий.Count == 1 && событие.Тип_события == Типы_событий.Таймер)
            {
                Список_событий[0] = событие;
            }
            else
            {
                Список_событий.Add(событие);
            }
        }

        /// <summary>
        /// The order matters: the type decoded from номер_события drives both the value filling and
        /// the decision to replace or append in the list.
        /// </summary>
        private void Добавить_событие_в_список_событий(Класс_события событие, int номер_события,
                                                        byte[] Вторая_часть_элемента, Parameter выбранный_параметр)
        {
            if (событие != null)
            {
                Тип_события_по_номеру(событие, номер_события);
                Определить_свойства_текущего_события(событие, Вторая_часть_элемента, выбранный_параметр);
                Вставить_событие_в_список(событие);

                if (выбранный_параметр != null)
                {
                    Logger.Debug("Событие \"" + событие.Тип_события.ToString() + "\" параметра \"" +
                        выбранный_параметр.Название + "\" добавлено в список событий журнала");
                }
            }
            else if (выбранный_параметр != null)
            {
                Logger.Error("Не удалось добавить событие журнала для параметра \"" +
                    выбранный_параметр.Название);
            }
        }

        /// <summary>
        /// Updates the last event in the list rather than adding a new one. For 9 the time fields
        /// are set from the second half. For 0 the type ends up as Таймер and the time fields are
        /// left as they were.
        /// </summary>
        private void Добавить_событие_Таймер(int номер_события, byte[] Вторая_часть_элемента)
        {
            if (Список_событий == null || Список_событий.Count == 0 || (Список_событий.Last() is not { } события))
            {
                return;
            }

            события.Тип_события = номер_события == 9 ? Типы_событий.Таймер : Типы_событий.Отсутствует;

            if (номер_события == 9)
            {
                long значение = Значение_из_массива(Вторая_часть_элемента);

                события.Миллисекунды = (uint)значение % 1000;
                // This time is built from the full value in seconds, so 61250 gives 61.25 s here,
                // with Миллисекунды 250.
                события.Время = TimeSpan.FromSeconds(значение / 1000d);
            }
            else
            {
                события.Тип_события = Типы_событий.Таймер;
            }

            Logger.Debug("Добавлено событие Таймер");
        }

        /// <summary>
        /// Builds the event through the main window from the parameter, the device's unit ID, its
        /// name and the parameter size. Nothing is added if the device is no longer in
        /// Данные.Устройства or if no event comes back.
        /// </summary>
        private void Добавить_событие_параметра(Parameter выбранный_параметр, Устройство выбранное_устройство,
                                                int номер_события, byte[] Вторая_часть_элемента)
        {
            // Stays 0 unless the device's selected protocol model is the Modbus one.
            byte ID_устройства = 0;

            if (выбранное_устройство.Connection.Properties.ProtocolConfig.GetSelectedModel() is Connection.Models.ModbusConfigModel modbusConfigModel)
            {
                ID_устройства = modbusConfigModel.UnitId;
            }

            if (Данные.Устройства != null && Данные.Устройства.Count > 0 &&
                выбранное_устройство?.Connection != null && Данные.Устройства.Contains(выбранное_устройство) && Данные.Главное_окно != null
                && Данные.Главное_окно.Новое_событие_журнала(выбранный_параметр, ID_устройства,
                        выбранное_устройство.Название, выбранный_параметр.Размер) is Класс_события событие)
            {
                Добавить_событие_в_список_событий(событие, номер_события, Вторая_часть_элемента, выбранный_параметр);
            }
        }

        /// <summary>
        /// Returns an empty string on success and a message line when no parameter matches. An
        /// empty parameter list or a negative address returns an empty string without adding
        /// anything.
        /// </summary>
        private string Создание_события_в_соответствии_с_адресом_параметра(int адрес_параметра, Устройство выбранное_устройство,
                                                                    int номер_события, byte[] Вторая_часть_элемента)
        {
            var список_параметров = выбранное_устройство?.Параметры;

            if (список_параметров == null || список_параметров.Count <= 0 || адрес_параметра < 0)
            {
                return string.Empty;
            }

            Logger.Debug("Создание события в соответствии с адресом параметра");

            // Parameter addresses are stored as strings, so they are compared with the decimal
            // text of the number.
            if (список_параметров.FirstOrDefault((параметр) => параметр != null && параметр.Адрес == адрес_параметра.ToString())
                    is Parameter параметр)
            {
                Добавить_событие_параметра(параметр, выбранное_устройство, номер_события, Вторая_часть_элемента);
            }
            else if (Список_событий != null && Список_событий.Count == 1 &&
                        (номер_события == 9 || номер_события == 0))
            {
                // With no matching parameter, numbers 9 and 0 are treated as timer data for the
                // single event already in the list.
                Добавить_событие_Таймер(номер_события, Вторая_часть_элемента);
            }
            else
            {
                return $"- Параметр с адресом \"{адрес_параметра}\" не найден на устройствах\n";
            }

            return string.Empty;
        }

        /// <summary>
        /// Renders bytes 2 and 3 as zero-padded 8-bit strings joined into 16 characters. For
        /// example, 0x05 and 0x49 give "0000010101001001". Returns null for inputs shorter than 4
        /// bytes.
        /// </summary>
        private static string Биты_ID_и_номера_события(byte[] Массив_элемента)
        {
            if (Массив_элемента == null || Массив_элемента.Length < 4)
            {
                return null;
            }

            string binId = Convert.ToString(Массив_элемента[2], 2);
            while (binId.Length < 8)
            {
                binId = "0" + binId;
            }

            string binNum = Convert.ToString(Массив_элемента[3], 2);
            while (binNum.Length < 8)
            {
                binNum = "0" + binNum;
            }

            return binId + binNum;
        }

        /// <summary>
        /// Splits the 16 bits into a 10-bit ID and a 6-bit event number. "0000010101001001" gives
        /// ID 21 and event 9. The address is the first word read as unsigned, so -1 becomes 65535.
        /// When the inputs are missing, the outputs stay at 0, -1 and -1.
        /// </summary>
        private static void Получить_параметры_поиска_подходящего_устройства(string Биты_ID_и_событие, short[] values,
                                                                    out byte ID, out int номер_события, out int адрес_параметра)
        {
            ID = 0;
            номер_события = -1;
            адрес_параметра = -1;

            if (Биты_ID_и_событие == null || values == null || values.Length == 0)
            {
                return;
            }
            ID = (byte)Convert.ToInt16(Биты_ID_и_событие.Substring(0, 10), 2);
            номер_события = Convert.ToInt16(Биты_ID_и_событие.Substring(10, 6), 2);

            адрес_параметра = values[0] < 0 ? values[0] + ushort.MaxValue + 1 : values[0];
        }

        /// <summary>
        /// Returns the current device's unit ID only when Использовать_ID_текущего_устройства is
        /// set and that device uses the Modbus model; otherwise returns null.
        /// </summary>
        private byte? ID_текущего_устройства_для_конфигурации()
        {
            return Использовать_ID_текущего_устройства && Текущее_устройство?.Connection?.Properties?.ProtocolConfig?.GetSelectedModel()
                is Connection.Models.ModbusConfigModel modbusConfigModel
                    ? modbusConfigModel.UnitId
                    : (byte?)null;
        }

        private string Создание_события_в_соответствии_с_параметром_подходящего_устройства(
            string Биты_ID_и_событие, short[] values, byte[] Вторая_часть_элемента)
        {
            Получить_параметры_поиска_подходящего_устройства(Биты_ID_и_событие, values,
                            out byte ID, out int номер_события, out int адрес_параметра);
            // When the current-device option applies, its unit ID replaces the ID decoded from the
            // item.
            ID = ID_текущего_устройства_для_конфигурации() ?? ID;
            // Takes the first device whose Modbus unit ID equals ID and which has at least one
            // parameter.
            if (Данные.Устройства?.FirstOrDefault(
                (устройство) => устройство?.Connection is { } Настройки && Настройки.Properties.ProtocolConfig.GetSelectedModel() is Connection.Models.ModbusConfigModel modbus && modbus.UnitId == ID
                                && устройство.Параметры != null && устройство.Параметры.Count > 0)
                is { } выбранное_устройство)
            {
                return Создание_события_в_соответствии_с_адресом_параметра(адрес_параметра, выбранное_устройство, номер_события, Вторая_часть_элемента);
            }
            else if (номер_события != 9)
            {
                // When no device matches, event 9 is passed over without a message and any other
                // number produces one.
                return $"- Параметр с адресом \"{адрес_параметра}\" не найден на устройствах;\n";
            }

            return string.Empty;
        }

        /// <summary>
        /// Both halves must be exactly 4 bytes. Bytes 0-1 of the joined item hold the parameter
        /// address, bytes 2-3 hold the ID and event bits, and the second half holds the event
        /// value. Exceptions are logged and turn into an empty string.
        /// </summary>
        private string Добавить_элемент_конфигурации_в_Список_событий(byte[] Первая_часть_элемента, byte[] Вторая_часть_элемента)
        {
            if (Первая_часть_элемента == null || Вторая_часть_элемента == null ||
                Первая_часть_элемента.Length != 4 || Вторая_часть_элемента.Length != 4 ||
                Данные.Устройства == null || Данные.Устройства.Count <= 0)
            {
                return string.Empty;
            }

            Logger.Debug("Добавить элемент конфигурации в список событий");

            byte[] Массив_элемента = Первая_часть_элемента.Concat(Вторая_часть_элемента).ToArray();
            string binСтрока = Биты_ID_и_номера_события(Массив_элемента);

            try
            {
                short[] values = MViewer.Services.Protocols.RegisterInt16.ToArray(new byte[] { Массив_элемента[0], Массив_элемента[1] });
                return values == null || values.Length == 0
                            ? string.Empty
                            : Создание_события_в_соответствии_с_параметром_подходящего_устройства(binСтрока, values, Вторая_часть_элемента);
            }
            catch (Exception Исключение)
            {
                Logger.Error($"Не удалось добавить элемент конфигурации в список событий. Ошибка: {Исключение}");
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads 2 registers (4 bytes) for one half, trying up to 3 times. A short read counts as a
        /// failed attempt. After the last failure it throws, with the last error as the inner
        /// exception. Item numbers in the messages are shown 1-based.
        /// </summary>
        private static byte[] ReadConfigurationItemPart(int itemNumber, string partName, ConnectionViewModel connection,
                                                        ushort address)
        {
            const int maxAttempts = 3;
            Exception? lastException = null;

            for (int attempt = 1; attempt <= maxAttempts; attempt++)
            {
                try
                {
                    if (!connection.HasCheckedConnect)
                    {
                        throw new InvalidOperationException("Соединение с устройством отсутствует");
                    }

                    var bytes = ReadJournalRegisters(connection, address, 2);
                    if (bytes.Length == 4)
                    {
                        return bytes;
                    }

                    lastException = new InvalidOperationException($"Получено {bytes.Length} байт вместо 4");
                }
                catch (Exception exception)
                {
                    lastException = exception;
                }

                Logger.Warn($"Не удалось считать {partName} половину элемента конфигурации {itemNumber + 1}, " +
                            $"попытка {attempt} из {maxAttempts}: {lastException.Message}");

                // The pause is skipped after the final attempt, so the exception is thrown without
                // an extra wait.
                if (attempt < maxAttempts)
                {
                    ApplyJournalRequestPause(connection);
                }
            }

            throw new InvalidOperationException($"Не удалось считать {partName} половину элемента конфигурации {itemNumber + 1} " +
                                                $"после {maxAttempts} попыток", lastException);
        }

        /// <summary>
        /// Item N takes 4 registers starting at the base plus 4N: the first half at offset 0 and
        /// the second at offset 2. With base 1000 and N = 3, the reads start at 1012 and 1014.
        /// </summary>
        private static (byte[] FirstPart, byte[] SecondPart) ReadConfigurationItemBytes(int номер, ConnectionViewModel настройки, Адрес_журнала адрес)
        {
            if (номер < 0 || настройки?.Protocol == null || !настройки.HasCheckedConnect || адрес == null)
            {
                throw new InvalidOperationException($"Невозможно считать элемент конфигурации {номер + 1}");
            }

            ushort первый_адрес = (ushort)(адрес.Адрес_регистра + (ulong)(4 * номер));
            ushort второй_адрес = (ushort)(адрес.Адрес_регистра + (ulong)(4 * номер) + 2);

            byte[] первая_часть_массива = ReadConfigurationItemPart(номер, "первую", настройки, первый_адрес);
            // Keeps the configured gap between the two requests.
            ApplyJournalRequestPause(настройки);
            byte[] вторая_часть_массива = ReadConfigurationItemPart(номер, "вторую", настройки, второй_адрес);

            return (первая_часть_массива, вторая_часть_массива);
        }

        /// <summary>
        /// Read failures are thrown to the caller. Only decoding problems come back as a message
        /// string.
        /// </summary>
        private string Считать_элемент_конфигурации(int номер, ConnectionViewModel Настройки, Адрес_журнала Адрес)
        {
            Logger.Debug("Считать элемент конфигурации");

            (byte[] первая_часть_массива, byte[] вторая_часть_массива) = ReadConfigurationItemBytes(номер, Настройки, Адрес);

            return Добавить_элемент_конфигурации_в_Список_событий(первая_часть_массива, вторая_часть_массива);
        }

        /// <summary>
        /// Splits the read into requests of at most MaxReadBytes / 2 registers, and at least one.
        /// For example, MaxReadBytes 2 turns a 2-register read into two requests with a pause
        /// between them.
        /// </summary>
        private static byte[] ReadJournalRegisters(ConnectionViewModel настройки, ushort начальный_адрес, ushort количество_регистров)
        {
            MViewer.Services.Protocols.IApplicationProtocol? protocol = настройки?.Protocol;
            if (protocol == null || количество_регистров == 0)
            {
                return Array.Empty<byte>();
            }

            int maxWords = Math.Max(1, настройки.Properties.MaxReadBytes / 2);
            System.Collections.Generic.List<byte> result = new(количество_регистров * 2);
            int readWords = 0;

            while (readWords < количество_регистров)
            {
                ushort wordsToRead = (ushort)Math.Min(maxWords, количество_регистров - readWords);
                ushort registerAddress = (ushort)(начальный_адрес + readWords);
                byte[] chunk = protocol.ReadHoldingRegisters(registerAddress, wordsToRead);

                // Any missing or short chunk discards what was already read and returns an empty
                // array, which callers treat as a failed read.
                if (chunk == null || chunk.Length != wordsToRead * 2)
                {
                    return Array.Empty<byte>();
                }

                result.AddRange(chunk);
                readWords += wordsToRead;

                if (readWords < количество_регистров)
                {
                    ApplyJournalRequestPause(настройки);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Blocks the current thread for RequestPause milliseconds when that value is positive.
        /// </summary>
        private static void ApplyJournalRequestPause(ConnectionViewModel? настройки)
        {
            if (настройки?.Properties.RequestPause is int pause && pause > 0)
            {
                Thread.Sleep(настройки.Properties.RequestPause);
            }
        }

        /// <summary>
        /// Returns the item count, -1 when the journal, address or connection is missing or the
        /// read is incomplete, and -2 when the count is above 120.
        /// </summary>
        private static short Считать_количество_элементов_конфигурации(Устройство _текущее_устройство)
        {
            if (_текущее_устройство?.ЖурналСобытий is not { } журнал || журнал.Адреса?.Количество_элементов_конфигурации is not { } адрес
                || !журнал.Журнал_присутствует || _текущее_устройство.Connection is not { } Настройки)
            {
                return -1;
            }

            Logger.Debug("Считать количество элементов конфигурации");

            byte[] Массив = ReadJournalRegisters(Настройки, (ushort)адрес.Адрес_регистра, адрес.Количество_регистров);
            if (Массив.Length != адрес.Количество_регистров * 2)
            {
                Logger.Warn("Не удалось считать количество элементов конфигурации: отсутствует корректный ответ устройства");
                return -1;
            }

            short[] Значения = MViewer.Services.Protocols.RegisterInt16.ToArray(Массив);
            if (Значения == null || Значения.Length == 0)
            {
                return -1;
            }

            // The first word is read as unsigned and stored on the journal before the limit check,
            // so a count above 120 is kept there as well.
            журнал.Количество_элементов_конфигурации = Значения[0] < 0 ? (ushort)(Значения[0] + ushort.MaxValue + 1) : (ushort)Значения[0];

            if (журнал.Количество_элементов_конфигурации > 120)
            {
                Logger.Warn($"Некорректное количество элементов конфигурации журнала: {журнал.Количество_элементов_конфигурации}. " +
                            $"Максимум: {(ushort)120}");
                return -2;
            }

            return (short)журнал.Количество_элементов_конфигурации;
        }
    }
}
