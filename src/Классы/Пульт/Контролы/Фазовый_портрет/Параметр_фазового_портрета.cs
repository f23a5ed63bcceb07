/*
 * Wraps a device Parameter as one coordinate source of a phase-portrait point. It subscribes to
 * the parameter's PropertyChanged and copies its Числовое_значение into its own, and its own
 * notification is what Точка_фазового_портрета listens for. While Редактирование is true, incoming
 * values are ignored and the edited value stays.
 */
using System;
using System.ComponentModel;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;

namespace MViewer.Классы.Пульт.Контролы.Фазовый_портрет
{
    [Serializable]
    public class Параметр_фазового_портрета : INotifyPropertyChanged, IDisposable
    {
        public bool Запись_разрешена {
            get {
                return запись_разрешена;
            }
            set {
                запись_разрешена = value;
                NotifyPropertyChanged("Запись_разрешена");
            }
        }
        bool запись_разрешена;
        public bool Чтение_разрешено {
            get {
                return чтение_разрешено;
            }
            set {
                чтение_разрешено = value;
                NotifyPropertyChanged("Чтение_разрешено");
            }
        }
        bool чтение_разрешено;
        public Parameter Параметр_точки {
            get {
                return параметр_точки;
            }
            set {
                // The old subscription is removed before the new parameter is stored, so a wrapper
                // never listens to two parameters at once.
                Удалить_прошлое_событие_обновления_точки();
                параметр_точки = value;
                Установить_свойства_нового_параметра_фазового_портрета();
                NotifyPropertyChanged("Параметр_точки");
            }
        }
        Parameter параметр_точки;
        public double Числовое_значение {
            get {
                return числовое_значение;
            }
            set {
                // NaN becomes 0; infinities pass through unchanged.
                числовое_значение = double.IsNaN(value) ? 0 : value;
                NotifyPropertyChanged("Числовое_значение");
            }
        }
        double числовое_значение;
        public bool Редактирование;
        /// <summary>
        /// The copy refers to the same Parameter object and adds its own handler, so the original
        /// and the copy both follow it. Числовое_значение is assigned after Параметр_точки, so the
        /// copy ends with the source's value.
        /// </summary>
        public Параметр_фазового_портрета Копия()
        {
            Параметр_фазового_портрета фазовый_портрет = new Параметр_фазового_портрета
            {
                Параметр_точки = Параметр_точки,
                Редактирование = Редактирование,
                Числовое_значение = Числовое_значение,
                Запись_разрешена = Запись_разрешена,
                Чтение_разрешено = Чтение_разрешено
            };
            return фазовый_портрет;
        }
        void Удалить_прошлое_событие_обновления_точки()
        {
            if(параметр_точки is null)
            {
                return;
            }
            try
            {
                // A new delegate over the same instance method compares equal to the one added
                // earlier, so this removes that subscription.
                параметр_точки.PropertyChanged -= new PropertyChangedEventHandler(Обновить_точку);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось удалить прошлое событие обновления точки. Ошибка: {ex}");
            }
        }
        void Установить_свойства_нового_параметра_фазового_портрета()
        {
            if(параметр_точки is null)
            {
                return;
            }
            параметр_точки.PropertyChanged += new PropertyChangedEventHandler(Обновить_точку);
            MViewer.Пульт пульт = MainWindow.Окно_пульта;
            if(пульт is not null)
            {
                пульт.Привязка_свойств_текущего_параметра_фазового_портрета();
            }
            // Assigning the value to itself lets any notification from the parameter's setter
            // reach the handler subscribed above and pull in the current value.
            параметр_точки.Числовое_значение = параметр_точки.Числовое_значение;
        }
        void Обновить_точку(object sender, PropertyChangedEventArgs e)
        {
            // Only Числовое_значение changes are mirrored, and none are mirrored during editing.
            if(e?.PropertyName == "Числовое_значение" && !Редактирование && параметр_точки is not null)
            {
                Числовое_значение = параметр_точки.Числовое_значение;
            }
        }
        /// <summary>
        /// Removes the subscription but keeps the parameter reference.
        /// </summary>
        public void Dispose()
        {
            if (параметр_точки is null)
            {
                return;
            }
            try
            {
                параметр_точки.PropertyChanged -= new PropertyChangedEventHandler(Обновить_точку);
            }
            catch (Exception ex)
            {
                Logger.Error($"Не удалось удалить событие обновления точки. Ошибка: {ex}");
            }
        }
        public Параметр_фазового_портрета()
        {
            Чтение_разрешено = true;
            Запись_разрешена = true;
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
