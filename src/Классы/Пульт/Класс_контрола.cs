/*
 * Holds one console control's layout, font, caption, bound parameters, picture and, for chart
 * controls, an OxyPlot model, and raises PropertyChanged from its property setters so bound views
 * refresh. The size, font, caption and type setters feed into one another. Width and height
 * setters keep square controls square and pin a slider's short side at 50. Font, caption and
 * indicator changes re-measure the text for caption and text-indicator controls. Chart setters
 * push grid, axis and read-permission state into the plot model and its parameters, and redraws go
 * through a throttled refresh. The chart can be saved to BMP, PNG or a paged XLS workbook, and
 * picture bytes are decoded into a frozen bitmap whenever they are assigned.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml.Serialization;
using MViewer.Классы.Приложение;
using LineStyle = OxyPlot.LineStyle;
using FontStyle = System.Drawing.FontStyle;
using FontFamily = System.Windows.Media.FontFamily;
using Color = System.Windows.Media.Color;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using NPOI.HSSF.UserModel;
using DataPoint = OxyPlot.DataPoint;
using MViewer.Классы.Пульт.Контролы;
using MViewer.LogService;
using NPOI.SS.UserModel;
using OxyPlot.Wpf;
using ConverterExtensions = OxyPlot.Wpf.ConverterExtensions;
using Axis = OxyPlot.Axes.Axis;
using DateTimeAxis = OxyPlot.Axes.DateTimeAxis;
using LinearAxis = OxyPlot.Axes.LinearAxis;
using HorizontalAlignment = NPOI.SS.UserModel.HorizontalAlignment;
using TickStyle = OxyPlot.Axes.TickStyle;

namespace MViewer.Классы.Пульт
{
    /// <summary>
    /// Класс контрола. Содержит  параметры контролов, картинки, график, тип и т.д
    /// </summary>
    [Serializable]
    public class Класс_контрола : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the name exactly as passed; with no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        protected void NotifyPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        /// <summary>
        /// The Old* fields use -1 (an empty string for the label) to mean that no earlier value has
        /// been captured yet. The width and height setters fill OldWidth and OldHeigth on the first
        /// change, and the two Sync methods turn -1 into null and back.
        /// </summary>
        [NonSerialized, XmlIgnore]
        public double OldWidth = -1;
        [NonSerialized, XmlIgnore]
        public double OldHeigth = -1;
        [NonSerialized, XmlIgnore]
        public double OldX = -1;
        [NonSerialized, XmlIgnore]
        public double OldY = -1;
        [NonSerialized, XmlIgnore]
        public double OldAngle = -1;
        [NonSerialized, XmlIgnore]
        public double OldFontSize = -1;
        [NonSerialized, XmlIgnore]
        public string OldLabel = string.Empty;

        [XmlIgnore, IgnoreDataMember]
        public ControlEditState EditState { get; private set; } = new ControlEditState();
        private string название;
        private double ширина;
        private double высота;
        private double позиция_x;
        [NonSerialized, XmlIgnore]
        public double deltaX;
        private double позиция_y;
        [NonSerialized, XmlIgnore]
        public double deltaY;
        private bool привязка_к_сетке;
        private double угол_поворота;
        
        [NonSerialized, XmlIgnore]
        private FontFamily тип_шрифта;

        [NonSerialized, XmlIgnore]
        public FontFamily OldFont;
        private double размер_шрифта;
        private string сохраняемое_название_шрифта;
        private int вкладка;
        private Guid _tabGuid;
        private ObservableCollection<Класс_параметра_пульта> параметры_контрола;
        private int индекс_текущего_параметра;
        private bool выделенный;
        private bool график_остановлен;
        private Тип_текстового_индикатора текстовый_индикатор;
        private bool обновление_графика_запрещено;
        private Отображение_прогресса текст_прогресса;
        private bool левая_кнопка_мыши_нажата;
        private SolidColorBrush цвет;
        [NonSerialized, XmlIgnore]
        private PlotModel _plot_model;
        private bool отображать_сетку; // Видимость сетки на графике
        private Color цвет_сетки; // Цвет сетки на графике
        private TimeSpan ограничение_времени_графика;
        /// <summary>
        /// Time of the last real redraw; Обновить_график compares against it to allow at most one
        /// InvalidatePlot per 200 ms.
        /// </summary>
        private DateTime Предыдущее_время;
        private double макс_прямое;
        private double нейтральное;
        private double макс_обратное;
        private string формат_изображения;
        public bool Программное_изменение=false;
        private byte[] байты_картинки;

        [XmlIgnore]
        private BitmapImage картинка;
        private SolidColorBrush цвет_2;

        /// <summary>
        /// No plot model exists yet, so the grid setters only store their values here; their axis
        /// handlers return early because there are no axes to change.
        /// </summary>
        public Класс_контрола()
        {
            Инициализация_по_умолчанию();
            Отображать_сетку = true;
            Цвет_сетки = System.Windows.Media.Colors.Black;
        }

        /// <summary>
        /// The Тип setter already runs Инициализация_графика, so a График control gets a model
        /// there and then a second fresh model in the call below.
        /// </summary>
        public Класс_контрола(Тип_контрола выбранный_тип)
        {
            Инициализация_по_умолчанию();
            Тип = выбранный_тип;
            Обновление_графика_запрещено = false;
            Инициализация_графика();
        }

        /// <summary>
        /// Начальные значения времени и ограничения времени графика
        /// </summary>
        private void Инициализация_по_умолчанию()
        {
            // Seeding with the current time means any Обновить_график call within 200 ms of
            // construction is skipped.
            Предыдущее_время = DateTime.Now;
            Ограничение_времени_графика = TimeSpan.FromSeconds(30); // По умолчанию
        }
        /// <summary>
        /// Only chart controls get a model. The grid setters must run after PlotModel is assigned,
        /// because that assignment appends the two axes they look for.
        /// </summary>
        private void Инициализация_графика()
        {
            if (тип != Тип_контрола.График)
            { 
                return;
            }
            PlotModel = Новая_модель_графика();
            Отображать_сетку = true;
            Цвет_сетки = System.Windows.Media.Colors.Black;
        }
        /// <summary>
        /// Turns the -1 sentinels into null and copies the deltas as they are. For example,
        /// OldWidth -1 becomes null and 120 stays 120. A stored value that really equals -1 also
        /// becomes null.
        /// </summary>
        public void SyncEditStateFromLegacyRuntime()
        {
            EditState.OldWidth = OldWidth != -1 ? OldWidth : (double?)null;
            EditState.OldHeight = OldHeigth != -1 ? OldHeigth : (double?)null;
            EditState.OldX = OldX != -1 ? OldX : (double?)null;
            EditState.OldY = OldY != -1 ? OldY : (double?)null;
            EditState.OldAngle = OldAngle != -1 ? OldAngle : (double?)null;
            EditState.DeltaX = deltaX;
            EditState.DeltaY = deltaY;
            EditState.OldFont = OldFont;
            EditState.OldFontSize = OldFontSize != -1 ? OldFontSize : (double?)null;
            EditState.OldLabel = string.IsNullOrEmpty(OldLabel) ? null : OldLabel;
        }

        /// <summary>
        /// Inverse of the method above: null becomes -1, and a null label becomes an empty string.
        /// </summary>
        public void SyncLegacyRuntimeFromEditState()
        {
            OldWidth = EditState.OldWidth ?? -1;
            OldHeigth = EditState.OldHeight ?? -1;
            OldX = EditState.OldX ?? -1;
            OldY = EditState.OldY ?? -1;
            OldAngle = EditState.OldAngle ?? -1;
            deltaX = EditState.DeltaX;
            deltaY = EditState.DeltaY;
            OldFont = EditState.OldFont;
            OldFontSize = EditState.OldFontSize ?? -1;
            OldLabel = EditState.OldLabel ?? string.Empty;
        }

        public string Название
        {
            get { return название; }
            set
            {
                название = value;
                NotifyPropertyChanged("Название");
            }
        }
        public double Ширина
        {
            get { return ширина; }
            set
            {
                // Captures the pre-change width once, and only when it is non-zero. Going 0→100
                // records nothing; a later 100→150 records 100. Math.Round with no mode rounds
                // halves to even, so 100.5 becomes 100.
                if ((OldWidth == -1) && (ширина != 0))
                {
                    OldWidth = ширина;
                }
                ширина = Math.Round(value, 0);
                // Can re-enter the Высота setter. For a Лампочка 40 high, setting width 4 sets
                // width 4, then the height of 4 is rejected (not above 5), so the height
                // correction sets width back to 40.
                Коррекция_высоты_и_ширины_контролов_после_ширины();
                NotifyPropertyChanged("Ширина");
            }
        }

        public double Высота
        {
            get { return высота; }
            set
            {
                // A height is stored only when it is above 5 and, for text-box controls, at least
                // font size × 1.5 + 10. With font 12 the minimum is 28, so 20 is ignored.
                // Correction and notification still run when the value is ignored.
                if (!Контрол_типа_текстбокс() || !(value < (размер_шрифта * 1.5 + 10)))
                {
                    if (value > 5)
                    {
                        if ((OldHeigth == -1) && (высота != 0))
                        {
                            OldHeigth = высота;
                        }
                        высота = Math.Round(value, 0);
                    }
                }
                // For square controls this may set the width to match the height.
                Коррекция_высоты_и_ширины_контролов_после_высоты();
                NotifyPropertyChanged("Высота");
            }
        }

        public double Позиция_x
        {
            get { return позиция_x; }
            set
            {
                // Positions are whole numbers, rounded half to even like the sizes.
                позиция_x = Math.Round(value, 0);
                NotifyPropertyChanged("Позиция_x");
            }
        }

        public double Позиция_y
        {
            get { return позиция_y; }
            set
            {
                позиция_y = Math.Round(value, 0);
                NotifyPropertyChanged("Позиция_y");
            }
        }

        /// <summary>
        /// Возвращает true, если контрол перемещён.
        /// </summary>
        [XmlIgnore]
        public bool Перемещен => (OldX != -1) && (OldY != -1) && ((позиция_x != OldX) || (Позиция_y != OldY));

        /// <summary>
        /// Возвращает true, если контрол привязывается к сетке
        /// </summary>
        public bool Привязка_к_сетке
        {
            get { return привязка_к_сетке; }
            set
            {
                // Snapping is stored as false whenever the current Тип is in the non-snappable
                // list. It is evaluated only at assignment; a later type change does not recompute
                // it.
                привязка_к_сетке = value && Привязываемый_контрол;
                NotifyPropertyChanged("Привязка_к_сетке");
            }
        }
        /// <summary>
        /// Types for which snapping is refused; only the text indicator is listed.
        /// </summary>
        [NonSerialized, XmlIgnore]
        private List<Тип_контрола> Не_привязываемые_к_сетке_типы = new List<Тип_контрола> { Тип_контрола.Текстовый_индикатор };

        /// <summary>
        /// Возвращает true, если контрол является привязываемым
        /// </summary>
        [XmlIgnore]
        public bool Привязываемый_контрол => !Не_привязываемые_к_сетке_типы.Contains(Тип);

        public double Угол_поворота
        {
            get { return угол_поворота; }
            set
            {
                // Out-of-range angles reset to 0 rather than wrap. 370 and -10 both become 0,
                // while 359.9 is kept.
                угол_поворота = (value < 0 || value >= 360) ? 0 : value;
                NotifyPropertyChanged("Угол_поворота");
            }
        }

        [XmlIgnore]
        public FontFamily Тип_шрифта
        {
            get 
            {
                return тип_шрифта;
            }
            set
            {
                // OldFont records the first non-null font before any change and is left alone
                // afterwards, unless Тип_шрифтаUndo clears it.
                var old_font_is_null = тип_шрифта == null;
                if (OldFont == null && old_font_is_null == false)
                {
                    OldFont = тип_шрифта;
                }
                тип_шрифта = value;
                if (тип_шрифта != null)
                {
                    // Keeps the persisted name in step. The text is re-measured only when the font
                    // goes from null to a value, which is the first assignment.
                    сохраняемое_название_шрифта = тип_шрифта.ToString();
                    if (old_font_is_null)
                    {
                        Корректировка_размера_контрола_с_подписью();
                    }
                }
                NotifyPropertyChanged("Тип_шрифта");
            }
        }

        /// <summary>
        /// Свойство для отмены внесённых изменений  
        /// </summary>
        public FontFamily Тип_шрифтаUndo
        {
            // Bypasses OldFont capture, the saved font name and size correction. It clears OldFont
            // so the next regular assignment records a new baseline.
            set
            {
                тип_шрифта = value;
                OldFont = null;
                NotifyPropertyChanged("Тип_шрифта");
            }
        }

        public double Размер_шрифта
        {
            get { return размер_шрифта; }
            set
            {
                // The flag is true when the previous size was non-zero, so the first assignment
                // from 0 does not re-measure the text.
                var is_font_size_null = размер_шрифта != 0;
                размер_шрифта = value;
                if (is_font_size_null)
                {
                    Корректировка_размера_контрола_с_подписью();
                }
                if (Контрол_типа_текстбокс())
                {
                    // Text-box controls track the font: size 14 gives height 14 × 1.5 + 10 = 31,
                    // which also meets the minimum the Высота setter enforces.
                    Высота = размер_шрифта * 1.5 + 10;
                }
                NotifyPropertyChanged("Размер_шрифта");
            }
        }
        /// <summary>
        /// Обьект для сохранения\загрузки
        /// </summary>
        public string Сохраняемое_название_шрифта
        {
            get { return сохраняемое_название_шрифта; }
            set
            {
                // The font itself is not serialized; loading a name rebuilds it here. A name
                // FontFamily cannot build is logged and leaves the previous font in place.
                сохраняемое_название_шрифта = value;
                if (!string.IsNullOrWhiteSpace(сохраняемое_название_шрифта))
                {
                    try
                    {
                        // Goes through Тип_шрифта, which writes FontFamily.ToString() back into
                        // the saved name field.
                        Тип_шрифта = new FontFamily(сохраняемое_название_шрифта);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Не удалось открыть тип шрифта. Ошибка: {ex}");
                    }
                }
                NotifyPropertyChanged("Сохраняемое_название_шрифта");
            }
        }

        /// <summary>
        /// Номер вкладки на которой находится контрол
        /// </summary>
        public int Вкладка
        {
            get { return вкладка; }
            set
            {
                вкладка = value;
                NotifyPropertyChanged("Вкладка");
            }
        }

        [XmlIgnore]
        public Guid TabGuid
        {
            get { return _tabGuid; }
            set
            {
                _tabGuid = value;
                // The tab number is resolved through the main console window, so
                // MainWindow.Окно_пульта must exist when this is set. Only Вкладка is kept in XML,
                // because TabGuid is XmlIgnore.
                Вкладка = MainWindow.Окно_пульта.TabNum(value);
                NotifyPropertyChanged("TabGuid");
            }
        }

        /// <summary>
        /// Параметры пульта, привязанные к контролу
        /// </summary>
        public ObservableCollection<Класс_параметра_пульта> Параметры_контрола
        {
            get
            {
                return параметры_контрола;
            }
            set
            {
                // Each non-null parameter gets a back-reference to this control. Items added to
                // the collection later are not linked by this setter.
                параметры_контрола = value;
                if (параметры_контрола != null)
                {
                    foreach (var параметр_пульта in параметры_контрола)
                    {
                        if (параметр_пульта != null)
                        {
                            параметр_пульта.Текущий_контрол = this;
                        }
                    }
                }
                NotifyPropertyChanged("Свойства");
            }
        }

        /// <summary>
        /// Индекс  параметра на который должен реагировать компонент для совершения каких либо действий.
        /// </summary>
        public int Индекс_текущего_параметра
        {
            get { return индекс_текущего_параметра; }
            set
            {
                индекс_текущего_параметра = value;
                NotifyPropertyChanged("Индекс_текущего_параметра");
            }
        }

        public bool Выделенный
        {
            get { return выделенный; }
            set
            {
                выделенный = value;
                NotifyPropertyChanged("Выделенный");
            }
        }

        /// <summary>
        /// Удалить параметр пульта по индексу
        /// (чтение параметра запрещается, серия графика удаляется)
        /// </summary>
        public void Удалить_параметр_пульта(int Индекс)
        {
            // Negative or out-of-range indexes and null entries are ignored, so a null entry stays
            // in the collection.
            if (Индекс >= 0 && Параметры_контрола != null && Параметры_контрола.Count > Индекс)
            {
                var параметр = Параметры_контрола[Индекс];
                if (параметр != null)
                {
                    // Reading is stopped first, and the series is removed while the parameter is
                    // still alive; only then is it disposed and taken out of the list.
                    параметр.Разрешено_чтение = false;
                    Удалить_серию_графика(параметр);
                    Параметры_контрола?[Индекс].Dispose();
                    Параметры_контрола?.RemoveAt(Индекс);
                }
            }
        }
        /// <summary>
        /// Applies only to chart controls and only when the series is actually in the model. The
        /// redraw is throttled, so it may not happen straight away.
        /// </summary>
        private void Удалить_серию_графика(Класс_параметра_пульта параметр)
        {
            if (тип != Тип_контрола.График)
            {
                return;
            }
            var Серии = PlotModel?.Series;
            if (Серии == null || Серии.Count <= 0 || параметр?.Серия == null || !Серии.Contains(параметр.Серия))
            {
                return;
            }
            Серии.Remove(параметр.Серия);
            Обновить_график();
        }

        public bool Обновление_графика_запрещено
        {
            get { return обновление_графика_запрещено; }
            set
            {
                обновление_графика_запрещено = value;
                // For charts, every bound parameter's read permission is set to the opposite of
                // this flag.
                Разрешить_запретить_чтение_параметров_графика();
                NotifyPropertyChanged("Обновление_графика_запрещено");
            }
        }

        private void Разрешить_запретить_чтение_параметров_графика()
        {
            if (тип != Тип_контрола.График || параметры_контрола == null)
            {
                return;
            }
            foreach (var параметр_пульта in параметры_контрола)
            {
                if (параметр_пульта != null)
                {
                    параметр_пульта.Разрешено_чтение = !обновление_графика_запрещено;
                }
            }
        }

        public bool График_остановлен
        {
            get { return график_остановлен; }
            set
            {
                график_остановлен = value;
                // Stopping the chart disables updates, and starting it enables them again, through
                // the setter above.
                Обновление_графика_запрещено = график_остановлен;
                NotifyPropertyChanged("График_остановлен");
            }
        }

        public Тип_текстового_индикатора Текстовый_индикатор
        {
            get { return текстовый_индикатор; }
            set
            {
                текстовый_индикатор = value;
                Корректировка_размера_контрола_с_подписью();
                NotifyPropertyChanged("Текстовый_индикатор");
            }
        }

        public Отображение_прогресса Текст_прогресса
        {
            get { return текст_прогресса; }
            set
            {
                текст_прогресса = value;
                NotifyPropertyChanged("Текст_прогресса");
            }
        }

        public bool Левая_кнопка_мыши_нажата
        {
            get { return левая_кнопка_мыши_нажата; }
            set
            {
                левая_кнопка_мыши_нажата = value;
                // Holding the left button pauses updates and releasing it resumes them, but only
                // while the chart is not stopped. A stopped chart stays disabled through a press
                // and release.
                if (!график_остановлен)
                {
                    Обновление_графика_запрещено = левая_кнопка_мыши_нажата;
                }
                NotifyPropertyChanged("Левая_кнопка_мыши_нажата");
            }
        }
        public SolidColorBrush Цвет
        {
            get { return цвет; }
            set
            {
                цвет = value;
                NotifyPropertyChanged("Цвет");
            }
        }

        /// <summary>
        /// Модель графика
        /// </summary>
        [XmlIgnore]
        public PlotModel PlotModel
        {
            get { return _plot_model; }
            set
            {
                // Every assignment appends a time axis and a value axis. The grid and color
                // handlers act only when there are exactly two axes, so the model is expected to
                // arrive without axes of its own.
                _plot_model = value;
                Инициализация_модели();
                NotifyPropertyChanged("PlotModel");
            }
        }

        /// <summary>
        /// Отображать сетку на графике
        /// </summary>
        public bool Отображать_сетку
        {
            get { return отображать_сетку; }
            set
            {
                отображать_сетку = value;
                Включить_отключить_сетку();
                NotifyPropertyChanged("Отображать_сетку");
            }
        }
        /// <summary>
        /// Включить/отключить сетку Key: Ось_X, Ось_Y
        /// </summary>
        private void Включить_отключить_сетку()
        {
            var Оси = PlotModel?.Axes;
            // Needs exactly the two axes added by Инициализация_модели: index 0 is time and index
            // 1 is value.
            if (Оси == null || Оси.Count != 2)
            {
                return;
            }
            Включить_отключить_сетку_оси(Оси[0]); // Сетка оси времени
            Включить_отключить_сетку_оси(Оси[1]); // Сетка оси значения
        }
        private void Включить_отключить_сетку_оси(Axis ось)
        {
            if (ось == null)
            {
                return;
            }
            // Thickness 0 hides the major and minor gridlines; 1 shows them.
            ось.MajorGridlineThickness = Отображать_сетку ? 1 : 0;
            ось.MinorGridlineThickness = Отображать_сетку ? 1 : 0;
        }

        /// <summary>
        /// Цвет линий сетки на графике
        /// </summary>
        public Color Цвет_сетки
        {
            get { return цвет_сетки; }
            set
            {
                цвет_сетки = value;
                Установить_цвет_сетки();
                NotifyPropertyChanged("Цвет_сетки");
            }
        }
        /// <summary>
        /// Установить цвет основной и второстепенной сетки на графике. 
        /// </summary>
        private void Установить_цвет_сетки()
        {
            var Оси = PlotModel?.Axes;
            if (Оси == null || Оси.Count != 2)
            {
                return;
            }
            // Converts the WPF color to OxyPlot's color type once and applies it to both axes.
            var цвет = цвет_сетки.ToOxyColor();
            Установить_цвет_сетки_оси(Оси[0], цвет); // Сетка оси времени
            Установить_цвет_сетки_оси(Оси[1], цвет); // Сетка оси значения
        }

        /// <summary>
        /// Установить цвет основной и второстепенной сетки на графике. 
        /// </summary>
        private void Установить_цвет_сетки_оси(Axis ось, OxyColor _цвет)
        {
            if (ось == null)
            {
                return;
            }
            ось.MajorGridlineColor = _цвет;
            ось.MinorGridlineColor = _цвет;
        }

        /// <summary>
        /// Ограничение времени на графике
        /// </summary>
        public TimeSpan Ограничение_времени_графика
        {
            get { return ограничение_времени_графика; }
            set
            {
                // TimeSpan.Zero is ignored, so the limit keeps its previous value; the default is
                // 30 seconds.
                if (value == TimeSpan.Zero) // Не записывать ноль при открытии проекта
                {
                    return;
                }
                ограничение_времени_графика = value;
                // Re-measures only for caption and text-indicator controls; for other types the
                // call returns at once.
                Корректировка_размера_контрола_с_подписью();
                NotifyPropertyChanged("Ограничение_времени_графика");
            }
        }

        public double Макс_прямое
        {
            get { return макс_прямое; }
            set
            {
                макс_прямое = value;
                NotifyPropertyChanged("Макс_прямое");
            }
        }

        public double Нейтральное
        {
            get { return нейтральное; }
            set
            {
                нейтральное = value;
                NotifyPropertyChanged("Нейтральное");
            }
        }

        public double Макс_обратное
        {
            get { return макс_обратное; }
            set
            {
                макс_обратное = value;
                NotifyPropertyChanged("Макс_обратное");
            }
        }

        public string Формат_изображения
        {
            get { return формат_изображения; }
            set
            {
                формат_изображения = value;
                NotifyPropertyChanged("Формат_изображения");
            }
        }

        public byte[] Байты_картинки
        {
            get
            {
                return байты_картинки;
            }
            set
            {
                байты_картинки = value;
                // Decoding needs Формат_изображения to be set already. If the format is assigned
                // after the bytes, Картинка stays unchanged until the bytes are assigned again.
                Получить_изображение_из_байт();
                NotifyPropertyChanged("Байты_картинки");
            }
        }

        [XmlIgnore]
        public BitmapImage Картинка
        {
            get
            {
                return картинка;
            }
            set
            {
                картинка = value;
                NotifyPropertyChanged("Картинка");
            }
        }

        public SolidColorBrush Цвет_2
        {
            get { return цвет_2; }
            set
            {
                цвет_2 = value;
                NotifyPropertyChanged("Цвет_2");
            }
        }

        public string Имя
        {
            get { return _имя; }
            set
            {
                _имя = value;
                NotifyPropertyChanged("Имя");
            }
        }
        public string Подпись
        {
            get { return _подпись; }
            set
            {
                // The flag is true when the previous caption was not null, so the first assignment
                // from null does not re-measure.
                var Текст_был_пуст = _подпись != null;
                _подпись = value;
                if (Текст_был_пуст)
                {
                    Корректировка_размера_контрола_с_подписью();
                }
                NotifyPropertyChanged("Подпись");
            }
        }

        public string Подпись_2
        {
            get { return _подпись_2; }
            set
            {
                _подпись_2 = value;
                NotifyPropertyChanged("Подпись_2");
            }
        }

        public ushort Количество_знаков_после_запятой
        {
            get { return _количество_знаков_после_запятой; }
            set
            {
                _количество_знаков_после_запятой = value;
                NotifyPropertyChanged("Количество_знаков_после_запятой");
            }
        }

        public ObservableCollection<Элемент_битовой_группы> Элементы_битовой_группы
        {
            get { return элементы_битовой_группы; }
            set
            {
                элементы_битовой_группы = value;
                NotifyPropertyChanged("Элементы_битовой_группы");
            }
        }

        /// <summary>
        /// Отображается в таблице Элементов битовой группы
        /// </summary>
        public Элемент_битовой_группы Текущий_элемент_битовой_группы
        {
            get { return текущий_элемент_битовой_группы; }
            set
            {
                текущий_элемент_битовой_группы = value;
                NotifyPropertyChanged("Текущий_элемент_битовой_группы");
            }
        }

        /// <summary>
        /// Тип кнопки (например, Тумблер, Переключатель, Выключатель)
        /// </summary>
        public string Кнопка;

        public double Минимум
        {
            get { return минимум; }
            set
            {
                минимум = value;
                // Range changes re-derive slider steps; other types are unaffected.
                Пересчитать_шаг_кнопок_и_цену_деления_слайдера();
                NotifyPropertyChanged("Минимум");
            }
        }
        public double Максимум
        {
            get { return максимум; }
            set
            {
                максимум = value;
                Пересчитать_шаг_кнопок_и_цену_деления_слайдера();
                NotifyPropertyChanged("Максимум");
            }
        }

        /// <summary>
        /// Шаг кнопок и цена деления слайдера по диапазону минимум-максимум
        /// </summary>
        private void Пересчитать_шаг_кнопок_и_цену_деления_слайдера()
        {
            if (тип != Тип_контрола.Слайдер || максимум < минимум)
            {
                return;
            }
            // Range 0–100 gives a button step of 10 and a division value of 1. A range with
            // maximum below minimum is skipped and keeps the old steps.
            Шаг_кнопок = (максимум - минимум) / 10;
            Цена_деления = шаг_кнопок / 10;
        }

        public Тип_контрола Тип
        {
            get { return тип; }
            set
            {
                // Each change of type re-runs chart setup. For График this replaces the model with
                // a fresh one, and series on the old model are not carried over.
                тип = value;
                Инициализация_графика();
                NotifyPropertyChanged("Тип");
            }
        }

        public string Тэг
        {
            get { return тэг; }
            set
            {
                тэг = value;
                NotifyPropertyChanged("Тэг");
            }
        }

        public string Наименование
        {
            get { return наименование; }
            set
            {
                // A name equal to the tag is stored as an empty string. For example, with Тэг
                // "P1", setting "P1" stores "".
                наименование = (value != Тэг)?value:"";
                NotifyPropertyChanged("наименование");
            }
        }

        /// <summary>
        /// Новая модель графика с легендой снизу слева и рамкой области графика
        /// </summary>
        public PlotModel Новая_модель_графика()
        {
            // Legend sits outside the plot at bottom left, limited to 100 units high, with white
            // text and a DeepSkyBlue plot border.
            return new PlotModel
            {
                IsLegendVisible = true,
                LegendPosition = LegendPosition.BottomLeft,
                LegendPlacement = LegendPlacement.Outside,
                LegendTextColor = OxyColors.White,
                LegendMaxHeight = 100,
                Title = "",
                PlotAreaBorderColor = OxyColors.DeepSkyBlue
            };
        }

        private DateTimeAxis Новая_ось_времени()
        {
            // Keyed Ось_X, with HH:mm:ss labels. AbsoluteMinimum at DateTime tick zero stops
            // panning and zooming before that instant.
            return new DateTimeAxis
            {
                Key = "Ось_X",
                MajorGridlineColor = OxyColors.Black,
                MinorGridlineColor = OxyColors.Black,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                Position = AxisPosition.Bottom,
                TicklineColor = OxyColors.DeepSkyBlue,
                TextColor = OxyColors.White,
                StringFormat = "HH:mm:ss",
                AbsoluteMinimum = DateTimeAxis.ToDouble(new DateTime(0))
            };
        }

        private LinearAxis Новая_линейная_ось()
        {
            // Gridlines start hidden until Отображать_сетку applies thickness. The format shows up
            // to three decimals with at least one integer digit, e.g. 3.14159 → 3.142 and 0.0004 →
            // 0.
            return new LinearAxis
            {
                MajorGridlineThickness = 0,
                MinorGridlineThickness = 0,
                MajorGridlineStyle = LineStyle.Dash,
                MinorGridlineStyle = LineStyle.Dash,
                AxislineStyle = LineStyle.Solid,
                TickStyle = TickStyle.Inside,
                StringFormat = "###########################0.###",
                StartPosition = 0,
                Key = "Ось_Y",
                TextColor = OxyColors.White,
                Position = AxisPosition.Left
            };
        }

        /// <summary>
        /// Re-applies the legend defaults so a model assigned from outside matches one made by
        /// Новая_модель_графика.
        /// </summary>
        private void Установить_первоначальные_настройки_модели()
        {
            if (_plot_model == null)
            {
                return;
            }
            _plot_model.IsLegendVisible = true;
            _plot_model.LegendPosition = LegendPosition.BottomLeft;
            _plot_model.LegendPlacement = LegendPlacement.Outside;
            _plot_model.LegendTextColor = OxyColors.White;
            _plot_model.LegendMaxHeight = 100;
        }

        /// <summary>
        /// Настройки модели и оси времени и значения
        /// </summary>
        private void Инициализация_модели()
        {
            // A null model is left untouched; otherwise legend defaults are applied and the time
            // axis is added before the value axis, which fixes their indexes.
            var Оси = _plot_model?.Axes;
            if (Оси == null)
            {
                return;
            }
            Установить_первоначальные_настройки_модели();
            Оси.Add(Новая_ось_времени());
            Оси.Add(Новая_линейная_ось());
        }

        /// <summary>
        /// Вертикальный для слайдера
        /// </summary>
        public bool Вертикальный
        {
            get { return вертикальный; }
            set
            {
                вертикальный = value;
                Инвертировать_размеры_слайдера();
                NotifyPropertyChanged("Вертикальный");
            }
        }

        /// <summary>
        /// Поменять местами высоту и ширину слайдера (кроме открытия/сохранения проекта)
        /// </summary>
        private void Инвертировать_размеры_слайдера()
        {
            // The swap is skipped while a project is opened or saved, or when there is no
            // application state, so loaded sizes stay as saved.
            if (тип != Тип_контрола.Слайдер || Данные.Состояние_приложения == null || Данные.Состояние_приложения.Открытие_сохранение_проекта)
            {
                return;
            }
            // The swap passes through the setters and their corrections. Going from 200×50
            // horizontal to vertical sets height 200, then width 50, which is pinned to 50. Going
            // back sets height 50, pinned by the horizontal rule, and width 200.
            var высота_слайдера = высота;
            Высота = ширина;
            Ширина = высота_слайдера;
        }

        /// <summary>
        /// Шаг кнопок для контрола 'слайдер'
        /// </summary>
        public double Шаг_кнопок
        {
            get { return шаг_кнопок; }
            set
            {
                шаг_кнопок = value;
                NotifyPropertyChanged("Шаг_кнопок");
            }
        }

        /// <summary>
        /// Цена деления для слайдера
        /// </summary>
        public double Цена_деления
        {
            get { return цена_деления; }
            set
            {
                цена_деления = value;
                NotifyPropertyChanged("Цена_деления");
            }
        }

        public TextAlignment ControlTextAlignment
        {
            get { return _controlTextAlignment; }
            set
            {
                _controlTextAlignment = value;
                NotifyPropertyChanged("ControlTextAlignment");
            }
        }

        /// <summary>
        /// Caption and text-indicator controls are excluded because their size comes from text
        /// measurement in Корректировка_размера_контрола_с_подписью.
        /// </summary>
        [XmlIgnore]
        public bool IsResizing => Тип != Тип_контрола.Подпись && Тип != Тип_контрола.Текстовый_индикатор;

        public bool IsUseKeyShortCut
        {
            get { return _isUseKeyShortCut; }
            set
            {
                _isUseKeyShortCut = value;
                NotifyPropertyChanged("IsUseKeyShortCut");
            }
        }

        public Key? KeyShortcut
        {
            get { return _keyShortCut; }
            set
            {
                _keyShortCut = value;
                NotifyPropertyChanged("KeyShortcut");
            }
        }

        /// <summary>
        /// Коррекция высоты и ширины контрола после изменения ширины
        /// </summary>
        private void Коррекция_высоты_и_ширины_контролов_после_ширины()
        {
            // Width-driven correction: square controls copy the width into the height; a vertical
            // slider has its width pinned.
            if (Контрол_равносторонний() && (высота != ширина))
            {
                Высота = ширина;
            }
            else if ((тип == Тип_контрола.Слайдер) && вертикальный)
            {
                // Writes the field directly, so no Ширина notification is raised for the pinned
                // value.
                ширина = 50; // Для вертикального слайдера ширина фиксирована
            }
        }

        private bool Контрол_равносторонний()
        {
            // Mixes the control type with the Кнопка text; the button names must match exactly,
            // including case.
            return (тип == Тип_контрола.Лампочка)
                   || (Кнопка == "Тумблер")
                   || (Кнопка == "Переключатель")
                   || (Кнопка == "Выключатель")
                   || (тип == Тип_контрола.Стрелочный);
        }

        /// <summary>
        /// Overwrite ограничения в высоту и привязка 
        /// контролов в зависимости от ограничений(ширина и высота должны быть одинаковы)
        /// </summary>
        private void Коррекция_высоты_и_ширины_контролов_после_высоты()
        {
            // Height-driven correction: square controls copy the height into the width; a
            // horizontal slider has its height pinned at 50 without notification.
            if (Контрол_равносторонний() && (высота != ширина))
            {
                Ширина = высота;
            }
            else if ((тип == Тип_контрола.Слайдер) && !вертикальный)
            {
                высота = 50;
            }
        }

        private bool Контрол_типа_текстбокс()
        {
            // Text-box behaviour, including the minimum height, applies only once a positive,
            // non-NaN font size is set.
            return (тип == Тип_контрола.Выпадающий_список
                    || тип == Тип_контрола.Список_UNION
                    || тип == Тип_контрола.Строка
                    || тип == Тип_контрола.Число)
                   && !double.IsNaN(размер_шрифта) && размер_шрифта > 0;
        }

        private string _имя;
        private string _подпись;
        private string _подпись_2;
        private ushort _количество_знаков_после_запятой;
        private ObservableCollection<Элемент_битовой_группы> элементы_битовой_группы;
        private Элемент_битовой_группы текущий_элемент_битовой_группы;

        /// <summary>
        /// Копия элементов битовой группы(паттерн прототип)
        /// </summary>
        public ObservableCollection<Элемент_битовой_группы> Копия_элементов_битовой_группы()
        {
            // A null source gives null. Each element is copied through its own Копия, so changes
            // to the copy do not reach this control, and null elements stay null.
            if (Элементы_битовой_группы == null)
            {
                return null;
            }
            var result = new AsyncObservableCollection<Элемент_битовой_группы>();
            if (Элементы_битовой_группы.Count > 0)
            {
                foreach (var элемент_битовой_группы in Элементы_битовой_группы)
                {
                    result.Add(элемент_битовой_группы?.Копия());
                }
            }
            return result;
        }


        private double минимум;

        private double максимум;

        private Тип_контрола тип;

        private string тэг;

        private string наименование;

        public Класс_фазового_портрета Данные_фазового_портрета;

        public Класс_анимированного_изображения Данные_анимированного_изображения;

        private bool вертикальный;

        private double шаг_кнопок;

        private double цена_деления;

        private TextAlignment _controlTextAlignment;

        private bool _isUseKeyShortCut;

        private Key? _keyShortCut;

        /// <summary>
        /// Запись точек в файл Excel. Кол-во строк в Excel - 65536
        /// </summary>
        private void Сохранить_график_в_таблицу_Excel(string Путь_к_файлу, List<Класс_параметра_пульта> Параметры_с_точками)
        {
            // Empty path or no parameters writes nothing and shows no message.
            if (string.IsNullOrWhiteSpace(Путь_к_файлу) || Параметры_с_точками == null || Параметры_с_точками.Count == 0)
            {
                return;
            }
            using (var Поток = new FileStream(Путь_к_файлу, FileMode.Create, FileAccess.Write))
            {
                var Книга = new HSSFWorkbook();
                var График_сохранён = false;
                // Разделение на листы.
                const int Максимум_строк_на_листе = 65536 - 2;
                // The sheet count comes from the first parameter. Экспорт_линий_в_Excel sorts
                // parameters longest first, so every parameter fits within that many sheets.
                var Количество_листов = Количество_листов_в_таблице(Параметры_с_точками[0]?.Точки, Максимум_строк_на_листе);
                for (var номер_листа = 0; номер_листа < Количество_листов; номер_листа++)
                {
                    Цикл_сохранения_точек_на_листе(Параметры_с_точками, номер_листа, Книга, ref График_сохранён, Максимум_строк_на_листе, Количество_листов);
                }

                // The workbook is built fully in memory and written in one go, then the result
                // message is shown.
                Книга.Write(Поток);
                Поток.Close();
                Зафиксировать_результаты_сохранения_графика(График_сохранён);
            }
        }

        /// <summary>
        /// Ceiling division: 70000 points at 65534 per sheet gives 1 full sheet plus a remainder,
        /// so 2 sheets; exactly 65534 gives 1; null gives 0.
        /// </summary>
        private int Количество_листов_в_таблице(List<DataPoint> точки, int Максимум_строк_на_листе)
        {
            if (точки == null)
            {
                return 0;
            }
            var Количество_листов = точки.Count / Максимум_строк_на_листе;
            if (точки.Count % Максимум_строк_на_листе != 0) // Остались строки, на которые просто не хватило листа
            {
                Количество_листов++;
            }
            return Количество_листов;
        }

        private void Цикл_сохранения_точек_на_листе(List<Класс_параметра_пульта> Параметры_с_точками, int номер_листа, HSSFWorkbook Книга, ref bool График_сохранён, int Максимум_строк_на_листе, int Количество_листов)
        {
            // Sheets are numbered from 1 in their names.
            var Лист = Книга?.CreateSheet("Лист точек графика " + (номер_листа + 1)) as HSSFSheet;
            if (Лист == null || Параметры_с_точками == null)
            {
                return;
            }

            // Сохранение точек
            График_сохранён = true;
            // The success flag is set true at the start of each sheet, so its final value reflects
            // the outcome of the last sheet processed.
            for (var j = 0; j < Параметры_с_точками.Count; j++)
            {
                var точки = Параметры_с_точками[j]?.Точки;
                if (точки == null)
                {
                    continue;
                }
                // A parameter shorter than this sheet's range is skipped. With 70000 and 1000
                // points, the 1000-point series is written on sheet 1 and skipped on sheet 2,
                // since 1000 < 65534 + 1000.
                var Количество_строк = Количество_строк_в_таблице(номер_листа, Максимум_строк_на_листе, точки, Количество_листов);
                if (точки.Count < (номер_листа * Максимум_строк_на_листе + Количество_строк))
                {
                    continue;
                }
                Сохранение_точек_в_цикле(точки, Параметры_с_точками, номер_листа, Книга, ref График_сохранён, Максимум_строк_на_листе, Количество_строк, Лист, j);
            }
        }

        private int Количество_строк_в_таблице(int номер_листа, int Максимум_строк_на_листе, List<DataPoint> точки, int Количество_листов)
        {
            if (точки == null)
            {
                return 0;
            }
            // Rows on this sheet: full 65534 on every sheet but the last, otherwise the remainder.
            // Example: 70000 points give 2 sheets, 65534 rows then 4466; exactly 65534 points give
            // a full last sheet of 65534 rows.
            return номер_листа != (Количество_листов - 1) && точки.Count >= Максимум_строк_на_листе ? Максимум_строк_на_листе : (точки.Count > 0 && точки.Count % Максимум_строк_на_листе == 0 ? Максимум_строк_на_листе : точки.Count % Максимум_строк_на_листе);
        }

        private void Сохранение_точек_в_цикле(List<DataPoint> точки, List<Класс_параметра_пульта> Параметры_с_точками, int номер_листа, HSSFWorkbook Книга, ref bool График_сохранён, int Максимум_строк_на_листе, int Количество_строк, HSSFSheet Лист, int j)
        {
            // Parameter j takes columns 2j (time) and 2j+1 (value), so parameters sit side by side
            // on each sheet.
            var ДиапазонТочек = точки?.GetRange(номер_листа * Максимум_строк_на_листе, Количество_строк);
            if (ДиапазонТочек == null || j < 0 || Параметры_с_точками == null || Параметры_с_точками.Count <= j || !Сохранить_точки(Лист, Книга, Параметры_с_точками[j]?.Параметр_устройства?.Название, j * 2, ДиапазонТочек))
            {
                График_сохранён = false;
            }
        }

        private void Зафиксировать_результаты_сохранения_графика(bool График_сохранён)
        {
            if (График_сохранён)
            {
                Logger.Info("График экспортирован в Excel");
                System.Windows.MessageBox.Show("График успешно сохранён", "Пульт", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                Logger.Warn("Не удалось экспортировать график в Excel");
                System.Windows.MessageBox.Show("Не удалось сохранить график", "Пульт", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Экспорт линий графика в Excel
        /// </summary>
        private void Экспорт_линий_в_Excel(string Путь_к_файлу)
        {
            if (параметры_контрола == null || параметры_контрола.Count <= 0 || string.IsNullOrWhiteSpace(Путь_к_файлу))
            {
                return;
            }
            // Keeps only parameters that have points and a device parameter, because the device
            // parameter's name becomes the column header.
            var Параметры_с_точками = параметры_контрола.Where(параметр => параметр?.Точки != null && параметр.Точки.Count > 0 && параметр.Параметр_устройства != null).ToList();
            if (Параметры_с_точками == null || Параметры_с_точками.Count <= 0)
            {
                return;
            }
            // The old file is removed before writing; the FileStream later uses FileMode.Create as
            // well.
            if (File.Exists(Путь_к_файлу))
            {
                File.Delete(Путь_к_файлу);
            }
            // Sorting longest first makes the first entry decide the sheet count in
            // Сохранить_график_в_таблицу_Excel.
            Параметры_с_точками = Параметры_с_точками.OrderByDescending(параметр => параметр?.Точки?.Count).ToList();
            Сохранить_график_в_таблицу_Excel(Путь_к_файлу, Параметры_с_точками);
        }

        private bool Сохранить_точки(HSSFSheet Лист, HSSFWorkbook Книга, string Название_столбца, int Индекс_столбца, List<DataPoint> Точки)
        {
            if (Лист == null || Точки == null || Точки.Count <= 0 || string.IsNullOrWhiteSpace(Название_столбца))
            {
                return false;
            }
            // Creates header row 0 plus one row per point. Rows that already exist are reused,
            // because other parameters share the same rows on the sheet.
            for (var i = 0; i < Точки.Count + 1; i++)
            {
                if (Лист.GetRow(i) == null)
                {
                    Лист.CreateRow(i);
                }
            }
            Записать_заголовок_столбцов_параметра(Лист, Книга, Название_столбца, Индекс_столбца);
            Записать_значения_точек(Лист, Книга, Индекс_столбца, Точки);
            return true;
        }

        private void Записать_заголовок_столбцов_параметра(HSSFSheet Лист, HSSFWorkbook Книга, string Название_столбца, int Индекс_столбца)
        {
            if (Лист == null || Книга == null || string.IsNullOrWhiteSpace(Название_столбца))
            {
                return;
            }
            var строка_столбцов = Лист.GetRow(0);
            if (строка_столбцов == null)
            {
                return;
            }
            var стиль_заголовка_столбца = Стиль_заголовка_столбца(Книга);
            // Writes the time header and the parameter-name header into adjacent cells of row 0,
            // sized by AutoSizeColumn.
            Записать_заголовок_столбца("   Время   ", Лист, Индекс_столбца, строка_столбцов, стиль_заголовка_столбца);
            Записать_заголовок_столбца(Название_столбца, Лист, Индекс_столбца + 1, строка_столбцов, стиль_заголовка_столбца);
        }

        /// <summary>
        /// A new bold, centred Arial 11 style is created on every call, which is once per parameter
        /// per sheet.
        /// </summary>
        private ICellStyle Стиль_заголовка_столбца(HSSFWorkbook книга)
        {
            var стиль_заголовка_столбца = книга?.CreateCellStyle();
            if (стиль_заголовка_столбца == null)
            {
                return null;
            }
            стиль_заголовка_столбца.Alignment = HorizontalAlignment.Center;
            стиль_заголовка_столбца.SetFont(Шрифт_заголовка_столбца(книга));
            return стиль_заголовка_столбца;
        }

        private IFont Шрифт_заголовка_столбца(HSSFWorkbook книга)
        {
            var шрифт_заголовка_столбца = книга?.CreateFont();
            if (шрифт_заголовка_столбца == null)
            {
                return null;
            }
            шрифт_заголовка_столбца.FontHeightInPoints = 11;
            шрифт_заголовка_столбца.FontName = "Arial";
            шрифт_заголовка_столбца.Boldweight = (short)FontBoldWeight.Bold;
            return шрифт_заголовка_столбца;
        }

        private void Записать_заголовок_столбца(string заголовок, HSSFSheet Лист, int Индекс_столбца, IRow строка, ICellStyle стиль_заголовка)
        {
            if (Лист == null)
            {
                return;
            }
            var столбец = строка?.CreateCell(Индекс_столбца);
            if (столбец == null)
            {
                return;
            }
            столбец.SetCellValue(заголовок);
            столбец.CellStyle = стиль_заголовка;
            Лист.AutoSizeColumn(Индекс_столбца);
        }

        private void Записать_значения_точек(HSSFSheet Лист, HSSFWorkbook Книга, int Индекс_столбца, List<DataPoint> Точки)
        {
            if (Точки == null)
            {
                return;
            }
            // Time cells show milliseconds, and values show up to five decimals.
            var стиль_времени_точки = Стиль_столбца_время_значение(Книга, "HH:mm:ss.000");
            var стиль_значения_точки = Стиль_столбца_время_значение(Книга, "0.#####");
            for (var i = 0; i < Точки.Count; i++)
            {
                var значение = Точки[i];
                // Point i goes into row i + 1, because row 0 holds the headers.
                Записать_значение_точки(Лист, i, Индекс_столбца, стиль_времени_точки, значение.X, true);
                Записать_значение_точки(Лист, i, Индекс_столбца + 1, стиль_значения_точки, значение.Y, false);
            }
        }

        private void Записать_значение_точки(HSSFSheet Лист, int i, int столбец, ICellStyle стиль, double значение, bool время)
        {
            // A missing row or cell is skipped silently.
            var row = Лист?.GetRow(i + 1);
            var Точка = row?.CreateCell(столбец);
            if (Точка == null)
            {
                return;
            }
            Точка.CellStyle = стиль;
            if (время)
            {
                // The OxyPlot axis double is turned back into a DateTime and shifted by 2000 years
                // before it is written.
                var ВремяТочки = DateTimeAxis.ToDateTime(значение).AddYears(2000);
                Точка.SetCellValue(ВремяТочки);
                return;
            }
            Точка.SetCellValue(значение);
        }

        private ICellStyle Стиль_столбца_время_значение(HSSFWorkbook Книга, string формат)
        {
            var стиль_времени_точки = Книга?.CreateCellStyle();
            if (стиль_времени_точки == null)
            {
                return null;
            }
            var Формат = Книга.CreateDataFormat();
            if (Формат == null)
            {
                return null;
            }
            стиль_времени_точки.DataFormat = Формат.GetFormat(формат);
            стиль_времени_точки.Alignment = HorizontalAlignment.Right;
            return стиль_времени_точки;
        }

        /// <summary>
        /// Images are always 1600×900; only the background differs between BMP and PNG.
        /// </summary>
        private PngExporter Новый_PngExporter(OxyColor _цвет)
        {
            return new PngExporter
            {
                Width = 1600,
                Height = 900,
                Background = _цвет
            };
        }
        private void Сохранить_график_в_BMP(string имя_файла)
        {
            // This path uses a white background while the png path uses a transparent one.
            if (!string.IsNullOrWhiteSpace(имя_файла) && Новый_PngExporter(OxyColors.White) is PngExporter экспоритёр && экспоритёр.ExportToBitmap(PlotModel) is BitmapSource вид)
            {
                // FileMode.Create overwrites any existing file; the encoder writes a single frame.
                using (var поток = new FileStream(имя_файла, FileMode.Create))
                {
                    var кодер = new BmpBitmapEncoder();
                    кодер.Frames.Add(BitmapFrame.Create(вид));
                    кодер.Save(поток);
                    Logger.Info("График сохранён в bmp");
                }
            }
        }
        private void Сохранить_график_в_PNG(string имя_файла)
        {
            // Uses a transparent background, unlike the white BMP.
            Новый_PngExporter(OxyColors.Transparent).ExportToFile(PlotModel, имя_файла);
            Logger.Info("График сохранён в png");
        }
        private SaveFileDialog Новый_диалог_сохранения_графика()
        {
            var диалог = new SaveFileDialog();
            диалог.Title = "Сохранить график";
            // The filter order fixes FilterIndex: 1 is BMP, 2 is PNG and 3 is XLS.
            диалог.Filter = "*.bmp|*.bmp;|*.png|*.png;|*.xls|*.xls";
            диалог.AddExtension = true;
            диалог.FileName = "";
            return диалог;
        }
        public void Сохранить_график()
        {
            if (PlotModel == null)
            {
                return;
            }
            try
            {
                // Axis and legend text is switched to black before exporting; the line after the
                // try/catch switches it back to white.
                Изменить_цвет_текста_осей_и_легенды(OxyColors.Black);
                using (var диалог = Новый_диалог_сохранения_графика())
                {
                    if (диалог == null)
                    {
                        return;
                    }
                    var result = диалог.ShowDialog();
                    // Cancelling the dialog leaves the method here.
                    if (result != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    var имя_файла = диалог.FileName;
                    var индекс_фильтра = диалог.FilterIndex;

                    // FilterIndex is 1-based; any other value saves nothing.
                    switch (индекс_фильтра)
                    {
                        case 1: // *.Bmp
                            Сохранить_график_в_BMP(имя_файла);
                            break;
                        case 2: // *.Png
                            Сохранить_график_в_PNG(имя_файла);
                            break;
                        case 3: // *.Xls
                            Экспорт_линий_в_Excel(имя_файла);
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                // Export errors are only logged; the user sees no message from this path.
                Logger.Error($"Не удалось сохранить график. Ошибка: {ex}");
            }
            Изменить_цвет_текста_осей_и_легенды(OxyColors.White);
        }
        private void Изменить_цвет_текста_осей_и_легенды(OxyColor _цвет)
        {
            Изменить_цвет_текста_осей_графика(_цвет);
            if (PlotModel != null)
            {
                PlotModel.LegendTextColor = _цвет;
            }
        }
        private void Изменить_цвет_текста_осей_графика(OxyColor _цвет)
        {
            var Оси = PlotModel?.Axes;
            // Needs at least two non-null axes; both texts are recolored together.
            if ((Оси == null) || (Оси.Count <= 1) || (Оси[0] == null) || (Оси[1] == null))
            {
                return;
            }
            Оси[0].TextColor = _цвет;
            Оси[1].TextColor = _цвет;
        }

        /// <summary>
        /// Обновить график - вызывает InvalidatePlot не чаще раза в 200 мс
        /// и только если загрузка процессора не выше 95%
        /// </summary>
        public void Обновить_график()
        {
            // Skips when called within 200 ms of the last redraw or when CPU load is above 95.
            // Skipped calls are dropped, not queued: calls at 0, 150 and 250 ms redraw at 0 and
            // 250 only.
            if (PlotModel == null || DateTime.Now - Предыдущее_время <= TimeSpan.FromMilliseconds(200)
                                  || Данные.Состояние_приложения != null && Данные.Состояние_приложения.CPLoadValue > 95)
            {
                return;
            }
            // The timestamp moves only when a redraw actually happens.
            Предыдущее_время = DateTime.Now;
            PlotModel.InvalidatePlot(true);
        }

        /// <summary>
        /// Провести коррекцию размеров(ширины и высоты) в соответствии с размерами подписи
        /// </summary>
        public void Корректировка_размера_контрола_с_подписью()
        {
            // Measured pixel sizes are divided by this factor to get the control size.
            const double Коэффициент = 1.55;
            // Runs only with a positive font size, and only for captions, or for text indicators
            // while updates are not disabled.
            if (!(размер_шрифта > 0) || (Тип != Тип_контрола.Подпись && (Тип != Тип_контрола.Текстовый_индикатор || Обновление_графика_запрещено)))
            {
                return;
            }
            string Текст;
            if (тип == Тип_контрола.Текстовый_индикатор)
            {
                switch (Текстовый_индикатор)
                {
                    case Тип_текстового_индикатора.Системное_время:
                        Текст = "00.00.00";
                        break;
                    case Тип_текстового_индикатора.Системная_дата:
                        Текст = "00.00.0000";
                        break;
                    case Тип_текстового_индикатора.Параметр:
                        if (параметры_контрола == null || параметры_контрола?.Count == 0)
                        {
                            // With no parameters, placeholder zeros sized to twice the decimals
                            // are used: 2 decimals gives "0000". With 0 decimals the caption is
                            // measured instead.
                            Текст = Количество_знаков_после_запятой > 0 ? new string('0', Количество_знаков_после_запятой * 2) : Подпись;
                        }
                        else
                        {
                            // Индекс_текущего_параметра must point inside the parameter list here.
                            var Текущий_параметр = параметры_контрола[Индекс_текущего_параметра];
                            // A value equal to the reset value is measured as zeros; otherwise the
                            // rounded value is measured, e.g. 3.14159 at 2 decimals gives "3.14".
                            Текст = (Текущий_параметр.Записываемое_значение != Текущий_параметр.Значение_сброса)
                                ? Math.Round(Текущий_параметр.Записываемое_значение, Количество_знаков_после_запятой).ToString()
                                : new string('0', Количество_знаков_после_запятой * 2);
                        }
                        break;
                    default:
                        Текст = Подпись;
                        break;
                }
            }
            else
            {
                Текст = Подпись;
            }

            if (тип_шрифта != null)
            {
                // GDI text measurement in pixels divided by 1.55: 155×31 gives width 100 and
                // height 20. Height is set first, and both pass through the setters, so the
                // above-5 rule applies.
                var Размер = System.Windows.Forms.TextRenderer.MeasureText(Текст, new System.Drawing.Font(Тип_шрифта.Source, (float)Размер_шрифта, FontStyle.Regular));
                Высота = Размер.Height / Коэффициент;
                Ширина = Размер.Width / Коэффициент;
            }
        }

        /// <summary>
        /// Получить изображение из байт 
        /// </summary>
        private void Получить_изображение_из_байт()
        {
            // Needs non-empty bytes and a format; otherwise Картинка is left as it is.
            if (Байты_картинки != null && Байты_картинки.Length > 0 && !string.IsNullOrWhiteSpace(Формат_изображения))
            {
                using (var поток_с_картинкой = new MemoryStream(Байты_картинки))
                {
                    try
                    {
                        // GDI+ decodes any supported format into an HBITMAP, which the finally
                        // block releases with DeleteObject.
                        var hBitmap = new System.Drawing.Bitmap(поток_с_картинкой).GetHbitmap(); // их всех форматов в bitmap
                        var encoder = Энкодер_байт_изображения(Формат_изображения);
                        try
                        {
                            Поместить_фрейм_картинки_в_энкодер(hBitmap, encoder);
                            Сохранить_картинку_в_потоке(encoder);
                        }
                        finally
                        {
                            DeleteObject(hBitmap);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Не удалось получить изображение из байт. Ошибка: {ex}");
                    }
                    // The using block disposes the stream as well.
                    поток_с_картинкой.Dispose();
                    поток_с_картинкой.Close();
                }
            }
        }
        private BitmapEncoder Энкодер_байт_изображения(string формат)
        {
            // Matching is exact and case-sensitive with the leading dot; any other string, such as
            // ".PNG", gets a JPEG encoder.
            switch (формат)
            {
                case ".jpeg":
                case ".jpg":
                    return new JpegBitmapEncoder();
                case ".gif":
                    return new GifBitmapEncoder();
                case ".bmp":
                    return new BmpBitmapEncoder();
                case ".tiff":
                    return new TiffBitmapEncoder();
                case ".png":
                    return new PngBitmapEncoder();
                default:
                    return new JpegBitmapEncoder();
            }
        }
        private void Сохранить_картинку_в_потоке(BitmapEncoder encoder)
        {
            if (encoder == null)
            {
                return;
            }
            // OnLoad copies the pixels during EndInit so the memory stream can be disposed, and
            // Freeze makes the image read-only and usable from other threads.
            using (var ОбластьПамяти = new MemoryStream())
            {
                encoder.Save(ОбластьПамяти);
                ОбластьПамяти.Position = 0;
                картинка = new BitmapImage();
                картинка.BeginInit();
                картинка.StreamSource = ОбластьПамяти;
                картинка.CacheOption = BitmapCacheOption.OnLoad;
                картинка.EndInit();
                картинка.Freeze();
                ОбластьПамяти.Dispose();
                ОбластьПамяти.Close();
                // The field was written directly, so this self-assignment only raises
                // PropertyChanged for Картинка.
                Картинка = Картинка;
            }
        }
        private void Поместить_фрейм_картинки_в_энкодер(IntPtr hBitmap, BitmapEncoder encoder)
        {
            if (encoder == null || encoder.Frames == null)
            {
                return;
            }
            // Frames are cleared first so the encoder holds exactly one frame.
            var Контент = BitmapFrame.Create(System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()));
            encoder.Frames.Clear();
            encoder.Frames.Add(Контент);
        }

        [OnDeserializing]
        void SetCountryRegionDefault(StreamingContext sc)
        {
        }
        /// <summary>
        /// Копия параметров контрола для указанного контрола
        /// </summary>
        public ObservableCollection<Класс_параметра_пульта> Копия_параметров_контрола(Класс_контрола контрол)
        {
            // Copies each parameter for the given control; a null list gives null, and null
            // entries stay null.
            if (Параметры_контрола == null)
            {
                return null;
            }
            var параметры_контрола = new ObservableCollection<Класс_параметра_пульта>();
            if (Параметры_контрола.Count > 0)
            {
                foreach (var параметр in Параметры_контрола)
                {
                    параметры_контрола.Add(параметр?.Копия_параметра_пульта(контрол));
                }
            }
            return параметры_контрола;
        }

        /// <summary>
        /// GDI handle release used to free the HBITMAP created while decoding the picture.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);
    }
}
