/*
 * Declares MainWindow state that lives on the type, not on each window: colour brushes,
 * per-parameter write tracking, a point buffer per chart series, folder paths and references to
 * the main window's secondary windows. The static fields are set once, when the type initializes,
 * and every MainWindow instance shares them. BatchWriteErrors and WriteHighlights are concurrent
 * dictionaries keyed by Parameter, so code on worker threads can update them without a lock.
 */
namespace MViewer
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Media;
    using DataPoint = OxyPlot.DataPoint;
    using TimeSpan = System.TimeSpan;
    using Parameter = Классы.Устройство.Параметр.Parameter;

    /// <summary>
    /// Hand-written members of MainWindow that stood in MainWindow.XamlGenerated.cs beside the code the
    /// XAML compiler generates from MainWindow.xaml.
    /// </summary>
    public partial class MainWindow
    {
            private static readonly SolidColorBrush Фон_ошибки_ввода = Замороженная_кисть(Color.FromArgb(85, 255, 82, 82));
            private static readonly SolidColorBrush Цвет_счётчика = Замороженная_кисть(Color.FromRgb(158, 158, 158));
            private static readonly SolidColorBrush Цвет_счётчика_ошибки = Замороженная_кисть(Color.FromRgb(255, 82, 82));
            /// <summary>
            /// Holds error text per parameter, so a parameter that fails more than once keeps only
            /// its latest entry.
            /// </summary>
            private static readonly ConcurrentDictionary<Parameter, string> BatchWriteErrors = new ConcurrentDictionary<Parameter, string>();
            private static readonly TimeSpan WriteHighlightDuration = TimeSpan.FromSeconds(1.5);
            private static readonly SolidColorBrush WriteSuccessBrush = Замороженная_кисть(Color.FromRgb(105, 240, 174));
            /// <summary>
            /// Each parameter maps to a single Guid, so storing a new one replaces the earlier
            /// value for that parameter.
            /// </summary>
            private static readonly ConcurrentDictionary<Parameter, Guid> WriteHighlights = new ConcurrentDictionary<Parameter, Guid>();
            private static readonly SolidColorBrush Цвет_таймаута = Замороженная_кисть(Color.FromRgb(255, 167, 38));
            private static readonly SolidColorBrush Цвет_нет_связи = Замороженная_кисть(Color.FromRgb(255, 82, 82));
            private static readonly SolidColorBrush Цвет_ошибки_устройства = Замороженная_кисть(Color.FromRgb(255, 238, 88));
            private static readonly SolidColorBrush Цвет_неверного_ответа = Замороженная_кисть(Color.FromRgb(206, 147, 216));
            private static readonly SolidColorBrush Цвет_нет_адреса = Замороженная_кисть(Color.FromRgb(77, 208, 225));
            private static readonly SolidColorBrush Цвет_прочей_ошибки = Замороженная_кисть(Color.FromRgb(189, 189, 189));
            /// <summary>
            /// Because the table holds its LineSeries keys weakly, a series' point list can be
            /// collected once that series is no longer referenced anywhere else.
            /// </summary>
            private static readonly ConditionalWeakTable<OxyPlot.Wpf.LineSeries, List<DataPoint>> Буферы_точек_серий = new ConditionalWeakTable<OxyPlot.Wpf.LineSeries, List<DataPoint>>();
            private static readonly Random _random = new Random();
            /// <summary>
            /// The folder name is appended to RootDirectory()'s result without adding a path
            /// separator; these fields aren't readonly, so other code can reassign them.
            /// </summary>
            public static string Папка_лога = RootDirectory() + "Лог параметров";
            public static string Папка_файлов_кода = RootDirectory() + "Редактор кода";

            // Windows the main window creates once (Инициализация_окон) and shows from its menu;
            // other windows reach the hot-key help through MainWindow.HotKey.
            public static HotKeyWindow HotKey;
            private AppVersionWindow AppVersion;
            private MViewer.Settings.Views.SettingsWindow settingsWindow;
            private Constructor.View.ConstructorWindow _headerSelectionWindow;
    }
}
