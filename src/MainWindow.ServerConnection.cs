/*
 * Routes main-window hotkeys and menu clicks, and runs the HTTP exchange with the server: connect,
 * disconnect, and the request polling that carries device reads and writes. The keyboard helpers
 * find device controls by position in the Grid held by Выбор_окна, with three children per device:
 * the Button at 1 + 3n and the ToggleButton at 2 + 3n. Connecting posts a JSON array built from
 * Данные.Шаблоны_для_сервера and keeps the returned MVID in Данные.Данные_клиента.MV_ID.
 * Disconnecting and polling post to paths built from that id, and they return early while it is
 * blank or the client is not marked connected. The UI-side callers run each request through
 * Task.Run and block on Wait, then parse the reply text with plain string searches rather than a
 * JSON parser.
 */
using Microsoft.Win32;
using MViewer.Constructor.View;
using MViewer.Constructor.ViewModel;
using MViewer.LogService;
using MViewer.О_программе.Viev;
using MViewer.Классы;
using MViewer.Классы.Пользователи;
using MViewer.Классы.Приложение;
using MViewer.Классы.Сервер;
using MViewer.Классы.Устройство;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Нажать на кнопку непрерывного обновления устройства
        /// </summary>
        /// <param name="Номер">Порядковый номер устройства</param>
        private void Нажать_кнопку_непрерывного_обновления(int Номер)
        {
            // A negative number means no device and is ignored; Действия_NumPad passes the key
            // digit minus one, so key 1 arrives here as 0.
            if (Номер >= 0)
            {
                var Вид_окна = this.Выбор_окна?.Child as Grid;
                if (Вид_окна != null)
                {
                    // For device n the continuous-update toggle sits at child 2 + 3n, so n = 1
                    // gives index 5; the count check keeps that index in range.
                    if (Вид_окна.Children.Count > 2 + Номер * 3)
                    {
                        if (Вид_окна.Children[2 + Номер * 3] is ToggleButton Кнопка_непрерывного_обновления)
                        {
                            // An indeterminate (null) toggle state is left alone.
                            if (Кнопка_непрерывного_обновления.IsChecked != null)
                            {
                                // The event chosen is the opposite of the current state: a checked
                                // toggle gets the release event and an unchecked one gets the
                                // press event. Either helper may return null, which the next check
                                // handles.
                                var Событие_нажатия = Кнопка_непрерывного_обновления.IsChecked.Value ? Событие_отжатия_кнопки() : Событие_нажатия_кнопки();
                                if (Событие_нажатия != null)
                                {
                                    // Raising the routed event runs the handlers attached to the
                                    // toggle as though the user had pressed it.
                                    Кнопка_непрерывного_обновления.RaiseEvent(Событие_нажатия);
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Действия при использовании горячих клавиш для клавиатуры NumPad
        /// </summary>
        /// <param name="Клавиша">Нажатая клавиша</param>
        private void Действия_NumPad(Key Клавиша)
        {
            // Digit keys act only while either Ctrl is held; without Ctrl they pass through
            // untouched.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Non-digits are stripped from the key name, so Key.NumPad3 becomes "3" and Key.D7
                // becomes "7". Both keyboard rows therefore parse to 1..9.
                if (Int32.TryParse(Regex.Replace(Клавиша.ToString(), "[^0-9]", ""), out int Номер_устройства))
                {
                    // More than two children means that at least the first device group exists.
                    if (Выбор_окна?.Child is Grid Вид_окна && Вид_окна.Children.Count > 2)
                    {
                        // Converts the 1-based key digit into the 0-based device index used by the
                        // layout formula.
                        Номер_устройства--;
                        // Ctrl+Alt+digit toggles continuous update for that device instead of
                        // clicking its button; the return skips the click below.
                        if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                        {
                            Нажать_кнопку_непрерывного_обновления(Номер_устройства);
                            return;
                        }
                        // Plain Ctrl+digit clicks the Button at 1 + 3n, so Ctrl+2 gives n = 1 and
                        // index 4. Nothing happens if that child is out of range or is not a
                        // Button.
                        if (1 + Номер_устройства * 3 >= 0 && Вид_окна.Children.Count > 1 + Номер_устройства * 3)
                        {
                            (Вид_окна.Children[1 + Номер_устройства * 3] as Button)?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Установить фокус на главное меню при Ctrl + ↑
        /// </summary>
        private void Фокус_на_главное_меню()
        {
            // Only the first top-level menu item receives focus, and only while Ctrl is held,
            // although this runs for every Up key.
            if (Поле_меню?.Items != null && Поле_меню.Items.Count > 0 && Поле_меню.Items[0] is MenuItem Первый_пукт_меню)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Первый_пукт_меню.Focus();
                }
            }
        }
        
        /// <summary>
        /// Установить фокус "управлять устройством" при Ctrl + ↓
        /// </summary>
        private void Фокус_на_выборе_окна()
        {
            // Ctrl+Down focuses child 2, the same slot the layout formula gives to the first
            // device's toggle.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Выбор_окна?.Child is Grid Вид_окна && Вид_окна.Children.Count > 2 && Вид_окна.Children[2] is { } Вид_интерфейса)
                {
                    Вид_интерфейса.Focus(); 
                }
            }
        }
        
        /// <summary>
        /// Нажатие на "непрерывное обновление" при Ctrl + F5
        /// </summary>
        private void Нажать_кнопку_непрерывное_обновление()
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (Кнопка_непрерывное_обновление != null)
                {
                    // Negating a bool? leaves null as null, so an indeterminate button stays
                    // indeterminate.
                    Кнопка_непрерывное_обновление.IsChecked = !Кнопка_непрерывное_обновление.IsChecked;
                }
            }
        }
        
        /// <summary>
        /// Выполнить действие по назначенной горячей клавише
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // A null argument is ignored so the switch below never dereferences it.
            if (e == null)
            {
                return;
            }
            // e.Handled is never set, so every key still continues to the focused control after
            // these actions run.
            switch (e.Key)
            {
                //Клавиша Enter (для обработки в диалогах без кнопок)
                case Key.Enter:
                    // Only sets the shared flag; clearing it is left to whoever reads it.
                    Данные.Нажата_клавиша_Enter = true;
                    break;
                //Фокус на главное меню
                case Key.Up:
                    // Up and Down act only with Ctrl, which the helpers check themselves.
                    Фокус_на_главное_меню();
                    break;
                //Фокус на выбор окна
                case Key.Down:
                    Фокус_на_выборе_окна();
                    break;
                //Numpad "1" - "9"
                case Key.NumPad1: case Key.NumPad2: case Key.NumPad3: case Key.NumPad4: case Key.NumPad5: case Key.NumPad6: case Key.NumPad7: case Key.NumPad8: case Key.NumPad9:
                    // The numpad digits share one handler with the main-row digits below; Ctrl is
                    // checked inside it.
                    Действия_NumPad(e.Key);
                    break;
                //Просто "1" - "9"
                case Key.D1: case Key.D2: case Key.D3: case Key.D4: case Key.D5: case Key.D6: case Key.D7: case Key.D8: case Key.D9:
                    Действия_NumPad(e.Key);
                    break;
                //Подключить сервер (Не отображается на панели)
                case Key.OemPlus when e.KeyboardDevice.Modifiers == ModifierKeys.Shift:
                    ShowConnectionSettingsWindow(true);
                    break;
                //Подключить сервер (Не отображается на панели)
                case Key.Add:
                    // The numpad plus key opens the same settings window with the same argument,
                    // and needs no modifier.
                    ShowConnectionSettingsWindow(true);
                    break;
                //Непрерывное обновление
                case Key.F5:
                    // F5 on its own does nothing; the helper requires Ctrl.
                    Нажать_кнопку_непрерывное_обновление();
                    break;
                //Горячие клавиши
                case Key.F1:
                    // F1 opens the hotkey list with no modifier required.
                    HotKey.Show();
                    break;
            }
        }

        /// <summary>
        /// Обработчик события нажатия на пункт меню для открытия окна с версией программы и руководством оператора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppVersionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AppVersion.Show();
        }

        /// <summary>
        /// Обработчик события нажатия на пункт меню для открытия окна с горячими клавишами
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HotKeyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            HotKey.Show();
        }
        
        /// <summary>
        /// Обработчик события нажатия на пункт меню для открытия окна с информацией о компании
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AboutProgramMenuItem_Click(object sender, RoutedEventArgs e)
        {
            aboutProgramWindow.Show();
        }
        
        /// <summary>
        /// Обработчик события нажатия на пункт меню для открытия окна с руководством оператора
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserManualMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The manual is looked for first as a file in the program's root directory.
                var User_manual = RootDirectory() + "Руководство оператора.pdf";
                if (File.Exists(User_manual))
                {
                    Process.Start(User_manual);
                }
                else if (new Ping().Send("selvolix.example").Status == IPStatus.Success)
                {
                    // The help website is opened only when the file is missing and a ping to the
                    // site's host succeeds.
                    Process.Start("https://selvolix.example/");
                }
                else
                {
                    // Neither the file nor the site is reachable, so this message is informational
                    // rather than an error.
                    MessageBox.Show("Не удалось получить доступ к файлу руководства или ресурсу.\nОбратитесь к разработчику приложения для получения руководства оператора.", "Руководство оператора", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception Ошибка)
            {
                // Any exception lands here, including a ping to an unresolvable host, which throws
                // instead of returning a failed status.
                Logger.Error($"Не удалось открыть РО. Ошибка: {Ошибка}");
                MessageBox.Show("Не удалось получить доступ к файлу руководства или ресурсу.\nОбратитесь к разработчику приложения для получения руководства оператора.", "Руководство оператора", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Показать окно конструктора хэдера (создаётся заново, если не загружено)
        /// </summary>
        private void Показать_окно_хэдера()
        {
            // A closed window is no longer loaded, so a fresh constructor window is built;
            // otherwise the existing one is reused.
            if (_headerSelectionWindow == null || !_headerSelectionWindow.IsLoaded)
            {
                _headerSelectionWindow = Создать_окно_конструктора();
            }
            // The same window object is passed as both of the helper's window arguments, as the
            // МРП journal handler also does.
            Выбор_окна_в_меню(_headerSelectionWindow, _headerSelectionWindow, "Конструктор");
        }

        private void Кнопка_конструктор_Click(object sender, RoutedEventArgs e)
        {
            Показать_окно_хэдера();
        }

        private void ParamLog_Click(object sender, RoutedEventArgs e)
        {
            // The filter table is read through ?. in case the log window is null; the window
            // itself is passed on as it is.
            Выбор_окна_в_меню(Данные.Окно_лог, Данные.Окно_лог?.Таблица_фильтра, "Журнал параметров");
        }

        private void DeviceLog_Click(object sender, RoutedEventArgs e)
        {
            // The selected device becomes the journal filter unless the project menu entry is
            // selected, in which case null is passed on.
            var Устройство_журнала = Данные.Главное_окно?.Выделенное_устройство != Данные.Меню_проекта ? Данные.Главное_окно?.Выделенное_устройство : null;
            // A null device list becomes an empty sequence, so the loop below simply does not run.
            var Устройства_журнала = Данные.Устройства?.Where(Устройство_для_журнала) ?? Enumerable.Empty<Устройство>();
            foreach (var Устройство_i in Устройства_журнала)
            {
                // Device information is requested for each matching device before the journal
                // view-model refreshes its device list.
                Данные.Главное_окно?.Запрос_информации_устройства(Устройство_i);
            }
            Данные.DeviceLog_VM.Обновить_устройства_журнала(Устройство_журнала);
            // Unlike the parameter log, DeviceLogWindow is dereferenced here without a null check.
            Выбор_окна_в_меню(Данные.DeviceLogWindow, Данные.DeviceLogWindow.Таблица_журнала, "Журнал устройств");
        }

        private void BlackBoxMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Выбор_окна_в_меню(Данные.MrpJournalWindow, Данные.MrpJournalWindow, "Журнал МРП");
        }
        
        private static string Первоначальный_шаблон_для_сервера()
        {
            // Produces a comma-terminated concatenation of the non-blank device templates. Bare
            // NaN tokens are wrapped in quotes because NaN is not a JSON literal. For example,
            // templates {a} and {b:NaN} give {a},{b:"NaN"}, and the caller removes the trailing
            // comma.
            return Данные
                .Шаблоны_для_сервера
                .Select(t => Шаблон_для_сервера(t.Номер_устройства))
                .Where(Шаблон_i => !string.IsNullOrWhiteSpace(Шаблон_i))
                .Select(Шаблон_i => Шаблон_i.Replace("NaN", "\"NaN\""))
                .Aggregate("", (current, Шаблон_i) => current + Шаблон_i + ",");
        }

        /// <summary>
        /// Подключение к серверу MViewer
        /// </summary>
        /// <returns>Строка, содержащая результат выполнения операции</returns>
        private static async Task<string> Подключиться_к_серверу()
        {
            // Early exits return status words instead of server JSON; the caller counts only
            // replies containing the MVID key as success.
            var Клиент = Данные.Данные_клиента?.Клиент;
            if (Клиент == null || Данные.Шаблоны_для_сервера == null)
            {
                return "не подключен";
            }
            // An already connected client sends no request, and because "подключен" has no MVID
            // key the caller reports it as a failure.
            if (Данные.Данные_клиента!.Клиент_подключен)
            {
                return "подключен";
            }
            var Serialized_json = Первоначальный_шаблон_для_сервера();
            // No usable template gives the same "подключен" word and is treated by the caller
            // exactly as above.
            if (string.IsNullOrWhiteSpace(Serialized_json) || !Serialized_json.Contains(","))
            {
                return "подключен";
            }
            // Drops the last comma and wraps the rest in brackets: {a},{b}, becomes [{a},{b}].
            Serialized_json = "[" + Serialized_json.Remove(Serialized_json.LastIndexOf(",")) + "]";
            var Content = new StringContent(Serialized_json, Encoding.UTF8, "application/json");
            var Ответ = await Клиент.PostAsync("https://server.example/api/v1/viewer/connect", Content);
            if (Ответ == null)
            {
                return "не подключен";
            }
            // The body is read by waiting on ReadAsStringAsync; a null Content makes the result
            // null, which the caller treats as failure.
            var Результат = Ответ.Content?.ReadAsStringAsync().Result;
            return Результат;
        }

        /// <summary>
        /// Отправка запроса на отключение от сервера MViewer
        /// </summary>
        /// <returns>Строка, содержащая ответ сервера</returns>
        private static async Task<string> Отключиться_от_сервера_Async()
        {
            // Disconnecting needs a client, the connected flag and a non-blank MV_ID; otherwise
            // the fixed text below returns without a request.
            var Клиент = Данные.Данные_клиента?.Клиент;
            if (Клиент == null ||
                !Данные.Данные_клиента!.Клиент_подключен ||
                string.IsNullOrWhiteSpace(Данные.Данные_клиента.MV_ID))
            {
                return "клиент не подключен";
            }
            // The id is sent both as the request body and as a path segment between
            // Путь_сервера_MViewer and /disconnect.
            var Content = new StringContent(Данные.Данные_клиента.MV_ID, Encoding.UTF8, "application/json");
            var Ответ = await Клиент.PostAsync(Путь_сервера_MViewer + Данные.Данные_клиента.MV_ID + @"/disconnect", Content);
            if (Ответ?.Content == null)
            {
                return "клиент не подключен";
            }
            // The raw reply is returned and then parsed by
            // Обработка_результата_отключения_от_сервера.
            return Ответ.Content.ReadAsStringAsync().Result;
        }
        
        /// <summary>
        /// Анализ кода результата подключения и вывод сообщения о результате операции для пользователя
        /// </summary>
        /// <param name="результат">сообщение с кодом результата подключения</param>
        private void Подключение_к_серверу_выполнено(string результат)
        {
            // A null result or missing client data returns silently, without logging or a message.
            if (Данные.Данные_клиента == null || результат == null)
            {
                return;
            }

            // The id is cut out by deleting the wrapper text, so {"MVID":"abc"} gives abc; any
            // extra fields in the reply would stay in the stored id.
            Данные.Данные_клиента.MV_ID = результат.Replace("{\"MVID\":\"", "").Replace("\"}", "");
            Logger.Info("Сервер подключен");
            MessageBox.Show("Подключение выполнено", "Сервер", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Сообщение об ошибке подключения к серверу
        /// </summary>
        /// <param name="сообщение">Текст сообщения исключения (если есть)</param>
        private void Ошибка_подключения_к_серверу(string сообщение)
        {
            // The text is appended directly, so callers pass either an empty string or ": " plus
            // the exception message.
            Logger.Warn("Ошибка подключения к серверу" + сообщение);
            MessageBox.Show("Не удалось подключиться к серверу", "Сервер", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Пытаемся установить подключение к серверу MViewer
        /// </summary>
        private void Попытка_подключения_к_серверу()
        {
            try
            {
                //Один запрос на подключение за одно нажатие кнопки
                var Результат = Task.Run(Подключиться_к_серверу);
                // Task.Run moves the request off the UI thread, but Wait blocks the UI until it
                // finishes. Wait also wraps failures in an AggregateException, which the catch
                // below reports through its Message.
                Результат.Wait();
                // Success requires the opening of the MVID key in the reply; the status words and
                // null from Подключиться_к_серверу all fall to the error branch.
                if (!string.IsNullOrWhiteSpace(Результат.Result) && 
                    Результат.Result.Contains("{\"MVID\":\"") && 
                    Данные.Данные_клиента != null)
                {
                   Подключение_к_серверу_выполнено(Результат.Result);
                }
                //Подключение не удалось
                else
                {
                    Ошибка_подключения_к_серверу("");
                }
            }
            catch (Exception Ошибка)
            {
                // Network and request failures arrive here through Wait and are shown with the
                // same message as a rejected connection.
                Ошибка_подключения_к_серверу(": " + Ошибка.Message);
            }
        }

        private void Код_сервер_отключен()
        {
            if (Данные.Данные_клиента != null)
            {
                // Clearing MV_ID makes the disconnect and polling methods return early from now
                // on.
                Данные.Данные_клиента.MV_ID = null;
            }
            Logger.Info("Сервер отключен");
            MessageBox.Show("Отключение выполнено", "Сервер", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void Код_ошибка_отключения_от_сервера()
        {
            Logger.Warn("Не удалось выполнить отключение от сервера");
            MessageBox.Show("Ошибка. Не удалось выполнить отключение. Повторите попытку.", "Сервер", MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }

        private void Код_ошибка_отключения_от_сервера_без_коннекта()
        {
            Logger.Warn("Не удалось выполнить отключение от сервера, т.к. MViewer не был подключен ранее.");
            MessageBox.Show("Ошибка. Данная программа не была подключена ранее", "Сервер", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void Код_неизвестной_ошибки_отключения_от_сервера()
        {
            Logger.Warn("Неизвестная ошибка отключения от сервера");
            MessageBox.Show("Неизвестный код ошибки отключения", "Сервер", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private static void Сбросить_ответы_клиента()
        {
            if (Данные.Данные_клиента == null)
            {
                return;
            }
            // Answers are reset to empty strings rather than null, so the blank checks elsewhere
            // treat them as absent.
            Данные.Данные_клиента.Ответ_чтения = "";
            Данные.Данные_клиента.Ответ_записи = "";
            Данные.Данные_клиента.Ответ = "";
        }

        private static void Сбросить_данные_клиента()
        {
            if (Данные.Данные_клиента == null)
            {
                return;
            }
            // Both wait flags are cleared before the rest of the reset, and the lists are replaced
            // with new empty instances instead of being cleared.
            Данные.Данные_клиента.Ждём_поток_записи = false;
            Данные.Данные_клиента.Ждём_поток_чтения = false;
            Сбросить_ответы_клиента();
            Данные.Данные_клиента.Запрос_пользователя = "";
            Данные.Данные_клиента.Лист_считанных_значений = new List<Значение_по_адресу>();
            Данные.Данные_клиента.Ответ_чтения_готов = false;
            Данные.Данные_клиента.Список_адресов = new List<string>();
        }

        private void Ошибка_отключения_от_сервера_Error()
        {
            Logger.Warn("Не удалось выполнить отключение от сервера: код результата содержит error.");
            MessageBox.Show("Не удалось выполнить отключение", "Сервер", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void Обработка_кодов_отключения_от_сервера(string код_результата)
        {
            // "0" means disconnected, "1" means the server failed to disconnect, "2" means this
            // program was never connected, and any other text is reported as unknown.
            switch (код_результата)
            {
                case "0":
                    Код_сервер_отключен();
                    break;
                case "1":
                    Код_ошибка_отключения_от_сервера();
                    break;
                case "2":
                    Код_ошибка_отключения_от_сервера_без_коннекта();
                    break;
                default:
                    Код_неизвестной_ошибки_отключения_от_сервера();
                    break;
            }
        }

        private void Обработка_результата_отключения_от_сервера(string Результат)
        {
            if (!string.IsNullOrWhiteSpace(Результат) &&
                Результат.Contains("{\"error\":"))
            {
                // Strips the wrapper, so {"error":0} gives "0"; a reply written with a space, such
                // as {"error": 0}, gives " 0" and reaches the default case.
                var Код_результата = Результат.Replace("{\"error\":", "").Replace("}", "");
                Обработка_кодов_отключения_от_сервера(Код_результата);
                // Client data is reset after every coded reply, including failure codes, while
                // MV_ID is cleared only for code "0".
                Сбросить_данные_клиента();
            }
            else
            {
                // Any reply without the error key, including the local "клиент не подключен" text,
                // ends up here.
                Ошибка_отключения_от_сервера_Error();
            }
        }
        
        /// <summary>
        /// Отключение от сервера MViewer
        /// </summary>
        public void Отключить_сервер()
        {
            Logger.Debug("Отключить сервер");
            try
            {
                //Убираем таймер отправки данных на сервер
                if (Таймер_Клиент == null)
                {
                    // Without a client timer this returns silently, with no request and no
                    // message.
                    return;
                }
                // The send timer is disabled before the request, and this method never turns it
                // back on, even when disconnecting fails.
                Таймер_Клиент.Enabled = false;
                //Посылаем запрос на отключение
                var задача = Task.Run(Отключиться_от_сервера_Async);
                // Blocks the UI thread until the disconnect request finishes; failures come
                // wrapped and are caught below.
                задача.Wait();
                Обработка_результата_отключения_от_сервера(задача.Result);
               
            }
            catch (Exception Ошибка)
            {
                // The full exception is logged, while the user sees only a generic message.
                Logger.Warn("Ошибка отключения от сервера: " + Ошибка);
                MessageBox.Show("Ошибка отключения", "Сервер", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static string Ответ_на_пустой_POST_запрос(HttpResponseMessage запрос)
        {
            // A missing response or body gives an empty string, which the polling code treats as
            // no request.
            if (запрос == null ||
                запрос.Content == null)
            {
                return "";
            }
            var Ответ = запрос.Content.ReadAsStringAsync().Result;

            if (string.IsNullOrWhiteSpace(Ответ))
            {
                return "";
            }

            try
            {
                return Regex.Replace(Ответ,
                    @"\\u([0-9A-Fa-f]{4})",
                    m => Convert.ToChar(Convert.ToInt32(m?.Groups[1].Value, 16)).ToString());
            }
            catch (Exception Ошибка)
            {
                Logger.Error($"Не удалось конвертировать ответ сервера на пустой POST запрос. Исключение: {Ошибка}");
            }

            // Reached only after the decoding step has thrown.
            return "";
        }

        /// <summary>
        /// Отправка пустого POST-запроса на сервер для чтения запроса для устройства
        /// (поскольку у устройства нет прямого соединения с серверов)
        /// </summary>
        private static async Task<string> Пустой_POST_Async()
        {
            // Polling needs a stored MV_ID and the connected flag; otherwise it returns an empty
            // string without any network call.
            var Клиент = Данные.Данные_клиента?.Клиент;
            if (Клиент == null ||
                string.IsNullOrWhiteSpace(Данные.Данные_клиента!.MV_ID) ||
                !Данные.Данные_клиента.Клиент_подключен)
            {
                return "";
            }

            // The empty body distinguishes this poll from Ответ_POST_Async, which sends the
            // prepared answer to the same /request path.
            var Content = new StringContent("", Encoding.UTF8, "application/json");
            var Ответ = await Клиент.PostAsync(Путь_сервера_MViewer + Данные.Данные_клиента!.MV_ID + @"/request",
                Content);
            // Decoding is delegated to Ответ_на_пустой_POST_запрос, which repeats the null checks
            // and turns any failure into an empty string.
            return Ответ?.Content != null
                ? Ответ_на_пустой_POST_запрос(Ответ)
                : "";
        }

        private static string Ответ_на_POST_запрос(HttpResponseMessage запрос)
        {
            // Same decoding as Ответ_на_пустой_POST_запрос; only the logged error text differs.
            if (запрос == null ||
                запрос.Content == null)
            {
                return "";
            }
            var Ответ = запрос.Content.ReadAsStringAsync().Result;

            if (string.IsNullOrWhiteSpace(Ответ))
            {
                return "";
            }

            try
            {
                return Regex.Replace(Ответ,
                    @"\\u([0-9A-Fa-f]{4})",
                    m => Convert.ToChar(Convert.ToInt32(m?.Groups[1].Value, 16)).ToString());
            }
            catch (Exception Ошибка)
            {
                Logger.Error($"Не удалось конвертировать ответ сервера на POST запрос. Исключение: {Ошибка}");
            }

            return "";
        }

        /// <summary>
        /// Отправка отчета для сервера с помощью метода POST
        /// </summary>
        private static async Task<string> Ответ_POST_Async()
        {
            // Sending is skipped unless Данные_клиента.Ответ holds a prepared answer and MV_ID is
            // set.
            var Клиент = Данные.Данные_клиента?.Клиент;
            if (Клиент == null ||
                !Данные.Данные_клиента!.Клиент_подключен ||
                string.IsNullOrWhiteSpace(Данные.Данные_клиента.Ответ) ||
                string.IsNullOrWhiteSpace(Данные.Данные_клиента.MV_ID))
            {
                return "";
            }
            // The prepared answer is sent as the JSON body exactly as stored.
            var Content = new StringContent(Данные.Данные_клиента.Ответ, Encoding.UTF8, "application/json");
            var Ответ = await Клиент.PostAsync(Путь_сервера_MViewer + Данные.Данные_клиента.MV_ID +
                                           @"/request", Content); //Отправляем ответ и получаем НОВЫЙ запрос от сервера
            // An empty string means that the server sent no new request or that decoding failed.
            return Ответ?.Content != null ? Ответ_на_POST_запрос(Ответ) : "";
        }

        private static void Отправить_запрос_на_запись(string запрос_на_запись)
        {
            // A blank request or missing client data is ignored, leaving the wait flag unchanged.
            if (string.IsNullOrWhiteSpace(запрос_на_запись) || Данные.Данные_клиента == null)
            {
                return;
            }
            // The request text is stored before the flag is raised, so anything that sees
            // Ждём_поток_записи also finds the request in place.
            Данные.Данные_клиента.Запрос_на_запись = запрос_на_запись;
            Данные.Данные_клиента.Ждём_поток_записи = true;
        }
        
        private static void Запрос_на_запись_для_подходящего_устройства(string запрос_на_запись)
        {
            // Expects the text left by Предварительный_парсинг_запроса_на_запись, beginning with
            // the device number up to the first quote. For example, 3","data":{"x":1}} gives "3".
            var Первый_кавычка_есть_и_не_пустой =
                !string.IsNullOrWhiteSpace(запрос_на_запись) && запрос_на_запись.Contains("\"") &&
                !string.IsNullOrWhiteSpace(запрос_на_запись.Remove(запрос_на_запись.IndexOf("\"")));
            if (!Первый_кавычка_есть_и_не_пустой || !int.TryParse(запрос_на_запись.Remove(запрос_на_запись.IndexOf("\"")), out int Номер_устройства) ||
                Данные.Данные_клиента == null || Данные.Шаблоны_для_сервера == null ||
                Данные.Шаблоны_для_сервера.Count == 0) return;
            // The number must match a template's device number; otherwise the write request is
            // dropped.
            var Шаблон_устройства = Данные.Шаблоны_для_сервера.FirstOrDefault(элемент => элемент != null && элемент.Номер_устройства == Номер_устройства);
            if (Шаблон_устройства == null)
            {
                return;
            }
            Данные.Данные_клиента.Номер_устройства = Шаблон_устройства.Номер_устройства;
            // Keeps only the text between the first { and the next }: 3","data":{"x":1}} becomes
            // "x":1. Without a { nothing is removed, and without a } IndexOf returns -1 and Remove
            // throws.
            запрос_на_запись = запрос_на_запись.Remove(0, запрос_на_запись.IndexOf("{") + 1);
            запрос_на_запись = запрос_на_запись.Remove(запрос_на_запись.IndexOf("}"),
                запрос_на_запись.Length - запрос_на_запись.IndexOf("}"));
            Отправить_запрос_на_запись(запрос_на_запись);
        }

        private static void Предварительный_парсинг_запроса_на_запись(out string запрос_на_запись,
            ref string запрос_на_чтение,
            string ответ)
        {
            // The out value is set first, so every early return leaves it empty or partly parsed.
            запрос_на_запись = "";
            if (Данные.Данные_клиента == null || string.IsNullOrWhiteSpace(ответ) ||
                !ответ.Contains("\"rewrite\":"))
            {
                return;
            }

            // Everything from the "rewrite": key onward is the write part, and the text before it
            // becomes the read request. For example, {"read":[1],"rewrite":{...}} leaves
            // {"read":[1], for reading. запрос_на_чтение changes only when this key is present.
            запрос_на_запись = ответ.Remove(0, ответ.IndexOf("\"rewrite\":"));
            запрос_на_чтение = ответ.Replace(запрос_на_запись, "");
            //Получаем ID запроса на запись
            if (!запрос_на_запись.Contains("rewriteId\":\"")) return;
            // 12 is the length of the matched text rewriteId":", so the remainder starts at the id
            // value.
            запрос_на_запись = запрос_на_запись.Remove(0, запрос_на_запись.IndexOf("rewriteId\":\"") + 12);
            if (!запрос_на_запись.Contains("\"")) return;
            // The write-request id is the text up to its closing quote.
            Данные.Данные_клиента.ID_запроса_на_запись = запрос_на_запись.Remove(запрос_на_запись.IndexOf("\""));
            //Получаем Номер устройства записи
            if (!запрос_на_запись.Contains("deviceId\":\"")) return;
            // 11 is the length of deviceId":", which leaves the text starting at the device number
            // in the form Запрос_на_запись_для_подходящего_устройства expects.
            запрос_на_запись = запрос_на_запись.Remove(0, запрос_на_запись.IndexOf("deviceId\":\"") + 11);
        }
    }
}
