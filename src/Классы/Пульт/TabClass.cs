/*
 * Extends the tab base class with a number, an identity Guid and a group Guid. Setting Number
 * copies the new value to every control in the application's control list whose TabGuid matches
 * this tab's Guid, so those controls follow a renumbered tab. To_КлассВкладки and its list form
 * copy only the name, the protection flag and the view-mode flag into plain base-class objects,
 * which leaves out the number and both Guids.
 */
using System.Collections.Generic;
using System.Linq;

namespace MViewer.Классы.Пульт
{
    public class TabClass : Класс_вкладки
    {
        private int _number;
        private System.Guid _guid;
        private System.Guid _groupGuid;

        public int Number
        {
            get => _number;
            set
            {
                _number = value;
                foreach (var c in MViewer.Классы.Приложение.Данные.Контролы_пульта.Where(c => c.TabGuid == _guid))
                    c.Вкладка = _number;
            }
        }

        public System.Guid Guid { get => _guid; set => _guid = value; }
        public System.Guid GroupGuid { get => _groupGuid; set => _groupGuid = value; }

        public Класс_вкладки To_КлассВкладки()
        {
            return new Класс_вкладки() { Название_вкладки = Название_вкладки, Защищена = Защищена, Режим_просмотра = Режим_просмотра };
        }

        public static List<Класс_вкладки> To_КлассВкладки_List(List<TabClass> tabList)
        {
            List<Класс_вкладки> _list = new List<Класс_вкладки>();
            foreach (TabClass item in tabList)
                _list.Add(item.To_КлассВкладки());
            return _list;
        }

        public TabClass() : base()
        {
            Название_вкладки = "";
            Защищена = false;
            Режим_просмотра = false;
            _guid = System.Guid.NewGuid();
            _groupGuid = System.Guid.Empty;
        }
    }
}
