/*
 * Serializable list of Элемент_Комбо items, adding no members of its own.
 */
using System.Collections.Generic;

namespace MViewer.Классы.Устройство.Параметр
{
    [System.Serializable]
    public class Лист_элемент_комбо : List<Элемент_Комбо>
    {
    }
}
