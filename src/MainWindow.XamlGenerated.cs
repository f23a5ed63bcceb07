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
    
    #pragma warning disable CS1591
    
        /// <summary>
        /// MainWindow
        /// </summary>
        public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
            public void InitializeComponent() {
                if (_contentLoaded) {
                    return;
                }
                _contentLoaded = true;
                System.Uri resourceLocater = new System.Uri("/MViewer;component/mainwindow.xaml", System.UriKind.Relative);

#line 1 "..\..\..\MainWindow.xaml"
                System.Windows.Application.LoadComponent(this, resourceLocater);

#line default
#line hidden
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
            [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
            void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
                switch (connectionId)
                {
                case 1:
                    ((MViewer.MainWindow)(target)).Closing += new System.ComponentModel.CancelEventHandler(this.Window_Closing);
                    ((MViewer.MainWindow)(target)).Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
                    ((MViewer.MainWindow)(target)).MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseDoubleClick);
                    ((MViewer.MainWindow)(target)).MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Window_MouseLeftButtonDown);
                    ((MViewer.MainWindow)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Window_PreviewKeyDown);
                    ((MViewer.MainWindow)(target)).PreviewKeyUp += new System.Windows.Input.KeyEventHandler(this.Window_PreviewKeyUp);
                    return;
                case 2:
                    ((System.ComponentModel.BackgroundWorker)(target)).DoWork += new System.ComponentModel.DoWorkEventHandler(this.Поток_чтения_DoWork);
                    ((System.ComponentModel.BackgroundWorker)(target)).RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Поток_чтения_RunWorkerCompleted);
                    return;
                case 3:
                    ((System.ComponentModel.BackgroundWorker)(target)).DoWork += new System.ComponentModel.DoWorkEventHandler(this.Поток_записи_DoWork);
                    ((System.ComponentModel.BackgroundWorker)(target)).RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.Поток_записи_RunWorkerCompleted);
                    return;
                case 4:
                    this.NewAppVersionButton = ((System.Windows.Controls.Button)(target));
                    
        #line 77 "..\..\..\MainWindow.xaml"
                    this.NewAppVersionButton.Click += new System.Windows.RoutedEventHandler(this.NewAppVersionButton_Click);
                    
        #line default
        #line hidden
                    return;
                case 5:
                    this.MainLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 6:
                    
        #line 87 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.ShowMViewerDirectory_Click);
                    
        #line default
        #line hidden
                    return;
                case 7:
                    
        #line 95 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Свернуть_Click);
                    
        #line default
        #line hidden
                    return;
                case 8:
                    
        #line 96 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Развернуть_Click);
                    
        #line default
        #line hidden
                    return;
                case 9:
                    
        #line 97 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Закрыть_Click);
                    
        #line default
        #line hidden
                    return;
                case 10:
                    this.ProjectBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 11:
                    this.Лэйбл_название_проекта = ((System.Windows.Controls.TextBlock)(target));
                    return;
                case 12:
                    this.Кнопка_закрыть_проект = ((System.Windows.Controls.Button)(target));
                    
        #line 109 "..\..\..\MainWindow.xaml"
                    this.Кнопка_закрыть_проект.Click += new System.Windows.RoutedEventHandler(this.Кнопка_закрыть_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 13:
                    this.Поле_меню = ((System.Windows.Controls.Menu)(target));
                    return;
                case 14:
                    this.Проект = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 15:
                    this.Кнопка_Открыть_проект = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 116 "..\..\..\MainWindow.xaml"
                    this.Кнопка_Открыть_проект.Click += new System.Windows.RoutedEventHandler(this.Открыть_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 16:
                    this.Кнопка_сохранить_проект = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 117 "..\..\..\MainWindow.xaml"
                    this.Кнопка_сохранить_проект.Click += new System.Windows.RoutedEventHandler(this.Кнопка_сохранить_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 17:
                    this.Кнопка_Сохранить_проект = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 118 "..\..\..\MainWindow.xaml"
                    this.Кнопка_Сохранить_проект.Click += new System.Windows.RoutedEventHandler(this.Сохранить_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 18:
                    this.Последние_проекты = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 119 "..\..\..\MainWindow.xaml"
                    this.Последние_проекты.SubmenuOpened += new System.Windows.RoutedEventHandler(this.Последние_проекты_SubmenuOpened);
                    
        #line default
        #line hidden
                    return;
                case 19:
                    this.Кнопка_Закрыть_проект = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 122 "..\..\..\MainWindow.xaml"
                    this.Кнопка_Закрыть_проект.Click += new System.Windows.RoutedEventHandler(this.Кнопка_закрыть_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 20:
                    this.Соединение = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 126 "..\..\..\MainWindow.xaml"
                    this.Соединение.Click += new System.Windows.RoutedEventHandler(this.Кнопка_соединение_Click);
                    
        #line default
        #line hidden
                    return;
                case 21:
                    this.Кнопка_график = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 131 "..\..\..\MainWindow.xaml"
                    this.Кнопка_график.Click += new System.Windows.RoutedEventHandler(this.Кнопка_график_Click);
                    
        #line default
        #line hidden
                    return;
                case 22:
                    this.Кнопка_осциллограф = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 132 "..\..\..\MainWindow.xaml"
                    this.Кнопка_осциллограф.Click += new System.Windows.RoutedEventHandler(this.Кнопка_осциллограф_Click);
                    
        #line default
        #line hidden
                    return;
                case 23:
                    
        #line 133 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.Кнопка_конструктор_Click);
                    
        #line default
        #line hidden
                    return;
                case 24:
                    this.Кнопка_пульт = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 134 "..\..\..\MainWindow.xaml"
                    this.Кнопка_пульт.Click += new System.Windows.RoutedEventHandler(this.Кнопка_пульт_Click);
                    
        #line default
        #line hidden
                    return;
                case 25:
                    this.Кнопка_лог = ((System.Windows.Controls.MenuItem)(target));
                    return;
                case 26:
                    this.ParamLog = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 137 "..\..\..\MainWindow.xaml"
                    this.ParamLog.Click += new System.Windows.RoutedEventHandler(this.ParamLog_Click);
                    
        #line default
        #line hidden
                    return;
                case 27:
                    this.DeviceLog = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 139 "..\..\..\MainWindow.xaml"
                    this.DeviceLog.Click += new System.Windows.RoutedEventHandler(this.DeviceLog_Click);
                    
        #line default
        #line hidden
                    return;
                case 28:
                    this.BlackBox = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 141 "..\..\..\MainWindow.xaml"
                    this.BlackBox.Click += new System.Windows.RoutedEventHandler(this.BlackBoxMenuItem_Click);
                    
        #line default
        #line hidden
                    return;
                case 29:
                    this.Кнопка_загрузчик = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 143 "..\..\..\MainWindow.xaml"
                    this.Кнопка_загрузчик.Click += new System.Windows.RoutedEventHandler(this.Кнопка_загрузчик_Click);
                    
        #line default
        #line hidden
                    return;
                case 30:
                    this.Кнопка_генератор_сигналов = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 145 "..\..\..\MainWindow.xaml"
                    this.Кнопка_генератор_сигналов.Click += new System.Windows.RoutedEventHandler(this.Кнопка_генератор_сигналов_Click);
                    
        #line default
        #line hidden
                    return;
                case 31:
                    this.Кнопка_редактор_кода = ((System.Windows.Controls.MenuItem)(target));
                    
        #line 147 "..\..\..\MainWindow.xaml"
                    this.Кнопка_редактор_кода.Click += new System.Windows.RoutedEventHandler(this.Кнопка_редактор_кода_Click);
                    
        #line default
        #line hidden
                    return;
                case 32:
                    this.Рабочее_поле = ((System.Windows.Controls.Grid)(target));
                    return;
                case 33:
                    this.Выбор_окна = ((System.Windows.Controls.Border)(target));
                    return;
                case 34:
                    this.Кнопка_добавить_устройство = ((System.Windows.Controls.Button)(target));
                    
        #line 160 "..\..\..\MainWindow.xaml"
                    this.Кнопка_добавить_устройство.Click += new System.Windows.RoutedEventHandler(this.Кнопка_добавить_устройство_Click);
                    
        #line default
        #line hidden
                    return;
                case 35:
                    this.Кнопка_личное_меню = ((System.Windows.Controls.Button)(target));
                    
        #line 161 "..\..\..\MainWindow.xaml"
                    this.Кнопка_личное_меню.Click += new System.Windows.RoutedEventHandler(this.Кнопка_личное_меню_Click);
                    
        #line default
        #line hidden
                    return;
                case 36:
                    this.Кнопка_непрерывное_обновление = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    
        #line 231 "..\..\..\MainWindow.xaml"
                    this.Кнопка_непрерывное_обновление.Checked += new System.Windows.RoutedEventHandler(this.Кнопка_непрерывное_обновление_Checked);
                    
        #line default
        #line hidden
                    
        #line 232 "..\..\..\MainWindow.xaml"
                    this.Кнопка_непрерывное_обновление.Unchecked += new System.Windows.RoutedEventHandler(this.Кнопка_непрерывное_обновление_Unchecked);
                    
        #line default
        #line hidden
                    return;
                case 37:
                    
        #line 302 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Открыть_проект_Click);
                    
        #line default
        #line hidden
                    return;
                case 38:
                    
        #line 303 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Кнопка_соединение_Click);
                    
        #line default
        #line hidden
                    return;
                case 39:
                    
        #line 304 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Settings_Click);
                    
        #line default
        #line hidden
                    return;
                case 40:

        #line 311 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.MenuHelp_Click);

        #line default
        #line hidden
                    return;
                case 41:

        #line 313 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.AboutProgramMenuItem_Click);

        #line default
        #line hidden
                    return;
                case 42:
                    this.AppVersionMenuItem = ((System.Windows.Controls.MenuItem)(target));

        #line 314 "..\..\..\MainWindow.xaml"
                    this.AppVersionMenuItem.Click += new System.Windows.RoutedEventHandler(this.AppVersionMenuItem_Click);

        #line default
        #line hidden
                    return;
                case 43:
                    this.HotKeyMenuItem = ((System.Windows.Controls.MenuItem)(target));

        #line 315 "..\..\..\MainWindow.xaml"
                    this.HotKeyMenuItem.Click += new System.Windows.RoutedEventHandler(this.HotKeyMenuItem_Click);

        #line default
        #line hidden
                    return;
                case 44:
                    this.UserManualMenuItem = ((System.Windows.Controls.MenuItem)(target));

        #line 317 "..\..\..\MainWindow.xaml"
                    this.UserManualMenuItem.Click += new System.Windows.RoutedEventHandler(this.UserManualMenuItem_Click);

        #line default
        #line hidden
                    return;
                case 45:
                    this.Поле = ((System.Windows.Controls.Grid)(target));
                    return;
                case 46:
                    this.Кнопка_названия_устройства_главного_окна = ((System.Windows.Controls.Button)(target));

        #line 349 "..\..\..\MainWindow.xaml"
                    this.Кнопка_названия_устройства_главного_окна.Click += new System.Windows.RoutedEventHandler(this.Кнопка_названия_устройства_главного_окна_Click);

        #line default
        #line hidden
                    return;
                case 47:
                    this.Дерево_параметров_главного_окна = ((System.Windows.Controls.TreeView)(target));

        #line 355 "..\..\..\MainWindow.xaml"
                    this.Дерево_параметров_главного_окна.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.Дерево_параметров_главного_окна_ContextMenuOpening);

        #line default
        #line hidden

        #line 356 "..\..\..\MainWindow.xaml"
                    this.Дерево_параметров_главного_окна.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.Дерево_параметров_главного_окна_MouseLeftButtonDown);

        #line default
        #line hidden

        #line 357 "..\..\..\MainWindow.xaml"
                    this.Дерево_параметров_главного_окна.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Дерево_параметров_главного_окна_PreviewKeyDown);

        #line default
        #line hidden

        #line 358 "..\..\..\MainWindow.xaml"
                    this.Дерево_параметров_главного_окна.SelectedItemChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(this.Дерево_параметров_главного_окна_SelectedItemChanged);

        #line default
        #line hidden
                    return;
                case 48:
                    this.Контекст_дерева_вырезать = ((System.Windows.Controls.MenuItem)(target));

        #line 416 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_вырезать.Click += new System.Windows.RoutedEventHandler(this.Контекст_вырезать_Click);

        #line default
        #line hidden
                    return;
                case 49:
                    this.Контекст_дерева_копировать = ((System.Windows.Controls.MenuItem)(target));

        #line 417 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_копировать.Click += new System.Windows.RoutedEventHandler(this.Контекст_копировать_Click);

        #line default
        #line hidden
                    return;
                case 50:
                    this.Контекст_дерева_вставить = ((System.Windows.Controls.MenuItem)(target));

        #line 418 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_вставить.Click += new System.Windows.RoutedEventHandler(this.Контекст_вставить_Click);

        #line default
        #line hidden
                    return;
                case 51:
                    this.Контекст_дерева_удалить = ((System.Windows.Controls.MenuItem)(target));

        #line 419 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_удалить.Click += new System.Windows.RoutedEventHandler(this.Контекст_удалить_Click);

        #line default
        #line hidden
                    return;
                case 52:
                    this.Контекст_дерева_удалить_всё = ((System.Windows.Controls.MenuItem)(target));

        #line 420 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_удалить_всё.Click += new System.Windows.RoutedEventHandler(this.Контекст_удалить_всё_Click);

        #line default
        #line hidden
                    return;
                case 53:
                    this.Контекст_дерева_переименовать = ((System.Windows.Controls.MenuItem)(target));

        #line 421 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_переименовать.Click += new System.Windows.RoutedEventHandler(this.Контекст_переименовать_Click);

        #line default
        #line hidden
                    return;
                case 54:
                    this.Контекст_дерева_добавить_группу = ((System.Windows.Controls.MenuItem)(target));

        #line 422 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_добавить_группу.Click += new System.Windows.RoutedEventHandler(this.Контекст_добавить_Click);

        #line default
        #line hidden
                    return;
                case 55:
                    this.Контекст_дерева_на_график = ((System.Windows.Controls.MenuItem)(target));

        #line 424 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_на_график.Click += new System.Windows.RoutedEventHandler(this.Контекст_кнопка_на_график_Click);

        #line default
        #line hidden
                    return;
                case 56:
                    this.Контекст_дерева_на_пульт = ((System.Windows.Controls.MenuItem)(target));

        #line 425 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_на_пульт.Click += new System.Windows.RoutedEventHandler(this.Контекст_кнопка_на_пульт_Click);

        #line default
        #line hidden
                    return;
                case 57:
                    this.Контекст_дерева_в_журнал = ((System.Windows.Controls.MenuItem)(target));

        #line 426 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_в_журнал.Click += new System.Windows.RoutedEventHandler(this.Контекст_кнопка_журнал_Click);

        #line default
        #line hidden
                    return;
                case 58:
                    this.Контекст_дерева_в_лог = ((System.Windows.Controls.MenuItem)(target));

        #line 427 "..\..\..\MainWindow.xaml"
                    this.Контекст_дерева_в_лог.Click += new System.Windows.RoutedEventHandler(this.Контекст_кнопка_лог_Click);

        #line default
        #line hidden
                    return;
                case 59:
                    this.Поиск_текст = ((System.Windows.Controls.TextBox)(target));

        #line 447 "..\..\..\MainWindow.xaml"
                    this.Поиск_текст.GotFocus += new System.Windows.RoutedEventHandler(this.Поиск_текст_GotFocus);

        #line default
        #line hidden

        #line 447 "..\..\..\MainWindow.xaml"
                    this.Поиск_текст.LostFocus += new System.Windows.RoutedEventHandler(this.Поиск_текст_LostFocus);

        #line default
        #line hidden

        #line 448 "..\..\..\MainWindow.xaml"
                    this.Поиск_текст.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.Поиск_текст_TextChanged);

        #line default
        #line hidden
                    return;
                case 60:
                    this.Таблица_устройства_главного_окна = ((System.Windows.Controls.DataGrid)(target));

        #line 536 "..\..\..\MainWindow.xaml"
                    this.Таблица_устройства_главного_окна.ContextMenuOpening += new System.Windows.Controls.ContextMenuEventHandler(this.Таблица_устройства_главного_окна_ContextMenuOpening);

        #line default
        #line hidden

        #line 537 "..\..\..\MainWindow.xaml"
                    this.Таблица_устройства_главного_окна.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Таблица_устройства_главного_окна_PreviewKeyDown);

        #line default
        #line hidden
                    return;
                case 61:
                    this.Контекст_таблицы_копировать = ((System.Windows.Controls.MenuItem)(target));

        #line 616 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_копировать.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблицы_копировать_Click);

        #line default
        #line hidden
                    return;
                case 62:
                    this.Контекст_таблицы_на_график = ((System.Windows.Controls.MenuItem)(target));

        #line 618 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_на_график.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблица_график_Click);

        #line default
        #line hidden
                    return;
                case 63:
                    this.Контекст_таблицы_в_генератор_сигналов = ((System.Windows.Controls.MenuItem)(target));

        #line 619 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_в_генератор_сигналов.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблица_генератор_сигналов_Click);

        #line default
        #line hidden
                    return;
                case 64:
                    this.Контекст_таблицы_на_пульт = ((System.Windows.Controls.MenuItem)(target));

        #line 621 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_на_пульт.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблицы_пульт_Click);

        #line default
        #line hidden
                    return;
                case 65:
                    this.Контекст_таблицы_в_журнал = ((System.Windows.Controls.MenuItem)(target));

        #line 622 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_в_журнал.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблица_журнал_Click);

        #line default
        #line hidden
                    return;
                case 66:
                    this.Контекст_таблицы_в_лог = ((System.Windows.Controls.MenuItem)(target));

        #line 623 "..\..\..\MainWindow.xaml"
                    this.Контекст_таблицы_в_лог.Click += new System.Windows.RoutedEventHandler(this.Контекст_таблица_лог_Click);

        #line default
        #line hidden
                    return;
                case 69:
                    this.Текст_загрузка_ЦП = ((System.Windows.Controls.Label)(target));
                    return;
                case 70:
                    this.Текст_время_пакета = ((System.Windows.Controls.Label)(target));
                    return;
                case 71:
                    this.Текст_процент_пакетов = ((System.Windows.Controls.Label)(target));
                    return;
                case 72:
                    this.Прогресс_проценты = ((System.Windows.Controls.ProgressBar)(target));
                    return;
                case 73:
                    this.Прогресс_текст = ((System.Windows.Controls.Label)(target));
                    return;
                case 74:
                    this.Статус_переполнения_лога = ((System.Windows.Controls.Label)(target));
                    return;
                }
                this._contentLoaded = true;
            }
            
            [System.Diagnostics.DebuggerNonUserCodeAttribute()]
            [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
            [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
            void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
                switch (connectionId)
                {
                case 67:

        #line 496 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.ComboBox)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Открыть_Комбо);

        #line default
        #line hidden

        #line 509 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.FormatChange);

        #line default
        #line hidden
                    break;
                case 68:

        #line 513 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.ComboBox)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.Открыть_Комбо);

        #line default
        #line hidden

        #line 541 "..\..\..\MainWindow.xaml"
                    ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.FormatChange);

        #line default
        #line hidden
                    break;
                }
            }

            private static readonly SolidColorBrush Фон_ошибки_ввода = Замороженная_кисть(Color.FromArgb(85, 255, 82, 82));
            private static readonly SolidColorBrush Цвет_счётчика = Замороженная_кисть(Color.FromRgb(158, 158, 158));
            private static readonly SolidColorBrush Цвет_счётчика_ошибки = Замороженная_кисть(Color.FromRgb(255, 82, 82));
            private static readonly ConcurrentDictionary<Parameter, string> BatchWriteErrors = new ConcurrentDictionary<Parameter, string>();
            private static readonly TimeSpan WriteHighlightDuration = TimeSpan.FromSeconds(1.5);
            private static readonly SolidColorBrush WriteSuccessBrush = Замороженная_кисть(Color.FromRgb(105, 240, 174));
            private static readonly ConcurrentDictionary<Parameter, Guid> WriteHighlights = new ConcurrentDictionary<Parameter, Guid>();
            private static readonly SolidColorBrush Цвет_таймаута = Замороженная_кисть(Color.FromRgb(255, 167, 38));
            private static readonly SolidColorBrush Цвет_нет_связи = Замороженная_кисть(Color.FromRgb(255, 82, 82));
            private static readonly SolidColorBrush Цвет_ошибки_устройства = Замороженная_кисть(Color.FromRgb(255, 238, 88));
            private static readonly SolidColorBrush Цвет_неверного_ответа = Замороженная_кисть(Color.FromRgb(206, 147, 216));
            private static readonly SolidColorBrush Цвет_нет_адреса = Замороженная_кисть(Color.FromRgb(77, 208, 225));
            private static readonly SolidColorBrush Цвет_прочей_ошибки = Замороженная_кисть(Color.FromRgb(189, 189, 189));
            private static readonly ConditionalWeakTable<OxyPlot.Wpf.LineSeries, List<DataPoint>> Буферы_точек_серий = new ConditionalWeakTable<OxyPlot.Wpf.LineSeries, List<DataPoint>>();
            private static readonly Random _random = new Random();
            public static string Папка_лога = RootDirectory() + "Лог параметров";
            public static string Папка_файлов_кода = RootDirectory() + "Редактор кода";
        }

#pragma warning restore CS1591
}
