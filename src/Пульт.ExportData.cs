/*
 * Builds and saves the data that describes the panel, and adds blank tabs to it. CreateNewFile
 * puts together a fresh Класс_файла from the log model, the current window controls and parameter
 * lists gathered from devices and code-editor text. Сохранить_вкладки_пульта clears the tab list
 * in the shared Данные.Данные_для_пульта, fills it again from the tab control and copies window,
 * grid and colour settings into it. SaveDeviceSettings adds device names and connections to that
 * object before calling it. OwerwriteHMIFile deletes the parameter XML under the project Resources
 * folder, then SerializeHMI writes Данные.Данные_для_пульта there as indented UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO.Ports;
using System.Xml.Serialization;
using System.Text;
using NuGet.Packaging;
using MViewer.Design.Styles.Controls;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.Классы.Пользователи;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Редактор_кода;
using MViewer.Классы.Приложение;
using MViewer.Классы.Пульт;
using MViewer.Классы.Журнал.Лог_MViewer;
using MViewer.Core.Helpers;
using MViewer.LogService;


namespace MViewer{
    public partial class Пульт{

        /// <summary>
        /// Returns the control value, or число when the value is null or NaN; for example null with
        /// 1000 gives 1000, and 640 with 1000 gives 640.
        /// </summary>
        private static double Ширина_высота_окна(double? значение, double число) {
            if(значение == null || double.IsNaN((double)значение))
                return число;
            return (double)значение;
        }


        //Аккаунт администратора с доступом ко всем вкладкам
        private Аккаунт Аккаунт_админа() {
            // Collects every tab index from 0 to Count-1, so the account can reach every tab;
            // three tabs give [0, 1, 2], and a missing tab control gives an empty list.
            List<int> вкладки = new List<int>();

            if(Вкладки_пульта != null)
                for(int i = 0; i < Вкладки_пульта.Items.Count; i++)
                    вкладки.Add(i);

            // The password string comes from the password box and is null when that box is
            // missing.
            Аккаунт аккаунт_админа =
                new Аккаунт("Администратор", "", "", "", вкладки)
                {
                    Строка_пароля = Поле_пароля?.Password
                };
            return аккаунт_админа;
        }

        //создать новый файл по умолчанию
        private Класс_файла CreateNewFile() {
            // Returns null when the panel controls or the scroll viewer are missing, so callers
            // must handle a null file.
            if(Данные.Контролы_пульта == null || Скролл_пульта == null)
                return null;
            Класс_файла fileNew = new Класс_файла();
            // When there is no log model, each log setting falls back to 0 or false.
            fileNew.Интервал_лога = Данные.Модель_лога?.Интервал_лога.TotalMilliseconds ?? 0;
            fileNew.Лог_по_таймеру = Данные.Модель_лога?.Лог_по_времени == true;
            fileNew.Лог_по_изменению = Данные.Модель_лога?.Лог_по_изменению_пользователем == true;
            fileNew.Лог_активен = Данные.Модель_лога?.Лог_активен == true;
            // The filter list is empty when there is no log model, but it is null when the model
            // exists and its own list is null.
            fileNew.Список_фильтров = Данные.Модель_лога == null ? new List<Класс_фильтра_лога>() : Данные.Модель_лога.Список_фильтров?.ToList();
            fileNew.Макс_размер_папки_лога = Данные.Модель_лога?.Макс_размер_папки_лога ?? 0;
            fileNew.Остаток_места_лога = Данные.Модель_лога?.Остаток_места_лога ?? 0;
            fileNew.Остаток_места_на_диске = Данные.Модель_лога?.Остаток_места_на_диске ?? 0;
            // Showing changed parameters defaults to true when there is no log model.
            fileNew.Отображать_изменённые_параметры = Данные.Модель_лога == null || Данные.Модель_лога.Отображать_изменённые_параметры;
            fileNew.Лист_логируемых_параметров = Заполнить_коллекцию_логируемых_параметров();
            fileNew.Лист_параметров_редактора_кода = Заполнить_коллекцию_параметров_редактора_кода();
            fileNew.Контролы_пульта = Данные.Контролы_пульта;
            // These collections start empty, so a new file has no graph parameters, device names,
            // connections, port settings or tabs yet.
            fileNew.Лист_параметров_графика = new ObservableCollection<Parameter>();
            fileNew.Названия = new List<string>();
            fileNew.Настройки = new List<ConnectionViewModel>();
            fileNew.Настройки_Копия = new List<ConnectionViewModel>();
            fileNew.Настройки_порта = new List<Класс_настроек_порта>();
            // The window size defaults to 1000 by 1000 when a size field is missing or holds NaN.
            fileNew.Размер_окна = new System.Windows.Point(Ширина_высота_окна(Ширина_поля?.Value, 1000), Ширина_высота_окна(Высота_поля?.Value, 1000));
            fileNew.Коллекция_вкладок = new List<Класс_вкладки>();
            // An admin account is stored only when a password that is not blank has been entered.
            fileNew.Аккаунт_админа = string.IsNullOrWhiteSpace(Поле_пароля?.Password) ? null : Аккаунт_админа();
            // The grid cell size defaults to 20 by 20 in the same way.
            fileNew.Размер_сетки = new System.Windows.Point(Ширина_высота_окна(Ширина_сетки?.Value, 20), Ширина_высота_окна(Высота_сетки?.Value, 20));
            fileNew.На_весь_экран = Во_весь_экран?.IsChecked == true;
            // Any grid colour whose picker is missing or has no colour selected is saved as black.
            fileNew.Цвет_сетки_пульта = Цвет_сетки?.SelectedColor ?? Colors.Black;
            fileNew.Цвет_сетки_графика = Данные.Главное_окно?.Окно_графика?.Цвет_сетки?.SelectedColor ?? Colors.Black;
            fileNew.Цвет_сетки_осциллографа = Данные.Главное_окно?.Окно_осциллографа?.Цвет_сетки?.SelectedColor ?? Colors.Black;
            // The height comes from this window's ActualHeight and the width from the scroll
            // viewer, with 500 when the viewer is missing.
            fileNew.Размеры_элементов = new Размер{Высота_окна_пульта = this.ActualHeight, Ширина_окна_пульта = Скролл_пульта?.ActualWidth ?? 500};
            // Connecting at startup is saved as true only when the indicator is green.
            fileNew.Подключить_при_запуске = Чек_подключение_при_запуске?.State == LedState.Green;
            fileNew.Компилировать_код = Данные.Модель_редактора_кода?.Сохранять_код_в_проект ?? false;
            fileNew.Компилируемый_проект = MainWindow.Сохраняемый_файл_кода();
            fileNew.Название_стартового_класса = Данные.Модель_редактора_кода?.Стартовый_класс;
            return fileNew;
        }

        //Извлечь параметры из исходного кода
        private void Извлечь_параметры_из_исходника(string код, ObservableCollection<Parameter> параметры) {
            // Scans code for markers shaped like [#device;name#]. In "x=[#0;Speed#]+1" the marker
            // is "[#0;Speed#]", its inner text is "0;Speed", the device index is 0 and the name is
            // "Speed". Nothing is added when the device list is empty, the text is blank or the
            // target collection is null.
            if(параметры == null || string.IsNullOrWhiteSpace(код) || Данные.Устройства == null || Данные.Устройства.Count == 0)
                return;
            string исходный_код = string.Copy(код);
            while(исходный_код.Contains("[#")) {
                string название_параметра;
                string подстрока = исходный_код.Remove(0, исходный_код.IndexOf("[#"));
                // A marker without a closing #] ends the scan.
                if(подстрока.Contains("#]"))
                    подстрока = подстрока.Remove(подстрока.IndexOf("#]") + 2);
                else return;
                string подстрока2 = подстрока.Remove(подстрока.Length - 2).Remove(0, 2);
                // Inner text without a semicolon ends the scan.
                if(!подстрока2.Contains(";"))
                    return;
                // The index is the text before the first semicolon; the name is everything after
                // it, so the name may itself contain semicolons.
                if(int.TryParse(подстрока2.Remove(подстрока2.IndexOf(";")), out int индекс_устройства)) {
                    название_параметра = подстрока2.Remove(0, подстрока2.IndexOf(";") + 1);
                    if(название_параметра != null && !string.IsNullOrWhiteSpace(название_параметра) && индекс_устройства >= 0 && Данные.Устройства.Count > индекс_устройства) {
                        var коллекция_параметров = Данные.Устройства[индекс_устройства]?.Параметры;
                        if(коллекция_параметров != null && коллекция_параметров.Count > 0) {
                            // Names are compared after trimming both sides, and the first match in
                            // that device's parameter list is used.
                            var парам = коллекция_параметров.FirstOrDefault(параметр => параметр?.Название != null && параметр.Название.Trim() == название_параметра.Trim());
                            if(парам != null) {
                                // Replace removes every copy of this marker from the working
                                // string, so the next pass finds the following marker, and the
                                // same marker repeated in one text adds the parameter only once.
                                исходный_код = исходный_код.Replace(подстрока, "");
                                параметры.Add(парам); continue;
                            }
                        }
                    }
                }
                // A marker that does not resolve to a parameter stops the whole scan, so no later
                // marker in this text is read.
                if(!string.IsNullOrWhiteSpace(подстрока2))
                    return;
            }
        }

        //Извлечь параметры из файла кода
        private void Извлечь_параметры_из_файла_кода(Файл_кода файл, ObservableCollection<Parameter> параметры) {
            // Walks the file tree depth-first: the file's own text first, then each nested file,
            // all adding to the same collection.
            if(файл == null)
                return;
            Извлечь_параметры_из_исходника(файл.Текст_кода, параметры);
            if(файл.Файлы != null && файл.Файлы.Count > 0)
                foreach(Файл_кода файл_кода in файл.Файлы)
                    Извлечь_параметры_из_файла_кода(файл_кода, параметры);
        }

        //Заполнить коллекцию параметров, используемых в коде редактора кода
        private ObservableCollection<Parameter> Заполнить_коллекцию_параметров_редактора_кода() {
            ObservableCollection<Parameter> параметры_редактора_кода = new ObservableCollection<Parameter>();
            // Only the code editor's current file and the files nested under it are scanned.
            if(Данные.Устройства == null || Данные.Устройства.Count == 0 || Данные.Модель_редактора_кода?.Текущий_файл is not {} файл_кода)
                return параметры_редактора_кода;
            Извлечь_параметры_из_файла_кода(файл_кода, параметры_редактора_кода);
            if(параметры_редактора_кода.Count == 0)
                return параметры_редактора_кода;
            ObservableCollection<Parameter> коллекция_без_повторений = new ObservableCollection<Parameter>();
            // Distinct drops the same parameter found in several files or through different
            // markers, keeping the order in which each was first found.
            коллекция_без_повторений.AddRange(параметры_редактора_кода.Distinct());
            return коллекция_без_повторений;
        }

        //Заполнить коллекцию параметров для лога
        private ObservableCollection<Parameter> Заполнить_коллекцию_логируемых_параметров() {
            ObservableCollection<Parameter> логируемые_параметры = new ObservableCollection<Parameter>();
            if(Данные.Устройства == null || Данные.Устройства.Count == 0)
                return логируемые_параметры;
            // Gathers the parameters marked Логируемый from every device in device order, skipping
            // null devices, devices without parameters and null parameters.
            foreach(Parameter парам in Данные.Устройства.Where(устройство => устройство?.Параметры != null && устройство.Параметры.Count > 0)
                                                           .SelectMany(устройство => устройство.Параметры.Where(элемент => элемент != null && элемент.Логируемый)))
                логируемые_параметры.Add(парам);
            return логируемые_параметры;
        }

        //Заполнить коллекцию вкладок пульта
        private void Заполнить_коллекцию_вкладок_пульта() {
            // The target list must already exist in Данные.Данные_для_пульта;
            // Сохранить_вкладки_пульта creates it before calling this method.
            if(Вкладки_пульта == null || Вкладки_пульта.Items.Count <= 0 || Данные.Данные_для_пульта?.Коллекция_вкладок is not {} коллекция_вкладок)
                return;
            foreach(object элемент_вкладки in Вкладки_пульта.Items) {
                // Items that are not TabItem are skipped, and Защищена is always saved as false.
                // View mode is read from the context-menu item at index 3, the check box in the
                // layout that Вставить_пустую_вкладку builds. It is false when there is no menu or
                // that item is not a CheckBox.
                if(элемент_вкладки is TabItem вкладка)
                    коллекция_вкладок.Add(new Класс_вкладки{Название_вкладки = вкладка.Header?.ToString(), Защищена = false,
                      Режим_просмотра = вкладка.ContextMenu?.Items is {Count: > 0} коллекция_контекстного_меню &&
                                        (коллекция_контекстного_меню.GetItemAt(3) as CheckBox)?.IsChecked == true});
            }
        }

        //Данные для сохранения данных пульта в файл
        private void Заполнить_данные_для_пульта() {
            // Creates the shared file object when it does not exist yet.
            if(Данные.Данные_для_пульта == null)
                Данные.Данные_для_пульта = new Класс_файла();
            // Each setting is overwritten only when its control exists and has a value; otherwise
            // the value already in the object stays.
            if(Ширина_поля?.Value is {} ширина_окна && Высота_поля?.Value is {} высота_окна)
                Данные.Данные_для_пульта.Размер_окна = new System.Windows.Point(ширина_окна, высота_окна);
            if(Ширина_сетки?.Value is {} ширина_сетки && Высота_сетки?.Value is {} высота_сетки)
                Данные.Данные_для_пульта.Размер_сетки = new System.Windows.Point(ширина_сетки, высота_сетки);
            if(Цвет_сетки?.SelectedColor is {} цвет_сетки_пульта)
                Данные.Данные_для_пульта.Цвет_сетки_пульта = цвет_сетки_пульта;
            if(Данные.Главное_окно?.Окно_графика?.Цвет_сетки?.SelectedColor is {} цвет_сетки_графика)
                Данные.Данные_для_пульта.Цвет_сетки_графика = цвет_сетки_графика;
            if(Данные.Главное_окно?.Окно_осциллографа?.Цвет_сетки?.SelectedColor is {} цвет_сетки_осциллографа)
                Данные.Данные_для_пульта.Цвет_сетки_осциллографа = цвет_сетки_осциллографа;
            // Only a green indicator means connect at startup.
            if(Чек_подключение_при_запуске?.State is {} метод_подключения_при_запуске)
                Данные.Данные_для_пульта.Подключить_при_запуске = метод_подключения_при_запуске == LedState.Green;
            if(Во_весь_экран?.IsChecked is {} на_полный_экран)
                Данные.Данные_для_пульта.На_весь_экран = на_полный_экран;
        }

        //Сохранить вкладки пульта
        public void Сохранить_вкладки_пульта() {
            Logger.Debug("Сохранить вкладки пульта");
            
            if(Данные.Данные_для_пульта == null)
                Данные.Данные_для_пульта = new Класс_файла();
            // The tab list is replaced before it is filled, so repeated saves do not pile up
            // duplicate tabs, and the fill step below relies on the list existing.
            Данные.Данные_для_пульта.Коллекция_вкладок = new List<Класс_вкладки>();
            Заполнить_коллекцию_вкладок_пульта();
            Заполнить_данные_для_пульта();
        }

        //Цикл сохранения настроек интерфейса устройств для пульта
        private static void Цикл_сохранения_настроек_устройств(List<string> названия, List<ConnectionViewModel> настройки, List<ConnectionViewModel> копия_настроек) {
            // Nothing is added when there are no devices or either target list is null.
            if(Данные.Устройства == null || Данные.Устройства.Count == 0 || названия == null || настройки == null)
                return;
            // A device is included only when it has a parameter list, a name that is not blank and
            // a connection. Its name and connection are appended together, so index i in both
            // lists refers to the same device. Entries are added to whatever the lists already
            // hold.
            foreach(Устройство устройство in Данные.Устройства.Where(устройство => устройство?.Параметры != null && !string.IsNullOrWhiteSpace(устройство.Название) && устройство.Connection != null)) {
                названия.Add(устройство.Название);
                настройки.Add(устройство.Connection);
            }
        }

        //Сохранить настройки интерфейса устройств для пульта
        private bool SaveDeviceSettings() {
            Logger.Debug("Сохранить настройки устройств для пульта");
            
            // The name and settings lists must already exist on Данные.Данные_для_пульта, as
            // CreateNewFile sets them up. Otherwise a warning is logged and false is returned.
            if(Данные.Устройства != null && Данные.Данные_для_пульта?.Названия is {} названия && Данные.Данные_для_пульта.Настройки is {} настройки &&
               Данные.Данные_для_пульта.Настройки_Копия is {} копия_настроек) {
                // Device entries are appended first; graph data is saved next and the tabs and
                // window settings are refreshed last.
                Цикл_сохранения_настроек_устройств(названия, настройки, копия_настроек);
                MainWindow.Сохранить_данные_графика();
                Сохранить_вкладки_пульта();
                Logger.Debug("Настройки устройств для пульта сохранены");
                return true;
            }
            Logger.Warn("Не удалось сохранить настройки устройства для пульта");
            return false;
        }

        //Добавить настройки порта в файл
        private void Добавить_настройки_порта(SerialPort порт, List<Класс_настроек_порта> настройки_порта) {
            // Does nothing when the port or the target list is null.
            if(порт == null || настройки_порта == null)
                return;
            // Records the port's baud rate, stop bits, parity and name.
            настройки_порта.Add(new Класс_настроек_порта
            {
                Скорость = порт.BaudRate,
                Стоповые_биты = порт.StopBits,
                Чётность = порт.Parity,
                Имя = порт.PortName
            });
        }

        //Сериализовать файл параметров
        private static void SerializeHMI(string fileName) {
            // Does nothing when the path is blank or there is no panel data.
            if(string.IsNullOrWhiteSpace(fileName) || Данные.Данные_для_пульта == null)
                return;
            var settings = new System.Xml.XmlWriterSettings {Encoding = Encoding.UTF8, Indent = true};
            // The serializer also gets the extra types from MainWindow.ClassesTypes(), so objects
            // of those types in the data can be written.
            using(var writer = System.Xml.XmlWriter.Create(fileName, settings))
                new XmlSerializer(typeof(Класс_файла), MainWindow.ClassesTypes()).Serialize(writer, Данные.Данные_для_пульта);
        }

        //Переписать файл параметров
        private static bool OwerwriteHMIFile() {
            Logger.Debug("Переписать файл параметров");
            
            // Returns false without touching the file unless both the main window and the panel
            // data exist.
            if(Данные.Главное_окно != null && Данные.Данные_для_пульта != null) {
                // The target is the fixed parameter XML inside the project's Resources folder.
                string path = ProjectInformationHelper.MVGUIProjectDirectory + @"\Resources\Файл_параметров.xml";
                // Errors from deleting or writing the file are not caught here and reach the
                // caller.
                if(System.IO.File.Exists(path))
                    System.IO.File.Delete(path);
                SerializeHMI(path);
                Logger.Debug("Файл параметров для пульта переписан");
                return true;
            }
            Logger.Debug("Не удалось переписать файл параметров для пульта. Отсутствуют данные для пульта");
            return false;
        }
        
        private MenuItem NewElementRelocateTabToRigth() {
            // Menu items get a white foreground.
            MenuItem menuItem = new MenuItem{Header = "Переместить вправо", Foreground = new SolidColorBrush(Colors.White)};
            menuItem.Click += TabToRightClick;
            return menuItem;
        }

        private MenuItem NewElementRelocateTabToLeft() {
            MenuItem menuItem = new MenuItem{Header = "Переместить влево", Foreground = new SolidColorBrush(Colors.White)};
            menuItem.Click += TabToLeftClick;
            return menuItem;
        }

        private MenuItem Новый_элемент_переименовать_вкладку() {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Переименовать";
            menuItem.Foreground = new SolidColorBrush(Colors.White);
            menuItem.Click += Переименовать_вкладку;
            return menuItem;
        }

        /// <summary>
        /// The check box's initial state comes from просмотр.
        /// </summary>
        private CheckBox Новый_элемент_вкладка_в_режиме_просмотра(bool просмотр) => new CheckBox{Content = "Режим просмотра для неавторизованных пользователей",
                                                                                                Foreground = new SolidColorBrush(Colors.White), IsChecked = просмотр};

        private MenuItem Новый_элемент_удалить_вкладку() {
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Удалить";
            menuItem.Foreground = new SolidColorBrush(Colors.White);
            menuItem.Click += Удалить_вкладку;
            return menuItem;
        }

        public void Вставить_пустую_вкладку() {
            if(Вкладки_пульта == null)
                return;
            // Item order is fixed: move right, move left, separator, view-mode check box at index
            // 3, rename, delete. Заполнить_коллекцию_вкладок_пульта reads the check box from index
            // 3.
            ContextMenu menu = new ContextMenu();
            menu.Items.Add(NewElementRelocateTabToRigth());
            menu.Items.Add(NewElementRelocateTabToLeft());
            menu.Items.Add(new Separator());
            menu.Items.Add(Новый_элемент_вкладка_в_режиме_просмотра(false));
            menu.Items.Add(Новый_элемент_переименовать_вкладку());
            menu.Items.Add(Новый_элемент_удалить_вкладку());
            TabItem newTab = new TabItem{Header = "Новая вкладка", ContextMenu = menu};
            // The handler runs whenever this tab's context menu opens.
            newTab.ContextMenuOpening += Открыто_контекстное_меню_вкладки;
            Вкладки_пульта.Items.Add(newTab);
            // Index 0, the first tab, is selected, which is the new tab only when the control was
            // empty.
            Вкладки_пульта.SelectedIndex = 0;
            // _tabs is replaced by a list that holds only this new tab, numbered 0, with a fresh
            // Guid and an empty group Guid, so any earlier tab records are dropped.
            _tabs = new List<TabClass>();
            TabClass newTabClass = new TabClass{Название_вкладки = "Новая вкладка", Защищена = false, Режим_просмотра = false, Number = 0,
                                                Guid = Guid.NewGuid(), GroupGuid = Guid.Empty};
            _tabs.Add(newTabClass);
            _selectTab = newTabClass;
            // The control tree is rebuilt after the tab and its record exist.
            Обновить_дерево_контролов();
        }

    }
}
