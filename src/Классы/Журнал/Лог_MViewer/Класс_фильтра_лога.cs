using System;

namespace MViewer.Классы.Журнал.Лог_MViewer;

/// <summary>
/// Класс, описывающий сохраняемый фильтр поиска в журнале
/// </summary>
[Serializable]
public class Класс_фильтра_лога
{
    public bool Отмечен { get; set; }
    public string Название { get; set; }
    public string Содержание { get; set; }

    /// <summary>
    /// Leaves name and content null.
    /// </summary>
    public Класс_фильтра_лога()
    {

    }
    public Класс_фильтра_лога(string текст_фильтра)
    {
        Содержание = текст_фильтра;
        // New filters get a fixed default name until they are renamed.
        Название = "Новый";
    }
}
