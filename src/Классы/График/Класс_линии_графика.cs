/*
 * Holds one chart line: its display settings, its value range and two point lists, the measured
 * points and the function points. Each setting change is reported through PropertyChanged. Both
 * lists are guarded by one lock object made on first use. Readers on other threads take copies
 * through the snapshot and copy methods, while writers add, replace or clear under the same lock.
 * The colour constructor fills working defaults. The parameterless one only creates the empty
 * lists and leaves coefficient, thickness and the other settings at zero or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using OxyPlot;

namespace MViewer.Классы.График;

[Serializable]
public class Класс_линии_графика : INotifyPropertyChanged
{
    private double _id;
    private string _name;
    /// <summary>
    /// Plain field, so changing it raises no PropertyChanged, unlike the properties.
    /// </summary>
    public bool Активна;
    private bool ось_удалена;
    private double _min;
    private double _max;
    private bool _onAxisX;
    private bool _iconic;
    private double _current;
    private double _thickness;
    private bool _continuously;
    private bool _absoluteValue;
    private bool _paused;
    private double _coefficient;
    private double дистанция_оси;
    private System.Windows.Media.Color _color;
    private MarkerType _markers;
    private List<DataPoint> _points;
    private Тип_линии_графика _lineType;
    private List<DataPoint> _functionPoints;
    /// <summary>
    /// Excluded from binary serialization, so after a load it is null until Синхронизация_точек
    /// creates a fresh lock object.
    /// </summary>
    [NonSerialized]
    private object _pointsSync;

    /// <summary>
    /// EnsureInitialized creates exactly one object even if threads race on first access, and
    /// XmlIgnore keeps the lock out of XML.
    /// </summary>
    [XmlIgnore]
    public object Синхронизация_точек => LazyInitializer.EnsureInitialized(ref _pointsSync);

    /// <summary>
    /// Builds a new list under the lock, so the caller can enumerate it while other threads keep
    /// adding points; a null list gives an empty copy, never null.
    /// </summary>
    public List<DataPoint> Снимок_точек()
    {
        lock (Синхронизация_точек)
        {
            return _points == null ? new List<DataPoint>() : new List<DataPoint>(_points);
        }
    }

    public List<DataPoint> Снимок_точек_функции()
    {
        lock (Синхронизация_точек)
        {
            return _functionPoints == null ? new List<DataPoint>() : new List<DataPoint>(_functionPoints);
        }
    }

    /// <summary>
    /// Refills a caller-owned buffer instead of allocating a new list on each read; a null buffer
    /// is ignored, and the buffer is cleared even when there are no points, leaving it empty.
    /// </summary>
    public void Скопировать_точки(List<DataPoint> буфер)
    {
        if (буфер == null)
        {
            return;
        }

        lock (Синхронизация_точек)
        {
            буфер.Clear();
            if (_points != null)
            {
                буфер.AddRange(_points);
            }
        }
    }

    public void Скопировать_точки_функции(List<DataPoint> буфер)
    {
        if (буфер == null)
        {
            return;
        }

        lock (Синхронизация_точек)
        {
            буфер.Clear();
            if (_functionPoints != null)
            {
                буфер.AddRange(_functionPoints);
            }
        }
    }

    public int Количество_точек()
    {
        lock (Синхронизация_точек)
        {
            return _points?.Count ?? 0;
        }
    }

    /// <summary>
    /// Gives DataPoint.Undefined when the list is null or empty, so callers test for that value
    /// instead of catching an index error.
    /// </summary>
    public DataPoint Последняя_точка()
    {
        lock (Синхронизация_точек)
        {
            return _points != null && _points.Count > 0 ? _points[_points.Count - 1] : DataPoint.Undefined;
        }
    }

    /// <summary>
    /// Creates the list on first add, so a line whose list was set to null through Точки still
    /// accepts points.
    /// </summary>
    public void Добавить_точку(DataPoint точка)
    {
        lock (Синхронизация_точек)
        {
            _points ??= new List<DataPoint>();
            _points.Add(точка);
        }
    }

    public void Добавить_точку_функции(DataPoint точка)
    {
        lock (Синхронизация_точек)
        {
            _functionPoints ??= new List<DataPoint>();
            _functionPoints.Add(точка);
        }
    }

    /// <summary>
    /// Copies the sequence into a new list, so later changes to the caller's collection do not
    /// reach the line; null yields an empty list.
    /// </summary>
    public void Заменить_точки_функции(IEnumerable<DataPoint> точки)
    {
        lock (Синхронизация_точек)
        {
            _functionPoints = точки == null ? new List<DataPoint>() : new List<DataPoint>(точки);
        }
    }

    /// <summary>
    /// Empties both lists in place and keeps the same instances, so any list obtained earlier
    /// through Точки or Точки_функции is emptied too.
    /// </summary>
    public void Очистить_точки()
    {
        lock (Синхронизация_точек)
        {
            _points?.Clear();
            _functionPoints?.Clear();
        }
    }

    public double ID
    {
        get => _id;
        set
        {
            _id = value;
            NotifyPropertyChanged();
        }
    }

    public string Название
    {
        get => _name;
        set
        {
            _name = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Setting true also zeroes Дистанция_оси, which raises its own change event before this one;
    /// setting false leaves the distance as it is.
    /// </summary>
    public bool Ось_удалена
    {
        get => ось_удалена;
        set
        {
            ось_удалена = value;
            if (ось_удалена)
            {
                Дистанция_оси = 0;
            }
            NotifyPropertyChanged();
        }
    }

    public double Мин
    {
        get => _min;
        set
        {
            // NaN is dropped and an equal value raises no event; infinities are accepted. For
            // example, setting 5 twice notifies once.
            if (double.IsNaN(value) || _min == value)
            {
                return;
            }
            _min = value;
            NotifyPropertyChanged();
        }
    }

    public double Макс
    {
        get => _max;
        set
        {
            if (double.IsNaN(value) || _max == value)
            {
                return;
            }
            _max = value;
            NotifyPropertyChanged();
        }
    }

    public bool На_оси_X
    {
        get => _onAxisX;
        set
        {
            _onAxisX = value;
            NotifyPropertyChanged();
        }
    }

    public bool Знаковый
    {
        get => _iconic;
        set
        {
            _iconic = value;
            NotifyPropertyChanged();
        }
    }

    public double Текущее
    {
        get => _current;
        set
        {
            // An identical value raises no PropertyChanged, so repeated equal readings produce no
            // events.
            if (_current == value)
            {
                return;
            }
            _current = value;
            NotifyPropertyChanged();
        }
    }

    public double Толщина
    {
        get => _thickness;
        set
        {
            _thickness = value;
            NotifyPropertyChanged();
        }
    }

    public bool Непрерывно
    {
        get => _continuously;
        set
        {
            _continuously = value;
            NotifyPropertyChanged();
        }
    }

    public bool Модуль_числа
    {
        get => _absoluteValue;
        set
        {
            _absoluteValue = value;
            NotifyPropertyChanged();
        }
    }

    public bool На_паузе
    {
        get => _paused;
        set
        {
            _paused = value;
            NotifyPropertyChanged();
        }
    }

    public double Коэффициент
    {
        get => _coefficient;
        set
        {
            _coefficient = value;
            NotifyPropertyChanged();
        }
    }

    public double Дистанция_оси
    {
        get => дистанция_оси;
        set
        {
            дистанция_оси = value;
            NotifyPropertyChanged();
        }
    }

    public System.Windows.Media.Color Цвет
    {
        get => _color;
        set
        {
            _color = value;
            NotifyPropertyChanged();
        }
    }

    public MarkerType Маркеры
    {
        get => _markers;
        set
        {
            _markers = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// The getter returns the live list without taking the lock; the setter swaps the reference
    /// under the lock and raises the event after releasing it. XmlIgnore keeps the points out of
    /// XML.
    /// </summary>
    [XmlIgnore]
    public List<DataPoint> Точки
    {
        get => _points;
        set
        {
            lock (Синхронизация_точек)
            {
                _points = value;
            }
            NotifyPropertyChanged();
        }
    }

    [XmlIgnore]
    public List<DataPoint> Точки_функции
    {
        get => _functionPoints;
        set
        {
            lock (Синхронизация_точек)
            {
                _functionPoints = value;
            }
            NotifyPropertyChanged();
        }
    }

    public Тип_линии_графика Тип_линии
    {
        get => _lineType;
        set
        {
            _lineType = value;
            NotifyPropertyChanged();
        }
    }

    public Класс_линии_графика()
    {
        // These assignments go through the setters and raise PropertyChanged, but no handler can
        // be attached yet at this point.
        Точки = new List<DataPoint>();  // Инициализация как пустой список
        Точки_функции = new List<DataPoint>();
    }

    public Класс_линии_графика(System.Windows.Media.Color цвет)
    {
        Точки = new List<DataPoint>();  // Инициализация как пустой список
        Точки_функции = new List<DataPoint>();
        Коэффициент = 1;
        Толщина = 2;
        Непрерывно = true;
        Знаковый = false;
        Цвет = цвет;
        // Positive infinity for Мин and negative infinity for Макс mark an empty range: any finite
        // value is below the first and above the second.
        Мин = double.PositiveInfinity;
        Макс = double.NegativeInfinity;
        Тип_линии = Тип_линии_графика.Сплошная;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so each setter raises the event under
    /// its own name without a literal.
    /// </summary>
    protected void NotifyPropertyChanged([CallerMemberName] string info = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
}
