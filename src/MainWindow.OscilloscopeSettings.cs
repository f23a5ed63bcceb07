/*
 * Finishes device-wide read-all and write-all runs, writes oscilloscope settings to the current
 * device, reads oscilloscope sample bytes and turns them into chart points, and holds project
 * open, close and binding helpers of the main window. Settings are written along one chain:
 * Запись_настроек_осциллографа calls Успешная_запись_настроек_осциллографа, which builds an
 * address-to-bytes dictionary and passes it through RecordArraysOfOscilloscopeSettings and
 * Успешная_Запись_настроек_осциллографа down to one register write per entry. Writing and reading
 * here take turns with the reading worker through the shared flags Идёт_чтение, Идёт_запись and
 * Обмен_приостановлен in Приложение.Данные. Each wait loop ends once those flags clear, once
 * Поток_чтения is null or once it is asked to cancel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Extensions.DependencyInjection;
using MViewer.Connection.ViewModels;
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Services.Protocols;
using MViewer.Классы.График;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using OxyPlot;
using ConnectionViewModel = MViewer.Классы.Устройство.ConnectionViewModel;
using Parameter = MViewer.Классы.Устройство.Параметр.Parameter;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private void Окончание_процесса_Считать_Записать_всё(bool чтение)
        {
            if (Приложение.Данные.Устройства == null)
                return;

            foreach (var device in Приложение.Данные.Устройства)
            {
                var operation = device?.СчитатьЗаписатьВсё;
                if (operation == null || operation.Параметры == null || device.Прогресс == null)
                    continue;

                // A read run counts as finished only once parameter polling has stopped while the
                // mode is still Считать_всё; a write run counts as finished whenever the mode is
                // Записать_всё.
                var idle = чтение
                    ? (!Приложение.Данные.Обновление_параметров && operation.Режим == Режим_записи_чтения.Считать_всё)
                    : operation.Режим == Режим_записи_чтения.Записать_всё;
                if (!idle)
                    continue;

                // The progress bar is hidden and the mode reset before the report is built, so the
                // same run is not finished twice.
                device.Прогресс.Видимость = Visibility.Collapsed;
                operation.Режим = Режим_записи_чтения.Остановлен;

                // Parameters still left in operation.Параметры at this point are treated as the
                // failed ones.
                var failedParameters = operation.Параметры.Where(parameter => parameter != null).ToList();
                // Max keeps the written count from going negative: with TotalCount 0 and 3
                // parameters left, total becomes 3 and the report shows 0 of 3.
                var total = Math.Max(operation.TotalCount, failedParameters.Count);
                if (!чтение)
                {
                    // For example, 3 failures out of 40 give 7.5, which the "0.##" format prints
                    // as 7.5 and not as 7.50.
                    var percentOfErrors = total == 0
                        ? 0
                        : 100.0 * failedParameters.Count / total;
                    var statistics = new StringBuilder();
                    statistics.AppendLine("Статистика массовой записи в устройство \"" + device.Название + "\":");
                    statistics.AppendLine(
                        $"Всего: {total}; записано: {total - failedParameters.Count}; " +
                        $"не записано: {failedParameters.Count} ({percentOfErrors:0.##}%).");

                    if (failedParameters.Count > 0)
                    {
                        statistics.AppendLine("Причины, по которым параметры не записаны:");
                        // Failures are grouped by the reason recorded in BatchWriteErrors, or by a
                        // fixed text when no reason was recorded, and the largest group comes
                        // first; each group names at most three parameters as examples.
                        foreach (var failGroup in failedParameters
                            .GroupBy(parameter => BatchWriteErrors.TryGetValue(parameter, out var failureReason)
                                ? failureReason
                                : "Запись не выполнялась или причина не зафиксирована")
                            .OrderByDescending(group => group.Count()))
                        {
                            statistics.AppendLine($"  {failGroup.Key}: {failGroup.Count()} параметров.");
                            statistics.AppendLine("    Например: " + string.Join("; ", failGroup.Take(3).Select(parameter =>
                                $"{parameter.Название} (адрес: {parameter.Адрес})")));
                        }
                    }

                    Logger.Debug(statistics.ToString().TrimEnd());
                    // Reasons for these parameters are removed once they have been logged, so a
                    // later write run does not report them again.
                    foreach (var parameter in failedParameters)
                        BatchWriteErrors.TryRemove(parameter, out _);
                }

                var report = BuildReadWriteAllReport(failedParameters, total, чтение);
                if (failedParameters.Count > 0)
                {
                    Logger.Error(report);
                }
                else
                {
                    Logger.Info(report);
                }

                if (!чтение && failedParameters.Count > 0)
                {
                    // Parameters whose write failed are dropped from the write queue, together
                    // with any null entries, so they are not written again.
                    Приложение.Данные.Записываемые_параметры?.RemoveAll(
                        item => item == null || failedParameters.Contains(item.Параметр));
                }

                // The list and the count are cleared before Completed is raised, so the next run
                // of this device starts from zero.
                ClearCollection(operation.Параметры);
                operation.TotalCount = 0;

                var completedArgs = new ReadWriteAllCompletedEventArgs(чтение, total, failedParameters, report);
                operation.OnCompleted(completedArgs);
                // A handler that sets Handled stops the message box; with no handler, or one that
                // leaves Handled unset, the report is shown as a warning when anything failed and
                // as information otherwise.
                if (!completedArgs.Handled)
                {
                    MessageBox.Show(
                        report,
                        device.Название,
                        MessageBoxButton.OK,
                        failedParameters.Count > 0 ? MessageBoxImage.Warning : MessageBoxImage.Information);
                }
            }
        }

        private static string BuildReadWriteAllReport(
            IReadOnlyList<Parameter> failed,
            int total,
            bool isRead)
        {
            // The text reads "Считывание" or "Запись", then success or errors, then the done count
            // out of total; the per-parameter list follows only when something failed.
            var hasFailures = failed.Count > 0;
            var report = new StringBuilder();
            report.Append(isRead ? "Считывание завершено" : "Запись завершена");
            report.AppendLine(hasFailures ? " с ошибками." : " успешно.");
            report.AppendLine();
            report.AppendLine($"{(isRead ? "Считано" : "Записано")} параметров: {total - failed.Count} из {total}");

            if (!hasFailures)
                return report.ToString().TrimEnd();

            report.AppendLine($"С ошибками: {failed.Count}");
            report.AppendLine();
            report.AppendLine(isRead ? "Не удалось считать:" : "Не удалось записать:");
            // At most MaxReportedFailures names are listed; with 12 failures, 10 names are shown
            // and then "… и ещё 2".
            foreach (var parameter in failed.Take(MaxReportedFailures))
                report.AppendLine($"{parameter.Название} (Адрес {parameter.Адрес})");

            if (failed.Count > MaxReportedFailures)
                report.AppendLine($"… и ещё {failed.Count - MaxReportedFailures}");

            return report.ToString().TrimEnd();
        }

        private static bool Массив_настроек_осциллографа_по_RS485_успешно_записан(string Адрес_кейса_децимации, byte[] Массив)
        {
            // Only a two-byte or four-byte payload is accepted, so a write covers one or two
            // registers, and the address text must parse as a ushort; anything else returns false
            // without sending.
            var connection = Приложение.Данные.Текущее_устройство?.Connection;
            if (connection?.Protocol == null
                || string.IsNullOrWhiteSpace(Адрес_кейса_децимации)
                || Массив == null
                || (Массив.Length != 2 && Массив.Length != 4))
            {
                return false;
            }

            // Each register write waits 20 ms first, so that writes sent one after another are
            // spaced apart.
            Thread.Sleep(20);
            try
            {
                if (!ushort.TryParse(Адрес_кейса_децимации, out var address))
                    return false;

                // The result comes from the protocol's IsSuccess, and any exception thrown during
                // the write also gives false.
                return connection.Protocol.WriteMultipleRegisters(address, Массив).IsSuccess;
            }
            catch (Exception exception)
            {
                return false;
            }
        }
        private bool Успешная_Запись_настроек_осциллографа(Dictionary<string, byte[]> settingsDictionary, ConnectionViewModel connectionViewModel)
        {
            if (Приложение.Данные.Текущее_устройство?.Осцилл == null)
                return false;

            // Waits in steps of the connection's RequestPause while a write is running or the
            // exchange is paused; the wait is skipped when there is no reading worker and ends
            // early once it is asked to cancel.
            while ((Приложение.Данные.Идёт_запись || Приложение.Данные.Обмен_приостановлен) &&
                   Поток_чтения != null &&
                   !Поток_чтения.CancellationPending)
            {
                Thread.Sleep(connectionViewModel.Properties.RequestPause);
            }

            // Entries are written in dictionary order, and the first failed write stops the loop;
            // the entries after it are not sent.
            foreach (var pair in settingsDictionary)
            {
                if (!Массив_настроек_осциллографа_по_RS485_успешно_записан(pair.Key, pair.Value))
                    return false;
            }

            Thread.Sleep(20);
            // Идёт_чтение is cleared here only on success; after a failed write it is cleared by
            // Запись_настроек_осциллографа.
            Приложение.Данные.Идёт_чтение = false;
            return true;
        }
        
        private bool RecordArraysOfOscilloscopeSettings(Dictionary<string, byte[]> settingsDictionary, ConnectionViewModel settings)
        {
            try
            {
                return Успешная_Запись_настроек_осциллографа(settingsDictionary, settings);
            }
            catch (Exception exception)
            {
                // An exception from the write chain is logged as a warning and the reading flag is
                // cleared, so reading is not left marked as running.
                Logger.Warn($"Ошибка записи настроек осциллографа: {exception}");
                Приложение.Данные.Идёт_чтение = false;
            }
            return false;
        }
        
        private bool Успешная_запись_настроек_осциллографа()
        {
            var caseClass = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс;
            // A negative case number or decimation stops the write and leads to the warning at the
            // end of the method.
            if (caseClass != null && caseClass.Номер_кейса >= 0 && caseClass.Децимация >= 0)
            {
                var settings = Приложение.Данные.Текущее_устройство.Connection;
                if (settings != null)
                {
                    var oscilloscope = Приложение.Данные.Текущее_устройство?.Осцилл;
                    if (oscilloscope != null)
                    {
                        var settingsDictionary = new Dictionary<string, byte[]>();
                        try
                        {

                            // Only bytes 2 and 3 of each converted value are sent, one register
                            // per setting.
                            var doubleByteCaseNumber = RegisterInt64.ToByteArray(caseClass.Номер_кейса);
                            // Dictionary.Add throws if two settings share an address; the catch
                            // below then returns false without logging the warning.
                            settingsDictionary.Add(oscilloscope.Адрес_кейса, new[] { doubleByteCaseNumber[2], doubleByteCaseNumber[3] });


                            var doubleByteDecim = RegisterInt64.ToByteArray(caseClass.Децимация);
                            settingsDictionary.Add(oscilloscope.Адрес_децимации, new[] { doubleByteDecim[2], doubleByteDecim[3] });

                            if (oscilloscope.TriggersAreUsed)
                            {
                                // Mode, channel, both levels and shift are sent only when
                                // ActiveTrigger is 1.
                                if (oscilloscope.ActiveTrigger == 1)
                                {
                                    var doubleByteMode = RegisterInt64.ToByteArray(oscilloscope.ModeTrigger);
                                    settingsDictionary.Add(oscilloscope.TriggerModeAddress.ToString(), new[] { doubleByteMode[2], doubleByteMode[3] });

                                    var doubleByteChannel = RegisterInt64.ToByteArray(oscilloscope.ChannelTrigger);
                                    settingsDictionary.Add(oscilloscope.TriggerChannelAddress.ToString(), new[] { doubleByteChannel[2], doubleByteChannel[3] });

                                    var doubleByteMinLevel = RegisterInt64.ToByteArray(oscilloscope.LevelTrigger);
                                    settingsDictionary.Add(oscilloscope.TriggerMinLevelAddress.ToString(), new[] { doubleByteMinLevel[2], doubleByteMinLevel[3] });

                                    var doubleByteMaxLevel = RegisterInt64.ToByteArray(oscilloscope.LevelTrigger);
                                    settingsDictionary.Add(oscilloscope.TriggerMaxLevelAddress.ToString(), new[] { doubleByteMaxLevel[2], doubleByteMaxLevel[3] });

                                    var doubleByteShift = RegisterInt64.ToByteArray(oscilloscope.ShiftTrigger);
                                    settingsDictionary.Add(oscilloscope.TriggerShiftAddress.ToString(), new[] { doubleByteShift[2], doubleByteShift[3] });
                                }

                                // Whenever triggers are used, the activation value is sent and the
                                // buffer-ready register is written with 0, whatever ActiveTrigger
                                // holds.
                                var doubleTriggerActivation = RegisterInt64.ToByteArray(oscilloscope.ActiveTrigger);
                                settingsDictionary.Add(oscilloscope.TriggerActivationAddress.ToString(), new[] { doubleTriggerActivation[2], doubleTriggerActivation[3] });

                                var doubleTriggerState = RegisterInt64.ToByteArray(0);
                                settingsDictionary.Add(oscilloscope.BufferReadyAddress.ToString(), new[] { doubleTriggerState[2], doubleTriggerState[3] });
                            }

                            return RecordArraysOfOscilloscopeSettings(settingsDictionary, settings);
                        }
                        catch (Exception exception)
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached only when the case, the connection or the oscilloscope is missing or out of
            // range; a thrown exception returns earlier without this warning.
            Logger.Warn("Не удалось записать настройки осциллографа");

            return false;
        }
        
        private bool Запись_настроек_осциллографа()
        {
            // The reading flag is raised before the write chain starts, so the reading side sees
            // the exchange as busy while settings are written.
            Приложение.Данные.Идёт_чтение = true;
            // The write is attempted first, so it still happens when Состояние_приложения is null,
            // but the method then returns false and Настройки_буфера_записаны stays unset.
            if (Успешная_запись_настроек_осциллографа() && Приложение.Данные.Состояние_приложения != null)
            {
                Приложение.Данные.Состояние_приложения.Настройки_буфера_записаны = true;
                return true;
            }
            // On failure the flag is cleared here and a 10 ms pause follows before returning.
            Приложение.Данные.Идёт_чтение = false;
            Thread.Sleep(10);
            return false;
        }
        
        private byte[] Массив_байт_осциллографа(int размер, string текущий_адрес)
        {
            // Null means the size or the connection was unusable; an empty array means the read
            // was skipped because the worker is missing or cancelling, or because it threw.
            if (размер <= 0)
                return null;

            var settings = Приложение.Данные.Текущее_устройство?.Connection;
            if (settings == null)
                return null;

            var arrayBytes = new byte[0];
            try
            {
                // Polls every 1 ms until no write runs and the exchange is not paused, unless
                // there is no reading worker or it is being cancelled.
                while ((Приложение.Данные.Идёт_запись || Приложение.Данные.Обмен_приостановлен) &&
                    Поток_чтения != null &&
                    !Поток_чтения.CancellationPending)
                {
                    Thread.Sleep(1);
                }
                Приложение.Данные.Идёт_чтение = true;
                if (Поток_чтения != null &&
                    !Поток_чтения.CancellationPending)
                    arrayBytes = Считанный_массив_байт((ushort)размер, текущий_адрес, settings);
                // The flag is cleared right after the read, and a 5 ms pause follows before the
                // bytes are returned.
                Приложение.Данные.Идёт_чтение = false;

                Thread.Sleep(5);
            }
            catch (Exception ex)
            {
                Приложение.Данные.Идёт_чтение = false;
                Logger.Error($"Не удалось заполнить массив байт осциллографа. Исключение: {ex}");
            }
            return arrayBytes;
        }

        private static int[] Массив_натуральных_чисел_из_байт(bool Знаковый, byte[] исходный_массив)
        {
            if (исходный_массив == null)
                return null;

            // Signed lines decode the bytes through RegisterInt16 and unsigned ones through
            // RegisterUInt16, and every value is widened to int.
            return Знаковый
                ? RegisterInt16.ToArray(исходный_массив).Select(b => (int)b).ToArray()
                : RegisterUInt16.ToArray(исходный_массив).Select(b => (int)b).ToArray();
        }

        /// <summary> Преобразование массива байт в точки для графика осциллографа </summary>
        /// <param name="исходный_массив"> Массив считанных размеров аналогового входа </param>
        /// <param name="Номер_графика">Номер линии графика</param>
        /// <returns> Коллекция точек для графика осциллографа </returns>
        private static List<DataPoint> Байты_в_точки(byte[] исходный_массив, int Номер_графика)
        {
            // Returns null when the input is empty, the line number is negative or out of range,
            // or the line's coefficient is NaN or infinite; an empty list means only that the
            // bytes decoded to no values.
            if (исходный_массив == null || исходный_массив.Length == 0 || Номер_графика < 0)
                return null;

            var линии = Приложение.Данные.Текущее_устройство?.Осцилл?.Текущий_кейс?.Линии_кейсов;
            if (линии == null || линии.Count <= Номер_графика)
                return null;

            var линия = линии[Номер_графика];
            if (линия == null || double.IsNaN(линия.Коэффициент) || double.IsInfinity(линия.Коэффициент))
                return null;

            var массив_точек = new List<DataPoint>();
            var натуральные_числа = Массив_натуральных_чисел_из_байт(линия.Знаковый, исходный_массив);
            if (натуральные_числа == null || натуральные_числа.Length == 0)
                return массив_точек;

            // X counts from 1 and Y is the raw value times the coefficient: raw values 100 and -50
            // with coefficient 0.5 give points (1, 50) and (2, -25).
            массив_точек.AddRange(
                натуральные_числа
                .Select((t, i) => new DataPoint(i + 1, t * линия.Коэффициент)));
            return массив_точек;
        }

        private static void Добавить_настройки_осциллографа(List<Класс_линии_графика> Линии_осциллографа)
        {
            if(Линии_осциллографа == null)
                return;
            foreach (var линия in Линии_осциллографа)
            {
                // Each line's point list is replaced with a new empty list, so earlier points no
                // longer show on those lines.
                линия.Точки = new List<DataPoint>();
            }
        }

        private void Добавить_параметры_новому_устройству(Устройство Свежее_устройство)
        {
            if (Свежее_устройство == null || Приложение.Данные.Устройства == null)
                return;

            Свежее_устройство.Параметры = new ObservableCollection<Parameter>();
            Свежее_устройство.ОтображаемыеПараметры = new ObservableCollection<Parameter>();
            // The index of the device being updated is used when it is set; when it is negative,
            // the device is taken to be the last one in the list.
            var deviceIndex = Приложение.Данные.Индекс_обновляемого_устройства < 0
                ? Приложение.Данные.Устройства.Count - 1
                : Приложение.Данные.Индекс_обновляемого_устройства;
            Перенос_параметров_из_ветвей(Свежее_устройство.Ветви, Свежее_устройство.Параметры, deviceIndex);
        }

        private void Перенос_цвета_сетки_осциллографа()
        {
            var color = Приложение.Данные.Сохраняемые_данные?.Данные_для_пульта?.Цвет_сетки_осциллографа;
            // A saved color equal to the default Color is skipped, so an unset color does not
            // overwrite the picker's current value.
            if (color is { } savedColor && savedColor != new Color())
            {
                if (Окно_осциллографа?.Цвет_сетки != null)
                    Окно_осциллографа.Цвет_сетки.SelectedColor = savedColor;
            }
        }

        private static void Назначить_первое_устройство_в_качестве_текущего()
        {
            // An existing current device is kept; only when none is set does the first device in
            // the list become current.
            if (Приложение.Данные.Устройства != null &&
                Приложение.Данные.Устройства.Count > 0 &&
                Приложение.Данные.Текущее_устройство == null)
                Приложение.Данные.Текущее_устройство = Приложение.Данные.Устройства.First();
        }

        private void Перенос_данных_осциллографа()
        {
            if (Окно_осциллографа?.Кнопки_осциллографа == null ||
                Приложение.Данные.Устройства == null ||
                Приложение.Данные.Устройства.Count == 0)
                return;

            // The grid color and the current device are set before OscilloscopeBinding is called,
            // so the binding runs with a current device in place.
            Перенос_цвета_сетки_осциллографа();
            Назначить_первое_устройство_в_качестве_текущего();
            Осциллограф.OscilloscopeBinding();
        }

        private void Кнопка_осциллограф_Click(object sender, RoutedEventArgs e) { Выбор_окна_в_меню(Окно_осциллографа, Окно_осциллографа?.Комбо_выбор_кейса, "Осциллограф"); }

        private static Binding Привязка_состояния_приложения(string свойство, IValueConverter конвертер)
        {
            // A one-way binding to the shared application state that follows each change of the
            // source property; the converter may be null, and then the value passes through
            // unchanged.
            return new Binding
            {
                Source = Приложение.Данные.Состояние_приложения,
                Path = new PropertyPath(свойство),
                Converter = конвертер,
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        private void MViewerVersionBinding()
        {
            MainLabel.Content = "MViewer " + ProjectInformationHelper.CurrentProjectVersionFull();
        }

        private static Binding Привязка_свойства_линии_графика(Класс_линии_графика Линия, string Свойство, IValueConverter Конвертер)
        {
            return new Binding
            {
                Source = Линия,
                Path = new PropertyPath(Свойство),
                Mode = BindingMode.OneWay,
                Converter = Конвертер,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        private void Инициализация_таймера_сохранения_проекта()
        {
            // The timer raises Elapsed every 10 seconds once started; it is not started here, and
            // System.Timers.Timer raises the event on a thread-pool thread.
            Таймер_сохранение_проекта = new System.Timers.Timer(10000);
            Таймер_сохранение_проекта.Elapsed += Таймер_Проект_Tick;
        }
        private void Привязка_кнопки_сохранить_проект()
        {
            // Save and Close are enabled only while the state reports a project path, with no
            // converter in between.
            Кнопка_сохранить_проект?.SetBinding(IsEnabledProperty, Привязка_состояния_приложения(nameof(Приложение.Состояние.Наличие_пути), null));
            Кнопка_Закрыть_проект?.SetBinding(IsEnabledProperty, Привязка_состояния_приложения(nameof(Приложение.Состояние.Наличие_пути), null));
        }

        private void SetNewOpensProjectName()
        {
            try
            {
                var lastProjectPath = MViewer.Properties.Settings.Default.LastProjectPath;
                // A blank path or a file that no longer exists is skipped silently, and no project
                // is queued for opening.
                if (string.IsNullOrWhiteSpace(lastProjectPath) || !File.Exists(lastProjectPath))
                    return;

                // The extension is compared exactly, so ".MV" is rejected; the thrown exception is
                // caught below, logged and shown to the user.
                if (Path.GetExtension(lastProjectPath) != ".mv")
                    throw new ArgumentException("Открытие файла с данным расширением не поддерживается: " + lastProjectPath);

                Название_открываемого_проекта = lastProjectPath;
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось определить последний рабочий проект. Исключение: {ex}");
                MessageBox.Show(this, "Не удалось найти последний рабочий проект", "Проект", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void FillSavedData(bool Создание_проекта)
        {
            try
            {
                // A new Сохранение object replaces the old one each time; for a new project it
                // gets the defaults, otherwise the chart buttons are saved first and then the rest
                // of the data.
                Приложение.Данные.Сохраняемые_данные = new Сохранение();
                if (Создание_проекта)
                {
                    Установить_сохраняемые_данные_по_умолчанию();
                }
                else
                {
                    Сохранить_кнопки_графика();
                    Сохранить_все_данные();
                }
            }
            catch (Exception exception)
            {
                Logger.Error($"Не удалось заполнить сохраняемые данные. Ошибка: {exception}");
                // The error is logged and then thrown again, so the caller still sees the failure.
                throw;
            }
        }
        
        private void Привязка_кнопки_проекта_главного_окна()
        {
            if (Кнопка_личное_меню == null || Приложение.Данные.Меню_проекта == null)
                return;

            // One binding feeds both the caption and the tooltip, so both show the project menu's
            // name.
            var binding = Привязка_текста_кнопки_Название(Приложение.Данные.Меню_проекта);
            BindingOperations.SetBinding(Кнопка_личное_меню, ContentProperty, binding);
            BindingOperations.SetBinding(Кнопка_личное_меню, ToolTipProperty, binding);
        }

        private bool Проверка_версии_проекта()
        {
            // The check applies only to three-digit version numbers newer than the running
            // program; any other length passes.
            if (Приложение.Данные.Сохраняемые_данные != null &&
                Приложение.Данные.Сохраняемые_данные.Номер_версии > 0 &&
                Приложение.Данные.Обновление_программы != null &&
                Приложение.Данные.Обновление_программы.Текущая_версия < Приложение.Данные.Сохраняемые_данные.Номер_версии &&
                Приложение.Данные.Сохраняемые_данные.Номер_версии.ToString().Length == 3)
            {
                // A saved version of 123 becomes "1.23" after the first insert and "1.2.3" after
                // the second.
                var projectVersion =
                    Приложение.Данные.Сохраняемые_данные.Номер_версии.ToString().Insert(1, ".").Insert(3, ".");
                Logger.Warn("Не пройдена проверка номера версии проекта");
                MessageBox.Show(
                    "Данный проект может быть открыт в MViewer " + projectVersion + " или более поздней версии", "Ошибка",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private string Закрыть_проект()
        {
            var projectpath = "";
            if (Приложение.Данные.Состояние_приложения != null &&
                Приложение.Данные.Состояние_приложения.Путь_к_файлу != null &&
                Приложение.Данные.Состояние_приложения.Путь_к_файлу != "")
            {
                // When saving before closing reports false, the method returns before anything is
                // cleared, so the project stays open.
                if (!Сохранение_проекта_перед_открытием())
                    return "";
                Остановить_работу_проекта();
            }

            Очистить_текущий_проект(clearLastProjectPath: true, closeSecondaryWindows: true);

            return projectpath;
        }

        private void Очистить_текущий_проект(bool clearLastProjectPath, bool closeSecondaryWindows)
        {
            if (clearLastProjectPath)
                ClearLastProjectPath();

            // Открытие_сохранение_проекта stays true until re-initialisation is done and is set
            // back to false below.
            if (Приложение.Данные.Состояние_приложения != null)
                Приложение.Данные.Состояние_приложения.Открытие_сохранение_проекта = true;
            Приложение.Данные.Идёт_чтение = false;
            Приложение.Данные.Идёт_запись = false;
            if (Приложение.Данные.Состояние_приложения != null)
                Приложение.Данные.Состояние_приложения.Путь_к_файлу = "";

            // Devices are copied to an array first because removing a device changes Устройства;
            // each device's index is looked up again just before it is removed.
            var connectedDevices = Приложение.Данные.Устройства.ToArray();
            var settings = Locator.ServiceProvider.GetRequiredService<SettingsWindowViewModel>();
            foreach (var device in connectedDevices)
            {
                var index = Приложение.Данные.Устройства.IndexOf(device);
                Удаление_устройства(device, index);
                settings.RemoveDevice(device);
            }
            // Devices are removed from the settings view model one by one, and the settings are
            // saved once after the loop.
            settings.SaveSettings();

            // Re-initialisation runs after every device is gone: panel state, static properties,
            // instances, bindings, timers, then the project menu table.
            Очистить_состояние_пульта();
            Инициализация_статических_свойств();
            Инициализация_экземпляров();
            Инициализация_привязок();
            Инициализация_таймеров();
            Добавить_таблицу(Приложение.Данные.Меню_проекта);

            if (Приложение.Данные.Состояние_приложения != null)
                Приложение.Данные.Состояние_приложения.Открытие_сохранение_проекта = false;
            Приложение.Данные.DeviceLog_VM.Devices.Clear();
            Приложение.Данные.DeviceLog_VM.Текущее_устройство = null;

            if (closeSecondaryWindows)
                CloseSecondaryWindows();
        }
    }
}
