/*
 * Saved chart button: name, parameter address, chart index as text, and the line's ordinary and
 * function points as Сохраняемая_точка_линии lists.
 */
using System;
using System.Collections.Generic;

namespace MViewer.Классы.Сохраняемые_данные;

[Serializable]
public class Сохраняемые_кнопки_графика
{
    public string Название;
    public int Адрес_параметра;
    public string Индекс_на_графике;
    public List<Сохраняемая_точка_линии> Точки;
    public List<Сохраняемая_точка_линии> Точки_функции;
}
