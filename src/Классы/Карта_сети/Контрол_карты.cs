/*
 * Builds and manages the WPF visual for one map tree element. A device becomes a GroupBox added to
 * Данные.Модель_карты_сети.Поле_контролов, its header bound to Название_элемента_карты and
 * Canvas.Left/Top bound two-way to Местоположение_x/y. An interface becomes a Button placed in the
 * ItemsControl inside its parent device's GroupBox, so the parent's control must be initialized
 * first. Dragging a device with the left button changes Местоположение_x/y, which moves the
 * GroupBox through those bindings. Removal first hands link records touching the interface, or
 * every interface of the device, to the model's Удалить_связку and then takes the visual away.
 */
using MViewer.Классы.Приложение;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using System.ComponentModel;
using MoreLinq.Extensions;

namespace MViewer.Классы.Карта_сети
{
    /// <summary>
    /// Контрол элемента дерева карты (WPF)
    /// </summary>
    [Serializable()]
    public class Контрол_карты : INotifyPropertyChanged
    {
        private Point размеры;
        /// <summary>
        /// Размеры (Canvas.Width, Canvas.Height)
        /// </summary>
        public Point Размеры
        {
            get => размеры;
            set
            {
                размеры = value;
                NotifyPropertyChanged(nameof(Размеры));
            }
        }
        /// <summary>
        /// Raises a change notification on each set, which the Canvas.Left binding and the
        /// link-line bindings on Контрол.Местоположение_x react to.
        /// </summary>
        private double местоположение_x;
        /// <summary>
        /// Местоположение по Оси X (Canvas.Left)
        /// </summary>
        public double Местоположение_x
        {
            get => местоположение_x;
            set
            {
                местоположение_x = value;
                NotifyPropertyChanged(nameof(Местоположение_x));
            }
        }
        private double местоположение_y;
        /// <summary>
        /// Местоположение по Оси Y (Canvas.Top)
        /// </summary>
        public double Местоположение_y
        {
            get => местоположение_y;
            set
            {
                местоположение_y = value;
                NotifyPropertyChanged(nameof(Местоположение_y));
            }
        }
        /// <summary>
        /// Графический элемент контрола
        /// </summary>
        [XmlIgnore]
        private FrameworkElement элемент;
        /// <summary>
        /// Графический элемент контрола
        /// </summary>
        [XmlIgnore]
        public FrameworkElement Элемент
        {
            get => элемент;
            set
            {
                элемент = value;
                if (элемент != null)
                {
                    // Centers any render transform applied to the element on its middle.
                    элемент.RenderTransformOrigin = new Point(0.5, 0.5);
                }
            }
        }
        /// <summary>
        /// Pointer position on the map field at the previous drag step; each move adds only the
        /// difference since this point.
        /// </summary>
        private Point первоначальная_позиция;
        /// <summary>
        /// Set by Инициализация_контрола; while it is null the removal method does nothing.
        /// </summary>
        private Элемент_дерева_карты Элемент_карты;
        /// <summary>
        /// Инициализация Графического элемента (устройства или интерфейса)
        /// </summary>
        public void Инициализация_контрола(Элемент_дерева_карты элемент_карты)
        {
            // A null element leaves any earlier Элемент_карты and visual untouched.
            if (элемент_карты == null)
            {
                return;
            }
            Элемент_карты = элемент_карты;
            // Element types other than Устройство and Интерфейс get no visual.
            if (Элемент_карты.Тип == Тип_элемента_дерева_карты.Устройство)
            {
                Добавить_устройство();
            }
            if (Элемент_карты.Тип == Тип_элемента_дерева_карты.Интерфейс)
            {
                Добавить_интерфейс();
            }
        }
        /// <summary>
        /// Удалить Графический элемент (устройства или интерфейса)
        /// </summary>
        public void Удалить_элемент_с_поля_карты()
        {
            if (Элемент_карты == null)
            {
                return;
            }
            if (Элемент_карты.Тип == Тип_элемента_дерева_карты.Устройство)
            {
                Удалить_устройство();
            }
            if (Элемент_карты.Тип == Тип_элемента_дерева_карты.Интерфейс)
            {
                Удалить_интерфейс();
            }
        }
        /// <summary>
        /// Новая группа
        /// </summary>
        private static GroupBox Новая_группа()
        {
            // The ItemsControl in Content is the container that Добавить_интерфейс and
            // Удалить_интерфейс reach by casting the parent's GroupBox Content.
            return new GroupBox
            {
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = 20,
                Width = 200,
                BorderThickness = new Thickness(1),
                Content = new ItemsControl
                {
                    Margin = new Thickness(0, 10, 0, 10)
                }
            };
        }
        /// <summary>
        /// Привязка названия элемента карты (источник - параметр "Название_элемента_карты" объекта "Элемент_карты")
        /// </summary>
        private Binding Привязка_названия_элемента_карты()
        {
            // Source is the Элемент_карты current at call time, so it must be set before this
            // binding is built; the header or button text then follows name changes.
            return new Binding
            {
                Source = Элемент_карты,
                Path = new PropertyPath(nameof(Элемент_карты.Название_элемента_карты)),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязка свойства контрола
        /// </summary>
        /// <param name="свойство">Строка, содержащая путь до свойства контрола</param>
        private Binding Привязка_свойства_контрола(string свойство)
        {
            // TwoWay with this as source: changing the property moves the visual, and a Canvas
            // position written on the visual flows back into the property.
            return new Binding
            {
                Source = this,
                Path = new PropertyPath(свойство),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязки нового устройства
        /// </summary>
        private void Привязки_нового_устройства()
        {
            if (Элемент == null)
            {
                return;
            }
            // The GroupBox is a HeaderedContentControl, so its header shows the element's name.
            Элемент.SetBinding(HeaderedContentControl.HeaderProperty, Привязка_названия_элемента_карты());
            Элемент?.SetBinding(Canvas.LeftProperty, Привязка_свойства_контрола("Местоположение_x"));
            Элемент?.SetBinding(Canvas.TopProperty, Привязка_свойства_контрола("Местоположение_y"));
        }
        /// <summary>
        /// Удалить устройство
        /// </summary>
        private void Удалить_устройство()
        {
            ////////////////////////////////////////////////////////////////////////////
            // Удалить устройство с поля карты
            ////////////////////////////////////////////////////////////////////////////
            if (Элемент == null)
            {
                return;
            }
            ObservableCollection<FrameworkElement> чилдрен = Данные.Модель_карты_сети?.Поле_контролов;
            // Returns when the field is missing or the GroupBox is not on it, so a second call
            // does nothing.
            if (чилдрен == null || чилдрен.Count <= 0 || !чилдрен.Contains(Элемент))
            {
                return;
            }
            ////////////////////////////////////////////////////////////////////////////
            // проверить интерфейсы устройства и если интерфейс связан с другим элементом (других устройств) - удалить линии
            ////////////////////////////////////////////////////////////////////////////
            if (Элемент_карты?.Элементы_дерева != null && Элемент_карты.Элементы_дерева.Count > 0)
            {
                // Only interface children that have a control are taken; each calls
                // Удалить_связки_интерфейса, which hands the links ending at that interface to
                // Удалить_связку before the GroupBox leaves the field. The interface buttons are
                // not removed one by one; they go with the GroupBox.
                var интерфейсы_устройства = Элемент_карты.Элементы_дерева.Where(элемент_дерева => элемент_дерева?.Контрол != null && элемент_дерева.Тип == Тип_элемента_дерева_карты.Интерфейс).ToList();
                if (интерфейсы_устройства != null && интерфейсы_устройства.Any())
                {
                    интерфейсы_устройства.ForEach(интерфейс_устройства =>
                    {
                        интерфейс_устройства?.Контрол?.Удалить_связки_интерфейса();
                    });
                }
            }
            ////////////////////////////////////////////////////////////////////////////
            // удалить графический элемент
            ////////////////////////////////////////////////////////////////////////////
            чилдрен.Remove(Элемент);
        }
        /// <summary>
        /// Добавить устройство
        /// </summary>
        private void Добавить_устройство()
        {
            // Элемент is assigned first because the bindings and handlers below attach to it.
            Элемент = Новая_группа();
            Привязки_нового_устройства();
            if (Элемент == null)
            {
                return;
            }
            // MouseLeftButtonDown starts a drag by capturing the mouse, and MouseMove applies it.
            Элемент.MouseLeftButtonDown += Устройство_MouseLeftButtonDown;
            Элемент.MouseMove += Элемент_MouseMove;
            // If the model or field is missing, the GroupBox is built but not shown.
            Данные.Модель_карты_сети?.Поле_контролов?.Add(Элемент);
        }
        /// <summary>
        /// Новая кнопка интерфейса
        /// </summary>
        private static Button Новая_кнопка_интерфейса()
        {
            return new Button
            {
                Height = 30,
                FontSize = 16,
                Margin = new Thickness(10, 4, 10, 4)
            };
        }
        /// <summary>
        /// Проверка_связанного_интерфейса_перед_удалением
        /// </summary>
        private void Проверка_связанного_интерфейса_перед_удалением(Класс_линии_связи_элементов связка)
        {
            var связанные_элементы = связка?.Связка_элементов;
            // A null link yields a tuple with no value and is skipped; a link is handed on when
            // this control's element is at either end, compared by reference.
            if (связанные_элементы.HasValue && (связанные_элементы.Value.Item1 == Элемент_карты || связанные_элементы.Value.Item2 == Элемент_карты))
            {
                Данные.Модель_карты_сети?.Удалить_связку(связка);
            }
        }
        /// <summary>
        /// Удалить_связки_интерфейса
        /// </summary>
        public void Удалить_связки_интерфейса()
        {
            // The loop walks an array copy, so changes Удалить_связку makes to the collection
            // during the loop do not alter the sequence being iterated.
            var связки = Данные.Модель_карты_сети?.Коллекция_связанных_элементов?.ToArray();
            if (связки != null && связки.Length > 0)
            {
                связки.ForEach(Проверка_связанного_интерфейса_перед_удалением);
            }
        }
        /// <summary>
        /// Удалить интерфейс
        /// </summary>
        private void Удалить_интерфейс()
        {
            ////////////////////////////////////////////////////////////////////////////
            // 0. Удалить интерфейс с поля карты
            ////////////////////////////////////////////////////////////////////////////
            if (Элемент == null)
            {
                return;
            }
            // The container is found through the parent device's control: its GroupBox Content
            // cast to ItemsControl.
            var контейнер_интерфейсов = (Элемент_карты?.Предыдущий_элемент?.Контрол?.Элемент as GroupBox)?.Content as ItemsControl;
            // Returns unless this button is inside that container, so links are touched only for
            // an interface that is shown.
            if (контейнер_интерфейсов == null || контейнер_интерфейсов.Items.Count <= 0 || !контейнер_интерфейсов.Items.Contains(Элемент))
            {
                return;
            }
            ////////////////////////////////////////////////////////////////////////////
            // 1. удалить связку, если был элемент
            ////////////////////////////////////////////////////////////////////////////
            Удалить_связки_интерфейса();
            ////////////////////////////////////////////////////////////////////////////
            // 2. удалить интерфейс
            ////////////////////////////////////////////////////////////////////////////
            if (Элемент != null)
            {
                контейнер_интерфейсов.Items.Remove(Элемент);
            }
        }
        /// <summary>
        /// Добавить интерфейс
        /// </summary>
        private void Добавить_интерфейс()
        {
            // If the parent device has no GroupBox yet, nothing is created and Элемент stays as it
            // was.
            var контейнер_интерфейсов = (Элемент_карты?.Предыдущий_элемент?.Контрол?.Элемент as GroupBox)?.Content as ItemsControl;
            if (контейнер_интерфейсов == null)
            {
                return;
            }
            Элемент = Новая_кнопка_интерфейса();
            if (!(Элемент is Button кнопка_интерфейса))
            {
                return;
            }
            // The button text follows the element's name, and a click selects the element.
            кнопка_интерфейса.SetBinding(ContentControl.ContentProperty, Привязка_названия_элемента_карты());
            кнопка_интерфейса.Click += Интерфейс_Click;
            контейнер_интерфейсов.Items.Add(кнопка_интерфейса);
        }
        /// <summary>
        /// Выделить элемент в дереве
        /// </summary>
        private void Выделить_элемент_в_дереве()
        {
            if (Элемент_карты != null)
            {
                // Sets IsSelected on the map element when one is attached.
                Элемент_карты.IsSelected = true;
            }
        }
        /// <summary>
        /// ЛКМ по интерфейсу
        /// </summary>
        private void Интерфейс_Click(object sender, RoutedEventArgs e)
        {
            Выделить_элемент_в_дереве();
        }
        /// <summary>
        /// ЛКМ по устройству
        /// </summary>
        private void Устройство_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The parameter already has this type, so only a null argument fails this test.
            if (!(e is MouseButtonEventArgs аргументы_мыши))
            {
                return;
            }
            // Positions are measured relative to Поле_карты from the main window; without it the
            // drag does not start.
            var поле_карты = Данные.Главное_окно?.Окно_карта_сети?.Поле_карты;
            if (поле_карты == null)
            {
                return;
            }
            Выделить_элемент_в_дереве();
            первоначальная_позиция = аргументы_мыши.GetPosition(поле_карты);
            // Capturing the mouse keeps MouseMove events coming to this GroupBox even when the
            // pointer leaves its bounds.
            Элемент?.CaptureMouse();
        }
        /// <summary>
        /// Перемещение устройства
        /// </summary>
        private void Элемент_MouseMove(object sender, MouseEventArgs e)
        {
            // There is no button-up handler, so the first move with the left button released ends
            // the drag by releasing capture.
            if (e == null || e.LeftButton != MouseButtonState.Pressed)
            {
                Элемент?.ReleaseMouseCapture();
                return;
            }
            // Moves are ignored unless this element holds the capture, that is, unless a drag
            // began on it.
            if (Элемент == null || !Элемент.IsMouseCaptured)
            {
                return;
            }
            var поле_карты = Данные.Главное_окно?.Окно_карта_сети?.Поле_карты;
            if (поле_карты == null)
            {
                return;
            }
            // Example: previous point (100, 50), pointer now at (110, 47); the delta (10, -3) adds
            // 10 to Местоположение_x and subtracts 3 from Местоположение_y, and (110, 47) becomes
            // the new previous point.
            Point координаты = e.GetPosition(поле_карты);
            Местоположение_x += (координаты - первоначальная_позиция).X;
            Местоположение_y += (координаты - первоначальная_позиция).Y;
            первоначальная_позиция = координаты;
        }
        /// <summary>
        /// Базовый конструктор
        /// </summary>
        public Контрол_карты() { }
        /// <summary>
        /// Конструктор для элемента дерева
        /// </summary>
        public Контрол_карты(Элемент_дерева_карты элемент_карты)
        {
            // Position starts at 0, 0 before the visual is created, so the Canvas bindings first
            // place a device at the field's top-left corner.
            Местоположение_x = 0;
            Местоположение_y = 0;
            Инициализация_контрола(элемент_карты);
        }
        /// <summary>
        /// Событие изменения свойства
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Активировать событие изменения свойства
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
