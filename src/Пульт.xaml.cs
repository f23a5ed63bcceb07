/*
 * Holds the state and binding helpers of the Пульт editor window. Fields keep the dashboard
 * services, palette drag state, control-tree filter state and several relay commands. Static and
 * instance helpers build WPF bindings from a Класс_контрола model to a progress bar, circular
 * gauge, slider or tick bar, so each element follows the model's properties. Other helpers tag
 * selection frames, choose a resize cursor for a handle direction, and record a control's geometry
 * when a resize starts.
 */
using MViewer.Design.Styles;
using MViewer.Design.Styles.Controls;
using MViewer.Классы.Пульт;
using NuGet.Protocol;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт.Контролы;
using Serilog;
using CircularGauge;
using System.Timers;
using ReactiveUI.Validation.Abstractions;
using UserControl = System.Windows.Controls.UserControl;
using System.Xml.Schema;
using Timer = System.Timers.Timer;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer
{
    /// <summary>
    /// Логика взаимодействия для Пульт.xaml
    /// </summary>
    public partial class Пульт : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Tag prefix for selection-frame elements. Тэг_рамки_выделения adds it and
        /// Это_рамка_выделения tests for it, so a frame is told apart from the control whose bare
        /// tag it carries. For example, tag "A" becomes "__selection_frame__:A".
        /// </summary>
        private const string Префикс_рамки_выделения = "__selection_frame__:";
        private const double Размер_ручки_выделения = 10;

        private Point первоначальная_позиция_курсора;
        private FrameworkElement Контрол;
        public Классы.Дерево.Нод_коллекция Дерево_параметров;

        private Timer Таймер_системного_времени;

        private PropertyPanelService _propertyPanelService;

        private ControlRegistry _controlRegistry;

        private DashboardControlFactory _dashboardControlFactory;

        private DashboardControlInitializationService _dashboardControlInitializationService;

        private IDashboardContext _dashboardContext;

        private DashboardCursorService _dashboardCursorService;

        private DashboardEditInteractionService _dashboardEditInteractionService;

        private DashboardResizeService _dashboardResizeService;

        private DashboardSelectionAreaService _dashboardSelectionAreaService;

        private DashboardSelectionService _dashboardSelectionService;

        private CommandUndoRedoStack _commandUndoRedoStack;

        private IUndoRedoService _undoRedoService;

        private Класс_контрола _trackedPropertyControl;

        private bool _suppressMultiSelectionPropagation;

        private Button _paletteDragSourceButton;

        private string _paletteDragControlName;

        private Point _paletteDragStartPoint;

        private CreatedControl _paletteDragCreatedControl;

        private bool _paletteDragPending;

        private bool _paletteDragActive;

        private List<TabClass>? _tabs;

        private TabClass? _selectTab;

        private string? _название_текущего_контрола;

        /// <summary>
        /// Each RelayCommand field here is marked to be left out of formatter and XML serialization
        /// of the window.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        private RelayCommand клик_по_кнопке_x;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand клик_по_кнопке_y;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand точка_вверх;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand точка_вниз;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand изображение_вверх;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand изображение_вниз;

        [NonSerialized]
        [XmlIgnore]
        private RelayCommand выбор_параметра;

        private const string Подсказка_поиска_дерева_контролов = "Введите строку...";

        private bool _подавить_обработку_дерева_контролов;

        private Класс_контрола? _последний_контрол_синхронизации_дерева;

        private int _приостановка_дерева_контролов;

        private bool _дерево_контролов_устарело;

        /// <summary>
        /// Binds to the PlotModel property of the given portrait data and updates when that data
        /// raises PropertyChanged.
        /// </summary>
        private static Binding PhasePortraitPropertiesBinding(Классы.Пульт.Контролы.Фазовый_портрет.Класс_фазового_портрета portraitData)
        {
            return new Binding
            {
                Source = portraitData,
                Path = new PropertyPath("PlotModel"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Same as the portrait binding, but the source is the control model itself. The path is a
        /// string, so it is resolved at runtime against whatever type the control is.
        /// </summary>
        private static Binding PlotPropertiesBinding(Класс_контрола control)
        {
            return new Binding
            {
                Source = control,
                Path = new PropertyPath("PlotModel"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Returns null when the data, its Анимация or its KeyFrames is null, so callers must check
        /// before calling SetBinding. The keyframe collection goes in as ConverterParameter. The
        /// converter can then read the frames whenever Коллекция_изменена signals a change.
        /// </summary>
        private static Binding? AnimationPropertiesBinding(Классы.Пульт.Контролы.Класс_анимированного_изображения animationData)
        {
            var kf = animationData?.Анимация?.KeyFrames;
            if (kf == null) return null;

            return new Binding
            {
                Source = animationData,
                Path = new PropertyPath("Коллекция_изменена"),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Converter = new Толщина_рамки_анимации_Converter(),
                ConverterParameter = kf
            };
        }

        /// <summary>
        /// Expects a Grid with exactly two children, a ProgressBar first and a Label second. Any
        /// other shape, or a null argument, returns without setting any binding. The ref parameter
        /// is never reassigned.
        /// </summary>
        private void ProgressBarPropertiesBinding(ref Grid newProgressBar, Класс_контрола control)
        {
            if (control == null ||
                newProgressBar == null ||
                newProgressBar.Children.Count != 2 ||
                newProgressBar.Children[0] is not ProgressBar progressBar ||
                newProgressBar.Children[1] is not Label label)
            {
                return;
            }

            // control was checked non-null above and every path name is non-blank, so
            // ControlPropertiesBinding never returns null on these calls.
            progressBar.SetBinding(Control.BackgroundProperty, ControlPropertiesBinding(control, "Цвет", BindingMode.OneWay));
            progressBar.SetBinding(RangeBase.MaximumProperty, ControlPropertiesBinding(control, "Максимум", BindingMode.OneWay));
            progressBar.SetBinding(RangeBase.MinimumProperty, ControlPropertiesBinding(control, "Минимум", BindingMode.OneWay));

            // The label's RenderTransform comes from Угол_поворота through a converter, and its
            // Foreground comes from Цвет_сетки instead of Цвет.
            label.SetBinding(RenderTransformProperty, ControlPropertiesBinding(control, "Угол_поворота", BindingMode.OneWay, new Угол_поворота_обратный_Converter()));
            label.SetBinding(ForegroundProperty, ControlPropertiesBinding(control, "Цвет_сетки", BindingMode.OneWay, new Выбор_цвета_Converter_2()));
        }

        private void ArrowIndicatorPropertiesBinding(ref FrameworkElement newIndicator, Класс_контрола control)
        {
            if (newIndicator == null || control == null)
            {
                return;
            }

            // Width follows the model's Высота through Стрелочный_конвертер. The element itself is
            // passed as ConverterParameter so the converter can use it.
            var widthBinding = ControlPropertiesBinding(control, "Высота", BindingMode.OneWay, new Стрелочный_конвертер());
            if (widthBinding != null)
            {
                widthBinding.ConverterParameter = newIndicator;
                newIndicator.SetBinding(FrameworkElement.WidthProperty, widthBinding);
            }

            // Minimum, maximum and background colour of the gauge follow the model's Минимум,
            // Максимум and Цвет (colour through Выбор_цвета_Converter).
            newIndicator.SetBinding(CircularGaugeControl.MinValueProperty, ControlPropertiesBinding(control, "Минимум", BindingMode.OneWay));
            newIndicator.SetBinding(CircularGaugeControl.MaxValueProperty, ControlPropertiesBinding(control, "Максимум", BindingMode.OneWay));
            newIndicator.SetBinding(CircularGaugeControl.GaugeBackgroundColorProperty, ControlPropertiesBinding(control, "Цвет", BindingMode.OneWay, new Выбор_цвета_Converter()));

            // Runs after the min/max bindings so the gauge-side bindings are added on top of them.
            IndicatorUpdateBinding(ref newIndicator);
        }

        /// <summary>
        /// Shared binding factory for the model-to-element bindings. It returns null for a null
        /// source or a blank path; otherwise it gives a binding with the given mode and optional
        /// converter. Every caller in this class passes OneWay, so UpdateSourceTrigger has no
        /// effect for them.
        /// </summary>
        private static Binding? ControlPropertiesBinding(object? source, string property, BindingMode mode = BindingMode.Default, IValueConverter? converter = null)
        {
            if (source == null || string.IsNullOrWhiteSpace(property))
            {
                return null;
            }

            return new Binding
            {
                Source = source,
                Path = new PropertyPath(property),
                Mode = mode,
                Converter = converter,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Does nothing unless the element is a CircularGaugeControl. Both calls target
        /// BackgroundProperty, each through a binding to one of the gauge's own range properties.
        /// </summary>
        private static void IndicatorUpdateBinding(ref FrameworkElement newIndicator)
        {
            if (newIndicator is not CircularGaugeControl cirucularGaugeControl)
            {
                return;
            }

            newIndicator.SetBinding(Control.BackgroundProperty, ArrowIndicatorMinMaxValuesBinding(cirucularGaugeControl, "MinValue"));
            newIndicator.SetBinding(Control.BackgroundProperty, ArrowIndicatorMinMaxValuesBinding(cirucularGaugeControl, "MaxValue"));
        }

        /// <summary>
        /// Binds to a property of the gauge itself, not the model. The gauge is also passed as
        /// ConverterParameter so Конвертер_обновление_стрелочного can read its other values.
        /// </summary>
        private static Binding ArrowIndicatorMinMaxValuesBinding(CircularGaugeControl indicator, string property)
        {
            return new Binding
            {
                Source = indicator,
                Path = new PropertyPath(property),
                ConverterParameter = indicator,
                Converter = new Конвертер_обновление_стрелочного(),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        /// <summary>
        /// Range, orientation and tick spacing come from the model. Orientation is converted from
        /// the Вертикальный property.
        /// </summary>
        private void SliderPropertiesBinding(ref FrameworkElement newSlider, Класс_контрола control)
        {
            if (newSlider == null || control == null)
            {
                return;
            }

            newSlider.SetBinding(RangeBase.MinimumProperty, ControlPropertiesBinding(control, "Минимум", BindingMode.OneWay));
            newSlider.SetBinding(RangeBase.MaximumProperty, ControlPropertiesBinding(control, "Максимум", BindingMode.OneWay));
            newSlider.SetBinding(Slider.OrientationProperty, ControlPropertiesBinding(control, "Вертикальный", BindingMode.OneWay, new Вертикальный_Converter()));
            newSlider.SetBinding(Slider.TickFrequencyProperty, ControlPropertiesBinding(control, "Цена_деления", BindingMode.OneWay));

            // One Binding object feeds both SmallChange (arrow keys) and LargeChange (page keys
            // and track clicks), so both steps equal Шаг_кнопок.
            var stepBinding = ControlPropertiesBinding(control, "Шаг_кнопок", BindingMode.OneWay);
            newSlider.SetBinding(RangeBase.SmallChangeProperty, stepBinding);
            newSlider.SetBinding(RangeBase.LargeChangeProperty, stepBinding);
        }

        /// <summary>
        /// Binds the tick bar's range and fill to the model's Минимум, Максимум and Цвет. A null
        /// argument returns without binding.
        /// </summary>
        private void TickBarPropertiesBinding(ref TickBar newTickBar, Класс_контрола control)
        {
            if (newTickBar == null || control == null)
            {
                return;
            }

            newTickBar.SetBinding(TickBar.MinimumProperty, ControlPropertiesBinding(control, "Минимум", BindingMode.OneWay));
            newTickBar.SetBinding(TickBar.MaximumProperty, ControlPropertiesBinding(control, "Максимум", BindingMode.OneWay));
            newTickBar.SetBinding(TickBar.FillProperty, ControlPropertiesBinding(control, "Цвет", BindingMode.OneWay));
        }

        /// <summary>
        /// Null or whitespace input yields null instead of a bare prefix, so no frame tag can be
        /// empty.
        /// </summary>
        private static string? Тэг_рамки_выделения(string? tag)
        {
            return string.IsNullOrWhiteSpace(tag) ? null : Префикс_рамки_выделения + tag;
        }

        private static bool Это_рамка_выделения(FrameworkElement? element)
        {
            // Ordinal comparison, so culture settings cannot affect the match. A null element or a
            // Tag that is not a string returns false.
            return element?.Tag is string tag && tag.StartsWith(Префикс_рамки_выделения, StringComparison.Ordinal);
        }

        /// <summary>
        /// Opposite edges share one cursor and opposite corners share one diagonal cursor. For
        /// example, Лево_Верх and Право_Низ both give SizeNWSE. Any other value falls back to
        /// Arrow.
        /// </summary>
        private static Cursor Курсор_для_ручки(Позиция_курсора direction)
        {
            return direction switch
            {
                Позиция_курсора.Верх or Позиция_курсора.Низ => Cursors.SizeNS,
                Позиция_курсора.Лево or Позиция_курсора.Право => Cursors.SizeWE,
                Позиция_курсора.Лево_Верх or Позиция_курсора.Право_Низ => Cursors.SizeNWSE,
                Позиция_курсора.Лево_Низ or Позиция_курсора.Право_Верх => Cursors.SizeNESW,
                _ => Cursors.Arrow
            };
        }

        /// <summary>
        /// A null control is ignored. Otherwise it becomes the application-wide current control,
        /// and its position and size at the start of the resize are copied into the Old* fields.
        /// </summary>
        private void Начать_изменение_размера(Класс_контрола control)
        {
            if (control == null)
            {
                return;
            }

            Классы.Приложение.Данные.Текущий_контрол = control;
            control.OldX = control.Позиция_x;
            control.OldY = control.Позиция_y;
            control.OldWidth = control.Ширина;
            control.OldHeigth = control.Высота;
        }
    }
}
