/*
 * View model for a network map editor. It holds a tree of map elements rooted in a product node, a
 * separate workstation device (ПК) with four interfaces, and a list of link lines between
 * interface elements. Lazily created commands call private methods that add devices, interfaces,
 * folders, files, firmware files and user attributes under the selected tree element, delete it,
 * or copy, cut and paste it through a static deep-copied clipboard element. Most operations act on
 * the current selection, and picking a second interface while Ctrl is held toggles a link with the
 * previous selection. Инициализация_модели_карты_сети must run first: it either builds a new map
 * or, after a project is loaded, rewires parent pointers, controls and links. Export mirrors the
 * tree as folders and files in a chosen directory, saves the project there and zips the result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using MViewer.Классы.Карта_сети;
using MViewer.Классы.Приложение;

using SharpCompress.Common;
using SharpCompress.Writers;
using MViewer.LogService;

namespace MViewer
{
    /// <summary>
    ///     View Model карты сети.
    /// </summary>
    [Serializable]
    public class Карта_сети_ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        ///     Поле control'oв.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<FrameworkElement> Поле_контролов;


        /// <summary>
        ///     Корневой элемент.
        /// </summary>
        public Коллекция_элементов_карты Элементы_карты;

        /// <summary>
        ///     Рабочее место.
        /// </summary>
        private Элемент_дерева_карты ПК;


        /// <summary>
        ///     Выделенный элемент дерева.
        /// </summary>
        private Элемент_дерева_карты выделенный_элемент_дерева;

        /// <summary>
        ///     Копия элемента дерева.
        /// </summary>
        public static Элемент_дерева_карты Копия_элемента_карты;

        /// <summary>
        ///     Связанные элементы.
        /// </summary>
        public List<Класс_линии_связи_элементов> Коллекция_связанных_элементов;

        /// <summary>
        /// Each command field from here on is filled on the first read of its matching property and
        /// reused after that. NonSerialized keeps these fields out of binary serialization, and
        /// XmlIgnore keeps them out of XML, so neither a saved project nor a deep copy carries a
        /// command object.
        /// </summary>
        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_устройство;

        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_интерфейс;

        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_папку;

        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_файл;

        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_файл_прошивки;

        [NonSerialized] [XmlIgnore] private RelayCommand кнопка_добавить_атрибут;

        [NonSerialized] [XmlIgnore] private RelayCommand клавиша_Delete_атрибут;

        [NonSerialized] [XmlIgnore] private RelayCommand клавиша_Up_атрибут;

        [NonSerialized] [XmlIgnore] private RelayCommand клавиша_Down_атрибут;

        [NonSerialized] [XmlIgnore] private RelayCommand клавиша_Delete_элемент_карты;

        [NonSerialized] [XmlIgnore] private RelayCommand команда_копировать_элемент_карты;

        [NonSerialized] [XmlIgnore] private RelayCommand команда_вставить_элемент_карты;

        [NonSerialized] [XmlIgnore] private RelayCommand команда_вырезать_элемент_карты;

        [XmlIgnore] private RelayCommand команда_экспорт_карты_сети;


        /// <summary>
        ///     Выделенный элемент дерева.
        /// </summary>
        public Элемент_дерева_карты Выделенный_элемент_дерева
        {
            // Returns the stored selection without side effects. All work happens in the setter.
            get => выделенный_элемент_дерева;
            set
            {
                // Keyboard.IsKeyDown reads the live key state when the binding assigns the value.
                // Holding either Ctrl key turns a selection change into a request to link the old
                // and new selections. The new value is stored afterwards in either case.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // A link is only considered between two interfaces of the same interface type
                    // that hang under different parents. For example, a CAN interface on the ПК
                    // and a CAN interface on a product device qualify, while two interfaces of one
                    // device or a CAN and an Ethernet pair do not. The check reads the old
                    // selection, so it must happen before the field is overwritten below.
                    if (выделенный_элемент_дерева is not null && выделенный_элемент_дерева.Тип == Тип_элемента_дерева_карты.Интерфейс
                        && value is not null && value.Тип == Тип_элемента_дерева_карты.Интерфейс
                        && выделенный_элемент_дерева.Тип_интерфейса == value.Тип_интерфейса
                        && !ReferenceEquals(выделенный_элемент_дерева.Предыдущий_элемент, value.Предыдущий_элемент))
                        Определить_связь_элементов(выделенный_элемент_дерева, value);
                }

                // The new value is stored whether or not a link was toggled, so the second
                // interface becomes the selection.
                выделенный_элемент_дерева = value;
                // The name passed must match the property name exactly, or bound tree and
                // attribute views will not refresh.
                NotifyPropertyChanged("Выделенный_элемент_дерева");
            }
        }

        /// <summary>
        ///     Действие при клике по кнопке "Добавить устройство".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_устройство =>
            кнопка_добавить_устройство ?? (кнопка_добавить_устройство = new RelayCommand(obj =>
            {
                // Adds a device only when a product node is selected. Otherwise nothing happens.
                Добавить_устройство(); // Добавление устройства.
            }));

        /// <summary>
        ///     Действие при клике по кнопке "Добавить интерфейс".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_интерфейс =>
            кнопка_добавить_интерфейс ?? (кнопка_добавить_интерфейс = new RelayCommand(obj =>
            {
                // The command parameter is expected to be one of the interface name strings. A
                // parameter that is not a string becomes null through the as cast, and that null
                // is ignored.
                Добавить_интерфейс(obj as string); // Добавление интерфейса.
            }));

        /// <summary>
        ///     Действие при клике по кнопке "Добавить папку".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_папку =>
            кнопка_добавить_папку ?? (кнопка_добавить_папку = new RelayCommand(obj =>
            {
                Добавить_папку(); // Добавление папки.
            }));

        /// <summary>
        ///     Действие при клике по кнопке "Добавить файл".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_файл =>
            кнопка_добавить_файл ?? (кнопка_добавить_файл = new RelayCommand(obj =>
            {
                Добавить_файл(); // Добавление файла.
            }));

        /// <summary>
        ///     Действие при клике по кнопке "Добавить файл прошивки".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_файл_прошивки =>
            кнопка_добавить_файл_прошивки ??
            (кнопка_добавить_файл_прошивки = new RelayCommand(obj =>
            {
                Добавить_файл_прошивки(); // Добавление файла прошивки.
            }));

        /// <summary>
        ///     Действие при клике по кнопке "Добавить атрибут".
        /// </summary>
        [XmlIgnore]
        public RelayCommand Кнопка_добавить_атрибут =>
            кнопка_добавить_атрибут ?? (кнопка_добавить_атрибут = new RelayCommand(obj =>
            {
                Добавить_атрибут(); // Добавление атрибута.
            }));

        /// <summary>
        ///     Действие при нажатии на клавишу Delete на выделенном атрибуте.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Клавиша_Delete_атрибут =>
            клавиша_Delete_атрибут ?? (клавиша_Delete_атрибут = new RelayCommand(obj =>
            {
                // A non-attribute parameter becomes null through the as cast. Удалить_атрибут
                // ignores it because the collection will not contain null.
                Удалить_атрибут(obj as Пользовательский_атрибут); // Удаление атрибута.
            }));

        /// <summary>
        ///     Действие при нажатии на клавишу Up на выделенном атрибуте.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Клавиша_Up_атрибут =>
            клавиша_Up_атрибут ??
            (клавиша_Up_атрибут = new RelayCommand(obj => { Атрибут_вверх(obj as Пользовательский_атрибут); }));

        /// <summary>
        ///     Действие при нажатии на клавишу Down на выделенном атрибуте.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Клавиша_Down_атрибут =>
            клавиша_Down_атрибут ?? (клавиша_Down_атрибут = new RelayCommand(obj =>
            {
                // Same pattern as the Up command. Bounds checks inside Атрибут_вниз make a move
                // from the last position a no-op.
                Атрибут_вниз(obj as Пользовательский_атрибут);
            }));

        /// <summary>
        ///     Действие при нажатии на клавишу Delete на выделенном элементе дерева.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Клавиша_Delete_элемент_карты =>
            клавиша_Delete_элемент_карты ?? (клавиша_Delete_элемент_карты = new RelayCommand(obj =>
            {
                // Always acts on the current selection, not on the command parameter.
                Удалить_элемент_карты(); // Удалить выделенный элемент из дерева.
            }));

        /// <summary>
        ///     Действие при нажатии на кнопку Copy на выделенном элементе дерева.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Команда_копировать_элемент_карты =>
            команда_копировать_элемент_карты ?? (команда_копировать_элемент_карты =
                                                     new RelayCommand(obj =>
                                                     {
                                                         // Stores an independent deep copy in the static
                                                         // clipboard, so later edits to the original do not
                                                         // reach the copy.
                                                         Копировать_выделенный_элемент_карты(); // Копировать элемент.
                                                     }
                                                     ));

        /// <summary>
        ///     Действие при нажатии на кнопку Paste на выделенном элементе дерева.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Команда_вставить_элемент_карты =>
            команда_вставить_элемент_карты ?? (команда_вставить_элемент_карты =
                                                   new RelayCommand(obj =>
                                                   {
                                                       // Does nothing unless Кнопка_Вставить_активна allows
                                                       // the clipboard type under the selected type.
                                                       Вставить_элемент_карты(); // Вставить элемент на выделенный объект.
                                                   }
                                                   ));

        /// <summary>
        ///     Действие при нажатии на кнопку Cut на выделенном элементе дерева.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Команда_вырезать_элемент_карты =>
            команда_вырезать_элемент_карты ?? (команда_вырезать_элемент_карты = new RelayCommand(obj =>
            {
                // Cutting is a copy followed by a delete. A product node is still copied, but it
                // is not removed.
                Вырезать_элемент_карты(); // Вырезать элемент.
            }));

        /// <summary>
        ///     Действие при нажатии на кнопку экспорта карты сети.
        /// </summary>
        [XmlIgnore]
        public RelayCommand Команда_экспорт_карты_сети =>
            команда_экспорт_карты_сети ?? (команда_экспорт_карты_сети =
                                               new RelayCommand(obj =>
                                               {
                                                   // Opens a folder picker, so this blocks until the
                                                   // user chooses or cancels.
                                                   Экспорт_карты_сети(); // Экспорт карты в папки и файлы.
                                               }
                                               ));

        /// <summary>
        ///     Восстановить контролы элементов.
        /// </summary>
        private static void Восстановить_контролы_элементов(Коллекция_элементов_карты элементы, Элемент_дерева_карты предыдущий)
        {
            // An empty or null branch ends the recursion.
            if (элементы is null || элементы.Count <= 0)
                return;

            // Walks the whole subtree depth first, visiting a parent before its children.
            foreach (Элемент_дерева_карты элемент_дерева_карты in элементы)
            {
                if (элемент_дерева_карты is null)
                    continue;

                // The parent back-pointer is restored on every node so that deleting and pasting,
                // which read Предыдущий_элемент, work again on a loaded tree. Top-level elements
                // get null.
                элемент_дерева_карты.Предыдущий_элемент = предыдущий;
                // A node without a control is still walked; only its control initialisation is
                // skipped.
                элемент_дерева_карты.Контрол?.Инициализация_контрола(элемент_дерева_карты);

                // Recurses with the current node as the parent of its children.
                Восстановить_контролы_элементов(элемент_дерева_карты.Элементы_дерева, элемент_дерева_карты);
            }
        }

        /// <summary>
        ///     Возвращает элемент карты по его ID.
        /// </summary>
        private static Элемент_дерева_карты Элемент_по_ID(string id, Коллекция_элементов_карты коллекция)
        {
            // A blank id never matches, so a link whose end has a blank or missing ID resolves to
            // null.
            if (string.IsNullOrWhiteSpace(id) || коллекция is null || коллекция.Count == 0)
                return null;

            // Depth-first search: each element is tested before its own children, and the first
            // match wins.
            foreach (Элемент_дерева_карты элемент in коллекция)
            {
                if (элемент is null)
                    continue;

                // IDs are compared as strings by value, not by reference.
                if (элемент.ID_элемента == id)
                    return элемент;

                // Searches the element's subtree before moving on to its next sibling.
                Элемент_дерева_карты нужный = Элемент_по_ID(id, элемент.Элементы_дерева);

                if (нужный is not null)
                    return нужный;
            }

            // Reached when neither the collection nor any subtree holds the ID.
            return null;
        }

        /// <summary>
        /// Resolves an ID against the live objects: the product tree first, then the ПК subtree.
        /// The ПК is not part of Элементы_карты, so links to its interfaces are only found by the
        /// second search.
        /// </summary>
        private Элемент_дерева_карты Элемент_карты_по_ID(string id)
        {
            // A hit in the product tree stops the search, so the ПК subtree is not searched then.
            var элемент = Элемент_по_ID(id, Элементы_карты);

            // A null ПК makes the second search return null.
            return элемент ?? Элемент_по_ID(id, ПК?.Элементы_дерева);
        }

        /// <summary>
        ///     Восстановить связки элементов дерева.
        /// </summary>
        private void Восстановить_связи_элементов_карты()
        {
            // Links must be restored after the element tree and the ПК are in place, because ends
            // are looked up in both.
            if (Коллекция_связанных_элементов is null) return;

            // Each link is replaced in place, so list order and count stay the same.
            for (int i = 0; i < Коллекция_связанных_элементов.Count; i++)
            {
                // Only the ends' IDs are read from the stored link. Both ends are looked up again
                // in the current tree, so the new link refers to the live elements and not to
                // detached copies. An end whose ID is not found becomes null.
                Коллекция_связанных_элементов[i]
                    = new Класс_линии_связи_элементов(Элемент_карты_по_ID(Коллекция_связанных_элементов[i]?.Связка_элементов.Item1?.ID_элемента),
                                                      Элемент_карты_по_ID(Коллекция_связанных_элементов[i]?.Связка_элементов.Item2?.ID_элемента));
            }
        }

        /// <summary>
        ///     Инициализация VM класса.
        /// </summary>
        public void Инициализация_модели_карты_сети()
        {
            // Without application state it cannot tell a new project from a loaded one, so it
            // leaves everything untouched.
            if (Данные.Состояние_приложения is null) return;

            // When the flag is false, a fresh map is built. When it is true, the collections and
            // ПК are expected to have been filled by loading and only need rewiring.
            if (!Данные.Состояние_приложения.Открытие_сохранение_проекта)
            {
                // A placeholder selection is set before anything else, so commands fired early
                // find a non-null element. It goes through the property setter and raises
                // PropertyChanged.
                Выделенный_элемент_дерева = new Элемент_дерева_карты();
                // A new map starts with exactly one top-level product node with no parent. Export
                // and delete both rely on the product being at index 0.
                Элементы_карты = new Коллекция_элементов_карты {Новое_изделие(null)};
                Поле_контролов = new ObservableCollection<FrameworkElement>();
                Коллекция_связанных_элементов = new List<Класс_линии_связи_элементов>();

                // The workstation is created last and kept outside Элементы_карты.
                Добавить_ПК();
            }
            else
            {
                // The selection and the control field are not restored from a saved project and
                // always start empty.
                Выделенный_элемент_дерева = new Элемент_дерева_карты();
                Поле_контролов = new ObservableCollection<FrameworkElement>();

                // Top-level elements get a null parent, matching how a new map is built.
                Восстановить_контролы_элементов(Элементы_карты, null);

                // The ПК subtree is rewired only when the ПК and its control exist.
                if (ПК?.Контрол is not null)
                {
                    ПК.Контрол.Инициализация_контрола(ПК);
                    // Children of the ПК are restored with the ПК as their parent.
                    Восстановить_контролы_элементов(ПК.Элементы_дерева, ПК);
                }

                // Must come after both rewiring steps so that every link end can be found by ID.
                Восстановить_связи_элементов_карты();
            }
        }

        /// <summary>
        ///     Создание РМ оператора.
        /// </summary>
        private void Добавить_ПК()
        {
            // The ПК has no parent and is not added to Элементы_карты.
            ПК = Новое_устройство(null);

            // Guards against an element built without a child collection, in which case the ПК
            // keeps no interfaces.
            if (ПК?.Элементы_дерева is null) return;

            // The name is set after construction, so it replaces the "Устройство" default from
            // Новое_устройство.
            ПК.Название_элемента_карты = "ПК";
            // Each string must be one Интерфейс_из_строки recognises, or the conversion throws
            // InvalidOperationException. "CAN 3" is accepted there but not added here.
            ПК.Элементы_дерева.Add(Новый_интерфейс(ПК, "RS-485"));
            ПК.Элементы_дерева.Add(Новый_интерфейс(ПК, "CAN"));
            ПК.Элементы_дерева.Add(Новый_интерфейс(ПК, "Ethernet"));
            ПК.Элементы_дерева.Add(Новый_интерфейс(ПК, "Bluetooth LE"));
        }

        /// <summary>
        ///     Создание изделия.
        /// </summary>
        private static Элемент_дерева_карты Новое_изделие(Элемент_дерева_карты предыдущий_элемент) =>
            new Элемент_дерева_карты(предыдущий_элемент)
            {
                Название_элемента_карты = "Изделие",
                Тип = Тип_элемента_дерева_карты.Изделие
            };

        /// <summary>
        ///     Создание устройства.
        /// </summary>
        private static Элемент_дерева_карты Новое_устройство(Элемент_дерева_карты предыдущий_элемент) =>
            new Элемент_дерева_карты(предыдущий_элемент)
            {
                Название_элемента_карты = "Устройство",
                Тип = Тип_элемента_дерева_карты.Устройство
            };

        /// <summary>
        ///     Преобразование строкового интерфейса в формат перечисления.
        /// </summary>
        /// <param name="строка"> Строка выбранного интерфейса.</param>
        /// <returns> Интерфейс.</returns>
        /// <exception cref="InvalidOperationException"> Некорректная строка.</exception>
        private static Интерфейсы Интерфейс_из_строки(string строка) => строка switch
        {
            "RS-485" => Интерфейсы.RS_485,
            "CAN 3" => Интерфейсы.CAN3,
            "CAN" => Интерфейсы.CAN,
            "Ethernet" => Интерфейсы.Ethernet,
            "Bluetooth LE" => Интерфейсы.BLE,
            _ => throw new InvalidOperationException()
        };

        /// <summary>
        ///     Создание нового интерфейса.
        /// </summary>
        private static Элемент_дерева_карты Новый_интерфейс(Элемент_дерева_карты предыдущий_элемент, string интерфейс) =>
            new Элемент_дерева_карты(предыдущий_элемент, Интерфейс_из_строки(интерфейс))
            {
                Название_элемента_карты = интерфейс,
                Тип = Тип_элемента_дерева_карты.Интерфейс
            };

        /// <summary>
        ///     Создание папки.
        /// </summary>
        private static Элемент_дерева_карты Новая_папка(Элемент_дерева_карты предыдущий_элемент) =>
            new Элемент_дерева_карты(предыдущий_элемент)
            {
                Название_элемента_карты = "Папка",
                Тип = Тип_элемента_дерева_карты.Папка
            };

        /// <summary>
        ///     Создание файла.
        /// </summary>
        private static Элемент_дерева_карты Новый_файл(Элемент_дерева_карты предыдущий_элемент, string путь_к_файлу) =>
            new Элемент_дерева_карты(предыдущий_элемент, путь_к_файлу)
            {
                Название_элемента_карты = "Файл",
                Тип = Тип_элемента_дерева_карты.Файл
            };

        /// <summary>
        ///     Создание файла прошивки.
        /// </summary>
        private static Элемент_дерева_карты Новый_файл_прошивки(Элемент_дерева_карты предыдущий_элемент, string путь_к_файлу) =>
            new Элемент_дерева_карты(предыдущий_элемент, путь_к_файлу)
            {
                Название_элемента_карты = "Файл прошивки",
                Тип = Тип_элемента_дерева_карты.Файл_прошивки
            };

        /// <summary>
        ///     Добавить устройство.
        /// </summary>
        private void Добавить_устройство()
        {
            // Devices may only sit directly under a product node. Any other selection is ignored
            // without notice.
            if (Выделенный_элемент_дерева?.Элементы_дерева is not null
                && Выделенный_элемент_дерева.Тип == Тип_элемента_дерева_карты.Изделие)

                Выделенный_элемент_дерева.Элементы_дерева.Add(Новое_устройство(Выделенный_элемент_дерева));
        }

        /// <summary>
        ///     Добавить интерфейс.
        /// </summary>
        /// <param name="интерфейс"> Выбранный интерфейс.</param>
        private void Добавить_интерфейс(string интерфейс)
        {
            // A blank string is ignored here. An unrecognised string such as "USB" gets past this
            // check and makes Интерфейс_из_строки throw InvalidOperationException.
            if (string.IsNullOrWhiteSpace(интерфейс))
                return;

            // Interfaces may only be added under a device.
            if (Выделенный_элемент_дерева?.Элементы_дерева is not null
                && Выделенный_элемент_дерева.Тип == Тип_элемента_дерева_карты.Устройство)

                Выделенный_элемент_дерева.Элементы_дерева.Add(Новый_интерфейс(Выделенный_элемент_дерева, интерфейс));
        }

        /// <summary>
        ///     Добавить папку.
        /// </summary>
        private void Добавить_папку()
        {
            // Folders may go under a product, device or folder. When the selection is a leaf type,
            // is null, or has no child collection, the folder is added at the top level next to
            // the product instead, with a null parent.
            if (Выделенный_элемент_дерева?.Элементы_дерева is not null
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Интерфейс
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Файл
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Файл_прошивки)

                Выделенный_элемент_дерева.Элементы_дерева.Add(Новая_папка(Выделенный_элемент_дерева));
            else Элементы_карты?.Add(Новая_папка(null));
        }

        /// <summary>
        ///     Диалоговое окно с открытием файла какого-либо типа.
        /// </summary>
        /// <param name="тип_элемента"> Тип файла.</param>
        private void Диалоговое_окно_открыть_файл(Тип_элемента_дерева_карты тип_элемента)
        {
            // Checked before the dialog opens, so the user is not asked for a file that could not
            // be attached.
            if (Выделенный_элемент_дерева?.Элементы_дерева is null)
                return;

            // A Windows Forms dialog is used from WPF code. The using block disposes it after the
            // choice.
            using (var g = new System.Windows.Forms.OpenFileDialog())
            {
                g.Title = @"Выбрать файл";
                g.AddExtension = true;
                // Clears the file name field so the dialog opens without a preset name.
                g.FileName = "";

                // Only OK adds anything. The chosen full path goes into the element, and the
                // element type decides between a plain file and a firmware file.
                if (g.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Выделенный_элемент_дерева.Элементы_дерева.Add(тип_элемента == Тип_элемента_дерева_карты.Файл
                                                                      ? Новый_файл(Выделенный_элемент_дерева, g.FileName)
                                                                      : Новый_файл_прошивки(Выделенный_элемент_дерева, g.FileName));
            }
        }

        /// <summary>
        ///     Добавить файл.
        /// </summary>
        private void Добавить_файл()
        {
            // Files are allowed under any container type: product, device or folder. The child
            // collection check happens inside the dialog method.
            if (Выделенный_элемент_дерева is not null
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Интерфейс
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Файл
                && Выделенный_элемент_дерева.Тип != Тип_элемента_дерева_карты.Файл_прошивки)

                Диалоговое_окно_открыть_файл(Тип_элемента_дерева_карты.Файл);
        }

        /// <summary>
        ///     Добавить файл прошивки.
        /// </summary>
        private void Добавить_файл_прошивки()
        {
            // Firmware files are allowed only directly under a device, which matches the paste
            // rules in Кнопка_Вставить_активна.
            if (Выделенный_элемент_дерева is not null && Выделенный_элемент_дерева.Тип == Тип_элемента_дерева_карты.Устройство)
                Диалоговое_окно_открыть_файл(Тип_элемента_дерева_карты.Файл_прошивки);
        }

        /// <summary>
        ///     Добавить атрибут.
        /// </summary>
        private void Добавить_атрибут()
        {
            // Attributes belong to the selected element. Without a selection, an attribute set or
            // a user attribute collection, the add does nothing.
            ObservableCollection<Пользовательский_атрибут> атрибуты = Выделенный_элемент_дерева?.Атрибуты?.Пользовательские_атрибуты;

            // Adds a new default attribute at the end of the list.
            атрибуты?.Add(new Пользовательский_атрибут());
        }

        /// <summary>
        ///     Удалить атрибут.
        /// </summary>
        /// <param name="атрибут"> Свойство Пользовательского атрибута.</param>
        private void Удалить_атрибут(Пользовательский_атрибут атрибут)
        {
            ObservableCollection<Пользовательский_атрибут> атрибуты = Выделенный_элемент_дерева?.Атрибуты?.Пользовательские_атрибуты;

            // The Contains check makes deletion of null, or of an attribute belonging to another
            // element, a no-op.
            if (атрибуты is null
                || !атрибуты.Contains(атрибут))
                return;

            атрибуты.Remove(атрибут);
        }

        /// <summary>
        ///     Перенести атрибут выше по вкладкам в текущем элементе.
        /// </summary>
        /// <param name="атрибут"> Свойство Пользовательского атрибута.</param>
        private void Атрибут_вверх(Пользовательский_атрибут атрибут)
        {
            ObservableCollection<Пользовательский_атрибут> атрибуты = Выделенный_элемент_дерева?.Атрибуты?.Пользовательские_атрибуты;

            if (атрибуты is not null)
            {
                // IndexOf returns -1 for an attribute that is not in this list.
                int индекс = атрибуты.IndexOf(атрибут);

                // Index 0 is already on top and -1 is absent, so both are skipped. For example,
                // index 2 moves to 1, and ObservableCollection.Move raises a single move
                // notification for the UI.
                if (индекс > 0)
                    атрибуты.Move(индекс, индекс - 1);
            }
        }

        /// <summary>
        ///     Перенести атрибут ниже по вкладкам в текущем элементе.
        /// </summary>
        /// <param name="атрибут"> Свойство Пользовательского атрибута.</param>
        private void Атрибут_вниз(Пользовательский_атрибут атрибут)
        {
            ObservableCollection<Пользовательский_атрибут> атрибуты = Выделенный_элемент_дерева?.Атрибуты?.Пользовательские_атрибуты;

            if (атрибуты is not null)
            {
                // IndexOf gives -1 when the attribute belongs to another element or is null.
                int индекс = атрибуты.IndexOf(атрибут);

                // With 3 attributes, indices 0 and 1 can move down while index 2, the last one,
                // cannot. -1 fails the first test.
                if (индекс >= 0 && индекс < атрибуты.Count - 1)
                    атрибуты.Move(индекс, индекс + 1);
            }
        }

        /// <summary>
        ///     Удалить элемент дерева.
        /// </summary>
        private void Удалить_элемент_карты()
        {
            // The product node is never deleted, and an empty map or no selection also ends the
            // call.
            if (Элементы_карты is null || Элементы_карты.Count <= 0
                                       || Выделенный_элемент_дерева is null
                                       || Выделенный_элемент_дерева.Тип == Тип_элемента_дерева_карты.Изделие)

                return;

            // Removal goes through the parent's child list, so the parent pointer must be correct,
            // as Восстановить_контролы_элементов ensures after loading.
            Элемент_дерева_карты предыдущий_элемент = Выделенный_элемент_дерева.Предыдущий_элемент;

            if (предыдущий_элемент is not null)
            {
                Коллекция_элементов_карты элементы = предыдущий_элемент.Элементы_дерева;

                // The Contains check guards against a parent pointer that no longer lists this
                // element.
                if (элементы is not null && элементы.Contains(Выделенный_элемент_дерева))
                {
                    // The control is taken off the map field before the element leaves the tree.
                    Выделенный_элемент_дерева.Контрол?.Удалить_элемент_с_поля_карты();
                    элементы.Remove(Выделенный_элемент_дерева);

                    // Returns so the top-level fallback below does not run for a nested element.
                    return;
                }
            }

            // Fallback for top-level elements with a null parent, such as folders added at the top
            // level.
            if (!Элементы_карты.Contains(Выделенный_элемент_дерева))
                return;

            Выделенный_элемент_дерева.Контрол?.Удалить_элемент_с_поля_карты();
            // The selection still refers to the removed element after this. Nothing here resets
            // it.
            Элементы_карты.Remove(Выделенный_элемент_дерева);
        }

        /// <summary>
        ///     Заменить ID элемента дерева.
        /// </summary>
        /// <param name="элемент"> Элемент дерева карты.</param>
        private static void Заменить_ID_элемента(Элемент_дерева_карты элемент)
        {
            // When рандом is null, neither this element nor its children get new IDs.
            if (элемент?.рандом is null)
                return;

            // The new ID is the decimal string of the current clock ticks plus a random value from
            // 0 to 999. For example, ticks T and a draw of 412 give the string of T + 412.
            элемент.ID_элемента = (DateTime.Now.Ticks + элемент.рандом.Next(0, 1000)).ToString();

            if (элемент.Элементы_дерева is null || элемент.Элементы_дерева.Count <= 0)
                return;

            // Children are renumbered recursively, so a pasted subtree does not reuse any ID of
            // the source. Links are matched by ID, so this matters.
            foreach (Элемент_дерева_карты дочерний in элемент.Элементы_дерева)
                Заменить_ID_элемента(дочерний);
        }


        /// <summary>
        ///     Полная копия элемента дерева.
        /// </summary>
        /// <param name="элемент"> Элемент дерева карты.</param>
        private Элемент_дерева_карты Полная_копия_элемента(Элемент_дерева_карты элемент)
        {
            if (элемент is null)
                return null;

            // Serialising to memory and reading it back yields an object graph that shares nothing
            // with the source, including all children.
            using (Stream поток = new MemoryStream())
            {
                var сериализатор_бинарный = new BinaryFormatter();

                сериализатор_бинарный.Serialize(поток, элемент);
                // The stream must be rewound to 0 before reading. Otherwise Deserialize starts at
                // the end of the written data and fails.
                поток.Position = 0;

                var новый_элемент = (Элемент_дерева_карты)сериализатор_бинарный.Deserialize(поток);

                // Fresh IDs are assigned after the copy, so the copy can never be mistaken for the
                // original when lookups by ID are made.
                Заменить_ID_элемента(новый_элемент);

                return новый_элемент;
            }
        }

        /// <summary>
        ///     Копировать выделенный элемент дерева.
        /// </summary>
        private void Копировать_выделенный_элемент_карты()
            => Копия_элемента_карты = Полная_копия_элемента(Выделенный_элемент_дерева);

        /// <summary>
        ///     Копировать элемент дерева.
        /// </summary>
        /// <param name="элемент"> Элемент дерева карты.</param>
        private void Копировать_элемент_карты(Элемент_дерева_карты элемент)
        {
            // The product type is refused, so the clipboard is not replaced with a product copy.
            // Unlike Копировать_выделенный_элемент_карты, this path checks the type.
            if (элемент is not null && элемент.Тип != Тип_элемента_дерева_карты.Изделие)

                Копия_элемента_карты = Полная_копия_элемента(элемент);
        }

        /// <summary>
        ///     Заполнить контролы у копии элемента и его внутренних элементов.
        /// </summary>
        /// <param name="элемент_карты"> Элемент дерева карты.</param>
        private static void Заполнить_контролы_копии(Элемент_дерева_карты элемент_карты)
        {
            if (элемент_карты is null)
                return;

            // Every node of the pasted subtree gets a new control bound to itself, parent before
            // children.
            элемент_карты.Контрол = new Контрол_карты(элемент_карты);

            if (элемент_карты.Элементы_дерева is null || элемент_карты.Элементы_дерева.Count <= 0)
                return;

            foreach (var дочерний_элемент in элемент_карты.Элементы_дерева)
                Заполнить_контролы_копии(дочерний_элемент);
        }

        /// <summary>
        /// Paste rules by clipboard type: interfaces and firmware files go only under a device,
        /// devices only under a product, and folders and files under a product, device or folder. A
        /// product can never be pasted. For example, a copied interface with a folder selected
        /// returns false.
        /// </summary>
        public static bool Кнопка_Вставить_активна(Тип_элемента_дерева_карты тип_выделенного, Тип_элемента_дерева_карты тип_копии)
        {
            switch (тип_копии)
            {
                case Тип_элемента_дерева_карты.Интерфейс:
                case Тип_элемента_дерева_карты.Файл_прошивки:
                    return тип_выделенного == Тип_элемента_дерева_карты.Устройство;

                case Тип_элемента_дерева_карты.Изделие:
                    return false;

                case Тип_элемента_дерева_карты.Папка:
                case Тип_элемента_дерева_карты.Файл:
                    return тип_выделенного == Тип_элемента_дерева_карты.Изделие
                           || тип_выделенного == Тип_элемента_дерева_карты.Устройство
                           || тип_выделенного == Тип_элемента_дерева_карты.Папка;

                case Тип_элемента_дерева_карты.Устройство:
                    return тип_выделенного == Тип_элемента_дерева_карты.Изделие;

                // Any type not listed above is allowed under every selection.
                default:
                    return true;
            }
        }

        /// <summary>
        ///     Вставить в выделенный элемент дерева скопированный объект.
        /// </summary>
        private void Вставить_элемент_карты()
        {
            // Without a selected element that has a child collection, there is nothing to paste
            // into.
            Коллекция_элементов_карты элементы = Выделенный_элемент_дерева?.Элементы_дерева;

            if (элементы is null || Копия_элемента_карты is null
                                 || !Кнопка_Вставить_активна(Выделенный_элемент_дерева.Тип, Копия_элемента_карты.Тип))
                return;

            // The clipboard is copied again before insertion, so the static field now points to a
            // fresh copy with new IDs. That fresh copy is what gets inserted, which means pasting
            // twice adds two distinct elements and not the same object twice.
            Копировать_элемент_карты(Копия_элемента_карты);
            элементы.Add(Копия_элемента_карты);

            // Only the pasted root gets its parent set here, after it has been added.
            Копия_элемента_карты.Предыдущий_элемент = Выделенный_элемент_дерева;

            // Last() is the element just added, which is the current clipboard copy. Its whole
            // subtree gets new controls.
            Заполнить_контролы_копии(элементы.Last());
        }

        /// <summary>
        ///     Удалить связь между двумя элементами.
        /// </summary>
        /// <param name="связка"> Объект описывающий связь между двумя элементами.</param>
        public void Удалить_связку(Класс_линии_связи_элементов связка)
        {
            // Removing a link that is not in the list, or removing from an empty list, does
            // nothing.
            if (связка is null || Коллекция_связанных_элементов is null
                               || Коллекция_связанных_элементов.Count == 0
                               || !Коллекция_связанных_элементов.Contains(связка))
                return;

            // The drawn line is removed before the link leaves the list.
            связка.Удалить_линию();
            Коллекция_связанных_элементов.Remove(связка);
        }

        /// <summary>
        ///     Определить между какими элементами дерева можно ввести связку.
        /// </summary>
        /// <param name="элемент_1"> Первый элемент.</param>
        /// <param name="элемент_2"> Второй элемент.</param>
        private void Определить_связь_элементов(Элемент_дерева_карты элемент_1, Элемент_дерева_карты элемент_2)
        {
            if (Коллекция_связанных_элементов is null)
                return;

            // With no links yet, the search is skipped and a new link is added directly.
            if (Коллекция_связанных_элементов.Count != 0)
            {
                // Matches a link whose two ends are these two elements by ID, in either order.
                // Selecting A then B finds a link stored as (B, A) as well.
                Класс_линии_связи_элементов связка =
                    Коллекция_связанных_элементов.FirstOrDefault(связь =>
                                                                     ((связь?.Связка_элементов.Item1?.ID_элемента == элемент_1?.ID_элемента
                                                                       || связь?.Связка_элементов.Item1?.ID_элемента == элемент_2?.ID_элемента)
                                                                      &&
                                                                      (связь?.Связка_элементов.Item2?.ID_элемента == элемент_1?.ID_элемента
                                                                       || связь?.Связка_элементов.Item2?.ID_элемента == элемент_2?.ID_элемента)));

                // An existing link is removed instead of being added again, so Ctrl-selecting the
                // same pair a second time deletes the link.
                if (связка != null)
                {
                    Удалить_связку(связка);

                    return;
                }
            }

            // The new link stores the first-selected element as Item1 and the newly selected one
            // as Item2.
            Коллекция_связанных_элементов.Add(new Класс_линии_связи_элементов(элемент_1, элемент_2));
        }

        /// <summary>
        ///     Вырезать выделенный элемент дерева.
        /// </summary>
        private void Вырезать_элемент_карты()
        {
            // The copy is taken first because the delete leaves the selection outside the tree.
            // The deep copy is unaffected by that removal.
            Копировать_выделенный_элемент_карты();
            Удалить_элемент_карты();
        }


        /// <summary>
        ///     Создать папку по полному пути.
        /// </summary>
        /// <param name="путь"> Полный путь.</param>
        private static void Создать_папку(string путь)
        {
            if (string.IsNullOrWhiteSpace(путь))
                return;

            // An existing directory is deleted with all its contents before it is recreated, so
            // every export starts from an empty folder.
            if (Directory.Exists(путь))
                Directory.Delete(путь, true);

            Directory.CreateDirectory(путь);
        }

        /// <summary>
        ///     Выбрать каталог изделия для экспорта карты сети.
        /// </summary>
        /// <param name="каталог"> Полный путь к каталогу.</param>
        /// <returns> Успешен ли выбор каталога.</returns>
        private bool Создать_каталог_изделия(out string каталог)
        {
            // The out value is empty on every failed path.
            каталог = "";

            if (Элементы_карты is null || Элементы_карты.Count == 0)
                return false;

            // The export root is always the first top-level element, which must be a product with
            // a non-blank name. That name becomes the folder name.
            Элемент_дерева_карты изделие = Элементы_карты[0];

            if (изделие is null || изделие.Тип != Тип_элемента_дерева_карты.Изделие
                                || string.IsNullOrWhiteSpace(изделие.Название_элемента_карты))
                return false;

            using (var folder = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Cancelling the picker ends the export with no folder created.
                if (folder.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return false;

                string полный_путь = folder.SelectedPath;

                if (полный_путь is null || !Directory.Exists(полный_путь))
                    return false;

                // For example, a chosen folder C:\Export and a product named Изделие give
                // C:\Export\Изделие, which is then emptied or created.
                каталог = полный_путь + "\\" + изделие.Название_элемента_карты;
                Создать_папку(каталог);

                return true;
            }
        }

        /// <summary>
        ///     Экспорт папки на карте сети.
        /// </summary>
        private void Экспорт_папки_и_устройства(Элемент_дерева_карты элемент, string текущая_папка)
        {
            // An element with a blank name is skipped together with its whole subtree.
            if (string.IsNullOrWhiteSpace(элемент?.Название_элемента_карты))
                return;

            // The element name is used as the folder name. Two siblings with the same name share
            // one folder, because the second call deletes and recreates it.
            string каталог = текущая_папка + "\\" + элемент.Название_элемента_карты;

            Создать_папку(каталог);

            // Recurses into the children, so the folder tree follows the map tree.
            Заполнить_папку_ветвями(элемент.Элементы_дерева, каталог);
        }

        /// <summary>
        ///     Экспорт файла на карте сети.
        /// </summary>
        private static void Экспорт_файла(Элемент_дерева_карты элемент, string текущая_папка)
        {
            // Only elements whose attributes are file attributes are copied. They need a non-blank
            // source path and target name, and the source file must exist. Anything else is
            // skipped.
            if (элемент?.Атрибуты is not Атрибуты_файла атрибуты
                || string.IsNullOrWhiteSpace(атрибуты.Путь_к_файлу)
                || string.IsNullOrWhiteSpace(атрибуты.Имя_файла)
                || !File.Exists(атрибуты.Путь_к_файлу))

                return;

            // File.Copy without an overwrite flag throws if a file of that name is already in the
            // target folder, for example when two file elements in one folder share a name.
            File.Copy(атрибуты.Путь_к_файлу, текущая_папка + "\\" + атрибуты.Имя_файла);
        }

        /// <summary>
        ///     Экспорт элемента.
        /// </summary>
        private void Экспортировать_элемент(Элемент_дерева_карты элемент, string текущая_папка)
        {
            if (элемент is null)
                return;

            // Only devices, folders, files and firmware files are exported. Interfaces, the
            // product and other types produce nothing, and their children are not walked.
            switch (элемент.Тип)
            {
                case Тип_элемента_дерева_карты.Устройство:
                case Тип_элемента_дерева_карты.Папка:
                    Экспорт_папки_и_устройства(элемент, текущая_папка);
                    return;

                case Тип_элемента_дерева_карты.Файл_прошивки:
                case Тип_элемента_дерева_карты.Файл:
                    Экспорт_файла(элемент, текущая_папка);
                    return;
            }
        }

        /// <summary>
        ///     Заполнить папку ветвями сети.
        /// </summary>
        /// <param name="элементы"> Коллекция элементов для экспорта.</param>
        /// <param name="текущая_папка"> Текущая родительская папка.</param>
        private void Заполнить_папку_ветвями(Коллекция_элементов_карты элементы, string текущая_папка)
        {
            // The target folder must already exist. Callers create it just before this call.
            if (элементы is null || элементы.Count <= 0
                                 || string.IsNullOrWhiteSpace(текущая_папка)
                                 || !Directory.Exists(текущая_папка))
                return;

            // Children are exported in tree order.
            foreach (Элемент_дерева_карты элемент in элементы)
                Экспортировать_элемент(элемент, текущая_папка);
        }

        /// <summary>
        ///     Архивировать готовый проект.
        /// </summary>
        /// <param name="каталог"> Каталог архивации.</param>
        private static void Архивировать_папку(string каталог)
        {
            if (string.IsNullOrWhiteSpace(каталог))
                return;

            try
            {
                // The archive is written beside the folder, named after it with .zip added.
                using (Stream stream = File.OpenWrite(каталог + ".zip"))
                {
                    // WriteAll adds every file under the folder, including subfolders, with
                    // Deflate compression.
                    using (IWriter writer = WriterFactory.Open(stream, ArchiveType.Zip, new WriterOptions(CompressionType.Deflate)))
                        writer.WriteAll(каталог, "*", SearchOption.AllDirectories);
                }
            }
            catch (Exception e)
            {
                // Any failure while archiving is logged and not rethrown, so the exported folder
                // stays in place.
                Logger.Error($"Не удалось архивировать папку. Исключение: {e}");
            }
        }

        /// <summary>
        ///     Экспорт карты сети.
        /// </summary>
        private void Экспорт_карты_сети()
        {
            string каталог;
            Элемент_дерева_карты изделие;

            // Stops when no folder was chosen or created. The product is read again from index 0
            // in the same condition that checks it.
            if (!Создать_каталог_изделия(out каталог) || Элементы_карты is null
                                                      || Элементы_карты.Count <= 0
                                                      || (изделие = Элементы_карты[0]) is null)
                return;

            // The product's children are exported into the product folder. The product itself is
            // represented by the folder created above.
            Заполнить_папку_ветвями(изделие.Элементы_дерева, каталог);

            bool открыто_с_помощью_протокола = false;
            // The project is saved into the export folder before archiving, so the zip contains
            // it. With the example folder C:\Export\Изделие, the file is
            // C:\Export\Изделие\Изделие.mv. The flag starts false and is passed by reference as
            // SaveData requires.
            Данные.Главное_окно?.SaveData($"{каталог}\\{изделие.Название_элемента_карты}.mv", ref открыто_с_помощью_протокола);

            // Zipping comes last, after folders, files and the project file are all written.
            Архивировать_папку(каталог);
        }


        /// <summary> Событие, вызываемое при изменении View Model </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Триггер в объекте View Model при изменении значения коллекции.
        /// </summary>
        /// <param name="info"> Имя изменённой коллекции.</param>
        private void NotifyPropertyChanged(string info)
        {
            // The ?. call means nothing happens while no view is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
