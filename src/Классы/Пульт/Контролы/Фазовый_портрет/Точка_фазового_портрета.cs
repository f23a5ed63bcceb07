/*
 * Represents one point of a phase portrait, fed by two Параметр_фазового_портрета sources for X
 * and Y and tied to the Класс_фазового_портрета that owns it. When a source reports a new
 * Числовое_значение, the point rebuilds its DataPoint and keeps the other coordinate. It then
 * writes the point into the portrait's Точки at its own index in Лист_параметров, moves its label
 * there and asks for a throttled redraw. The label is a TextAnnotation styled from the portrait.
 * Editing mode stops both the sources and the portrait from taking new values.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using MViewer.LogService;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Wpf;
using Annotation = OxyPlot.Annotations.Annotation;

namespace MViewer.Классы.Пульт.Контролы.Фазовый_портрет
{
    [Serializable]
    public class Точка_фазового_портрета : INotifyPropertyChanged, IDisposable
    {
        public Параметр_фазового_портрета Параметр_x {
            get {
                return параметр_x;
            }
            // The handler is removed from the old source before the new one is subscribed, so only
            // the current source moves X. A null source leaves X as it is.
            set {
                Удалить_прошлое_событие_обновление_точки_x();
                параметр_x = value;
                if (параметр_x is not null)
                {
                    параметр_x.PropertyChanged += new PropertyChangedEventHandler(Обновить_точку_x);
                }
                NotifyPropertyChanged("Параметр_x");
            }
        }
        Параметр_фазового_портрета параметр_x;
        public Параметр_фазового_портрета Параметр_y {
            get {
                return параметр_y;
            }
            set {
                Удалить_прошлое_событие_обновление_точки_y();
                параметр_y = value;
                if (параметр_y is not null)
                {
                    параметр_y.PropertyChanged += new PropertyChangedEventHandler(Обновить_точку_y);
                }
                NotifyPropertyChanged("Параметр_y");
            }
        }
        Параметр_фазового_портрета параметр_y;
        [NonSerialized] [XmlIgnore]
        Класс_фазового_портрета текущий_фазовый_портрет;
        [XmlIgnore]
        public Класс_фазового_портрета Текущий_фазовый_портрет {
            get {
                return текущий_фазовый_портрет;
            }
            // Attaching a portrait replaces the label with one styled from it. Setting null keeps
            // the old label.
            set {
                текущий_фазовый_портрет = value;
                if (текущий_фазовый_портрет != null)
                {
                    Подпись = Новая_подпись();
                }
                NotifyPropertyChanged("Текущий_фазовый_портрет");
            }
        }
        public bool Редактирование {
            get {
                return редактирование;
            }
            // Passes the flag to both sources. Turning it on also puts the whole portrait into
            // editing; turning it off leaves the portrait's flag unchanged.
            set {
                редактирование = value;
                Разрешить_запретить_редактирование_параметров();
                NotifyPropertyChanged("Редактирование");
            }
        }
        bool редактирование;
        [XmlIgnore] [NonSerialized]
        TextAnnotation подпись;
        [XmlIgnore]
        public TextAnnotation Подпись {
            // The label is created on first read once a portrait is attached. Without a portrait
            // it stays null.
            get {
                if(подпись is null && Текущий_фазовый_портрет is not null)
                {
                    подпись = Новая_подпись();
                }
                return подпись;
            }
            set {
                подпись = value;
                NotifyPropertyChanged("Подпись");
            }
        }
        [XmlIgnore] [NonSerialized]
        DataPoint точка;
        [XmlIgnore]
        public DataPoint Точка {
            get {
                return точка;
            }
            set {
                точка = value;
                NotifyPropertyChanged("Точка");
                Обновить_точку_в_списке();
            }
        }
        public bool Y;
        public string Индекс {
            get {
                return индекс;
            }
            set {
                индекс = value;
                NotifyPropertyChanged("Индекс");
            }
        }
        string индекс;
        public string Заголовок {
            get {
                return заголовок;
            }
            set {
                заголовок = value;
                // Reading Подпись here can create the label, so the title reaches the label
                // whenever a portrait is attached.
                if(Подпись is not null)
                {
                    Подпись.Text = Заголовок;
                }
                NotifyPropertyChanged("Заголовок");
            }
        }
        string заголовок;
        /// <summary>
        /// The copy is bound to the given portrait but is not added to its list. Editing is copied
        /// before the portrait is attached, so it does not switch that portrait into editing.
        /// Подпись comes from this point's Новая_подпись, which uses the source portrait's style.
        /// Setting Точка finds the copy missing from the list and writes nothing. Заголовок comes
        /// last so its setter writes the text into the final label.
        /// </summary>
        public Точка_фазового_портрета Копия(Класс_фазового_портрета фазовый_портрет)
        {
            Точка_фазового_портрета точка = new Точка_фазового_портрета
            {
                Параметр_x = Параметр_x?.Копия(),
                Параметр_y = Параметр_y?.Копия(),
                Редактирование = Редактирование,
                Текущий_фазовый_портрет = фазовый_портрет,
                Подпись = Новая_подпись(),
                Точка = Точка,
                Y = Y,
                Индекс = Индекс,
                Заголовок = Заголовок
            };
            return точка;
        }
        void Удалить_прошлое_событие_обновление_точки_x()
        {
            if(параметр_x is null)
            {
                return;
            }
            try
            {
                параметр_x.PropertyChanged -= Обновить_точку_x;
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось удалить прошлое событие обновления точки x. Ошибка: {ex}");
            }
        }
        void Разрешить_запретить_редактирование_параметров()
        {
            if (параметр_x is not null)
            {
                параметр_x.Редактирование = редактирование;
            }
            if (параметр_y is not null)
            {
                параметр_y.Редактирование = редактирование;
            }
            if (редактирование && Текущий_фазовый_портрет is not null)
            {
                Текущий_фазовый_портрет.Редактирование = true;
            }
        }
        void Удалить_прошлое_событие_обновление_точки_y()
        {
            if (параметр_y is null)
            {
                return;
            }
            try
            {
                параметр_y.PropertyChanged -= Обновить_точку_y;
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось удалить прошлое событие обновления точки y. Ошибка: {ex}");
            }
        }
        /// <summary>
        /// Keeps the current Y, so (1, 2) with X now 5 becomes (5, 2). Nothing changes unless the
        /// portrait has a list and is not in editing mode.
        /// </summary>
        void Обновить_точку_x(object sender, PropertyChangedEventArgs e)
        {
            if (e?.PropertyName != "Числовое_значение" || параметр_x is null)
            {
                return;
            }
            if(Текущий_фазовый_портрет?.Лист_параметров is not null && !Текущий_фазовый_портрет.Редактирование)
            {
                Точка = new DataPoint(параметр_x.Числовое_значение, точка.Y);
            }
        }
        /// <summary>
        /// Keeps the current X, so (1, 2) with Y now 7 becomes (1, 7).
        /// </summary>
        void Обновить_точку_y(object sender, PropertyChangedEventArgs e)
        {
            if (e?.PropertyName != "Числовое_значение" || параметр_y is null)
            {
                return;
            }
            if (Текущий_фазовый_портрет?.Лист_параметров is not null && !Текущий_фазовый_портрет.Редактирование)
            {
                Точка = new DataPoint(точка.X, параметр_y.Числовое_значение);
            }
        }
        /// <summary>
        /// Moves the label to the point and puts it back at the same index in the annotations. This
        /// relies on labels having been added in list order. An index past the end is skipped.
        /// </summary>
        void Добавить_подпись_для_точки(int индекс_точки)
        {
            if(Подпись is null)
            {
                return;
            }
            Подпись.TextPosition = Точка;
            ElementCollection<Annotation> аннотации = Текущий_фазовый_портрет?.PlotModel?.Annotations;
            if(аннотации is not null && аннотации.Count > индекс_точки)
            {
                аннотации[индекс_точки] = Подпись;
            }
        }
        /// <summary>
        /// Overwrites the slot of Точки at this point's list position, so Точки must already hold
        /// an entry for that position. A point missing from the list, or past the end of Точки,
        /// changes nothing.
        /// </summary>
        void Обновить_точку_в_списке()
        {
            if (Текущий_фазовый_портрет?.Лист_параметров is null || текущий_фазовый_портрет?.Лист_параметров.Count <= 0)
            {
                return;
            }
            int индекс_точки = Текущий_фазовый_портрет.Лист_параметров.IndexOf(this);
            if (индекс_точки < 0 || Текущий_фазовый_портрет.Точки is null || Текущий_фазовый_портрет.Точки.Count <= индекс_точки)
            {
                return;
            }
            Добавить_подпись_для_точки(индекс_точки);
            Текущий_фазовый_портрет.Точки[индекс_точки] = Точка;
            Текущий_фазовый_портрет?.Обновить_график();
        }
        /// <summary>
        /// Returns null only without a portrait, since Цвет_шрифта is a Color value. The text comes
        /// from the stored title and the position from the current point. The label is offset by
        /// minus the marker size, cannot be selected and has no outline.
        /// </summary>
        TextAnnotation Новая_подпись()
        {
            if (Текущий_фазовый_портрет?.Цвет_шрифта is null)
            {
                return null;
            }
            TextAnnotation подпись = new TextAnnotation
            {
                TextColor = Текущий_фазовый_портрет.Цвет_шрифта.ToOxyColor(),
                Text = заголовок,
                FontSize = Текущий_фазовый_портрет.Размер_шрифта,
                TextPosition = точка,
                Offset = new ScreenVector(-1 * Текущий_фазовый_портрет.Размер_точек, -1 * Текущий_фазовый_портрет.Размер_точек),
                Selectable = false,
                StrokeThickness = 0,
            };
            return подпись;
        }
        /// <summary>
        /// Unsubscribes from both sources and drops them. The sources themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            Удалить_прошлое_событие_обновление_точки_x();
            Удалить_прошлое_событие_обновление_точки_y();
            параметр_x = null;
            параметр_y = null;
        }
        Точка_фазового_портрета()
        {
            if (Текущий_фазовый_портрет is null)
            {
                return;
            }
            Подпись = Новая_подпись();
            Точка = new DataPoint(DataPoint.Undefined.X, DataPoint.Undefined.Y);
        }
        /// <summary>
        /// Binds the point to a portrait without adding it to that portrait's list.
        /// </summary>
        public Точка_фазового_портрета(Класс_фазового_портрета Фазовый_портрет)
        {
            Текущий_фазовый_портрет = Фазовый_портрет;
            if (Текущий_фазовый_портрет is not null)
            {
                Подпись = Новая_подпись();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
