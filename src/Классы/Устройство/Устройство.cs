using System;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using MViewer.Base;
using MViewer.DeviceLogs.Models;
using MViewer.Design.Styles.Controls;
using MViewer.Классы.Приложение;
using MViewer.Классы.Дерево;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Устройство.Личное_меню;

using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Классы.Устройство
{
	/// <summary>
	/// Класс, описывающий одно устройство (конкретной инсталляции)
	/// </summary>
	[Serializable]
	public class Устройство : ViewModelBase
	{
		#region  - Constructor -

		/// <summary>
		/// Все коллекции создаются здесь, поэтому после любого конструктора свойства устройства не
		/// равны null.
		/// </summary>
		public Устройство(string name, ConnectionViewModel connection)
		{
			Название = name;
			ViewName = name;
			FullName = name;
			Ветви = new Нод_коллекция();
			Осцилл = new Класс_осциллографа();
			Параметры = new ObservableCollection<Parameter>();
			ЖурналСобытий = new Класс_журнала();
			ЛичноеМеню = new Класс_личного_меню();
			Connection = connection;
			Information = Locator.ServiceProvider.GetRequiredService<DeviceInformationViewModel>();

			Прогресс = new Прогресс_класс();
	        ОтображаемыеПараметры = new ObservableCollection<Parameter>();
	        СчитатьЗаписатьВсё = new Чтение_запись_всего();
		}

        public Устройство()
            : this(string.Empty)
        {
            // ViewName не сериализуется, поэтому после загрузки из файла он пустой и берётся из
            // Название, как только то станет известно.
            this.WhenAnyValue(x => x.Название)
                .Subscribe(название =>
                {
                    if (string.IsNullOrWhiteSpace(ViewName))
                    {
                        ViewName = Название;
                    }
                });
        }

		/// <summary>
		/// Каждое устройство получает своё соединение с настройками по умолчанию.
		/// </summary>
		public Устройство(string name)
            : this(name, new ConnectionViewModel())
		{
		}

		#endregion

		#region Public Properties
		/// <summary>
		/// Название устройства (типовое)
		/// </summary>
		[Reactive]
		public string Название { get; set; }

		/// <summary>
		/// Отображаемое имя устройства во вкладке приложения.
		/// </summary>
		[XmlIgnore, Reactive]
		public string ViewName { get; set; }
		/// <summary>
		/// Полное имя устройства; не сериализуется и задаётся равным имени в конструкторе.
		/// </summary>
		[XmlIgnore]
		public string FullName { get; set; }

		/// <summary>
		/// Ветви устройства
		/// </summary>
		[Reactive]
		public Нод_коллекция Ветви { get; set; }

      /// <summary>
      /// Настройки осциллографа
      /// </summary>
		[Reactive]
		public Класс_осциллографа Осцилл { get; set; }

		/// <summary>
		/// Параметры устройства/отображаемые в информации
		/// </summary>
		[Reactive]
		public ObservableCollection<Parameter> Параметры { get; set; }

		/// <summary>
		/// Журнал действия устройства
		/// </summary>
		[XmlElement("Журнал_событий"), Reactive]
		public Класс_журнала ЖурналСобытий { get; set; }
		/// <summary>
		/// Личное меню
		/// </summary>
		[XmlElement("Личное_меню"), Reactive]
		public Класс_личного_меню ЛичноеМеню { get; set; }

		/// <summary>
		/// Класс для установки и проверки установления соединения по выбранным параметрам
		/// </summary>
		[Reactive]
        public ConnectionViewModel Connection { get; set; }

		/// <summary>
		/// Информация об устройстве
		/// </summary>
		[XmlIgnore, Reactive]
		public DeviceInformationViewModel Information { get; set; }
        
		/// <summary>
		/// Прогресс ОПРОСА
		/// </summary>
		[XmlIgnore, Reactive]
		public Прогресс_класс Прогресс { get; set; }
        
		/// <summary>
		/// Текущие отображаемые параметры (в дереве)
		/// </summary>
		[XmlIgnore, Reactive]
		public ObservableCollection<Parameter> ОтображаемыеПараметры { get; set; }

		/// <summary>
		/// Класс, описывающий Считать, записать все...
		/// </summary>
		[XmlIgnore, Reactive]
		public Чтение_запись_всего СчитатьЗаписатьВсё { get; set; }

        /// <summary>
        /// Не сериализуется, поэтому после загрузки всегда false.
        /// </summary>
        [XmlIgnore, Reactive]
        public bool Непрерывное_обновление { get; set; }
        
        #endregion
	}
}
