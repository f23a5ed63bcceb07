/*
 * Exposes the tab list and the selected tab, and converts between a tab's Guid and its Number by
 * searching _tabs.
 */
using MViewer.Классы.Пульт;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MViewer
{
    public partial class Пульт
    {
        public List<TabClass> Tabs { get => _tabs; set => _tabs = value; }

        public TabClass SelectTab { get => _selectTab; set => _selectTab = value; }

        /// <summary>
        /// Returns the number of the first tab with this Guid, or -1 if there is none.
        /// </summary>
        public int TabNum(Guid guid) //Возвращаем номер вкладки по её guid
        {
            if (_tabs.Exists(t => t.Guid == guid))
            {
                return _tabs.First(t => t.Guid == guid).Number;
            }
            else return -1;
        }

        /// <summary>
        /// Returns Guid.Empty when no tab has this number; if several tabs share a number, the
        /// first one is used.
        /// </summary>
        public Guid TabGuid(int num) //Возвращаем guid по номеру
        {
            if (_tabs.Exists(t => t.Number == num))
            {
                return _tabs.First(t => t.Number == num).Guid;
            }
            else return Guid.Empty;
        }

        /// <summary>
        /// The list is cleared in place, so any reference taken from Tabs also becomes empty.
        /// </summary>
        public void ClearTab() //Очищаем список вкладок
        {
            _tabs.Clear();
        }
    }
}
