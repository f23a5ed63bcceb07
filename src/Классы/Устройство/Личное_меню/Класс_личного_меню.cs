using MViewer.Классы.Дерево;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace MViewer.Классы.Устройство.Личное_меню
{
    [Serializable]
    public class Класс_личного_меню : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Возможна ли вставка пункта личное меню
        /// </summary>
        public Boolean Вставить_активна
        {
            get
            {
                // The getter ANDs the stored flag with clipboard contents and personal-menu
                // selection, so setting true does not by itself enable paste.
                return Скопированные_ветви != null && Скопированные_ветви.Count > 0 && _isPersonalMenuSelected && _isPaste;
            }
            set
            {
                // Change notification is raised only for this property; if the clipboard or
                // Выбрано_личное_меню changes, bindings refresh only after this setter is called
                // again.
                _isPaste = value;
                NotifyPropertyChanged("Вставить_активна");
            }
        }
        private bool _isPaste;

        /// <summary>
        /// Возможно ли добавление пункта
        /// </summary>
        public bool Добавить_активна 
		{
			get
			{
				// Adding is possible only while the personal menu is the selected tree.
				return _isPersonalMenuSelected && _isAdd;
			}
			set
			{
				_isAdd = value;
				NotifyPropertyChanged("Добавить_активна");
			}
		}
        private bool _isAdd;

        /// <summary>
        /// Пункты личного меню
        /// </summary>
        public Нод_коллекция Пункты { get; set; }

        /// <summary>
        /// Список поисковых ветвей 
        /// </summary>
        public Нод_коллекция Поисковые_пункты { get; set; }

        /// <summary>
        /// Скопированные или вырезанные ветви
        /// </summary>
        public Нод_коллекция Скопированные_ветви { get; set; }

        /// <summary>
        /// Пункт, выбранным образом в личном меню
        /// </summary>
        [XmlIgnore]
        public Node Выделенный_пункт_личного_меню { get; set; }
        
        /// <summary>
        /// Пункт, выбранным образом в основном меню
        /// </summary>
        [XmlIgnore]
        public Node Выделенный_пункт_основного_меню { get; set; }

        /// <summary>
        /// можно ли отправить пункт личного меню в пульт
        /// </summary>
        public bool На_пульт_активна
        {
            get
            {
                // Sending to the device also requires copy to be enabled and a current control to
                // exist; the setter only controls the last term.
                return _isCopy && Приложение.Данные.Текущий_контрол != null && _isOnPult;
            }
            set
            {
                
                _isOnPult = value;
                NotifyPropertyChanged("На_пульт_активна");
            }
        }
        private bool _isOnPult;

        /// <summary>
        /// можно ли вырезать ветку или пункт
        /// </summary>
        public bool Вырезать_активна
        {
            get
            {
                // Cutting, like adding and pasting, is tied to the personal menu being selected.
                return _isPersonalMenuSelected && _isCut;
            }
            set
            {
                _isCut = value;
                NotifyPropertyChanged("Вырезать_активна");
            }
        }
        private bool _isCut;

        /// <summary>
        /// можно ли отправить пункт личного меню в журнал
        /// пункт личного меню - параметр
        /// </summary>
        public bool В_журнал_активна
        {
            get
            {
                return _isOnLog;
            }
            set
            {
                _isOnLog = value;
                NotifyPropertyChanged("В_журнал_активна");
            }
        }
        private bool _isOnLog;

        /// <summary>
        /// можно ли вывести на график
        /// </summary>
        public bool На_график_активна
        {
            get
            {
                return _isOnChart;
            }
            set
            {
                _isOnChart = value;
                NotifyPropertyChanged("На_график_активна");
            }
        }
        private bool _isOnChart;

        /// <summary>
        /// можно ли копировать пункт
        /// </summary>
        public bool Копировать_активна
        {
            get
            {
                return _isCopy;
            }
            set
            {
                _isCopy = value;
                NotifyPropertyChanged("Копировать_активна");
            }
        }
        private bool _isCopy;


        /// <summary>
        /// Выбрано личное меню в дереве? Или же основное меню?
        /// </summary>
        public bool Выбрано_личное_меню
        {
            get
            {
                return _isPersonalMenuSelected;
            }
            set
            {
                _isPersonalMenuSelected = value;
                NotifyPropertyChanged("Выбрано_личное_меню");
            }
        }
        private bool _isPersonalMenuSelected;

        public Класс_личного_меню()
        {
            this.Пункты = new Нод_коллекция();
            this.Поисковые_пункты = new Нод_коллекция();
            // Flags are assigned through the setters so each raises PropertyChanged;
            // Скопированные_ветви is still null here, so paste stays disabled regardless of the
            // flag.
            Вставить_активна = false;
            Выбрано_личное_меню = false;
			// Copy starts enabled, which also lets На_пульт_активна become true once its own flag
			// and a current control are set.
			Копировать_активна = true;
			Вырезать_активна = false;
			На_пульт_активна = false;
			В_журнал_активна = false;
            Скопированные_ветви = new Нод_коллекция();
            Добавить_активна = false;
		}

        /// <summary>
        /// Same defaults as the parameterless constructor except the initial personal-menu
        /// selection; the parameterless one is kept for XML deserialization.
        /// </summary>
        public Класс_личного_меню(bool personalMenuIsSelected)
        {
            this.Пункты = new Нод_коллекция();
            this.Поисковые_пункты = new Нод_коллекция();
            Вставить_активна = false;
            Выбрано_личное_меню = personalMenuIsSelected;
            Копировать_активна = true;
            Вырезать_активна = false;
            На_пульт_активна = false;
            В_журнал_активна = false;
            Скопированные_ветви = new Нод_коллекция();
            Добавить_активна = false;
        }
    }
}
