/*
 * A plain X/Y pair of doubles, used for both point lists of Сохраняемые_кнопки_графика.
 */
using System;

namespace MViewer.Классы.Сохраняемые_данные;

/// <summary>Сериализуемая точка линии.</summary>
[Serializable]
public class Сохраняемая_точка_линии
{
    public double X;
    public double Y;
}
