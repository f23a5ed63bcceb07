/*
 * Converts serializable tab records into TabClass objects, copying Название_вкладки,
 * Режим_просмотра and Защищена, and gives each result a new Guid, an empty GroupGuid and Number
 * set to -1.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Классы.Пульт;

[Serializable]
public class Класс_вкладки
{
    public string Название_вкладки;
    public bool Режим_просмотра;
    public bool Защищена = false;

    public TabClass ToTabClass()
    {
        return new TabClass
        {
            Название_вкладки = Название_вкладки,
            Режим_просмотра = Режим_просмотра,
            Защищена = Защищена,
            Number = -1,
            Guid = Guid.NewGuid(),
            GroupGuid = Guid.Empty
        };
    }

    public static List<TabClass> ToTabClassList(List<Класс_вкладки> tabs)
    {
        var res = new List<TabClass>();
        // Output keeps the input order, and a null list throws before anything is added.
        tabs.ForEach(x => res.Add(x.ToTabClass()));
        return res;
    }
}
