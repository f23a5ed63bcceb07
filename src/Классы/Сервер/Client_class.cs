/*
 * Turns one client's request strings into queued reads and writes on the device at
 * Номер_устройства, and assembles its reply. Assigning Запрос_пользователя, a list of
 * comma-separated addresses, fills Лист_считанных_значений with placeholders, queues matching
 * parameters for reading and starts the read worker. Assigning Запрос_на_запись, an address:value
 * string, queues one write and starts the write worker. Ответ_чтения and Ответ_записи each raise a
 * ready flag; once both are up, their concatenation becomes Ответ, which clears both waiting
 * flags. All of this runs inside setters, so the order of assignments decides what happens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using MViewer.LogService;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Сервер;

public class Класс_клиента
{
    private string mv_id;
    private string ответ;
    private bool ответ_готов;
    private string ответ_записи;
    private string ответ_чтения;
    private bool ждём_поток_чтения;
    private bool ответ_чтения_готов;
    private bool ответ_записи_готов;
    private string запрос_на_запись;
    private string запрос_пользователя;
    public HttpClient Клиент;
    public int Номер_устройства;
    public bool Клиент_подключен;
    public bool Ждём_поток_записи;
    public string Записываемый_адрес;
    public string ID_запроса_на_запись;
    public List<string> Список_адресов;
    public string Записываемое_значение;
    public List<Значение_по_адресу> Лист_считанных_значений;

    public string MV_ID
    {
        get => mv_id;
        set
        {
            // A non-blank id marks the client connected; null, empty or whitespace marks it
            // disconnected.
            mv_id = value;
            Клиент_подключен = !string.IsNullOrWhiteSpace(mv_id);
        }
    }

    public string Ответ
    {
        get => ответ;
        set
        {
            ответ = value;
            // Any non-blank reply sets Ответ_готов to true; a blank or null reply sets it to
            // false.
            Ответ_готов = !string.IsNullOrWhiteSpace(ответ);
        }
    }

    /// <summary>
    /// Setting true clears both waiting flags. Clearing Ждём_поток_чтения in turn resets
    /// Ответ_чтения_готов, so the next combined reply needs a fresh read answer. Ждём_поток_записи
    /// is a plain field and leaves Ответ_записи_готов untouched. Setting false changes nothing
    /// else.
    /// </summary>
    public bool Ответ_готов
    {
        get => ответ_готов;
        set
        {
            ответ_готов = value;
            if (!ответ_готов)
            {
                return;
            }

            Ждём_поток_чтения = false;
            Ждём_поток_записи = false;
        }
    }

    public string Ответ_чтения
    {
        get => ответ_чтения;
        set
        {
            ответ_чтения = value;
            Ответ_чтения_готов = !string.IsNullOrWhiteSpace(ответ_чтения);
        }
    }

    public string Ответ_записи
    {
        get => ответ_записи;
        set
        {
            ответ_записи = value;
            Ответ_записи_готов = !string.IsNullOrWhiteSpace(ответ_записи);
        }
    }

    public bool Ждём_поток_чтения
    {
        get => ждём_поток_чтения;
        set
        {
            // Every assignment, true or false, first drops the read-ready flag.
            Ответ_чтения_готов = false;
            ждём_поток_чтения = value;
        }
    }

    public bool Ответ_чтения_готов
    {
        get => ответ_чтения_готов;
        set
        {
            ответ_чтения_готов = value;
            // Each assignment tries to build the reply; after setting false, Сформировать_ответ
            // stops at its flag check.
            Сформировать_ответ();
        }
    }

    public bool Ответ_записи_готов
    {
        get => ответ_записи_готов;
        set
        {
            ответ_записи_готов = value;
            Сформировать_ответ();
        }
    }

    public string Запрос_на_запись
    {
        get => запрос_на_запись;
        set
        {
            запрос_на_запись = value;
            // The write attempt starts on every assignment, even when the same text is set again.
            Попытка_записи_значения_параметра_по_запросу();
        }
    }

    public string Запрос_пользователя
    {
        get => запрос_пользователя;
        set
        {
            запрос_пользователя = value;

            #region БЫСТРО!! проверки есть

            // A blank request or a device without parameters returns before the results list is
            // touched, so the previous results remain.
            if (string.IsNullOrWhiteSpace(запрос_пользователя))
            {
                return;
            }

            var параметры = Параметры_текущего_устройства();
            if (параметры is not { Count: > 0 })
            {
                return;
            }

            #endregion

            Лист_считанных_значений ??= new List<Значение_по_адресу>();
            MainWindow.ClearCollection(Лист_считанных_значений);
            // Split keeps spaces, so "100, 101" yields " 101", which matches no parameter address
            // exactly.
            Список_адресов = запрос_пользователя?.Split(',').ToList();
            Считать_параметры_устройства(параметры);
        }
    }
     
    #region Запрос на запись

    private static Читаемый_Записываемый_параметр Новый_записываемый_параметр
        (Parameter параметр, string значение) =>
        new Читаемый_Записываемый_параметр { Параметр = параметр, Индекс_в_таблице = -1, Строковое_значение = значение };

    /// <summary>
    /// Skips a write only when the same parameter with the same value is already queued; the same
    /// parameter with a new value is queued again. A null queue drops the request.
    /// </summary>
    private void Добавить_записываемый_параметр(Parameter параметр)
    {
        //к сожалению без этой проверки на наличие одинаковых параметров при конфликте
        //2 параметров с одним адресом образуется запрос сразу на 2 записи
        //из-за чего приложение может крашнуться
        if (Данные.Записываемые_параметры == null)
        {
            return;
        }

        #region выход если уже есть такой параметр

        bool параметр_уже_в_списке = 
            Данные.Записываемые_параметры.Any(записываемый => записываемый != null && 
                                               записываемый.Параметр == параметр && 
                                               записываемый.Строковое_значение == Записываемое_значение);

        #endregion

        if (Данные.Записываемые_параметры.Count == 0 || параметр_уже_в_списке == false)
        {
            Данные.Записываемые_параметры.Add(Новый_записываемый_параметр(параметр, Записываемое_значение));
        }
    }

    private void Коррекция_знака_запятой(Класс_Комбо? формат)
    {
        // For numeric formats '.' becomes ',', so 12.5 turns into 12,5. UNION, STR and STRING keep
        // the text as typed, and a missing or blank format changes nothing.
        if (Записываемое_значение != null && формат != null && !string.IsNullOrWhiteSpace(формат.Текущий_элемент) &&
            формат.Текущий_элемент != "UNION" && формат.Текущий_элемент != "STR" && формат.Текущий_элемент != "STRING")
        {
            Записываемое_значение = Записываемое_значение.Replace(".", ",");
        }
    }

    //поиск параметра, с адресом, который ввёл пользователь
    private Parameter? Параметр_с_подходящим_адресом(ObservableCollection<Parameter>? параметры)
    {
        bool Проверки_для_записи_в_конкретный_параметр()
        {
            var нет_проблемы =
                Данные.Записываемые_параметры != null &&
                string.IsNullOrWhiteSpace(Записываемый_адрес) == false &&
                string.IsNullOrWhiteSpace(Записываемое_значение) == false;

            return нет_проблемы;
        }

        Parameter? запрошеный_параметр;

        if (Проверки_для_записи_в_конкретный_параметр())
        {
            // The address match is exact and case-sensitive, and the first match wins.
            запрошеный_параметр = параметры?.FirstOrDefault(параметр => параметр != null &&
                                                         string.Equals(параметр.Адрес,Записываемый_адрес));
        }
        else
        {
            return null;
        }
        // A parameter without Значение_и_формат or without a format counts as not found, so
        // nothing is written.
        return запрошеный_параметр?.Значение_и_формат?.Формат == null ? null : запрошеный_параметр;
    }

    //проверка корректности запроса
    private bool Запрос_на_запись_корректный()
    {
        // Needs a colon and at least four characters, so "a:b" is rejected. An empty address as in
        // ":abc" passes here but is stopped by the blank-address check in
        // Параметр_с_подходящим_адресом.
        return string.IsNullOrWhiteSpace(запрос_на_запись) == false &&
               запрос_на_запись.Contains(":") &&
               запрос_на_запись.Length > 3;
    }

    private ObservableCollection<Parameter>? Параметры_текущего_устройства()
    {
        // Null when the index is negative, when the device list is missing or too short for the
        // index, or when that device is null.
        return Номер_устройства < 0 || Данные.Устройства == null || Данные.Устройства.Count <= Номер_устройства
            ? null
            : Данные.Устройства[Номер_устройства]?.Параметры;
    }

    private  void Записать_значение_параметра(Parameter? параметр)
    {
        if (параметр == null)
        {
            return;
        }

        Коррекция_знака_запятой(параметр.Значение_и_формат?.Формат);
        Добавить_записываемый_параметр(параметр);
        // The worker is started only when idle; either way the entry stays in
        // Данные.Записываемые_параметры.
        var поток = MainWindow.Поток_записи;
        if (поток is { IsBusy: false })
        {
            поток.RunWorkerAsync();
        }
    }

    private void Попытка_записи_значения_параметра_по_запросу()
    {
        if (Запрос_на_запись_корректный() == false)
        {
            return;
        }

        var параметры = Параметры_текущего_устройства();
        if (параметры is not { Count: > 0 })
        {
            return;
        }

        // Splits at the first colon and strips double quotes, so "40001":12.5 gives address 40001
        // and value 12.5 before comma correction.
        Записываемый_адрес = запрос_на_запись?.Remove(запрос_на_запись.IndexOf(":")).Replace("\"", "");
        Записываемое_значение = запрос_на_запись?.Remove(0, запрос_на_запись.IndexOf(":") + 1).Replace("\"", "");
        Parameter? параметр_для_записи = Параметр_с_подходящим_адресом(параметры);
        Записать_значение_параметра(параметр_для_записи);
    }
    #endregion

    #region Запрос на чтение

    private Читаемый_Записываемый_параметр Новый_считываемый_параметр(Parameter параметр) =>
        new Читаемый_Записываемый_параметр { Параметр = параметр, Индекс_в_таблице = -1, Непрерывно = false };

    private void Добавить_считываемый_параметр(Parameter параметр)
    {
        //к сожалению без этой проверки на наличие одинаковых параметров при конфликте
        //2 параметров с одним адресом образуется запрос сразу на 2 записи
        //из-за чего приложение может крашнуться
        if (Данные.Считываемые_параметры == null)
        {
            return;
        }

        // A parameter already queued for reading is not added twice, so repeated addresses in one
        // request read it once.
        bool parameter_already_in_the_list =
            Данные.Считываемые_параметры.Any(читаемый => читаемый != null && читаемый.Параметр == параметр);

        if (Данные.Считываемые_параметры.Count == 0 || parameter_already_in_the_list == false)
        {
            Данные.Считываемые_параметры.Add(Новый_считываемый_параметр(параметр));
        }
    }

    private void Заполнить_лист_считываемых_значений_и_считываемые_параметры(ObservableCollection<Parameter>? параметры)
    {
        // Created before the checks, so the read queue exists even when this request is rejected.
        Данные.Считываемые_параметры ??= new List<Читаемый_Записываемый_параметр>();

        if (Список_адресов is not { Count: > 0 } || 
            Лист_считанных_значений == null ||
            параметры == null)
        {
            return;
        }

        foreach (var адрес in Список_адресов)
        {
            //пополняем лист считываемых значений
            Лист_считанных_значений?.Add(new Значение_по_адресу { Адрес = адрес, Значение = "нет данных" });

            //находим параметр с считываемым адресом
            var точный_параметр =
                параметры.FirstOrDefault(параметр => параметр != null && string.Equals(параметр.Адрес,адрес));

            //если нашли такой параметр, то добавляем его в список считываемых
            //список считываемых делается для того, что по сети не тащить данные, 
            //если это не нужно пользователю
            if (точный_параметр != null)
            {
                Добавить_считываемый_параметр(точный_параметр);
            }
        }
    }

    private void Считать_параметры_устройства(ObservableCollection<Parameter>? параметры)
    {
        Заполнить_лист_считываемых_значений_и_считываемые_параметры(параметры);

        #region Управление потоками

        // Set even when no parameter matched, so the flag alone does not show that anything was
        // queued.
        Данные.Обновление_параметров = true;
        Logger.Debug("Обновление параметров включено");

        var поток_чтения = MainWindow.Поток_чтения;
        if (поток_чтения is {IsBusy: false })
        {
            поток_чтения.RunWorkerAsync();
        }
        #endregion
    }
    #endregion

    #region Ответ

    private void Сформировать_ответ()
    {
        // Both halves must be flagged ready and be non-null: a read of "a" and a write of "b" give
        // Ответ "ab". Assigning Ответ then resets the read flag through Ответ_готов, which calls
        // back here and stops at this check.
        if (ответ_чтения_готов && ответ_записи_готов && ответ_чтения != null && ответ_записи != null)
        {
            Ответ = ответ_чтения + ответ_записи;
        }
    }
    #endregion
}
