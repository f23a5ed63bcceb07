/*
 * Groups the settings saved with a project: window and grid sizes, log rules and limits, chart and
 * control-panel data, tabs, port settings, the code project and the parameter lists for chart, log
 * and code editor. XmlSerializer writes public fields and read/write properties; members marked
 * XmlIgnore are left out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пользователи;
using MViewer.Классы.Пульт;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Сохраняемые_данные;

[Serializable]
public class Класс_файла
{
    public System.Windows.Point Размер_окна;
    public System.Windows.Point Размер_сетки;
    public bool На_весь_экран;
    public bool Лог_по_таймеру;
    public double Интервал_лога;
    public List<string> Названия;
    public bool Лог_по_изменению;
    public bool Компилировать_код;
    public Аккаунт Аккаунт_админа;
    /// <summary>
    /// Colours are skipped by both binary and XML serialization, so after loading they hold the
    /// default Color until assigned again.
    /// </summary>
    [NonSerialized][XmlIgnore] public System.Windows.Media.Color Цвет_сетки_пульта;
    [NonSerialized][XmlIgnore] public System.Windows.Media.Color Цвет_сетки_графика;
    public Размер Размеры_элементов;
    public int Пауза_между_запросами;
    public double Остаток_места_лога;

    public bool Лог_активен
    {
        get;
        set;
    }

    /// <summary>
    /// Typed as object and kept out of XML, so the device list exists only in memory.
    /// </summary>
    [XmlIgnore]
    public object Список_устройств
    {
        get;
        set;
    }
    public List<string> Лист_вкладок;
    public long Ограничение_по_времени;
    public bool Подключить_при_запуске;
    public Класс_графика Данные_графика;
    public double Макс_размер_папки_лога;
    public double Остаток_места_на_диске;
    [NonSerialized][XmlIgnore] public System.Windows.Media.Color Цвет_сетки_осциллографа;
    public Файл_кода Компилируемый_проект;
    /// <summary>
    /// The connection view models and their copy exist only at runtime and are null after loading.
    /// </summary>
    [NonSerialized][XmlIgnore] public List<ConnectionViewModel> Настройки;
    public string Название_стартового_класса;
    public bool Отображать_изменённые_параметры;
    public List<Класс_вкладки> Коллекция_вкладок;
    [NonSerialized][XmlIgnore] public List<ConnectionViewModel> Настройки_Копия;
    public System.Collections.Generic.List<Класс_фильтра_лога> Список_фильтров;
    public List<Класс_настроек_порта> Настройки_порта;
    public ObservableCollection<Parameter> Лист_параметров_графика;
    public ObservableCollection<Parameter> Лист_логируемых_параметров;
    public List<Сохраняемые_кнопки_графика> Кнопки_графика;
    public ObservableCollection<Класс_контрола> Контролы_пульта
    {
        get;
        set;
    }
    public ObservableCollection<Parameter> Лист_параметров_редактора_кода;
}
