/*
 * Reads oscilloscope samples from the current device and draws them as chart lines. A cycle starts
 * in Работа_работа_осциллографа and goes to Выполнить_чтение_осиллографа. On one call that method
 * writes the buffer settings, and on a later call, once the buffer reports ready, it reads the
 * buffer. Настройки_буфера_записаны in Данные.Состояние_приложения is cleared after each read
 * attempt, so the settings are written again before the next read. The buffer is read in
 * packet-sized chunks for each enabled channel into a dictionary keyed by channel index. Each
 * channel's bytes then become points that replace the line's old points and update its min and
 * max.
 */
using MViewer.LogService;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Приложение;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MViewer
{
    public partial class MainWindow
    {
        /// <summary>
        /// Окно осциллографа, которое открывается по кнопке "Осциллограф"
        /// </summary>
        public Осциллограф Окно_осциллографа;

        private void Инициализация_окна_Осциллограф()
        {
            // Инициализация окна
            Окно_осциллографа = new Осциллограф();
        }

        /// <summary>
        /// Releases all six oscilloscope buttons in the shared application state; nothing happens
        /// without that state.
        /// </summary>
        private static void Отжать_кнопки_осциллографа()
        {
            if (Данные.Состояние_приложения == null)
            {
                return;
            }

            Данные.Состояние_приложения.Первая_кнопка_осциллографа_нажата = false;
            Данные.Состояние_приложения.Вторая_кнопка_осциллографа_нажата = false;
            Данные.Состояние_приложения.Третья_кнопка_осциллографа_нажата = false;
            Данные.Состояние_приложения.Четвертая_кнопка_осциллографа_нажата = false;
            Данные.Состояние_приложения.Пятая_кнопка_осциллографа_нажата = false;
            Данные.Состояние_приложения.Шестая_кнопка_осциллографа_нажата = false;
        }

        /// <summary>
        /// Reads one packet ending at the end of the buffer area after the second channel's
        /// address. Example: a second channel address of 1000, a maximum buffer of 4096 and a
        /// packet of 256 give 1000 + 4096 - 256 = 4840.
        /// </summary>
        private void Обновить_буфер_осциллографа(ref Класс_осциллографа Текущий_осциллограф)
        {
            if (Текущий_осциллограф == null)
            {
                return;
            }

            // адрес для установки адреса считываемого параметра ДВ Осциллографа
            var Адрес_начала_последней_посылки = Текущий_осциллограф.Адрес_второго_канала + Текущий_осциллограф.Максимальный_размер_буфера - Текущий_осциллограф.Размер_посылки;
            Массив_байт_осциллографа(Текущий_осциллограф.Размер_посылки, Адрес_начала_последней_посылки.ToString());
        }

        /// <summary>
        /// Reads размер bytes at the channel address plus offset i and appends them to массив_байт.
        /// The address is passed as a decimal string, so channel 2000 at offset 512 reads "2512". A
        /// null or empty read leaves the array unchanged.
        /// </summary>
        private void Накопление_данных_осциллографа(ref byte[] массив_байт, ushort Адрес_канала, int i, int размер)
        {
            string Адрес_чтения = (Адрес_канала + i).ToString();
            byte[] LinesBytes = Массив_байт_осциллографа(размер, Адрес_чтения);

            if (LinesBytes == null || LinesBytes.Length == 0)
            {
                return;
            }

            массив_байт = (массив_байт == null ? LinesBytes : массив_байт.Concat(LinesBytes).ToArray());
        }

        /// <summary>
        /// Reads the whole buffer in chunks of at most Размер_посылки bytes and appends each
        /// enabled channel's chunk to its dictionary entry. Example: a buffer of 1000 and a packet
        /// of 256 give chunks of 256, 256, 256 and 232, with progress 25.6, 51.2, 76.8 and 100. At
        /// i = 1000 the size is 0 and the loop breaks. It returns false if all buttons are released
        /// partway, leaving partial data behind.
        /// </summary>
        private bool Цикл_чтения_осциллографа(ref Класс_осциллографа currentOscilloscope, bool[] arrayButtonsOscilloscopeIsChecked, ref Dictionary<int, byte[]> oscilloscopeLinesBytes)
        {
            if (currentOscilloscope == null || Данные.Состояние_приложения == null || Данные.Текущее_устройство?.Прогресс == null)
            {
                return false;
            }

            Прогресс_класс прогресс = Данные.Текущее_устройство.Прогресс;

            for (int i = 0; i <= currentOscilloscope.Размер_буфера;)
            {
                // This check runs before every chunk, so releasing the buttons stops reading
                // within one packet.
                if (!Данные.Состояние_приложения.GetArrayButtonsOscilloscopeIsChecked.Contains(true))
                {
                    // остановка циклического чтения данных потока осциллографа при условии, что заглушили кнопки осциллографа
                    прогресс.Значение = 0;
                    return false;
                }

                // The last chunk is cut to what remains, so reads never go past Размер_буфера.
                int размер = (currentOscilloscope.Размер_буфера - i >= currentOscilloscope.Размер_посылки) ? currentOscilloscope.Размер_посылки : currentOscilloscope.Размер_буфера - i;

                if (размер == 0)
                {
                    break;
                }

                // Every index here needs a dictionary key and an entry in
                // GetArrayChannelAddresses; Получить_массив_осциллографа creates the keys.
                for (int j = 0; j < arrayButtonsOscilloscopeIsChecked.Length; j++)
                {
                    if (arrayButtonsOscilloscopeIsChecked[j])
                    {
                        byte[] массив_байт = oscilloscopeLinesBytes[j];
                        Накопление_данных_осциллографа(ref массив_байт, currentOscilloscope.GetArrayChannelAddresses[j], i, размер);
                        oscilloscopeLinesBytes[j] = массив_байт;
                    }
                }

                i += размер;

                прогресс.Значение = (double)i / currentOscilloscope.Размер_буфера * 100;
            }

            return true;
        }

        /// <summary>
        /// Both sizes must be positive; otherwise the first chunk size is 0 and the read loop ends
        /// before reading anything.
        /// </summary>
        private static bool Условие_получения_массива_осциллографа(Класс_осциллографа Текущий_осциллограф)
        {
            return Текущий_осциллограф != null
                   && Текущий_осциллограф.Размер_буфера > 0
                   && Текущий_осциллограф.Размер_посылки > 0
                   && Данные.Состояние_приложения != null
                   && Данные.Текущее_устройство?.Прогресс != null;
        }

        /// <summary>
        /// Prepares one empty array per channel before any check, so the caller can index every
        /// channel even when false is returned. After the loop, a buffer update read runs when the
        /// buffer is working or smaller than its maximum, whether or not the loop finished.
        /// </summary>
        private bool Получить_массив_осциллографа(ref Класс_осциллографа oscilloscope, bool[] arrayButtonsOscilloscopeIsChecked, out Dictionary<int, byte[]> oscilloscopeLinesBytes)
        {
            oscilloscopeLinesBytes = new Dictionary<int, byte[]>();

            for (int i = 0; i < arrayButtonsOscilloscopeIsChecked.Count(); i++)
            {
                oscilloscopeLinesBytes.Add(i, new byte[] { });
            }

            if (!Условие_получения_массива_осциллографа(oscilloscope))
            {
                return false;
            }

            bool succes_горутина = Цикл_чтения_осциллографа(ref oscilloscope, arrayButtonsOscilloscopeIsChecked, ref oscilloscopeLinesBytes);

            if (oscilloscope != null && (Данные.Состояние_приложения.Работает_буфер || oscilloscope.Размер_буфера < oscilloscope.Максимальный_размер_буфера))
            {
                // обновление буфера осциллографа
                Обновить_буфер_осциллографа(ref oscilloscope);
            }

            return succes_горутина;
        }

        /// <summary>
        /// Converts one channel's bytes into points with Байты_в_точки and clears that channel's
        /// line on the current device. The points are returned and then added by the min/max step,
        /// so together the two steps replace the old points. An invalid channel, a missing line or
        /// a released button leaves точки empty and the line untouched.
        /// </summary>
        private static void Отрисовка_точек_осциллографа(bool Кнопка_нажата, int номер_канала, out List <OxyPlot.DataPoint> точки, byte[] массив_байт)
        {
            точки = new List<OxyPlot.DataPoint>();

            if (номер_канала < 0)
            {
                return;
            }

            var линии = Данные.Текущее_устройство?.Осцилл?.Линии_осциллографа;
            if (линии is null || линии.Count <= номер_канала)
            {
                return;
            }

            var область = линии[номер_канала]?.Точки;
            if (область is null)
            {
                return;
            }

            if (!Кнопка_нажата)
            {
                return;
            }

            List<OxyPlot.DataPoint>? добавляемые_точки = Байты_в_точки(массив_байт, номер_канала);

            if (добавляемые_точки != null && добавляемые_точки.Count > 0)
            {
                точки.AddRange(добавляемые_точки);
            }

            ClearCollection(область);
        }

        /// <summary>
        /// Adds the new points to the channel's line and updates the case line's Макс and Мин. When
        /// Текущее is 0 they come from the line alone; otherwise they only widen, so an earlier
        /// Макс of 5 stays 5 when the line now peaks at 3.
        /// </summary>
        private static void Определение_мин_макс_линии_осциллографа(ref Класс_осциллографа Текущий_осциллограф, bool Кнопка_нажата, int Номер_канала, ref List<OxyPlot.DataPoint> точки)
        {
            if (!Кнопка_нажата || точки == null || Номер_канала < 0)
            {
                return;
            }

            var линии_осциллографа = Текущий_осциллограф?.Линии_осциллографа;
            if (линии_осциллографа is null || линии_осциллографа.Count <= Номер_канала) return;
            var область_осциллографа = линии_осциллографа[Номер_канала]?.Точки;
            if (область_осциллографа is null) return;

            var линии_кейса = Текущий_осциллограф.Текущий_кейс?.Линии_кейсов;
            if (линии_кейса is null || линии_кейса.Count <= Номер_канала) return;
            var строки = линии_кейса[Номер_канала];
            if (строки is null) return;

            область_осциллографа.AddRange(точки);

            if (!область_осциллографа.Any()) return;

            if (строки.Текущее == 0)
            {
                // The area is not empty here, so Max and Min have points to work on.
                строки.Макс = область_осциллографа.Max(точка => точка.Y);
                строки.Мин = область_осциллографа.Min(точка => точка.Y);
            }
            else
            {
                строки.Макс = Math.Max(строки.Макс, область_осциллографа.Max(точка => точка.Y));
                строки.Мин = Math.Min(строки.Мин, область_осциллографа.Min(точка => точка.Y));
            }
        }

        private static void Обновить_состояние_кнопок_оциллографа(Класс_осциллографа Текущий_осциллограф)
        {
            var линии = Текущий_осциллограф?.Текущий_кейс?.Линии_кейсов;
            if (линии is null || линии.Count <= 1) return;
            var линия0 = линии[0];
            if (линия0 is null) return;
            if (Данные.Состояние_приложения == null) return;
            if (!линия0.Непрерывно)
            {
                Данные.Состояние_приложения.Первая_кнопка_осциллографа_нажата = false;
                Данные.Состояние_приложения.Вторая_кнопка_осциллографа_нажата = false;
                Данные.Состояние_приложения.Третья_кнопка_осциллографа_нажата = false;
                Данные.Состояние_приложения.Четвертая_кнопка_осциллографа_нажата = false;
                Данные.Состояние_приложения.Пятая_кнопка_осциллографа_нажата = false;
                Данные.Состояние_приложения.Шестая_кнопка_осциллографа_нажата = false;
            }
        }

        private void Обновить_область_построения_осциллографа(Класс_осциллографа Текущий_осциллограф)
        {
            // При высокой загрузке CPU не обновляем график осциллографа
            if (Окно_осциллографа?.Чарт_осцилл != null)
            {
                if (Данные.Состояние_приложения != null && Данные.Состояние_приложения.CPLoadValue > 90f)
                {
                    Обновить_состояние_кнопок_оциллографа(Текущий_осциллограф);
                    return;
                }
                
                // Invoke waits until InvalidatePlot(true) has run on the dispatcher thread; a
                // failure there is logged and does not end the read cycle.
                Dispatcher?.Invoke(() =>
                {
                    try
                    {
                        Окно_осциллографа.Чарт_осцилл.InvalidatePlot(true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Не удалось обновить окно осциллографа. Исключение: {ex}");
                    }
                });
            }

            Обновить_состояние_кнопок_оциллографа(Текущий_осциллограф);
        }

        private static void Построить_точки_осциллографа(ref Класс_осциллографа Текущий_осциллограф, bool Кнопка_нажата, int Номер_канала, byte[] массив_байт)
        {
            Отрисовка_точек_осциллографа(Кнопка_нажата, Номер_канала, out List<OxyPlot.DataPoint> точки, массив_байт);
            Определение_мин_макс_линии_осциллографа(ref Текущий_осциллограф, Кнопка_нажата, Номер_канала, ref точки);
        }

        /// <summary>
        /// Builds points for each channel in order, then redraws once and pauses 100 ms before
        /// returning.
        /// </summary>
        private void Вывести_данные_осциллографа_на_график(ref Класс_осциллографа Текущий_осциллограф, bool[] arrayButtonsOscilloscopeIsChecked, Dictionary<int, byte[]> oscilloscopeLinesBytes)
        {
            for (int Номер_линии = 0; Номер_линии < arrayButtonsOscilloscopeIsChecked.Count(); Номер_линии++)
            {
                Построить_точки_осциллографа(ref Текущий_осциллограф, arrayButtonsOscilloscopeIsChecked[Номер_линии], Номер_линии, oscilloscopeLinesBytes[Номер_линии]);
            }

            Обновить_область_построения_осциллографа(Текущий_осциллограф);
            Thread.Sleep(100);
        }

        /// <summary>
        /// Reads one byte at BufferReadyAddress over the device connection; the buffer counts as
        /// ready when element 1 of the returned array equals 1.
        /// </summary>
        private bool BufferIsReady(Класс_осциллографа oscilloscope)
        {
            // Адрес готовности буфера =0 — буфер считается готовым без проверки флага.
            if (oscilloscope.BufferReadyAddress == 0)
            {
                return true;
            }

            byte[] Чтение_первый_байт_готовности = Считанный_массив_байт(1, oscilloscope.BufferReadyAddress.ToString(), Данные.Текущее_устройство.Connection);
            return Чтение_первый_байт_готовности[1] == 1;
        }

        /// <summary>
        /// One read step. If the settings are not yet written, this call only writes them and
        /// returns after 100 ms. If the buffer is not ready, it waits 100 ms and returns. Otherwise
        /// it reads the buffer and, on success, draws the data.
        /// </summary>
        private void Выполнить_чтение_осиллографа(bool[] arrayButtonsOscilloscopeIsChecked)
        {
            Класс_осциллографа? oscilloscope = Данные.Текущее_устройство?.Осцилл;
            if (oscilloscope == null)
            {
                return;
            }

            if (!Данные.Состояние_приложения.Настройки_буфера_записаны)
            {
                Запись_настроек_осциллографа();
                Thread.Sleep(100);
                return;
            }

            if (!BufferIsReady(oscilloscope))
            {
                Thread.Sleep(100);
                return;
            }

            bool Получен_ли_массив = Получить_массив_осциллографа(ref oscilloscope, arrayButtonsOscilloscopeIsChecked, out Dictionary<int, byte[]> oscilloscopeLinesBytes);

            if (Получен_ли_массив)
            {
                Вывести_данные_осциллографа_на_график(ref oscilloscope, arrayButtonsOscilloscopeIsChecked, oscilloscopeLinesBytes);
            }

            // Cleared after every read attempt, so the next call writes the settings again before
            // reading.
            Данные.Состояние_приложения.Настройки_буфера_записаны = false;
        }

        /// <summary>
        /// True only when no parameters are queued for reading and no oscilloscope button is
        /// pressed; a missing application state counts as no buttons pressed.
        /// </summary>
        private static bool Условие_выхода_из_потока_чтения()
        {
            return (Данные.Считываемые_параметры == null || Данные.Считываемые_параметры.Count == 0)
                   && (Данные.Состояние_приложения == null || !Данные.Состояние_приложения.GetArrayButtonsOscilloscopeIsChecked.Contains(true));
        }

        /// <summary>
        /// Runs one read cycle only after the connection has been checked and both progress and
        /// application state exist; progress starts again from 0.
        /// </summary>
        private void Работа_работа_осциллографа()
        {
            if (Данные.Текущее_устройство?.Connection == null 
                || !Данные.Текущее_устройство.Connection.HasCheckedConnect
                || Данные.Текущее_устройство.Прогресс == null
                || Данные.Состояние_приложения == null)
            {
                return;
            }

            Данные.Текущее_устройство.Прогресс.Значение = 0;

            var arrayButtonsOscilloscopeIsChecked = Данные.Состояние_приложения.GetArrayButtonsOscilloscopeIsChecked;

            Выполнить_чтение_осиллографа(arrayButtonsOscilloscopeIsChecked);
        }
    }
}
