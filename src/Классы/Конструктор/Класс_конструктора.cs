/*
 * Holds the state of one constructor build: the source lines, the list array, the parameter count,
 * the new device, the project, parameter and version paths, and the name, version and description.
 * Only the Excel-table option raises PropertyChanged; the other members are plain fields that
 * change silently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Дерево;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Windows;
using MViewer.Классы.Приложение;
using NuGet.Packaging;

namespace MViewer.Классы.Конструктор
{
    [Serializable]
    public class Класс_конструктора : INotifyPropertyChanged
    {
        /// <summary>
        /// Успешное завершение сборки
        /// </summary>
        public bool Успешно;
        /// <summary>
        /// Исходный файл
        /// </summary>
        public List<string> DFI;
        public bool Старая_версия;
        public List<string>[] Лист;
        /// <summary>
        /// Количество параметров в списке
        /// </summary>
        public int Количество_параметров;

        private bool создать_таблицу_Excel;
        public bool Создать_таблицу_Excel
        {
            get { return создать_таблицу_Excel; }
            set
            {
                создать_таблицу_Excel = value;
                NotifyPropertyChanged("Создать_таблицу_Excel");
            }
        }
       
        public Устройство.Устройство Новое_устройство;
        public string Путь_к_проекту;
        public string Путь_к_параметрам;
        public string Путь_к_версии;
        public string Название;
        public string Версия;
        public string Описание;

        
        /// <summary>
        /// Resets the build inputs and results to null, zero or empty strings. Успешно,
        /// Старая_версия and Создать_таблицу_Excel are left as they are, so the Excel choice
        /// survives a reset.
        /// </summary>
        public void Clear()
        {
            DFI = null;
            Лист = null;
            Количество_параметров = 0;
            Новое_устройство = null;
            Путь_к_проекту = String.Empty;
            Путь_к_параметрам = String.Empty;
            Путь_к_версии = String.Empty;
            Название = String.Empty;
            Версия = String.Empty;
            Описание = String.Empty;
        }
        #region Интерфейс INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name, only when a handler is attached.
        /// </summary>
        protected void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
