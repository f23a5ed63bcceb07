/*
 * Represents a link between two map tree elements, drawn as a dashed blue Line in
 * Данные.Модель_карты_сети.Поле_контролов. Setting Связка_элементов first removes the line of a
 * previous complete pair, stores the new pair, and draws a new line only when both elements have a
 * Предыдущий_элемент. Each end coordinate is a MultiBinding through Точка_линии_связи_Converter
 * fed by the element itself, the Count of its parent's Элементы_дерева and the parent control's
 * position on that axis. As a result the line follows when the parent control moves or its sibling
 * list changes. The Line object itself is excluded from XML serialization.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using MViewer.Классы.Приложение;
using System.Xml.Serialization;
using System.ComponentModel;

namespace MViewer.Классы.Карта_сети
{
    /// <summary>
    /// Линия связи элементов контрола карты
    /// </summary>
    [Serializable()]
    public class Класс_линии_связи_элементов : INotifyPropertyChanged
    {
        /// <summary>
        /// Визуальная линия связи (для коллекции чилдренов коллекции поля контролов карты)
        /// </summary>
        [XmlIgnore]
        public Line Линия;
        private (Элемент_дерева_карты, Элемент_дерева_карты) связка_элементов;
        /// <summary>
        /// Связка элементов (элемент интерфейса и устройства)
        /// </summary>
        public (Элемент_дерева_карты, Элемент_дерева_карты) Связка_элементов
        {
            get => связка_элементов;
            set
            {
                // On the first assignment the stored pair is (null, null), so no removal happens;
                // afterwards the old line is taken off the field before the pair changes.
                if (связка_элементов.Item1 != null && связка_элементов.Item2 != null)
                {
                    Удалить_линию();
                }
                связка_элементов = value;
                // A line is drawn only when both elements have a Предыдущий_элемент, because each
                // end point is computed from the parent's control position and sibling list.
                if (связка_элементов.Item1?.Предыдущий_элемент != null && связка_элементов.Item2?.Предыдущий_элемент != null)
                {
                    Добавить_линию();
                }
                NotifyPropertyChanged(nameof(Связка_элементов));
            }
        }
        /// <summary>
        /// Удалить линию
        /// </summary>
        public void Удалить_линию()
        {
            if (Линия != null)
            {
                // Nothing is removed when the map model or its field is unavailable or the line is
                // not on the field.
                ObservableCollection<FrameworkElement> чилдрен = Данные.Модель_карты_сети?.Поле_контролов;
                if (чилдрен != null && чилдрен.Contains(Линия))
                {
                    чилдрен.Remove(Линия);
                }
            }
        }
        /// <summary>
        /// Привязка положения контрола (x или y)
        /// </summary>
        private static Binding Привязка_положения_контрола(Элемент_дерева_карты элемент, string Х_Y)
        {
            // Х_Y must be "x" or "y" to match the control properties; for example "x" gives the
            // path Контрол.Местоположение_x on the element passed in.
            return new Binding
            {
                Source = элемент,
                Path = new PropertyPath("Контрол.Местоположение_" + Х_Y),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязка элемента
        /// </summary>
        private static Binding Привязка_элемента(Элемент_дерева_карты элемент)
        {
            // No Path is set, so the converter receives the element object itself.
            return new Binding
            {
                Source = элемент,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязка кол-ва элементов
        /// </summary>
        private static Binding Привязка_количества_элементов(Коллекция_элементов_карты элементы)
        {
            // ObservableCollection raises PropertyChanged for Count, so adding or removing a
            // sibling re-evaluates the line point.
            return new Binding
            {
                Source = элементы,
                Path = new PropertyPath("Count"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }
        /// <summary>
        /// Привязка точки линии для многозначного конвертера
        /// </summary>
        private static MultiBinding Привязка_точки_линии(Элемент_дерева_карты элемент, string Х_Y)
        {
            // Returns null for an element without a parent or without a parent list;
            // Добавить_линию then leaves that coordinate unbound.
            var элементы_родителя = элемент?.Предыдущий_элемент?.Элементы_дерева;
            if (элементы_родителя == null)
            {
                return null;
            }
            var конвертер = new Точка_линии_связи_Converter();
            // The converter receives values in the order of Bindings: the element, the sibling
            // count, then the parent control's coordinate on the axis given by ConverterParameter.
            return new MultiBinding
            {
                Converter = конвертер,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ConverterParameter = Х_Y,
                Mode = BindingMode.OneWay,
                Bindings = { Привязка_элемента(элемент), Привязка_количества_элементов(элементы_родителя), Привязка_положения_контрола(элемент.Предыдущий_элемент, Х_Y) }
            };
        }
        /// <summary>
        /// Добавить линию на поле карты
        /// </summary>
        private void Добавить_линию()
        {
            ObservableCollection<FrameworkElement> должен_быть_n_элементом = Данные.Модель_карты_сети?.Поле_контролов;
            // Without a field nothing is created and Линия keeps its previous value.
            if (должен_быть_n_элементом == null)
            {
                return;
            }
            Линия = new Line
            {
                Stroke = new SolidColorBrush(Colors.DeepSkyBlue),
                StrokeThickness = 2
            };
            // Dash lengths scale by StrokeThickness, so 3 and 1 give a 6-unit dash and a 2-unit
            // gap at thickness 2.
            Линия.StrokeDashArray.Add(3.0);
            Линия.StrokeDashArray.Add(1);
            // Item1 supplies the X1/Y1 end and Item2 the X2/Y2 end.
            var многозначная_привязка_1x = Привязка_точки_линии(Связка_элементов.Item1, "x");
            if (многозначная_привязка_1x != null)
            {
                Линия.SetBinding(Line.X1Property, многозначная_привязка_1x);
            }
            var многозначная_привязка_1y = Привязка_точки_линии(Связка_элементов.Item1, "y");
            if (многозначная_привязка_1y != null)
            {
                Линия.SetBinding(Line.Y1Property, многозначная_привязка_1y);
            }
            var многозначная_привязка_2x = Привязка_точки_линии(Связка_элементов.Item2, "x");
            if (многозначная_привязка_2x != null)
            {
                Линия.SetBinding(Line.X2Property, многозначная_привязка_2x);
            }
            var многозначная_привязка_2y = Привязка_точки_линии(Связка_элементов.Item2, "y");
            if (многозначная_привязка_2y != null)
            {
                Линия.SetBinding(Line.Y2Property, многозначная_привязка_2y);
            }
            должен_быть_n_элементом.Add(Линия);
        }
        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public Класс_линии_связи_элементов() { }
        /// <summary>
        /// Конструктор связки двух элементов
        /// </summary>
        public Класс_линии_связи_элементов(Элемент_дерева_карты элемент_1, Элемент_дерева_карты элемент_2)
        {
            // Assigning through the property draws the line at once when both elements already
            // have parents and the field exists.
            Связка_элементов = (элемент_1, элемент_2);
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
