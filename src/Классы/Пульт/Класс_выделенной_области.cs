/*
 * Holds the position, size and visibility of a selection rectangle as bindable properties, and
 * each setter raises PropertyChanged with its property's name so a bound view updates. Visibility
 * is gated by Данные.Состояние_приложения: unless it exists and Редактирование_пульта is true, any
 * assigned value is stored as Collapsed. The constructor resets every member to zero, empty, false
 * or Collapsed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using MViewer.Классы.Приложение;

namespace MViewer.Классы.Пульт;

public class Класс_выделенной_области : INotifyPropertyChanged
{
    private double ширина_выделенной_области;
    private double высота_выделенной_области;
    private double позиция_X_выделенной_области;
    private double позиция_Y_выделенной_области;

    private Visibility отображение_области_выделения;
    public bool Работа_с_текущим_контролом = false;

    public List<Класс_контрола> Контролы_для_вставки = new List<Класс_контрола>();

    public double Ширина_выделенной_области
    {
        get => ширина_выделенной_области;
        set
        {
            ширина_выделенной_области = value;
            NotifyPropertyChanged("Ширина_выделенной_области");
        }
    }

    public double Высота_выделенной_области
    {
        get => высота_выделенной_области;
        set
        {
            высота_выделенной_области = value;
            NotifyPropertyChanged("Высота_выделенной_области");
        }
    }

    public double Позиция_X_выделенной_области
    {
        get => позиция_X_выделенной_области;
        set
        {
            позиция_X_выделенной_области = value;
            NotifyPropertyChanged("Позиция_X_выделенной_области");
        }
    }

    public double Позиция_Y_выделенной_области
    {
        get => позиция_Y_выделенной_области;
        set
        {
            позиция_Y_выделенной_области = value;
            NotifyPropertyChanged("Позиция_Y_выделенной_области");
        }
    }

    /// <summary>
    /// Plain field with no change notification, so bindings are not told when it is reassigned.
    /// </summary>
    public Point Предыдущая_позиция_курсора = new Point();

    public Visibility Отображение_области_выделения
    {
        get => отображение_области_выделения;
        set
        {
            // For example, assigning Visible while Состояние_приложения is null or
            // Редактирование_пульта is false stores Collapsed. The event still fires, so bindings
            // read the stored Collapsed value.
            отображение_области_выделения = Данные.Состояние_приложения != null && Данные.Состояние_приложения.Редактирование_пульта
                ? value
                : Visibility.Collapsed;
            NotifyPropertyChanged("Отображение_области_выделения");
        }
    }

    /// <summary>
    /// These setters raise PropertyChanged too, but no handler can be attached yet, so nothing is
    /// notified.
    /// </summary>
    public Класс_выделенной_области()
    {
        Ширина_выделенной_области = 0;
        Высота_выделенной_области = 0;
        Позиция_X_выделенной_области = 0;
        Позиция_Y_выделенной_области = 0;
        Предыдущая_позиция_курсора = new Point(0, 0);
        Отображение_области_выделения = Visibility.Collapsed;
        Работа_с_текущим_контролом = false;
        Контролы_для_вставки = new List<Класс_контрола>();
    }

    protected void NotifyPropertyChanged(string info)
    {
        // The null check skips raising the event when no handler is subscribed.
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(info));
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
