using MViewer.Классы.Пульт.Контролы;
using MViewer.Классы.Пульт.Контролы.Excel;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using NPOI.HSSF.UserModel;
using OxyPlot.Series;
using Xunit;

namespace MViewer.Tests.Pult;

/// <summary>
/// Panel controls' own state: a copied phase portrait keeps its look, an animation keeps its
/// direction, and an Excel key reads what a cell shows.
/// </summary>
public class ControlElementsTests
{
    [Fact]
    public void Копия_фазового_портрета_сохраняет_сетку_и_размер_точек() => WpfLoadContext.Run(typeof(ControlElementsTests), nameof(Копия_портрета));

    private static void Копия_портрета()
    {
        var копия = new Класс_фазового_портрета { Размер_точек = 7 }.Копия();

        Assert.Equal(7, ((LineSeries)копия.PlotModel.Series.Single()).MarkerSize);
        Assert.All(копия.PlotModel.Axes, ось => Assert.Equal(1, ось.MajorGridlineThickness));
    }

    [Fact]
    public void Обратное_направление_анимации_запоминается() => WpfLoadContext.Run(typeof(ControlElementsTests), nameof(Направление_анимации));

    private static void Направление_анимации()
    {
        // Before its storyboard exists, as when a control is copied or opened.
        var анимация = new Класс_анимированного_изображения { Обратное_направление = true };

        Assert.True(анимация.Обратное_направление);
    }

    [Fact]
    public void Ключ_Excel_читает_значение_формулы()
    {
        var книга = new HSSFWorkbook();
        var строка = книга.CreateSheet().CreateRow(0);
        строка.CreateCell(0).SetCellValue("Уставка");
        строка.CreateCell(1).SetCellValue(2);
        строка.CreateCell(2).SetCellFormula("B1*3");

        var ключ = new Элемент_таблицы_Excel { Ключ = "Уставка", Тип = Тип_элемента_Excel.Строка, Отступ = 1 };

        Assert.Equal("6", ключ.Считать_ячейку(книга));
    }
}
