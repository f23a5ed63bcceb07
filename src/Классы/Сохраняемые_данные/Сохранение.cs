/*
 * Top-level saved state: devices, chart data and buttons, journal events, panel controls and a
 * nested Класс_файла. Runtime flags and view models are marked XmlIgnore and are not written. The
 * constructor starts Кнопки_графика empty and stamps Номер_версии with the running program's
 * version when Данные.Обновление_программы is set; otherwise Номер_версии stays 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using MViewer.DeviceLogs.ViewModels;
using MViewer.Классы.График;
using MViewer.Классы.Журнал.Журнал_устройства;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;

namespace MViewer.Классы.Сохраняемые_данные;

[Serializable]
public class Сохранение
{
    public int Номер_версии;
    [XmlIgnore] public bool Идёт_запись;
    [XmlIgnore] public bool Идёт_чтение;
    public Размер Размеры_элементов;
    [XmlIgnore] public bool Обновление_параметров;
    public long Ограничение_по_времени;
    public Класс_графика Данные_графика;
    [XmlIgnore] public object Список_устройств;
    public Класс_файла Данные_для_пульта;
    [XmlIgnore] public Состояние Состояние_приложения;
    [XmlIgnore] public object Список_устройств_Копия;
    public Устройство.Устройство Меню_проекта;
    [XmlIgnore] public object Список_COM_портов;
    [XmlIgnore] public object Индексы_удаляемых_устройств;
    [XmlIgnore] public object Модель_монитора;
    public ObservableCollection<Устройство.Устройство> Устройства;
    [XmlIgnore] public Конфигуратор_лога_ViewModel Модель_лога;
    [XmlIgnore] public DeviceLogs_ViewModel DeviceLog_VM;
    [XmlIgnore] public Устройство.Устройство Текущее_устройство;
    public List<Сохраняемые_кнопки_графика> Кнопки_графика;
    public ObservableCollection<Класс_события> События_журнала;
    public ObservableCollection<Класс_контрола> Контролы_пульта;

    public Сохранение()
    {
        Кнопки_графика = new List<Сохраняемые_кнопки_графика>();
        // XmlSerializer runs this constructor before reading, so a stored Номер_версии replaces
        // the stamped one, and a file without that element keeps the current version.
        if (Данные.Обновление_программы != null)
        {
            Номер_версии = Данные.Обновление_программы.Текущая_версия;
        }
    }
}
