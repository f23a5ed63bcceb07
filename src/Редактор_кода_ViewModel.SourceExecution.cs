/*
 * Turns the editor's source files into a program that runs inside the application. Each source
 * text passes through a chain of rewrites. First, catalog entries for parameters and controls are
 * replaced by their code. Next, `[#device;name#]` and `[*name*]` markers become indexed accesses
 * into the application's device and control collections. A using line for this namespace is then
 * prepended, and the start class is given IDisposable, Dispose and a constructor. The rewritten
 * sources are compiled in memory against the loaded and referenced assemblies. The start class is
 * then constructed on its own thread and disposed when its constructor returns. Assigning
 * Код_в_работе drives the whole cycle: it aborts a live program thread and, when true, compiles
 * and runs again.
 */
using MViewer.Классы.Приложение;
using MViewer.Классы.Редактор_кода;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using MViewer.Классы.Пульт;
using MViewer.Классы.Устройство.Параметр;
using MViewer.LogService;


namespace MViewer
{
    /// <summary>
    /// ViewModel окна редактора кода
    /// </summary>
    public partial class Редактор_кода_ViewModel : INotifyPropertyChanged
    {
        #region ViewModel - Свойства исходников

        /// <summary>
        /// Поток, в котором выполняется запущенная программа
        /// </summary>
        public Thread Поток_программы;


        /// <summary>
        /// Список переменных программы
        /// </summary>
        public ObservableCollection<Переменная_в_коде> Переменные { get; set; }


        /// <summary>
        /// Отображаемый список директорий и файлов с исходным кодом программы
        /// </summary>
        public Файл_кода Список_файлов { get; set; }


        /// <summary>
        /// Список методов для параметров
        /// </summary>
        public ObservableCollection<Класс_метода> Список_методов_параметров { get; set; } 

        /// <summary>
        /// Список методов (и их описаний) для работы с контролами
        /// </summary>
        public ObservableCollection<Класс_метода> Список_методов_контролов { get; set; }


        /// <summary>
        /// Список свойств для параметров
        /// </summary>
        public ObservableCollection<Класс_свойства> Список_свойств_параметров { get; set; }


        /// <summary>
        /// Список свойств (и их описаний) для работы с контролами
        /// </summary>
        public ObservableCollection<Класс_свойства_контрола> Список_свойств_контролов { get; set; }


        /// <summary>
        /// Список событий (и их описаний) для работы с параметрами
        /// </summary>
        public ObservableCollection<Класс_события> Список_событий_параметров { get; set; }


        /// <summary>
        /// Список событий (и их описаний) для работы с контролом на мнемосхеме
        /// </summary>
        public ObservableCollection<Класс_события> Список_событий_контролов { get; set; }



        /// <summary>
        /// Поле текстового вывода результата работы кода
        /// </summary>
        public string Текст_вывода
        {
            get => _текст_вывода;
            // Written by the compile step, by the marker rewrites when a name is not found, and by
            // the run step. It is also cleared from the program thread in
            // Окончание_потока_программы, so change notification can be raised on that thread.
            set
            {
                _текст_вывода = value;
                NotifyPropertyChanged("Текст_вывода");
            }
        }
        private string _текст_вывода;


        /// <summary>
        /// Название класса, выполняющегося при запуске кода
        /// </summary>
        public string Стартовый_класс
        {
            get => _стартовый_класс;
            set
            {
                // Used two ways. Сделать_стартовый_класс_IDisposable searches the source for
                // "class" plus this value with blanks removed. Запустить_код(CompilerResults)
                // passes it to Module.GetType, which expects the full type name, so a class
                // declared inside a namespace must be given with its namespace prefix.
                _стартовый_класс = value;
                NotifyPropertyChanged("Стартовый_класс");
            }
        }
        private string _стартовый_класс;


        /// <summary>
        /// Код в работе
        /// </summary>
        public bool Код_в_работе
        {
            get => _код_в_работе;
            // Every assignment calls Запустить_код(), including assigning false or the same value
            // again. That call aborts any live program thread first and only then compiles and
            // starts anew if the new value is true. Компиляция and Окончание_потока_программы
            // assign false here, which re-enters Запустить_код() without compiling.
            set
            {
                // Stored before the restart because Запустить_код() reads the backing field, not
                // the property, to decide whether to compile.
                _код_в_работе = value;
                NotifyPropertyChanged("Код_в_работе");
                Запустить_код();
            }
        }
        private bool _код_в_работе;

        #endregion


        #region ViewModel - Методы исходников

        /// <summary>
        /// Инициализация списков методов и свойств для свойств/методов кода
        /// </summary>
        private void Инициализация_списков()
        {
            // Builds the catalogs used both for the hint popup and for source rewriting. Every
            // entry is later handed to Заменить_в_коде in Обработанные_методы_свойства_кода.
            // Control properties that carry a Тип_контрола list are offered in hints only for
            // controls of those types; Выдать_подсказки_контролов also offers entries whose list
            // is null. This method is called once from the constructor, before the file tree is
            // imported.
            this.Переменные = new ObservableCollection<Переменная_в_коде>();


            // Список методов
            Список_методов_параметров = new ObservableCollection<Класс_метода>()
            {
                new Класс_метода(
                    "В очередь на чтение",
                    "В_очередь_на_чтение()",
                    "В_очередь_на_чтение(",
                    "В_очередь_на_чтение()",
                    new List<string> { GetType().Namespace + ".Классы.Приложение" }),

                new Класс_метода(
                    "В очередь на запись",
                    "В_очередь_на_запись(\"\")",
                    "В_очередь_на_запись(",
                    "В_очередь_на_запись(\"Строка\")",
                    new List<string> { GetType().Namespace + ".Классы.Приложение" }),
            };


            // Выдаваемые свойства параметров
            Список_свойств_параметров = new ObservableCollection<Класс_свойства>
            {

                new Класс_свойства (
                    "string | Текстовое значение параметра",
                    "Текстовое_значение",
                    "Значение_и_формат.Значение.Текущий_элемент",
                    "Значение параметра, отображаемое в таблице",
                    null),

                new Класс_свойства (
                    "double | Числовое значение параметра",
                    "Числовое_значение",
                    "Числовое_значение",
                    "Значение параметра в формате double",
                    null),

                new Класс_свойства (
                    "double | Цвет шрифта параметра",
                    "Цвет_шрифта_параметра",
                    "Шрифт.Цвет",
                    "Значение параметра в формате SolidColorBrush",
                    new List<string> { "System.Windows.Media" }),
            };


            // Методы контролов
            Список_методов_контролов = new ObservableCollection<Класс_метода>()
            {
                new Класс_метода(
                    "Выполнить в графическом потоке",
                    "В_графическом_потоке({});",
                    "System.Windows.Application.Current.Dispatcher.Invoke(() => ",
                    "В_графическом_потоке({здесь пишем блок кода, выполняемый только в графическом потоке});",
                    new List<string> {"System.Windows.Threading"}),

                new Класс_метода(
                    "Считать ячейку из Excel по ключу",
                    "Считать_ячейку_Excel_по_ключу(,,);",
                    "Считать_ячейку_Excel_по_ключу(",
                    "Считать_ячейку_Excel_по_ключу(IWorkbook excelКнига, string ключ, int индексЯчейки = 0)",
                     new List<string> { GetType().Namespace + ".Классы.Приложение" }),

                new Класс_метода(
                    "Записать в ячейку Excel по ключу",
                    "Записать_в_ячейку_Excel_по_ключу(,,,);",
                    "Записать_в_ячейку_Excel_по_ключу(",
                    "Считать_ячейку_Excel_по_ключу(IWorkbook excelКнига, string ключ, string значение, int индексЯчейки = 0)",
                     new List<string> { GetType().Namespace + ".Классы.Приложение" }),
            };


            // Свойства контролов
            Список_свойств_контролов = new ObservableCollection<Класс_свойства_контрола>
            {
                // Общие
                new Класс_свойства_контрола(
                    "double| Ширина", 
                    "Ширина", 
                    "Ширина", 
                    "Ширина контрола"),

                new Класс_свойства_контрола(
                    "double| Высота", 
                    "Высота",
                    "Высота", 
                    "Высота контрола"),

                new Класс_свойства_контрола(
                    "double| Угол поворота", 
                    "Угол_поворота", 
                    "Угол_поворота", 
                    "Угол поворота"),

                new Класс_свойства_контрола(
                    "double| Размер шрифта", 
                    "Размер_шрифта",
                    "Размер_шрифта", 
                    "Размер шрифта подписей контрола"),

                new Класс_свойства_контрола(
                    "double| Позиция X", 
                    "Позиция_x",
                    "Позиция_x", 
                    "Смещение по Х"),

                new Класс_свойства_контрола(
                    "double| Позиция Y", 
                    "Позиция_y", 
                    "Позиция_y", 
                    "Смещение по Y"),

                new Класс_свойства_контрола(
                    "string| Подпись", 
                    "Подпись", 
                    "Подпись",
                    "Подпись контрола",
                    null,
                    false,
                    new List<Тип_контрола>
                    {
                        Тип_контрола.Кнопка,
                        Тип_контрола.Лампочка,
                        Тип_контрола.Лампочка_1,
                        Тип_контрола.Тумблер,
                        Тип_контрола.Подпись,
                        Тип_контрола.Группа,
                        Тип_контрола.Системная_команда,
                    }),

                new Класс_свойства_контрола(
                    "SolidColorBrush| Основной цвет", 
                    "Основной_цвет", 
                    "Цвет",
                    "Основной цвет контрола (Выполнять в графическом потоке!)",
                    new List<string> { "System.Windows.Media" },
                    false,
                    new List<Тип_контрола>
                    {
                        Тип_контрола.Кнопка,
                        Тип_контрола.Лампочка,
                        Тип_контрола.Лампочка_1,
                        Тип_контрола.Тумблер,
                        Тип_контрола.Стрелочный,
                        Тип_контрола.Слайдер,
                        Тип_контрола.Прогрессбар,
                        Тип_контрола.Линейка,
                        Тип_контрола.Группа
                    }),

                new Класс_свойства_контрола(
                    "double| Минимум", 
                    "Минимум", 
                    "Минимум", 
                    "Минимум",
                    null, 
                    false,
                    new List<Тип_контрола>
                    {
                        Тип_контрола.Число,
                        Тип_контрола.Стрелочный,
                        Тип_контрола.Слайдер,
                        Тип_контрола.Прогрессбар,
                        Тип_контрола.Линейка
                    }),

                new Класс_свойства_контрола(
                    "double| Максимум", 
                    "Максимум", 
                    "Максимум", 
                    "Максимум",
                    null, 
                    false,
                    new List<Тип_контрола>
                    {
                        Тип_контрола.Число,
                        Тип_контрола.Стрелочный,
                        Тип_контрола.Слайдер,
                        Тип_контрола.Прогрессбар,
                        Тип_контрола.Линейка
                    }),

                new Класс_свойства_контрола(
                    "double| Инкремент", 
                    "Инкремент", 
                    "Инкремент", 
                    "Инкремент",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Число }),

                // Индивидуальные
                new Класс_свойства_контрола(
                    "double| ProgressValue", 
                    "ProgressValue", 
                    "Value", 
                    "Отображаемая величина", 
                    new List<string> { "System.Windows.Controls.Primitives", GetType().Namespace + ".Классы.Приложение" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Прогрессбар, Тип_контрола.Слайдер,}),

                new Класс_свойства_контрола(
                    "double| CurrentValue", 
                    "CurrentValue", 
                    "CurrentValue", 
                    "Показание стрелочного индикатора", 
                    new List<string> { "CircularGauge", GetType().Namespace + ".Классы.Приложение" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Стрелочный }),

                new Класс_свойства_контрола(
                    "double| NumValue", 
                    "NumValue", 
                    "Value", 
                    "Значение текстового поля", 
                    new List<string> { "System.Windows.Controls.Primitives", "Xceed.Wpf.Toolkit", GetType().Namespace + ".Классы.Приложение" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Число }),

                new Класс_свойства_контрола(
                    "double| UpdateValueOnEnterKey", 
                    "UpdateValueOnEnterKey", 
                    "UpdateValueOnEnterKey", 
                    "Обновлять значение по нажатию Enter", 
                    new List<string> { "System.Windows.Controls.Primitives", "Xceed.Wpf.Toolkit", GetType().Namespace + ".Классы.Приложение" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Число }),

                new Класс_свойства_контрола(
                    "double| Записываемое значение (первого параметра)", 
                    "Записываемое_значение", 
                    "Параметры_контрола[0].Записываемое_значение",
                    "Записываемое значение первого параметра",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер, Тип_контрола.Кнопка }),

                new Класс_свойства_контрола(
                    "double| Записываемое значение в исходном положении (первого параметра)", 
                    "Записываемое_2_значение", 
                    "Параметры_контрола[0].Записываемое_значение_2",
                    "Записываемое значение в исходном положении первого параметра",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "double| Сбрасываемое значение (первого параметра)", 
                    "Сбрасываемое_значение", 
                    "Параметры_контрола[0].Значение_сброса", 
                    "Сбрасываемое значение первого параметра",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер, Тип_контрола.Кнопка }),

                new Класс_свойства_контрола(
                    "double| Сбрасываемое значение в исходном положении (первого параметра)", 
                    "Сбрасываемое_2_значение", 
                    "Параметры_контрола[0].Значение_сброса_2",
                    "Сбрасываемое значение в исходном положении первого параметра", 
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "bool| Осуществлять сброс (первого параметра)", 
                    "Осуществлять_сброс", 
                    "Параметры_контрола[0].Осуществлять_сброс", 
                    "Осуществлять сброс первого параметра",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер, Тип_контрола.Кнопка }),

                new Класс_свойства_контрола(
                    "bool| Осуществлять сброс в исходном положении (первого параметра)", 
                    "Осуществлять_2_сброс", 
                    "Параметры_контрола[0].Осуществлять_сброс_2",
                    "Осуществлять сброс в исходном положении первого параметра", 
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "SolidColorBrush| Цвет в исходном состоянии*", 
                    "Исходный_цвет", 
                    "Цвет_2", 
                    "Цвет тумблеров в исходном состоянии (Выполнять в графическом потоке!)",
                    new List<string> { "System.Windows.Media" },
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "string| Подпись в исходном состоянии", 
                    "Исходная_подпись", 
                    "Подпись_2", 
                    "Подпись тумблеров в исходном состоянии", 
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "double| Цена деления", 
                    "Цена_деления", 
                    "Цена_деления", "Цена деления",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Слайдер }),

                new Класс_свойства_контрола(
                    "double| Шаг кнопок", 
                    "Шаг_кнопок", 
                    "Шаг_кнопок", 
                    "Шаг кнопок",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Слайдер }),

                new Класс_свойства_контрола(
                    "bool| Вертикальный", 
                    "Вертикальный",
                    "Вертикальный", 
                    "Вертикальный", 
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Слайдер }),

                new Класс_свойства_контрола(
                    "ObservableCollection<string>| Источник данных", 
                    "Источник_данных",
                    "ItemsSource", 
                    "Источник данных",
                    new List<string> { "System.Windows.Controls", "System.Collections.ObjectModel" },
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Выпадающий_список, Тип_контрола.Список_UNION }),

                new Класс_свойства_контрола(
                    "string| Выбранный элемент", 
                    "Выбранный_элемент", 
                    "SelectedItem", 
                    "Выбранный элемент",
                    new List<string> { "System.Windows.Controls" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Выпадающий_список, Тип_контрола.Список_UNION }),

                new Класс_свойства_контрола("int| Индекс выбранного элемента", 
                    "Индекс_выбранного_элемента", 
                    "SelectedIndex", 
                    "Индекс выбранного элемента",
                    new List<string> { "System.Windows.Controls" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Выпадающий_список, Тип_контрола.Список_UNION }),

                new Класс_свойства_контрола(
                    "Color| Цвет линии", 
                    "Цвет_линии",
                    "Данные_фазового_портрета.Цвет_линии", 
                    "Цвет линии",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "ushort| Толщина линии", 
                    "Толщина_линии", 
                    "Данные_фазового_портрета.Толщина_линии", 
                    "Толщина линии",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "ushort| Размер точек", 
                    "Размер_точек", 
                    "Данные_фазового_портрета.Размер_точек", 
                    "Размер точек",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "Color| Цвет шрифта", 
                    "Цвет_шрифта_контрола", 
                    "Цвет_сетки", 
                    "Размер точек",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Прогрессбар }),

                new Класс_свойства_контрола(
                    "Color| Цвет текста меток", 
                    "Цвет_текста_меток",
                    "Данные_фазового_портрета.Цвет_шрифта", 
                    "Цвет шрифта меток", 
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "ushort| Размер шрифта меток", 
                    "Размер_шрифта_меток",
                    "Данные_фазового_портрета.Размер_шрифта", 
                    "Размер шрифта меток",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "bool| Отображать сетку", 
                    "Отображать_сетку", 
                    "Данные_фазового_портрета.Отображать_сетку", 
                    "Отображать сетку",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет}),

                new Класс_свойства_контрола(
                    "bool| Отображение сетки", 
                    "Отображение_сетки", 
                    "Отображать_сетку", 
                    "Отображение сетки",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.График }),

                new Класс_свойства_контрола(
                    "Color| Цвет сетки", 
                    "Цвет_сетки", 
                    "Данные_фазового_портрета.Цвет_сетки", 
                    "Цвет сетки",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Фазовый_портрет }),

                new Класс_свойства_контрола(
                    "Color| Сетка графика", 
                    "Сетка_графика", 
                    "Цвет_сетки", 
                    "Сетка графика",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.График }),

                new Класс_свойства_контрола(
                    "TimeSpan| Отрезок времени", 
                    "Отрезок_времени", 
                    "Ограничение_времени_графика", 
                    "Отрезок времени",
                    null, false,
                    new List<Тип_контрола>{ Тип_контрола.График }),

                new Класс_свойства_контрола(
                    "double| Частота анимации", 
                    "Частота_анимации", 
                    "Данные_анимированного_изображения.Максимальная_частота",
                    "Частота анимации",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Анимация }),

                new Класс_свойства_контрола(
                    "double| Значение в прямом направлении", 
                    "Значение_в_прямом_направлении",
                    "Данные_анимированного_изображения.Макс_прямое_значение", 
                    "Значение в прямом направлении",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Анимация }),

                new Класс_свойства_контрола(
                    "double| Значение в обратном направлении", 
                    "Значение_в_обратном_направлении",
                    "Данные_анимированного_изображения.Макс_обратное_значение",
                    "Значение в обратном направлении",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Анимация }),

                new Класс_свойства_контрола(
                    "double| Нейтральное значение", 
                    "Нейтральное_значение",
                    "Данные_анимированного_изображения.Нейтральное_значение", 
                    "Нейтральное значение",
                    null, 
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Анимация }),

                new Класс_свойства_контрола(
                    "double| Значение срабатывания", 
                    "Значение_срабатывания", 
                    "Записываемое_значение",
                    "Значение срабатывания", 
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Системная_команда }),

                new Класс_свойства_контрола(
                    "bool| Выполнять ответ", 
                    "Выполнять_ответ", 
                    "Осуществлять_сброс", 
                    "Выполнять ответ", 
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Системная_команда }),

                new Класс_свойства_контрола(
                    "double| Значение ответа", 
                    "Значение_ответа", 
                    "Значение_сброса", 
                    "Значение ответа",
                    null,
                    false,
                    new List<Тип_контрола>{ Тип_контрола.Системная_команда }),

                new Класс_свойства_контрола(
                    "bool| IsChecked", 
                    "IsChecked", 
                    "IsChecked", 
                    "Тумблер в активном состоянии",
                    new List<string> { "System.Windows.Controls.Primitives", GetType().Namespace + ".Классы.Приложение" },
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Тумблер }),

                new Класс_свойства_контрола(
                    "string| TextProperty", "TextProperty", "Text", "Текст",
                    new List<string> { "System.Windows.Controls", GetType().Namespace + ".Классы.Приложение" }, 
                    true,
                    new List<Тип_контрола>{ Тип_контрола.Подпись, Тип_контрола.Системная_команда, Тип_контрола.Текстовый_индикатор }),
            };


            // Список событий для параметров
            Список_событий_параметров = new ObservableCollection<Класс_события>
            {
                new Класс_события(
                    "Изменение текстового значения",
                    "Изменение_текстового_значения_параметра()\r\n{\r\n\r\n}\r\n",
                    null,
                    ".Значение_и_формат.Значение.PropertyChanged",
                    "Изменение_текстового_значения_параметра([#Индекс устройства; Название параметра#]) {здесь пишем обработчик события}",
                    "(object sender, PropertyChangedEventArgs e)\r\n{\r\nif (e.PropertyName != \"Текущий_элемент\") return;\r\n",
                    new List<string> { "System", "System.ComponentModel" }),

                new Класс_события(
                    "Изменение числового значения",
                    "Изменение_числового_значения_параметра()\r\n{\r\n\r\n}\r\n",
                    null,
                    ".PropertyChanged",
                    "Изменение_числового_значения_параметра([#Индекс устройства; Название параметра#]) {здесь пишем обработчик события}",
                    "(object sender, PropertyChangedEventArgs e)\r\n{\r\nif (e.PropertyName != \"Числовое_значение\") return;\r\n",
                    new List<string> { "System", "System.ComponentModel" }),

                new Класс_события(
                    "Изменение цвета текста",
                    "Изменение_цвета_текста()\r\n{\r\n\r\n}\r\n",
                    null,
                    ".Шрифт.PropertyChanged",
                    "Изменение_цвета_текста([#Индекс устройства; Название параметра#]) {здесь пишем обработчик события}",
                    "(object sender, PropertyChangedEventArgs e)\r\n{\r\nif (e.PropertyName != \"Цвет\") return;\r\n",
                    new List<string> { "System", "System.ComponentModel", "System.Windows.Media" }),
            };


            // Список событий для контролов
            Список_событий_контролов = new ObservableCollection<Класс_события>()
            {
                new Класс_события(
                    "Click",
                    "OnClick()\r\n{\r\n\r\n}\r\n",
                    "MainWindow.Получить_объект_контрола",
                    ".Click",
                    "OnClick([*Имя контрола*]) {здесь пишем обработчик события}", 
                    "(object sender, EventArgs e)\r\n{\r\n", 
                    new List<string> {  "System", "System.Windows.Controls.Primitives" },
                    "ButtonBase"),

                new Класс_события(
                    "Checked",
                    "OnChecked()\r\n{\r\n\r\n}\r\n",
                    "MainWindow.Получить_объект_контрола",
                    ".Checked",
                    "OnChecked([*Имя контрола*]) {здесь пишем обработчик события}",
                    "(object sender, RoutedEventArgs e)\r\n{\r\n",
                    new List<string> { "System", "System.Windows.Controls.Primitives" },
                    "ToggleButton"),

                new Класс_события(
                    "Unchecked",
                    "OnUnchecked()\r\n{\r\n\r\n}\r\n",
                    "MainWindow.Получить_объект_контрола",
                    ".Unchecked",
                    "OnUnchecked([*Имя контрола*]) {здесь пишем обработчик события}",
                    "(object sender, RoutedEventArgs e)\r\n{\r\n",
                    new List<string> { "System", "System.Windows.Controls.Primitives" },
                    "ToggleButton"),

                new Класс_события(
                    "SelectionChanged",
                    "OnSelectionChanged()\r\n{\r\n\r\n}\r\n", 
                    "MainWindow.Получить_объект_контрола", 
                    ".SelectionChanged",
                     "OnSelectionChanged([*Имя контрола*]) {здесь пишем обработчик события}", 
                     "(object sender, SelectionChangedEventArgs e)\r\n{\r\n",
                     new List<string> { "System", "System.Windows.Controls",  }, 
                     "ComboBox"),

                new Класс_события(
                    "ValueChanged", 
                    "OnValueChanged()\r\n{\r\n\r\n}\r\n",
                     "MainWindow.Получить_объект_контрола",
                     ".ValueChanged",
                     "OnValueChanged([*Имя контрола*]) {здесь пишем обработчик события}",
                     "(object sender, RoutedPropertyChangedEventArgs<object> e)\r\n{\r\n",
                     new List<string> { "System", "System.Windows", "System.Windows.Controls", "Xceed.Wpf.Toolkit", },
                     "DoubleUpDown")
            };

        }
       

        /// <summary>
        /// Замена в полученном коде методов и свойств на соответствующий им код
        /// </summary>
        /// <param name="текст_кода">Текст кода</param>
        /// <param name="список_методов_свойств">Список методов/свойств</param>
        /// <typeparam name="T">Тип элементов списка</typeparam>
        private string Обработанные_методы_свойства_кода<T>(string текст_кода, ObservableCollection<T> список_методов_свойств)
        {
            // Generic so one routine serves lists of methods, properties, control properties and
            // events. Empty or whitespace text and a null or empty list return the text unchanged.
            if (string.IsNullOrWhiteSpace(текст_кода) || список_методов_свойств == null || список_методов_свойств.Count == 0)
                return текст_кода;

            // Each item is cast with `as`, so elements that are not Класс_методов_и_свойств are
            // skipped silently. Items apply in list order, each to the output of the previous one,
            // so text produced by an earlier entry can be matched again by a later one.
            foreach (T свойство_метод in список_методов_свойств)
                (свойство_метод as Класс_методов_и_свойств)?.Заменить_в_коде(ref текст_кода);

            return текст_кода;
        }


        /// <summary>
        /// Обработка контролов в коде
        /// </summary>
        /// <param name="текст_кода">Компилируемый текст кода</param>
        private string Обработанные_контролы_кода(string текст_кода)
        {
            // With no controls on the panel the text comes back untouched, so any `[*...*]`
            // markers reach the compiler as written.
            if (string.IsNullOrWhiteSpace(текст_кода) ||
                MViewer.Классы.Приложение.Данные.Контролы_пульта == null ||
                MViewer.Классы.Приложение.Данные.Контролы_пульта.Count == 0)
                return текст_кода;


            // Each pass resolves the first remaining marker. Example: "x = [*Лампа*].Ширина;"
            // yields the marker "[*Лампа*]" and the name "Лампа". If "Лампа" is at index 3, the
            // marker becomes "<namespace>.Классы.Приложение.Данные.Контролы_пульта[3]". The loop
            // continues only after a successful replacement, so the first failure stops processing
            // and later markers stay as they are.
            while (текст_кода.Contains("[*"))
            {
                // Keeps everything from the first "[*" onward; the next check then cuts it at the
                // first "*]" after that point.
                string подстрока = текст_кода.Remove(0, текст_кода.IndexOf("[*"));
                // Without a closing "*]" the text is returned as is, unresolved marker included.
                if (подстрока.Contains("*]"))
                    подстрока = подстрока.Remove(подстрока.IndexOf("*]") + 2);
                else return текст_кода;

                // Drops the two marker characters at each end. For "[*Лампа*]", of length 9, this
                // gives "Лампа". For "[**]" it gives an empty name, which falls through to the
                // silent return below.
                string наименование = подстрока.Remove(подстрока.Length - 2).Remove(0, 2);
                if (!string.IsNullOrWhiteSpace(наименование))
                {
                    // Both names are trimmed before comparing. Null controls and null names are
                    // skipped, and with duplicate names the first control in the collection wins.
                    Класс_контрола найденный_контрол = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(контрол => контрол?.Наименование?.Trim() == наименование.Trim());
                    if (найденный_контрол != null)
                    {
                        // Replace swaps every copy of this exact marker at once, so repeated uses
                        // of one control cost a single pass. The compiled code refers to the
                        // control by its position in Контролы_пульта at rewrite time, not by name.
                        текст_кода = текст_кода.Replace(подстрока, 
                            GetType().Namespace + ".Классы.Приложение.Данные.Контролы_пульта[" + 
                            MViewer.Классы.Приложение.Данные.Контролы_пульта.IndexOf(найденный_контрол) + "]");
                        continue;
                    }
                }

                if (!string.IsNullOrWhiteSpace(наименование))
                {
                    // Only reports the error; the text is still returned and compiled. Компиляция
                    // later overwrites Текст_вывода with compiler errors or the success message.
                    Текст_вывода = "ОШИБКА: на пульте отсутствует контрол с именем \"" + наименование + "\"";
                    return текст_кода;
                }

                // Reached only for a whitespace-only name: processing stops without a message.
                return текст_кода;
            }
           

            return текст_кода;
        }


        /// <summary>
        /// Обработка параметров в коде
        /// </summary>
        /// <param name="текст_кода">Компилируемый текст кода</param>
        private string Обработанные_параметры_кода(string текст_кода)
        {
            // With no devices loaded, `[#...#]` markers are left in the text unchanged.
            if (string.IsNullOrWhiteSpace(текст_кода) ||
                MViewer.Классы.Приложение.Данные.Устройства == null ||
                MViewer.Классы.Приложение.Данные.Устройства.Count == 0)
                return текст_кода;

            // Resolves markers of the form `[#N;Name#]`, as inserted by Добавить_параметр_в_код,
            // one per pass. Example: "[#0;Давление#]" has the content "0;Давление". If "Давление"
            // is the sixth parameter of device 0, the marker becomes
            // "<namespace>.Классы.Приложение.Данные.Устройства[0].Параметры[5]". Every copy of the
            // marker is replaced at once.
            while (текст_кода.Contains("[#"))
            {
                // Cuts the text from the first "[#" to the first following "#]", both kept. A
                // missing "#]" returns immediately.
                string подстрока = текст_кода.Remove(0, текст_кода.IndexOf("[#"));
                if (подстрока.Contains("#]"))
                    подстрока = подстрока.Remove(подстрока.IndexOf("#]") + 2);
                else 
                    return текст_кода;

                string содержимое = подстрока.Remove(подстрока.Length - 2).Remove(0, 2);
                // Content without a semicolon cannot be split into device and name, so processing
                // stops here with no message.
                if (!содержимое.Contains(";"))
                    return текст_кода;

                string наименование;
                // The device number is the text before the first ';'. int.TryParse accepts
                // surrounding white space and a sign, so " 0 " parses as 0. The name is everything
                // after that first ';', so later semicolons stay part of the name.
                if (int.TryParse(содержимое.Remove(содержимое.IndexOf(";")), out int номер_устройства))
                {
                    наименование = содержимое.Remove(0, содержимое.IndexOf(";") + 1);
                    // The device number must index an existing device: negative numbers and
                    // numbers at or past Устройства.Count fall through to the error below.
                    if (наименование != null && !string.IsNullOrWhiteSpace(наименование) && номер_устройства >= 0 &&
                        MViewer.Классы.Приложение.Данные.Устройства.Count > номер_устройства)
                    {
                        ObservableCollection<Parameter> параметры = MViewer.Классы.Приложение.Данные.Устройства[номер_устройства]?.Параметры;
                        if (параметры != null && параметры.Count > 0)
                        {
                            // Names are trimmed on both sides, null parameters and names are
                            // skipped, and the first match wins for duplicate names.
                            Parameter найденный_параметр = параметры.FirstOrDefault(параметр => параметр?.Название != null && параметр.Название.Trim() == наименование.Trim());
                            if (найденный_параметр != null)
                            {
                                текст_кода = текст_кода.Replace(подстрока, GetType().Namespace + ".Классы.Приложение.Данные.Устройства[" + номер_устройства + "].Параметры[" + параметры.IndexOf(найденный_параметр) + "]");
                                continue;
                            }
                        }
                    }
                }
                

                // The content always contains ';' by this point, so every failed lookup reaches
                // this error. It reports the whole "N;Name" text and stops, leaving this marker
                // and later ones unresolved.
                if (!string.IsNullOrWhiteSpace(содержимое))
                {
                    Текст_вывода = "ОШИБКА: в проекте отсутствует параметр \"" + содержимое + "\"";
                    return текст_кода;
                }
            }

            return текст_кода;
        }


        /// <summary>
        /// Получение обработанного исходника с методами и свойствами кода
        /// </summary>
        /// <param name="текст_кода">Текущий код файла</param>
        private string Все_обработанные_методы_и_свойства_кода(string текст_кода)
        {
            // Applies the catalogs innermost first: control methods, control properties, parameter
            // methods, parameter properties, parameter events, then control events.
            // Обработанный_текст_кода runs this before marker resolution, so these replacements
            // see the `[#...#]` and `[*...*]` markers still in their written form.
            return Обработанные_методы_свойства_кода(
                Обработанные_методы_свойства_кода(
                    Обработанные_методы_свойства_кода(
                        Обработанные_методы_свойства_кода(
                            Обработанные_методы_свойства_кода(
                                Обработанные_методы_свойства_кода(текст_кода, Список_методов_контролов),
                                Список_свойств_контролов),
                            Список_методов_параметров),
                        Список_свойств_параметров),
                    Список_событий_параметров),
                Список_событий_контролов);
        }


        /// <summary>
        /// Делает реализацию IDisposable для стартового класса проекта, если оно необходимо
        /// </summary>
        /// <param name="текст_кода">Исходный код для компиляции</param>
        private string Сделать_стартовый_класс_IDisposable(string текст_кода)
        {
            // Spaces and tabs are stripped only for this test, so "class   Program" matches
            // "classProgram". The test runs on each source file separately, so only files whose
            // text contains the start class are changed.
            if (string.IsNullOrWhiteSpace(текст_кода) || 
                !текст_кода.Replace(" ", "").Replace("\t", "").Contains("class" + Стартовый_класс))
                return текст_кода;

            // Each helper is called only when its check fails, so code that already declares
            // IDisposable, Dispose or a constructor keeps its own. The run step needs exactly
            // this: it casts the instance to IDisposable and looks for a parameterless
            // constructor.
            if (!Класс_события.IDisposable_на_месте(текст_кода, Стартовый_класс))
                Класс_события.Добавить_IDisposable(ref текст_кода, Стартовый_класс);

            if (!Класс_события.Dispose_на_месте(текст_кода, Стартовый_класс))
                Класс_события.Добавить_Dispose(ref текст_кода, Стартовый_класс);

            if (!Класс_события.Конструктор_на_месте(текст_кода, Стартовый_класс))
                Класс_события.Добавить_конструктор(ref текст_кода, Стартовый_класс);

            // Called on every pass, with no presence check in front of it.
            Класс_события.Добавить_Dispose_в_конструктор(ref текст_кода, Стартовый_класс);

            return текст_кода;
        }


        /// <summary>
        /// Возвращает обработанный исходный текст кода
        /// </summary>
        /// <param name="текст_кода">Текст исходного кода программы</param>
        /// <returns>Обработанный исходный код</returns>
        private string Обработанный_текст_кода(string текст_кода)
        {
            // The using line is prepended before any rewriting, so the IDisposable step below sees
            // it as part of the text. Order of steps: catalog rewrite, then parameter markers,
            // then control markers, then the start-class changes, then the name substitution.
            string текущий_код = $"using {GetType().Namespace};" + "\r\n";

            текущий_код += Обработанные_контролы_кода(

                    Обработанные_параметры_кода(

                            Все_обработанные_методы_и_свойства_кода(текст_кода)));

            // Runs after marker resolution, so the helpers inspect the final code rather than
            // marker text.
            текущий_код = Сделать_стартовый_класс_IDisposable(текущий_код);

            // Replaces every occurrence of "MViewer", including inside user strings and
            // identifiers, with the namespace of this view model. When that namespace is itself
            // "MViewer", the text is unchanged.
            return текущий_код.Replace("MViewer", GetType().Namespace);
        }


        /// <summary>
        /// Выполняет компиляцию исходного кода
        /// </summary>
        /// <param name="исходники">Исходный код</param>
        /// <returns>Возвращают информацию об итогах компиляции</returns>
        private CompilerResults Итоги_компиляции(List<string> исходники)
        {
            // A null or empty list yields null, which Компиляция treats as a silent return.
            if (исходники == null || исходники.Count == 0)
                return null;

            // Указываем режим параметров компиляции и при необходимости добавляем библиотеки как ссылки
            List<Assembly> импортируемые_сборки = AppDomain.CurrentDomain.GetAssemblies().ToList();
            // Adds the core library defining System.Attribute explicitly. Duplicates with the
            // already loaded copy disappear later, when Distinct runs on the file paths.
            импортируемые_сборки.Add(Assembly.GetAssembly(typeof(Attribute)));

            // Picks the first loaded assembly whose full name contains this namespace. Its
            // references are loaded so scripts can use libraries that it references but the domain
            // has not loaded yet.
            Assembly библиотека = импортируемые_сборки.FirstOrDefault(ass => !string.IsNullOrWhiteSpace(ass?.FullName) && ass.FullName.Contains(GetType().Namespace));

            if (библиотека != null)
            {
                foreach (AssemblyName ссылка in библиотека.GetReferencedAssemblies().ToList())
                {
                    try
                    {
                        // A reference that cannot be loaded is skipped; its exception is swallowed
                        // and the remaining references are still tried.
                        Assembly загружаемая_сборка = Assembly.Load(ссылка);
                        if (загружаемая_сборка != null)
                            импортируемые_сборки.Add(загружаемая_сборка);
                    }
                    catch
                    {
                    }
                }
            }

            // Устанавливаем параметры компиляции
            CompilerParameters параметры_компиляции = new CompilerParameters(импортируемые_сборки.
                Where(a => a !=  null && !a.IsDynamic).
                Select(a => a.CodeBase.Replace("file:///", "").Replace("/", "\\")).
                Distinct().ToArray())
            {
                GenerateInMemory = true,
                GenerateExecutable = false,
                TreatWarningsAsErrors = false,
                CompilerOptions = "/optimize",
            };

            // Compiler errors come back inside the result rather than as exceptions. Exceptions
            // from the provider itself propagate to the catch in Компиляция.
            return new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(параметры_компиляции, исходники.ToArray());
        }


        /// <summary>
        /// Запускает код, подставляя переменные и данные
        /// </summary>
        /// <param name="компилятор">Данные после компиляции</param>
        private void Запустить_код(CompilerResults компилятор)
        {
            // Declared outside the try so the thread lambda below can capture them.
            Type класс;
            ConstructorInfo конструктор;
            try
            {
                if (string.IsNullOrWhiteSpace(Стартовый_класс))
                {
                    Текст_вывода = "ОШИБКА: Не задано имя стартового класса";
                    return;
                }

                // Touching CompiledAssembly loads the in-memory assembly; the first module is
                // searched for the start class.
                Module модуль = компилятор?.CompiledAssembly?.GetModules()?.FirstOrDefault();
                if (модуль == null)
                {
                    Текст_вывода = "ОШИБКА: Не удалось запустить программу";
                    return;
                }

                // Module.GetType matches the exact, case-sensitive full name and returns null when
                // nothing matches.
                класс = модуль.GetType(Стартовый_класс);
                if (класс == null)
                {
                    Текст_вывода = "ОШИБКА: Не удалось найти класс с именем \"" + Стартовый_класс + "\"";
                    return;
                }

                // GetConstructor with Type.EmptyTypes finds only a public parameterless instance
                // constructor, which Сделать_стартовый_класс_IDisposable adds when the source has
                // none.
                конструктор = класс.GetConstructor(Type.EmptyTypes);
                if (конструктор == null)
                {
                    Текст_вывода = "ОШИБКА: Не удалось найти пустой конструктор стартового класса \"" + Стартовый_класс + "\"";
                    return;
                }

                // Shown before the thread starts; Окончание_потока_программы clears it when the
                // program ends.
                Текст_вывода = "Программа запущена";

                // The program body is the start class constructor: the thread lives until that
                // constructor returns, throws or is aborted. The thread is stored so
                // Запустить_код() can abort it on the next run or stop.
                Поток_программы = new Thread(new ThreadStart(() => 
                {
                    IDisposable объект = null;
                    try
                    {
                        // The object is allocated first, without running any constructor, and the
                        // constructor is then invoked on that instance. This way the reference
                        // exists even if the constructor throws or is aborted, and finally can
                        // still Dispose it. A class that is not IDisposable fails the cast here,
                        // is logged, and leaves объект null.
                        объект = (IDisposable)FormatterServices.GetUninitializedObject(класс);
                        конструктор.Invoke(объект, null);
                    }
                    catch (Exception ex) when (!(ex is ThreadAbortException))
                    {
                        // ThreadAbortException is left out so a stop via Abort is not logged as an
                        // error; the runtime re-raises it after the finally block anyway.
                        Logger.Error($"Ошибка при выполнении программы. Ошибка: {ex}");
                    }
                    finally
                    {
                        // Dispose failures are logged on their own so the end-of-program handling
                        // below still runs.
                        try { объект?.Dispose(); }
                        catch (Exception ex) { Logger.Error($"Ошибка при выполнении программы. Ошибка: {ex}"); }
                        объект = null;

                        // Runs on the program thread. It clears the output and assigns
                        // Код_в_работе false, which passes through Запустить_код() once more
                        // without compiling.
                        Окончание_потока_программы(класс);
                    }
                }));

                Поток_программы.Start();
            }
            catch (Exception ex)
            {
                // Reflection or thread start failures are logged and their full text is shown to
                // the user.
                Logger.Error($"Не удалось запустить код. Ошибка: {ex}");
                Текст_вывода = ex.ToString();
            }
        }
       

        /// <summary>
        /// Собирает полную совокупность исходников, включая папки и файлы
        /// </summary>
        private List<string> Совокупность_исходников()
        {
            // Only the direct children of the selected item and the item itself are collected;
            // nested folders are not walked. The rewritten text is kept in each file's
            // Компилируемый_код, and the Текущий_файл setter then shows that copy in the editor.
            List<string> исходники = new List<string>();
            ObservableCollection<Файл_кода> файлы = Текущий_файл?.Файлы;

            // Добавление кода файлов, находящихся в папках
            if (файлы != null && файлы.Count > 0)
            {
                foreach (Файл_кода файл in файлы)
                {
                    if (string.IsNullOrWhiteSpace(файл?.Текст_кода))
                        continue;

                    // Items with empty text, including items without code, are skipped, so they
                    // add nothing to the compilation.
                    файл.Компилируемый_код = Обработанный_текст_кода(файл.Текст_кода);
                    исходники.Add(файл.Компилируемый_код);
                }
            }

            // Добавление кода текущего исходника
            if (!string.IsNullOrWhiteSpace(Текущий_файл?.Текст_кода))
            {
                // The selected item is added after its children.
                Текущий_файл.Компилируемый_код = Обработанный_текст_кода(Текущий_файл.Текст_кода);
                исходники.Add(Текущий_файл.Компилируемый_код);
            }

            // May be empty, in which case Компиляция resets Код_в_работе and does nothing else.
            return исходники;
        }


        /// <summary>
        /// Останавливает запущенную программу и, если код в работе, компилирует и запускает его
        /// </summary>
        public void Запустить_код()
        {
            // Only a live thread is aborted. The thread's finally block still runs Dispose and
            // Окончание_потока_программы, and Abort returns without waiting for that to finish.
            if (Поток_программы != null && Поток_программы.IsAlive)
            {
                try
                {
                    Поток_программы.Abort("Exit");
                    // The reference is cleared only when Abort itself did not throw.
                    Поток_программы = null;
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не удалось остановить поток программы. Ошибка: {ex}");
                }
                Текст_вывода = "";
            }

            // Reads the backing field so that no setter, and therefore no recursive restart, is
            // triggered here.
            if (_код_в_работе)
                Компиляция();

        }

        #endregion


        #region Реализация интерфейса INotifyPropertyChanged

        /// <summary>
        /// Событие, возникающее при изменении свойств класса, помеченных как PropertyChanged 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Оповещает об изменении свойства
        /// </summary>
        /// <param name="info">Имя свойства</param>
        private protected void NotifyPropertyChanged(string info)
        {
            // Invoked on whichever thread assigned the property, including the program thread.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        #endregion
    }
}
