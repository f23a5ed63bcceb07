/*
 * A node of the network map tree, bound to the UI through change notifications. Each node has a
 * string ID, a child collection and a parent reference. The parent reference is left out of XML
 * and mirrored into ID_предыдущего_элемента, and changing a node's ID rewrites its children's
 * parent IDs, so the hierarchy can be rebuilt from IDs. Setting Тип builds attributes for the
 * device, interface or file kind and a new Контрол_карты. Selection is kept single through the
 * network map view model; selecting a node expands its ancestors, and collapsing a node collapses
 * its subtree.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using MViewer.Классы.Устройство.Параметр;
using ReactiveUI.Fody.Helpers;

namespace MViewer.Классы.Карта_сети;

/// <summary>
/// Класс элементов карты сети
/// </summary>
[Serializable]
public class Элемент_дерева_карты : TreeViewItemBase
{
    public Элемент_дерева_карты()
    {
    }

    /// <summary>
    /// Конструктор для элемента со вложенными элементами
    /// </summary>
    public Элемент_дерева_карты(Элемент_дерева_карты предыдущий_элемент)
    {
        Элементы_дерева = new Коллекция_элементов_карты();
        // The ID is the current tick count plus a random offset of 0–999, written as a decimal
        // string; e.g. ticks 1000 and offset 42 give "1042". рандом is a field initializer, so it
        // already exists here.
        ID_элемента = $"{DateTime.Now.Ticks + рандом?.Next(0, 1000)}";
        Предыдущий_элемент = предыдущий_элемент;
    }

    /// <summary>
    /// Конструктор для интерфейса
    /// </summary>
    public Элемент_дерева_карты(Элемент_дерева_карты предыдущий_элемент, Интерфейсы _тип_интерфейса)
    {
        // Setting Тип_интерфейса before Тип lets a later Тип assignment pick the matching
        // interface attributes; this setter also fills Строка_интерфейса.
        Тип_интерфейса = _тип_интерфейса;
        Элементы_дерева = new Коллекция_элементов_карты();
        ID_элемента = $"{DateTime.Now.Ticks + рандом?.Next(0, 1000)}";
        Предыдущий_элемент = предыдущий_элемент;
    }

    /// <summary>
    /// Создание элемента для файла
    /// </summary>
    public Элемент_дерева_карты(Элемент_дерева_карты предыдущий_элемент, string путь_к_файлу)
    {
        // Stored only here, and read when Тип becomes Файл or Файл_прошивки; the other
        // constructors leave it null.
        Путь_к_файлу = путь_к_файлу;
        Элементы_дерева = new Коллекция_элементов_карты();
        ID_элемента = $"{DateTime.Now.Ticks + рандом?.Next(0, 1000)}";
        Предыдущий_элемент = предыдущий_элемент;
    }

    public Random рандом = new Random();

    private bool isSelected;

    public bool IsSelected
    {
        get => isSelected;

        set
        {
            // The early return stops repeated work: the previous node's setter, called with false,
            // only stores the value and notifies.
            if (value == isSelected) return;
            isSelected = value;
            if (isSelected)
            {
                var vm = Приложение.Данные.Модель_карты_сети;
                if (vm is not null)
                {
                    var prev = vm.Выделенный_элемент_дерева;
                    // Deselecting the previous node keeps at most one node selected through the
                    // view model.
                    if (prev is not null && !ReferenceEquals(prev, this))
                        prev.IsSelected = false;

                    vm.Выделенный_элемент_дерева = this;
                    
                    Раскрыть_предыдущие_элементы(this);
                }
            }

            NotifyPropertyChanged("IsSelected");
        }
    }
    
    private bool isExpanded;

    public bool IsExpanded
    {
        get => isExpanded;

        set
        {
            if (value == isExpanded) return;
            // Children are collapsed before this node, and each child's setter collapses its own
            // children, so the whole subtree closes.
            if (!value) Закрыть_дочерние_элементы(Элементы_дерева);
            isExpanded = value;
            NotifyPropertyChanged("IsExpanded");
        }
    }

    private string id_элемента;

    public string ID_элемента
    {
        get => id_элемента;

        set
        {
            id_элемента = value;
            // In the constructors the child collection is still empty when the ID is assigned, so
            // only later ID changes reach children.
            if (Элементы_дерева == null || Элементы_дерева.Count <= 0) return;
            foreach (var item in Элементы_дерева)
            {
                if (item == null) continue;
                item.ID_предыдущего_элемента = id_элемента;
            }
        }
    }

    public MViewer.Классы.Устройство.Параметр.Parameter Параметр { get; set; }

    private string Путь_к_файлу { get; }

    private Атрибуты_типа атрибуты;

    public Атрибуты_типа Атрибуты
    {
        get => атрибуты;

        set
        {
            атрибуты = value;
            NotifyPropertyChanged("Атрибуты");
        }
    }

    private Контрол_карты контрол;

    public Контрол_карты Контрол
    {
        get => контрол;

        set
        {
            контрол = value;
            NotifyPropertyChanged("Контрол");
        }
    }

    private string строка_интерфейса;

    public string Строка_интерфейса
    {
        get => строка_интерфейса;

        set
        {
            строка_интерфейса = value;
            NotifyPropertyChanged("Строка_интерфейса");
        }
    }

    private Интерфейсы тип_интерфейса;

    public Интерфейсы Тип_интерфейса
    {
        get => тип_интерфейса;

        set
        {
            тип_интерфейса = value;
            Строка_интерфейса = Строка_интерфейса_от_типа_интерфейса();
        }
    }

    private Тип_элемента_дерева_карты тип;

    public Тип_элемента_дерева_карты Тип
    {
        get => тип;

        set
        {
            тип = value;
            Инициализация_атрибутов_типа();
            // For file nodes the display name comes from the file attributes; a blank file name
            // keeps the existing name.
            if (тип == Тип_элемента_дерева_карты.Файл || тип == Тип_элемента_дерева_карты.Файл_прошивки)
            {
                if (атрибуты is Атрибуты_файла атрибуты_файла && !string.IsNullOrWhiteSpace(атрибуты_файла.Имя_файла))
                    Название_элемента_карты = атрибуты_файла.Имя_файла;
            }
            // A new control is created on every Тип assignment, after the attributes and name have
            // been updated.
            Контрол = new Контрол_карты(this);
            NotifyPropertyChanged("Тип");
        }
    }

    private string название_элемента_карты;

    public string Название_элемента_карты
    {
        get => название_элемента_карты;

        set
        {
            название_элемента_карты = value;
            NotifyPropertyChanged("Название_элемента_карты");
        }
    }

    public Коллекция_элементов_карты Элементы_дерева { get; set; }

    private string id_предыдущего_элемента;

    public string ID_предыдущего_элемента
    {
        get => id_предыдущего_элемента;

        set { id_предыдущего_элемента = value; }
    }

    /// <summary>
    /// The parent reference is not serialized, so after XML loading only ID_предыдущего_элемента
    /// ties a node to its parent.
    /// </summary>
    [XmlIgnore]
    private Элемент_дерева_карты предыдущий_элемент;

    [XmlIgnore]
    public Элемент_дерева_карты Предыдущий_элемент
    {
        get => предыдущий_элемент;

        set
        {
            предыдущий_элемент = value;
            // Without a parent, the stored parent ID becomes an empty string rather than null.
            ID_предыдущего_элемента = предыдущий_элемент != null ? предыдущий_элемент.ID_элемента : "";
            NotifyPropertyChanged("Предыдущий_элемент");
        }
    }

    private string Строка_интерфейса_от_типа_интерфейса()
    {
        // Any unlisted interface value yields null, which clears Строка_интерфейса.
        return тип_интерфейса switch
        {
            Интерфейсы.RS_485 => ("RS-485"),
            Интерфейсы.CAN => ("CAN"),
            Интерфейсы.CAN3 => ("CAN 3"),
            Интерфейсы.Ethernet => ("Ethernet"),
            Интерфейсы.BLE => ("Bluetooth LE"),
            _ => (null)
        };
    }

    /// <summary>
    /// For interface nodes, puts this instance into each link pair in the map's linked-element
    /// collection whose side has the same ID. Links then point at the current object rather than
    /// another object with that ID. The method is skipped while a project is being opened or saved.
    /// </summary>
    private void Проверка_наличия_связи()
    {
        if (Приложение.Данные.Состояние_приложения == null) return;
        if (Приложение.Данные.Состояние_приложения.Открытие_сохранение_проекта == true) return;
        if (Тип != Тип_элемента_дерева_карты.Интерфейс) return;
        var модель = Приложение.Данные.Модель_карты_сети;
        var коллекция = модель?.Коллекция_связанных_элементов;
        if (коллекция == null || коллекция.Count <= 0) return;
        // правой веткой будет являться текущий объект, по этому идём по всем объектам
        var связка = коллекция.Where(элемент => элемент?.Связка_элементов is { } пара && пара.Item1.ID_элемента == ID_элемента).ToList();
        if (связка != null && связка.Count > 0)
        {
            foreach (var item in связка)
            {
                if (item == null) continue;
                item.Связка_элементов = (this, item.Связка_элементов.Item2);
            }
        }
        //в текущем элементе может быть как правая так и левая ветки
        var _связка = коллекция.Where(элемент => элемент?.Связка_элементов is { } пара && пара.Item2.ID_элемента == ID_элемента).ToList();
        if (_связка != null && _связка.Count > 0)
        {
            foreach (var item in _связка)
            {
                if (item == null) continue;
                item.Связка_элементов = (item.Связка_элементов.Item1, this);
            }
        }
    }

    private Атрибуты_интерфейса Атрибуты_выбранного_интерфейса()
    {
        // CAN and CAN3 share Атрибуты_CAN, and an unknown interface gives null attributes.
        return Тип_интерфейса switch
        {
            Интерфейсы.RS_485 => new Атрибуты_RS_485(),
            Интерфейсы.CAN => new Атрибуты_CAN(),
            Интерфейсы.CAN3 => new Атрибуты_CAN(),
            Интерфейсы.Ethernet => new Атрибуты_Ethernet(),
            Интерфейсы.BLE => new Атрибуты_BLE(),
            _ => null
        };
    }

    private void Инициализация_атрибутов_типа()
    {
        // Relies on Тип_интерфейса and Путь_к_файлу already being set; each Тип assignment
        // replaces the previous attributes with new ones.
        Атрибуты = тип switch
        {
            Тип_элемента_дерева_карты.Устройство => new Атрибуты_устройства(),
            Тип_элемента_дерева_карты.Интерфейс => Атрибуты_выбранного_интерфейса(),
            Тип_элемента_дерева_карты.Файл => new Атрибуты_файла(Путь_к_файлу),
            Тип_элемента_дерева_карты.Файл_прошивки => new Атрибуты_файла(Путь_к_файлу),
            _ => (null)
        };
    }
    
    /// <summary>
    /// Climbs the parent chain, expanding each ancestor until a node has no parent; setting
    /// IsExpanded to true does not touch children.
    /// </summary>
    private void Раскрыть_предыдущие_элементы(Элемент_дерева_карты? текущий_элемент)
    {
        Элемент_дерева_карты? предыдущий_элемент = текущий_элемент?.Предыдущий_элемент;
        if (предыдущий_элемент == null) return;
        предыдущий_элемент.IsExpanded = true;
        Раскрыть_предыдущие_элементы(предыдущий_элемент);
    }

    private void Закрыть_дочерние_элементы(Коллекция_элементов_карты элементы)
    {
        if (элементы == null || элементы.Count == 0) return;
        foreach (var item in элементы)
        {
            if (item == null) continue;
            item.IsExpanded = false;
        }
    }
}
