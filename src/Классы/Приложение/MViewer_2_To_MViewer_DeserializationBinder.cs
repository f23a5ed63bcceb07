/*
 * Reads binary-serialized files whose type and assembly names carry the MViewer_2 prefix into the
 * current program's types. BindToType points any assembly name containing "MViewer" at the running
 * assembly. It then rewrites each known MViewer_2 type name to the full name of its present
 * counterpart, including names nested as generic arguments. The result is looked up with
 * Type.GetType and passed to Binary_DeserializationBinder.Допустимый_тип, so both binders accept
 * the same set of types, and a name that cannot be resolved ends the read with a
 * SerializationException.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using MViewer.Классы.Дерево;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Классы.Конструктор;
using MViewer.Классы.Осциллограф;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using MViewer.Классы.Сервер;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Личное_меню; 
using MViewer.Классы.Устройство.Параметр;
using MViewer.DeviceLogs.Models;
using MViewer.Классы.Журнал.Журнал_устройства;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MViewer.Классы.График;

namespace MViewer.Классы.Приложение
{
    sealed class MViewer_2_To_MViewer_DeserializationBinder : SerializationBinder
    {
        /// <summary>
        /// Each old name is swapped by plain substring replacement, so a name that is the start of
        /// a longer one must come after it. For example, "MViewer_2.Параметр_коллекция" is replaced
        /// before "MViewer_2.Параметр"; otherwise it would become the Parameter full name followed
        /// by "_коллекция", a type that does not exist. The same holds for Состояние_индикатора
        /// before Состояние and List&lt;Элемент_Комбо&gt; before Элемент_Комбо. Several old names
        /// share one target: Читаемый_параметр, Записываемый_параметр and
        /// Читаемый_Записываемый_параметр all become Читаемый_Записываемый_параметр, and
        /// Класс_строки_журнала becomes JournalRow.
        /// </summary>
        private string NewTypeName(string typeName)
        {
            // Null or blank names pass through untouched, so Replace is never called on a null
            // string.
            if (String.IsNullOrWhiteSpace(typeName))
            {
                return typeName;
            }
            return typeName.
                            Replace("MViewer_2.Класс_выделенная_линия", typeof(Класс_выделенная_линия).ToString()).
                            Replace("MViewer_2.Класс_графика", typeof(Класс_графика).ToString()).
                            Replace("MViewer_2.Класс_линии_графика", typeof(Класс_линии_графика).ToString()).
                            Replace("MViewer_2.MouseUtilities", typeof(MouseUtilities).ToString()).
                            Replace("MViewer_2.Node", typeof(Node).ToString()).
                            Replace("MViewer_2.TreeViewItemBase", typeof(TreeViewItemBase).ToString()).
                            Replace("MViewer_2.Нод_коллекция", typeof(Нод_коллекция).ToString()).
                            Replace("MViewer_2.Адрес_журнала", typeof(Адрес_журнала).ToString()).
                            Replace("MViewer_2.Адреса_журнала", typeof(Адреса_журнала).ToString()).
                            Replace("MViewer_2.Класс_строки_журнала", typeof(JournalRow).ToString()).
                            Replace("MViewer_2.Класс_календаря", typeof(Класс_календаря).ToString()).
                            Replace("MViewer_2.Класс_элемента_лога", typeof(Класс_элемента_лога).ToString()).
                            Replace("MViewer_2.Логируемый_параметр", typeof(Логируемый_параметр).ToString()).
                            Replace("MViewer_2.Класс_конструктора", typeof(Класс_конструктора).ToString()).
                            Replace("MViewer_2.Класс_кейса", typeof(Класс_кейса).ToString()).
                            Replace("MViewer_2.Класс_осциллографа", typeof(Класс_осциллографа).ToString()).
                            Replace("MViewer_2.Класс_фазового_портрета", typeof(Класс_фазового_портрета).ToString()).
                            Replace("MViewer_2.Параметр_фазового_портрета", typeof(Параметр_фазового_портрета).ToString()).
                            Replace("MViewer_2.Точка_фазового_портрета", typeof(Точка_фазового_портрета).ToString()).
                            Replace("MViewer_2.LoopStream", typeof(LoopStream).ToString()).
                            Replace("MViewer_2.Класс_анимированного_изображения", typeof(Класс_анимированного_изображения).ToString()).
                            Replace("MViewer_2.Класс_картинки", typeof(Класс_картинки).ToString()).
                            Replace("MViewer_2.Состояние_индикатора", typeof(Состояние_индикатора).ToString()).
                            Replace("MViewer_2.Элемент_битовой_группы", typeof(Элемент_битовой_группы).ToString()).
                            Replace("MViewer_2.Класс_вкладки", typeof(Класс_вкладки).ToString()).
                            Replace("MViewer_2.Класс_выделенной_области", typeof(Класс_выделенной_области).ToString()).
                            Replace("MViewer_2.Класс_контрола", typeof(Класс_контрола).ToString()).
                            Replace("MViewer_2.Класс_параметра_пульта", typeof(Класс_параметра_пульта).ToString()).
                            Replace("MViewer_2.Данные", typeof(Данные).ToString()).
                            Replace("MViewer_2.Класс_обновления", typeof(Класс_обновления).ToString()).
                            Replace("MViewer_2.BindingExtensions", typeof(BindingExtensions).ToString()).
                            Replace("MViewer_2.Прогресс_класс", typeof(Прогресс_класс).ToString()).
                            Replace("MViewer_2.Размер", typeof(Размер).ToString()).
                            Replace("MViewer_2.Состояние", typeof(Состояние).ToString()).
                            Replace("MViewer_2.Значение_по_адресу", typeof(Значение_по_адресу).ToString()).
                            Replace("MViewer_2.Класс_клиента", typeof(Класс_клиента).ToString()).
                            Replace("MViewer_2.Пакет_для_сервера", typeof(Пакет_для_сервера).ToString()).
                            Replace("MViewer_2.Параметр_для_сервера", typeof(Параметр_для_сервера).ToString()).
                            Replace("MViewer_2.Шаблон_устройства_для_сервера", typeof(Шаблон_устройства_для_сервера).ToString()).
                            Replace("MViewer_2.Класс_настроек_порта", typeof(Класс_настроек_порта).ToString()).
                            Replace("MViewer_2.Класс_файла", typeof(Класс_файла).ToString()).
                            Replace("MViewer_2.Сохранение", typeof(Сохранение).ToString()).
                            Replace("MViewer_2.Сохраняемые_кнопки_графика", typeof(Сохраняемые_кнопки_графика).ToString()).
                            Replace("MViewer_2.Добавление_группы_в_личное_меню", typeof(Добавление_группы_в_личное_меню).ToString()).
                            Replace("MViewer_2.Класс_личного_меню", typeof(Класс_личного_меню).ToString()).
                            Replace("MViewer_2.Класс_Комбо", typeof(Класс_Комбо).ToString()).
                            Replace("MViewer_2.Класс_шаблона", typeof(Класс_шаблона).ToString()).
                            Replace("MViewer_2.List<Элемент_Комбо>", typeof(List<Элемент_Комбо>).ToString()).
                            Replace("MViewer_2.Отображаемое_значение", typeof(Отображаемое_значение).ToString()).
                            Replace("MViewer_2.Параметр_коллекция", typeof(ObservableCollection<Parameter>).ToString()).
                            Replace("MViewer_2.Параметр", typeof(Parameter).ToString()).
                            Replace("MViewer_2.Стринг_коллекция", typeof(ObservableCollection<string>).ToString()).
                            Replace("MViewer_2.Шрифт", typeof(Шрифт).ToString()).
                            Replace("MViewer_2.Элемент_Комбо", typeof(Элемент_Комбо).ToString()).
                            Replace("MViewer_2.Устройство", typeof(Устройство.Устройство).ToString()).
                            Replace("MViewer_2.Читаемый_Записываемый_параметр", typeof(Читаемый_Записываемый_параметр).ToString()).
                            Replace("MViewer_2.Читаемый_параметр", typeof(Читаемый_Записываемый_параметр).ToString()).
                            Replace("MViewer_2.Записываемый_параметр", typeof(Читаемый_Записываемый_параметр).ToString()).
                            Replace("MViewer_2.Чтение_запись_всего", typeof(Чтение_запись_всего).ToString()).
                            Replace("MViewer_2.Класс_события", typeof(Класс_события).ToString());
        }

        /// <summary>
        /// The formatter calls this for each type recorded in the stream; it returns a resolved
        /// type or throws, and never returns null.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // "MViewer_2" also contains "MViewer", so both old and current assembly names end up
            // as the running assembly, while other names, such as framework assemblies, pass
            // through unchanged.
            if (assemblyName.Contains("MViewer")) assemblyName = Assembly.GetExecutingAssembly().FullName;
            // Only names carrying the old prefix are rewritten here. The Regex step after it
            // replaces ", MViewer_2" plus any following ", Key=value" parts, up to the next comma
            // or closing bracket, with the running assembly's full name. For example, in a List`1
            // whose argument is [[MViewer_2.Данные, MViewer_2, Culture=neutral, …]], the argument
            // becomes the current Данные full name and its assembly becomes the current one.
            if (typeName.Contains("MViewer_2")) typeName = NewTypeName(typeName);
            // Type arguments of a generic name their old assembly themselves.
            typeName = Regex.Replace(typeName, @", MViewer_2(, [^,\]]+)*", ", " + Assembly.GetExecutingAssembly().FullName);
            // NewTypeName produces these two names as display strings of closed generic types, so
            // they are matched here and returned directly instead of going through Type.GetType
            // and the Допустимый_тип check.
            if (typeName == typeof(ObservableCollection<Parameter>).ToString()) return typeof(ObservableCollection<Parameter>);
            if (typeName == typeof(ObservableCollection<string>).ToString()) return typeof(ObservableCollection<string>);
            // Type.GetType returns null for a name it cannot find; Допустимый_тип turns that null,
            // or any type outside the shared list, into a SerializationException.
            Type _typeObject = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
            return Binary_DeserializationBinder.Допустимый_тип(_typeObject, typeName);
        }
    }
}
