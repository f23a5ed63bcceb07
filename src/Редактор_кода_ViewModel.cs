/*
 * Holds the editor window's state: a tree of code files and folders mirroring the macros
 * directory, the text of the selected item, line numbering, and the hint popup. Changing
 * Текущий_файл writes the edited text back into the previous item and saves it to disk before
 * loading the new one; renaming the current item moves its file or folder on disk. Each text
 * change re-reads the text before the caret, and after "*]." or "#]." the popup is filled from the
 * catalogs built in Инициализация_списков. Bound commands add, import, save and delete items and
 * insert markers, and Компиляция passes the sources to the compile-and-run code.
 */
using MViewer.Core.Helpers;
using MViewer.LogService;
using MViewer.Классы.Дерево;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Устройство.Параметр;
using NuGet.Packaging;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using DialogResult = System.Windows.Forms.DialogResult;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace MViewer
{
    /// <summary>
    /// ViewModel окна редактора кода
    /// </summary>
    public partial class Редактор_кода_ViewModel : INotifyPropertyChanged
    {
        #region ViewModel - Свойства

        /// <summary>
        /// Текущий файл кода
        /// </summary>
        public Файл_кода Текущий_файл
        {
            get => _текущий_файл;
            set
            {
                // The old item gets the editor text before it is saved, so edits survive a change
                // of selection. Assigning null still saves the old item but keeps the selection
                // and raises no notification.
                if (_текущий_файл != null)
                    _текущий_файл.Текст_кода = Код_текущего_файла;
                Сохранить_файл_папку(_текущий_файл);
                if (value == null)
                    return;

                // Assigning the item already selected, as Компиляция does, reloads all three
                // editor fields. This is how the rewritten compiled text appears after a build.
                _текущий_файл = value;
                Код_текущего_файла = _текущий_файл.Текст_кода;
                Компилируемый_код_текущего_файла = _текущий_файл.Компилируемый_код;
                // Goes through the rename logic in Наименование_текущего_файла. Because the name
                // is unchanged, the path stays the same, or a sibling already has that name, so
                // nothing is moved on disk.
                Наименование_текущего_файла = _текущий_файл.Наименование;
                NotifyPropertyChanged("Текущий_файл");
            }
        }
        private Файл_кода _текущий_файл;


        /// <summary>
        /// Список объектов, основные поля которых подходят под содержание строки, введённой после каретки
        /// </summary>
        public ObservableCollection<Класс_методов_и_свойств> Подходящие_свойства_методы_кода
        {
            get => _подходящие_свойства_методы_кода;
            set
            {
                _подходящие_свойства_методы_кода = value;

                // The popup is visible exactly when an assigned list is non-empty. In-place
                // changes to the collection, such as the Clear in Код_текущего_файла, do not pass
                // through this setter and leave the flag as it was.
                Отображение_подсказок_кода = _подходящие_свойства_методы_кода != null &&
                                            _подходящие_свойства_методы_кода.Count > 0;

                NotifyPropertyChanged("Подходящие_свойства_методы_кода");
            }
        }
        private ObservableCollection<Класс_методов_и_свойств> _подходящие_свойства_методы_кода;


        /// <summary>
        /// Отображать ли подсказки кода
        /// </summary>
        public bool Отображение_подсказок_кода
        {
            get => _отображение_подсказок_кода;
            set
            {
                _отображение_подсказок_кода = value;
                NotifyPropertyChanged("Отображение_подсказок_кода");
            }
        }
        private bool _отображение_подсказок_кода;


        /// <summary>
        /// Отступ подсказки по горизонтали
        /// </summary>
        public double Смещение_подсказки_по_горизонтали
        {
            get => _смещение_подсказки_по_горизонтали;
            set
            {
                _смещение_подсказки_по_горизонтали = value;
                NotifyPropertyChanged("Смещение_подсказки_по_горизонтали");
            }
        }
        private double _смещение_подсказки_по_горизонтали;


        /// <summary>
        /// Отступ подсказки по вертикали
        /// </summary>
        public double Смещение_подсказки_по_вертикали
        {
            get => _смещение_подсказки_по_вертикали;
            set
            {
                _смещение_подсказки_по_вертикали = value;
                NotifyPropertyChanged("Смещение_подсказки_по_вертикали");
            }
        }
        private double _смещение_подсказки_по_вертикали;


        /// <summary>
        /// Позиция каретки в коде
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TextPointer Позиция_каретки
        {
            get => _позиция_каретки;
            set
            {
                // The popup offset is recomputed from the new caret before listeners are notified.
                _позиция_каретки = value;
                Задать_местоположение_подсказки_фильтра();
                NotifyPropertyChanged("Позиция_каретки");
            }
        }
        /// <summary>
        /// A TextPointer belongs to the live document, so it is excluded from both binary and XML
        /// serialization.
        /// </summary>
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private TextPointer _позиция_каретки;


        /// <summary>
        /// Указывает на отображение команды из фильтра в тексте кода
        /// </summary>
        public string Подсказка_в_коде
        {
            get => _подсказка_в_коде;
            set
            {
                _подсказка_в_коде = value;
                NotifyPropertyChanged("Подсказка_в_коде");
            }
        }
        private string _подсказка_в_коде;


        /// <summary>
        /// Сохранять ли код в проект
        /// </summary>
        public bool Сохранять_код_в_проект
        {
            get => _сохранять_код_в_проект;
            set
            {
                _сохранять_код_в_проект = value;
                NotifyPropertyChanged("Сохранять_код_в_проект");
            }
        }
        private bool _сохранять_код_в_проект;


        /// <summary>
        /// Наименование текущего файла кода
        /// </summary>
        public string Наименование_текущего_файла
        {
            get => _наименование_текущего_файла;
            set
            {
                _наименование_текущего_файла = value;
                NotifyPropertyChanged("Наименование_текущего_файла");

                // A whitespace name is accepted for display but never applied to the item or the
                // disk.
                if (!string.IsNullOrWhiteSpace(_наименование_текущего_файла))
                {
                    // Renaming needs a parent with a child list, so the root item, which has no
                    // parent, is never renamed on disk.
                    var файлы = Текущий_файл?.Предыдущий_элемент?.Файлы;

                    if (файлы != null && файлы.Count > 0)
                    {
                        // The new name is applied only when the item is its parent's sole child or
                        // no sibling already uses it. This keeps two siblings from mapping to the
                        // same path.
                        if (файлы.Count == 1 || файлы.All(файл => файл?.Наименование != _наименование_текущего_файла))
                        {
                            // The path is read before and after the name changes; when both match,
                            // nothing on disk is touched.
                            string старый_путь = ProjectInformationHelper.MyMacrosDirectory + Текущий_файл.Путь;
                            Текущий_файл.Наименование = _наименование_текущего_файла;
                            string новый_путь = ProjectInformationHelper.MyMacrosDirectory + Текущий_файл.Путь;

                            if (старый_путь.Equals(новый_путь))
                                return;

                            // Folders move as whole directories, and files move as the ".cs" file
                            // built from the path. A missing source leaves only the in-memory name
                            // changed. Move errors, such as an existing target, propagate out of
                            // this setter.
                            if (Текущий_файл.Папка)
                            {
                                if (Directory.Exists(старый_путь))
                                    Directory.Move(старый_путь, новый_путь);
                            }
                            else
                            {
                                if (File.Exists(старый_путь + ".cs"))
                                    File.Move(старый_путь + ".cs", новый_путь + ".cs");
                            }
                        }
                    }
                }
            }
        }
        private string _наименование_текущего_файла;


        /// <summary>
        /// Код текущего файла кода
        /// </summary>
        public string Код_текущего_файла
        {
            get => _код_текущего_файла;
            set
            {
                // Any open hints are dropped on each text change; Анализ_кода_текущего_файла may
                // fill the list again.
                if (Подходящие_свойства_методы_кода != null && Подходящие_свойства_методы_кода.Count > 0)
                    Подходящие_свойства_методы_кода.Clear();

                if (value == null)
                    return;

                _код_текущего_файла = value;
                // Counts '\r' characters: "a\r\nb\r\n" gives 2 and "a\r\nb" gives 1. A final line
                // without a line break therefore gets no number.
                Количество_строк_кода = _код_текущего_файла.Count(c => c == '\r');

                // Works from the caret and document of the editor window, not from the value just
                // stored.
                Анализ_кода_текущего_файла();

                NotifyPropertyChanged("Код_текущего_файла");
            }
        }
        private string _код_текущего_файла;


        /// <summary>
        /// Компилируемый код текущего файла кода
        /// </summary>
        public string Компилируемый_код_текущего_файла
        {
            get => _компилируемый_код_текущего_файла;
            set
            {
                if (value == null)
                    return;

                _компилируемый_код_текущего_файла = value;

                // A compiled text with no '\r' keeps the previous line count instead of dropping
                // it to zero.
                int количество_строк = _компилируемый_код_текущего_файла.Count(c => c == '\r');
                if (количество_строк > 0)
                    Количество_строк_кода = количество_строк;

                // The width is the longest line's character count times 10; a 42-character longest
                // line gives 420.
                if (MViewer.Классы.Приложение.Данные.Окно_редактор_кода?.Текст_компилируемый != null)
                    MViewer.Классы.Приложение.Данные.Окно_редактор_кода.Текст_компилируемый.Width =
                        Максимальная_ширина_строки(_компилируемый_код_текущего_файла) * 10;

                NotifyPropertyChanged("Компилируемый_код_текущего_файла");
            }
        }
        private string _компилируемый_код_текущего_файла;


        /// <summary>
        /// Количество строк кода
        /// </summary>
        public int Количество_строк_кода
        {
            get => _количество_строк_кода;
            set
            {
                _количество_строк_кода = value;
                string text = "";

                if (_количество_строк_кода > 0)
                {
                    // Builds "1\r\n2\r\n…N". For 3 the loop yields "1\r\n2\r\n3\r\n", and the
                    // trailing break is removed to give "1\r\n2\r\n3". A count of zero or less
                    // yields an empty string.
                    for (int i = 0; i < _количество_строк_кода; i++)
                        text += (i + 1).ToString() + "\r\n";

                    if (text.Contains("\r\n"))
                        text = text.Remove(text.LastIndexOf("\r\n"));
                }
                
                Текст_нумерации = text;
            }
        }
        private int _количество_строк_кода;

        
        /// <summary>
        /// Содержание текста нумерации строк
        /// </summary>
        public string Текст_нумерации
        {
            get => _текст_нумерации;
            set
            {
                // Null is ignored, so the previous numbering stays.
                if (value == null) 
                    return;

                _текст_нумерации = value;
                NotifyPropertyChanged("Текст_нумерации");
            }
        }
        private string _текст_нумерации;


        /// <summary>
        /// Нажатие на окно дерева файлов
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Нажатие_на_дерево_файлов =>
            _нажатие_на_дерево_файлов ?? (_нажатие_на_дерево_файлов = new RelayCommand(obj =>
            {
                // Each command is created on first read and reused afterwards, so the view always
                // binds to the same instance.
                Снять_выделение_с_файлов();
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _нажатие_на_дерево_файлов;


        /// <summary>
        /// Кнопка добавления переменной кода
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_добавить_переменную =>
            _кнопка_добавить_переменную ?? (_кнопка_добавить_переменную = new RelayCommand(obj =>
            {
                Добавить_переменную();
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_добавить_переменную;


        /// <summary>
        /// Кнопка удаления переменной кода
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_удалить_переменную =>
            _кнопка_удалить_переменную ?? (_кнопка_удалить_переменную = new RelayCommand(obj =>
            {
                // Command parameters of another type become null through `as` and are ignored by
                // the target method.
                Удалить_переменную(obj as Переменная_в_коде);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_удалить_переменную;


        /// <summary>
        /// Кнопка добавления файла или папки
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_новый_файл =>
            _кнопка_новый_файл ?? (_кнопка_новый_файл = new RelayCommand(obj =>
            {
                // The parameter "Папка" adds a folder; any other value, including null, adds a
                // file.
                Добавить_файл_папку(obj as string);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_новый_файл;


        /// <summary>
        /// Кнопка сохранения файла
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_сохранить_файл =>
            _кнопка_сохранить_файл ?? (_кнопка_сохранить_файл = new RelayCommand(obj =>
            {
                // Mirrors the selection setter: the editor text goes into the item first,
                // otherwise the save would write its older text.
                if (Текущий_файл != null)
                    Текущий_файл.Текст_кода = Код_текущего_файла;
                Сохранить_файл_папку(Текущий_файл);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_сохранить_файл;


        /// <summary>
        /// Кнопка добавления параметра в код
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_добавить_параметр_в_код =>
            _кнопка_добавить_параметр_в_код ?? (_кнопка_добавить_параметр_в_код = new RelayCommand(obj =>
            {
                Добавить_параметр_в_код(obj as Node);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_добавить_параметр_в_код;


        /// <summary>
        /// Кнопка добавления метода или свойства в код
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_добавить_свойство_метод_в_код =>
            _кнопка_добавить_метод_в_код ?? (_кнопка_добавить_метод_в_код = new RelayCommand(obj =>
            {
                Добавить_свойство_метод_в_код(obj as Класс_методов_и_свойств);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_добавить_метод_в_код;


        /// <summary>
        /// Кнопка добавления контрола в код
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_добавить_контрол_в_код =>
            _кнопка_добавить_контрол_в_код ?? (_кнопка_добавить_контрол_в_код = new RelayCommand(obj =>
            {
                Добавить_контрол_в_код(obj as Класс_контрола);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_добавить_контрол_в_код;


        /// <summary>
        /// Кнопка удаления файла
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Клавиша_удалить_файл =>
            _клавиша_удалить_файл ?? (_клавиша_удалить_файл = new RelayCommand(obj =>
            {
                // The command parameter, not the current selection, decides what is deleted.
                Удалить_файл_папку(obj as Файл_кода);
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _клавиша_удалить_файл;


        /// <summary>
        /// Кнопка импорта файлов
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public RelayCommand Кнопка_импорт_файлов =>
            _кнопка_импорт_файлов ?? (_кнопка_импорт_файлов = new RelayCommand(obj =>
            {
                Импорт_файлов();
            }));
        [NonSerialized, System.Xml.Serialization.XmlIgnore]
        private RelayCommand _кнопка_импорт_файлов;


        #endregion


        #region ViewModel - Конструктор

        /// <summary>
        /// Создаёт ViewModel окна редактора кода и загружает файлы кода из папки макросов
        /// </summary>
        public Редактор_кода_ViewModel()
        {
            // The root has an empty Путь, so Сохранить_папку and Сохранить_файл skip the root
            // itself and act only on its children.
            Подсказка_в_коде = "";
            Список_файлов = new Файл_кода { Путь = "", Папка = true };

            // An empty macros path skips directory creation, and the import below then returns
            // without reading anything.
            if (!string.IsNullOrWhiteSpace(ProjectInformationHelper.MyMacrosDirectory) &&
                !Directory.Exists(ProjectInformationHelper.MyMacrosDirectory))
                Directory.CreateDirectory(ProjectInformationHelper.MyMacrosDirectory);

            // Catalogs are built before the hint collection and the tree, because both rely on
            // them later.
            Инициализация_списков();
            Подходящие_свойства_методы_кода = new AsyncObservableCollection<Класс_методов_и_свойств>();
            Импорт_файлов_из_корневой_папки();
        }

        #endregion


        #region ViewModel - Методы

        /// <summary>
        /// Задаёт местоположение подсказки фильтра методов/свойств кода
        /// </summary>
        private void Задать_местоположение_подсказки_фильтра()
        {
            // No caret yet, for instance before the window is shown, means the popup keeps its
            // last position.
            if (_позиция_каретки == null)
                return;

            // The rectangle is that of the character after the caret. The popup sits 5 units right
            // of it and 20 below, so X=100, Y=40 gives 105, 60.
            Rect слово_вокруг_каретки = _позиция_каретки.GetCharacterRect(LogicalDirection.Forward);

            Смещение_подсказки_по_горизонтали = слово_вокруг_каретки.X + 5;
            Смещение_подсказки_по_вертикали = слово_вокруг_каретки.Y + 20;
        }


        /// <summary>
        /// Добавляет указанные папки, их папки и файлы в указанную папку.
        /// </summary>
        /// <param name="путь">Путь добавляемой в файл папки кода</param>
        /// <param name="файл">Папка, в которую требуется добавить папку</param>
        /// <param name="папки">Папки</param>
        private void Добавить_папки(string путь, Файл_кода файл, string[] папки)
        {
            if (папки == null || папки.Length == 0)
                return;

            foreach (string папка in папки)
            {
                // The folder name is the last path segment: "C:\Macros\Утилиты" becomes "Утилиты".
                // Its contents are imported recursively before the folder is attached to its
                // parent.
                Файл_кода данная_папка = new Файл_кода(папка.Remove(0, папка.LastIndexOf("\\") + 1), true, файл);
                Импорт_файлов_из_папки(папка, данная_папка);
                файл?.Файлы?.Add(данная_папка);
            }
        }


        /// <summary>
        /// Добавляет в указанный файл файлы из указанной папки. Файлы доступны только с расширением .cs.
        /// </summary>
        /// <param name="путь">Путь к папке, из которой добавляются файлы в папку</param>
        /// <param name="родительский_файл">Родительский файл для папки</param>
        private void Добавить_файлы(string путь, Файл_кода родительский_файл)
        {
            if (string.IsNullOrWhiteSpace(путь) || !Directory.Exists(путь))
                return;

            // Only files matching "*.cs" are read, and their full text is loaded immediately into
            // each item.
            string[] файлы = Directory.GetFiles(путь, "*.cs");
            if (файлы.Length == 0)
                return;

            foreach (string файл in файлы)
            {
                if (string.IsNullOrWhiteSpace(файл) || !File.Exists(файл) || !файл.Contains("\\") || !файл.Contains(".cs") || Список_файлов == null)
                    continue;

                // The name is the text between the last '\' and the first ".cs":
                // "C:\Macros\Main.cs" becomes "Main".
                string имя = файл.
                    Remove(файл.IndexOf(".cs")).
                    Remove(0, файл.LastIndexOf("\\") + 1);

                родительский_файл?.Файлы?.Add(new Файл_кода(имя, false, родительский_файл)
                { Текст_кода = File.ReadAllText(файл) });
            }
        }


        /// <summary>
        /// Импорт файлов из папки в указанный файл
        /// </summary>
        /// <param name="путь">Путь к папке, из которой импортируются файлы</param>
        /// <param name="файл">Файл, в который всё импортируется</param>
        private void Импорт_файлов_из_папки(string путь, Файл_кода файл)
        {
            if (string.IsNullOrWhiteSpace(путь) || файл == null)
                return;

            // Subfolders are added before the files, so each level of the tree lists folders
            // first.
            Добавить_папки(путь, файл, Directory.GetDirectories(путь));
            Добавить_файлы(путь, файл);
        }


        /// <summary>
        /// Импорт файлов из корневой папки в файл списка файлов кода
        /// </summary>
        private void Импорт_файлов_из_корневой_папки()
        {
            // Fills the root item from the macros directory; called once from the constructor.
            Импорт_файлов_из_папки(ProjectInformationHelper.MyMacrosDirectory, Список_файлов);
        }

        
        /// <summary>
        /// Событие окончания потока программы 
        /// </summary>
        /// <param name="класс">Класс, конструктор которого был активен в потоке</param>
        private void Окончание_потока_программы(Type класс)
        {
            // Runs on the program thread when it ends. Assigning false passes through
            // Запустить_код(), which compiles nothing because the flag is now false.
            Текст_вывода = "";
            Код_в_работе = false;
        }


        /// <summary>
        /// Компиляция кода и запуск получившейся программы
        /// </summary>
        private void Компиляция()
        {
            // The current item is saved before sources are gathered, so the disk copy matches what
            // gets compiled.
            if (_текущий_файл != null)
                _текущий_файл.Текст_кода = Код_текущего_файла;
            Сохранить_файл_папку(_текущий_файл);

            List<string> исходники = Совокупность_исходников();
            if (исходники.Count == 0)
            {
                // With nothing to compile the flag is reset, which stops any program and prevents
                // a run.
                Код_в_работе = false;
                return;
            }

            // The self-assignment saves again and reloads the editor fields, showing the
            // Компилируемый_код just produced by Совокупность_исходников.
            Текущий_файл = Текущий_файл;

            try
            {
                CompilerResults результат_компиляции = Итоги_компиляции(исходники);
                // A null result or a null Errors collection returns without touching Код_в_работе
                // or Текст_вывода.
                if (результат_компиляции == null ||
                    результат_компиляции.Errors == null)
                    return;

                // HasErrors ignores warnings, but the loop below lists every entry, warnings
                // included, each on its own line in CompilerError's text form.
                if (результат_компиляции.Errors.HasErrors)
                {
                    string текст = "Ошибки компилятора: ";
                    foreach (CompilerError ошибка in результат_компиляции?.Errors)
                        if (ошибка != null)
                            текст += $"\r\n{ошибка}";

                    Текст_вывода = текст;
                    // Resetting the flag passes through Запустить_код() without compiling again.
                    Код_в_работе = false;

                    return;
                }

                // This message is replaced almost at once by the run step's start or error
                // message.
                Текст_вывода = "Компиляция прошла успешно";
                Запустить_код(результат_компиляции);
            }
            catch (Exception ex)
            {
                // Exceptions from the compiler or reflection are logged, shown in full and end the
                // run.
                string текст = $"Ошибка:\r\n{ex}";
                Logger.Error($"Не удалось скомпилировать код. Ошибка: {ex}");
                Текст_вывода = текст;
                Код_в_работе = false;
            }
        }


        /// <summary>
        /// Возвращает название контрола, содержащегося в введённом в код тексте, если функционал работает на найденном контроле
        /// </summary>
        /// <param name="текст_кода_до_каретки">Текст кода до каретки</param>
        /// <param name="метка">Параметр определяет имя, находящиеся между метками [ и ]</param>
        private string Название_контрола_параметра(string текст_кода_до_каретки, char метка)
        {
            // Needs both an opening and a closing marker somewhere before the caret; otherwise
            // null is returned.
            if (string.IsNullOrWhiteSpace(текст_кода_до_каретки) ||
                !текст_кода_до_каретки.Contains(метка + "]") ||
                !текст_кода_до_каретки.Contains("[" + метка))
                return null;

            // Overlapping markers, as in "[*].", leave no name between them.
            if (текст_кода_до_каретки.LastIndexOf(метка + "]") < текст_кода_до_каретки.LastIndexOf("[" + метка) + 2)
                return null;

            // Takes the text between the last "[m" and the last "m]", trimmed. For "x =
            // [*Лампа*]." with '*' it returns "Лампа".
            string текст = текст_кода_до_каретки.
                Remove(текст_кода_до_каретки.LastIndexOf(метка + "]")).
                Remove(0, текст_кода_до_каретки.LastIndexOf("[" + метка) + 2).
                Trim();

            return текст;
        }
       

        /// <summary>
        /// Выдаёт подсказки для контролов
        /// </summary>
        /// <param name="текст_кода_до_каретки">Текст кода ДО каретки</param>
        private void Выдать_подсказки_контролов(string текст_кода_до_каретки)
        {
            string название_контрола = Название_контрола_параметра(текст_кода_до_каретки, '*');
            if (название_контрола == null ||
                string.IsNullOrWhiteSpace(название_контрола) ||
                MViewer.Классы.Приложение.Данные.Контролы_пульта == null ||
                MViewer.Классы.Приложение.Данные.Контролы_пульта.Count == 0)
                return;

            // Unlike the rewrite step, this compares against the control's name untrimmed, so a
            // name stored with surrounding spaces gives no hints.
            Класс_контрола найденный_контрол = MViewer.Классы.Приложение.Данные.Контролы_пульта.FirstOrDefault(контрол => контрол?.Наименование == название_контрола);
            if (найденный_контрол == null)
                return;

            ObservableCollection<Класс_методов_и_свойств> выдаваемые_подсказки = new ObservableCollection<Класс_методов_и_свойств>();
            if (Список_свойств_контролов != null && Список_свойств_контролов.Count > 0)
            {
                // Only properties are offered, no methods or events. An entry with a null type
                // list suits every control, while an empty list matches none.
                выдаваемые_подсказки.AddRange(Список_свойств_контролов.Where(свойство =>
                    свойство != null && (
                        (свойство.Типы_контролов == null) ||
                        (свойство.Типы_контролов.Count > 0 && свойство.Типы_контролов.Contains(найденный_контрол.Тип)))));
            }

            // Assigning the list also opens the popup when at least one property matched.
            Подходящие_свойства_методы_кода = выдаваемые_подсказки;
        }


        /// <summary>
        /// Выдаёт подсказки для параметров
        /// </summary>
        /// <param name="текст_кода_до_каретки">Текст кода ДО каретки</param>
        private void Выдать_подсказки_параметров(string текст_кода_до_каретки)
        {
            string название_параметра = Название_контрола_параметра(текст_кода_до_каретки, '#');
            // The text between the markers needs a ';'; neither the device number nor the
            // parameter name is checked against the project.
            if (название_параметра == null || string.IsNullOrWhiteSpace(название_параметра) || !название_параметра.Contains(";"))
                return;

            ObservableCollection<Класс_методов_и_свойств> выдаваемые_подсказки = new ObservableCollection<Класс_методов_и_свойств>();

            // Every parameter property is offered, followed by every parameter method.
            if (Список_свойств_параметров != null && Список_свойств_параметров.Count > 0)
                выдаваемые_подсказки.AddRange(Список_свойств_параметров);

            if (Список_методов_параметров != null && Список_методов_параметров.Count > 0)
                выдаваемые_подсказки.AddRange(Список_методов_параметров);

            Подходящие_свойства_методы_кода = выдаваемые_подсказки;
        }


        /// <summary>
        /// Возвращает максимальную ширину строки текста
        /// </summary>
        /// <param name="текст">Текст для анализа</param>
        private int Максимальная_ширина_строки(string текст)
        {
            if (string.IsNullOrWhiteSpace(текст))
                return 0;

            // Lines are split on '\r', so the '\n' stays at the start of the next piece and counts
            // as one character: "ab\r\ncde" gives 4.
            List<string> строки = текст.Split('\r').ToList();

            return (строки.Aggregate("", (max, cur) => max.Length > cur.Length ? max : cur)).Length;
        }


        /// <summary>
        /// Анализ введённого в код текста. Используется для выдачи подсказок кода
        /// </summary>
        private void Анализ_кода_текущего_файла()
        {
            // Runs on every text change; without an open editor window the analysis is skipped.
            TextPointer позиция_каретки = MViewer.Классы.Приложение.Данные.Окно_редактор_кода?.Текст_кода?.CaretPosition;
            if (позиция_каретки == null)
                return;

            FlowDocument документ_кода = MViewer.Классы.Приложение.Данные.Окно_редактор_кода.Текст_кода?.Document;
            if (документ_кода == null)
                return;

            // The editor is widened to fit the longest line at 10 units per character.
            MViewer.Классы.Приложение.Данные.Окно_редактор_кода.Текст_кода.Width =
                Максимальная_ширина_строки(_код_текущего_файла) * 10;

            // Assigning through the property also moves the hint popup to the caret.
            Позиция_каретки = позиция_каретки;


            // Определение текста, находящегося до каретки
            string текст_кода_до_каретки = new TextRange(документ_кода.ContentStart, позиция_каретки).Text;
            // Hints are considered only right after a '.' preceded by at least two characters.
            if (string.IsNullOrWhiteSpace(текст_кода_до_каретки) ||
                текст_кода_до_каретки.Length < 3 ||
                текст_кода_до_каретки.Last() != '.')
                return;

            // The last three characters decide the kind of hint: "…[*Лампа*]." ends with "*].",
            // and "…[#0;Давление#]." ends with "#].".
            string значимые_символы = текст_кода_до_каретки.Remove(0, текст_кода_до_каретки.Length - 3);

            if (значимые_символы == "*].")
            {
                Выдать_подсказки_контролов(текст_кода_до_каретки);
                return;
            }

            if (значимые_символы == "#].")
            {
                Выдать_подсказки_параметров(текст_кода_до_каретки);
                return;
            }
        }


        /// <summary>
        /// Кнопка добавления переменной кода
        /// </summary>
        private void Добавить_переменную()
        {
            Переменные?.Add(new Переменная_в_коде());
        }


        /// <summary>
        /// Кнопка удаления переменной кода
        /// </summary>
        /// <param name="переменная">Переменная для удаления</param>
        public void Удалить_переменную(Переменная_в_коде переменная)
        {
            // Missing or unknown variables are ignored.
            if (переменная == null || Переменные == null || Переменные.Count == 0 || !Переменные.Contains(переменная))
                return;

            Переменные.Remove(переменная);
        }


        /// <summary>
        /// Добавление файла, папки в указанный файл кода. 
        /// </summary>
        /// <param name="файл_папка">Тип добавляемого элемента:<br/>
        /// - "Папка", <br/>
        /// - "Файл"</param>
        private void Добавить_файл_папку(string файл_папка)
        {
            if (файл_папка == "Папка")
            {
                Добавить_новую_папку();
                return;
            }

            Добавить_новый_файл();
        }


        /// <summary>
        /// Добавление новой папки в текущий выбранный файл кода
        /// </summary>
        private void Добавить_новую_папку()
        {
            ObservableCollection<Файл_кода> файлы = Текущий_файл?.Файлы;
            if (файлы == null)
                return;

            // Picks the first free name among "Новая папка", "Новая папка 1", "Новая папка 2"… If
            // the first two exist, the result is "Новая папка 2".
            string название = "Новая папка";

            int номер = 1;
            if (файлы.Count > 0)
            {
                while (файлы.Any(файл => файл?.Наименование == название))
                    название = "Новая папка " + номер++;
            }

            Файл_кода папка = new Файл_кода(название, true, Текущий_файл);
            // The folder exists only in the tree until it is saved. Selecting it saves the
            // previously selected item, not the new folder.
            файлы.Add(папка);
            Текущий_файл = папка;
        }


        /// <summary>
        /// Добавление нового файла в текущий выбранный файл кода. Новый файл создаётся с расширением .cs
        /// </summary>
        private void Добавить_новый_файл()
        {
            ObservableCollection<Файл_кода> файлы = Текущий_файл?.Файлы;
            if (файлы == null)
                return;

            // Same naming rule as for folders: "Новый файл", then "Новый файл 1", "Новый файл 2"…
            string название = "Новый файл";

            int номер = 1;
            if (файлы.Count > 0)
            {
                while (файлы.Any(файл => файл?.Наименование == название))
                    название = "Новый файл " + номер++;
            }

            Файл_кода новый_файл = new Файл_кода(название, false, Текущий_файл);
            файлы.Add(новый_файл);
            // The new file reaches disk on a later save, such as the next change of selection or
            // the save command.
            Текущий_файл = новый_файл;
        }


        /// <summary>
        /// Сохраняет папку и все файлы кода в проект
        /// </summary>
        /// <param name="папка">Папка кода, которую необходимо сохранить</param>
        private void Сохранить_папку(Файл_кода папка)
        {
            // The root, with its empty path, is skipped.
            if (string.IsNullOrWhiteSpace(папка?.Путь))
                return;

            if (!Directory.Exists(ProjectInformationHelper.MyMacrosDirectory + папка.Путь))
                Directory.CreateDirectory(ProjectInformationHelper.MyMacrosDirectory + папка.Путь);

            // Saving a folder writes its whole subtree, because each child goes back through
            // Сохранить_файл_папку.
            if (папка.Файлы != null && папка.Файлы.Count > 0)
                foreach (Файл_кода файл in папка.Файлы) 
                    Сохранить_файл_папку(файл);
        }


        /// <summary>
        /// Сохраняет файл кода в проект
        /// </summary>
        /// <param name="файл">Файл кода, который необходимо сохранить</param>
        private void Сохранить_файл(Файл_кода файл)
        {
            if (string.IsNullOrWhiteSpace(файл?.Путь))
                return;

            // The file lives at the macros directory plus Путь plus ".cs"; the part before the
            // last '\' is the directory, created if missing.
            string путь = ProjectInformationHelper.MyMacrosDirectory + файл.Путь + ".cs";
            string путь_до_файла = путь.Remove(путь.LastIndexOf("\\"));

            if (string.IsNullOrWhiteSpace(путь_до_файла))
                return;

            if (!Directory.Exists(путь_до_файла))
                Directory.CreateDirectory(путь_до_файла);

            // Overwrites the whole file with the item's current text.
            File.WriteAllText(путь, файл.Текст_кода);
        }


        /// <summary>
        /// Сохраняет папку или файл в проект (выбор автоматически)
        /// </summary>
        /// <param name="файл">Файл, который необходимо сохранить. Не важно, файл это или папка</param>
        public void Сохранить_файл_папку(Файл_кода файл)
        {
            if (файл == null)
                return;

            // The Папка flag alone decides between a directory and a ".cs" file.
            if (файл.Папка)
                Сохранить_папку(файл);
            else Сохранить_файл(файл);
        }


        /// <summary>
        /// Вставляет строку в место, где установлен курсор ввода текста кода
        /// </summary>
        /// <param name="строка">Строка, которую необходимо вставить</param>
        private void Вставить_строку_в_код(string строка)
        {
            if (string.IsNullOrWhiteSpace(строка))
                return;

            TextPointer позиция = MViewer.Классы.Приложение.Данные.Окно_редактор_кода?.Текст_кода?.CaretPosition;
            if (позиция == null)
                return;

            // Text goes in at the editor's caret.
            позиция.InsertTextInRun(строка);
        }


        /// <summary>
        /// Вставляет в код полностью отображаемый параметр
        /// </summary>
        /// <param name="ветка">Ветка дерева параметров, содержащая параметр для вставки</param>
        private void Добавить_параметр_в_код(Node ветка)
        {
            Parameter параметр = ветка?.Параметр;
            if (параметр == null)
                return;

            // Only fully shown parameters with a name are inserted.
            if (параметр.Полный_параметр == Visibility.Visible && !string.IsNullOrWhiteSpace(параметр.Название))
            {
                // Produces the "[#N;Name#]" form that Обработанные_параметры_кода later resolves.
                string код = $"[#{параметр.Номер_устройства};{параметр.Название}#]";
                Вставить_строку_в_код(код);
            }
        }


        /// <summary>
        /// Вставляет метод или свойство в код
        /// </summary>
        /// <param name="свойство_метод">Свойство или метод</param>
        private void Добавить_свойство_метод_в_код(Класс_методов_и_свойств свойство_метод)
        {
            if (свойство_метод != null)
                Вставить_строку_в_код(свойство_метод.Код);
        }


        /// <summary>
        /// Вставляет код для обращения к контролу на мнемосхеме
        /// </summary>
        /// <param name="контрол">Контрол мнемосхемы для вставки в код</param>
        private void Добавить_контрол_в_код(Класс_контрола контрол)
        {
            // Requires a Тэг, but the marker itself carries only Наименование, which
            // Обработанные_контролы_кода resolves.
            if (!string.IsNullOrWhiteSpace(контрол?.Тэг) && !string.IsNullOrWhiteSpace(контрол.Наименование))
                Вставить_строку_в_код($"[*{контрол.Наименование}*]");
        }


        /// <summary>
        /// Удаляет файл кода
        /// </summary>
        /// <param name="файл">Файл для удаления</param>
        private void Удалить_файл(Файл_кода файл)
        {
            if (string.IsNullOrWhiteSpace(файл.Путь))
                return;

            // Nothing changes unless the user confirms.
            MessageBoxResult результат = MessageBox.Show($"Удалить файл \"{файл.Наименование}\"?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (результат == MessageBoxResult.Yes)
            {
                try
                {
                    // The disk copy is deleted before the tree entry. If deletion throws, the
                    // entry stays and the error is logged and shown.
                    if (File.Exists(ProjectInformationHelper.MyMacrosDirectory + файл.Путь + ".cs"))
                        File.Delete(ProjectInformationHelper.MyMacrosDirectory + файл.Путь + ".cs");

                    ObservableCollection<Файл_кода> файлы = файл.Предыдущий_элемент?.Файлы;
                    if (файлы != null && файлы.Contains(файл))
                        файлы.Remove(файл);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не удалось удалить файл. Ошибка: {ex}");
                    MessageBox.Show($"Не удалось удалить файл \r\n\"{файл.Путь}.cs\".\r\nОшибка:\r\n{ex.Message}", "Редактор кода");
                }
            }
        }


        /// <summary>
        /// Удаляет папку файлов кода
        /// </summary>
        /// <param name="файл">Папка для удаления</param>
        private void Удалить_папку(Файл_кода файл)
        {
            if (string.IsNullOrWhiteSpace(файл.Путь))
                return;

            MessageBoxResult результат = MessageBox.Show($"Удалить папку \"{файл.Наименование}\"?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (результат == MessageBoxResult.Yes)
            {
                try
                {
                    // Deletes the directory recursively with all its files, then removes the
                    // folder from its parent's list.
                    if (Directory.Exists(ProjectInformationHelper.MyMacrosDirectory + файл.Путь))
                        Directory.Delete(ProjectInformationHelper.MyMacrosDirectory + файл.Путь, true);
                    
                    ObservableCollection<Файл_кода> файлы = файл.Предыдущий_элемент?.Файлы;
                    if (файлы != null && файлы.Contains(файл))
                        файлы.Remove(файл);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не удалось удалить папку. Ошибка: {ex}");
                    MessageBox.Show($"Не удалось удалить папку \r\n\"{файл.Путь}\".\r\nОшибка:\r\n{ex.Message}", "Редактор кода");
                }
            }
        }


        /// <summary>
        /// Удаление файла/папки из файлов кода
        /// </summary>
        /// <param name="файл">Файл/папка</param>
        private void Удалить_файл_папку(Файл_кода файл)
        {
            if (файл == null)
                return;

            // The parent is selected first. That setter saves the previously selected item, which
            // may be the very item about to be deleted. If the user declines, the parent stays
            // selected.
            Текущий_файл = файл.Предыдущий_элемент;
            if (файл.Папка)
            {
                Удалить_папку(файл);
                return;
            }

            Удалить_файл(файл);
        }


        /// <summary>
        /// Импортирует указанный файл и добавляет его в выбранную папку с файлами кода
        /// </summary>
        /// <param name="путь">Файл для импорта</param>
        private void Импорт_файла(string путь)
        {
            // The path must contain a '\' and ".cs"; the name is taken the same way as in
            // Добавить_файлы.
            if (string.IsNullOrWhiteSpace(путь) || !File.Exists(путь) || !путь.Contains("\\") || !путь.Contains(".cs"))
                return;

            ObservableCollection<Файл_кода> файлы = Текущий_файл?.Файлы;
            if (файлы == null)
                return;

            string наименование = путь.
                Remove(путь.IndexOf(".cs")).
                Remove(0, путь.LastIndexOf("\\") + 1);

            if (файлы.Count > 0)
            {
                Файл_кода существующий_файл = файлы.FirstOrDefault(файл => файл?.Наименование == наименование);
                if (существующий_файл != null)
                {
                    // A name clash asks before replacing only the text of the existing item. The
                    // change stays in memory until the next save.
                    if (MessageBox.Show($"Файл с именем \"{наименование}\" уже существует. Заменить?", "Подтверждение", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        существующий_файл.Текст_кода = File.ReadAllText(путь);

                    return;
                }
            }

            // The imported file joins the selected item's children and reaches disk only when
            // later saved.
            файлы.Add(new Файл_кода(наименование, false, Текущий_файл)
            { Текст_кода = File.ReadAllText(путь) });
        }


        /// <summary>
        /// Создание диалога для импорта файлов с расширением .cs
        /// </summary>
        /// <returns>Диалоговое окно для импортирования файлов</returns>
        private OpenFileDialog Новый_диалог_импорт_файлов()
        {
            // Several ".cs" files can be chosen at once.
            OpenFileDialog диалог = new OpenFileDialog 
            {
                Title = "Импорт файлов",
                Filter = "*.cs|*.cs",
                AddExtension = true,
                FileName = "",
                Multiselect = true,
            };

            return диалог;
        }


        /// <summary>
        /// Импортирует файлы, выбранные в диалоговом окне, в выбранную папку с файлами кода
        /// </summary>
        private void Импорт_файлов()
        {
            using (OpenFileDialog диалог = Новый_диалог_импорт_файлов())
            {
                if (диалог == null || диалог.ShowDialog() != DialogResult.OK || диалог.FileNames == null)
                    return;

                try
                {
                    // The first failing file stops the rest of the batch; files already imported
                    // stay.
                    foreach (string путь in диалог.FileNames)
                        Импорт_файла(путь);
                }
                catch (Exception ex)
                {
                    Logger.Error($"Не удалось импортировать файл кода. Ошибка: {ex}");
                    MessageBox.Show($"Ошибка импорта файлов: {ex.Message}", "Редактор кода", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }


        /// <summary>
        /// Снятие выделения с файлов и операции, производимые в таком случае
        /// </summary>
        private void Снять_выделение_с_файлов()
        {
            if (Текущий_файл != null)
                Текущий_файл.IsSelected = false;

            // Selecting the root saves the previously selected item through the setter.
            Текущий_файл = Список_файлов;

            if (Текущий_файл != null)
                Текущий_файл.IsSelected = true;
        }

        #endregion
    }
}
