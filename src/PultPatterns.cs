/*
 * Builds the WPF elements for console controls that are not made elsewhere. Each builder returns a
 * fresh, focusable element tagged with its control's tag and transformed around its centre. The
 * progress bar, plots and animation border get bindings to their control's data at creation time;
 * the tick bar, group box, tables, command text and string box come back unbound and are filled
 * elsewhere. Two plot builders and two table builders share a common factory, so their elements
 * differ only in what is bound afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MViewer.Классы.Пульт;
using MViewer.Классы.Пульт.Контролы.Фазовый_портрет;
using OxyPlot.Wpf;

namespace MViewer;

/// <summary>
/// Заготовки элементов пульта, которых нет в Control_panel.xaml.cs: прогрессбар, линейка, группа,
/// графики, анимация, таблицы, системная команда и строка.
/// </summary>
public partial class Пульт
{
    /// Прогрессбар: полоса и подпись значения поверх неё (порядок детей ждёт ProgressBarPropertiesBinding).
    private Grid ReturnGridPattern(Класс_контрола control)
    {
        // The origin (0.5, 0.5) makes later rotations and scalings turn around the element's
        // centre, as on every element built here.
        var grid = new Grid { Tag = control.Тэг, Focusable = true, RenderTransformOrigin = new Point(0.5, 0.5) };
        grid.Children.Add(new ProgressBar { Style = TryFindResource("ProgressBarControl") as Style });
        grid.Children.Add(new Label
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            RenderTransformOrigin = new Point(0.5, 0.5)
        });
        // The bindings attach before the grid is returned, so callers get a ready progress bar.
        ProgressBarPropertiesBinding(ref grid, control);
        return grid;
    }

    /// <summary>
    /// A tick every 1 unit, drawn along the top edge.
    /// </summary>
    private static TickBar ReturnTickBarPattern(string tag)
    {
        return new TickBar
        {
            Tag = tag,
            Focusable = true,
            Placement = TickBarPlacement.Top,
            TickFrequency = 1,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }

    private static GroupBox ReturnGroupBoxPattern(string tag)
    {
        return new GroupBox
        {
            Tag = tag,
            Focusable = true,
            Foreground = Brushes.White,
            BorderThickness = new Thickness(2),
            Background = Brushes.Transparent,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }

    /// Фазовый портрет показывает модель графика своего контрола.
    private PlotView ReturnPlotViewPattern(ref Класс_контрола control)
    {
        // Without phase-portrait data the plot is returned with no model binding.
        var plot = Новый_PlotView(control.Тэг);
        if (control.Данные_фазового_портрета != null)
            plot.SetBinding(PlotView.ModelProperty, PhasePortraitPropertiesBinding(control.Данные_фазового_портрета));
        return plot;
    }

    /// Подписи точек фазового портрета заново наносятся на график (так делает и сам портрет при
    /// смене списка точек).
    private static void AddPhasePortraitPoints(Класс_фазового_портрета данные)
    {
        // Does nothing when the data or its point list is null.
        if (данные?.Лист_параметров != null)
            данные.Лист_параметров = данные.Лист_параметров;
    }

    private PlotView ReturnPlotViewChartPattern(Класс_контрола control)
    {
        // Unlike the phase portrait, the chart always binds its model to the control.
        var plot = Новый_PlotView(control.Тэг);
        plot.SetBinding(PlotView.ModelProperty, PlotPropertiesBinding(control));
        return plot;
    }

    /// <summary>
    /// Shared by both plot builders, so their only difference is the model binding.
    /// </summary>
    private PlotView Новый_PlotView(string tag)
    {
        return new PlotView
        {
            Tag = tag,
            Focusable = true,
            Background = Brushes.Transparent,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }

    /// Анимация: изображение анимации в рамке, которая видна, пока у анимации нет кадров.
    private Border ReturnNewAnimationPattern(ref Класс_контрола control)
    {
        // A control without animation data gets an empty border and no bound thickness.
        var анимация = control.Данные_анимированного_изображения;
        var border = new Border
        {
            Tag = control.Тэг,
            Focusable = true,
            Background = Brushes.Transparent,
            BorderBrush = Brushes.DeepSkyBlue,
            Child = анимация?.Анимированное_изображение,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
        // The thickness is bound only when AnimationPropertiesBinding returns a binding.
        if (AnimationPropertiesBinding(анимация) is { } рамка)
            border.SetBinding(Border.BorderThicknessProperty, рамка);
        return border;
    }

    private static DataGrid ReturnTablePattern(string tag) => Новая_таблица(tag);

    /// <summary>
    /// Identical to ReturnTablePattern; both use the same factory.
    /// </summary>
    private static DataGrid ReturnExelPattern(string tag) => Новая_таблица(tag);

    private static DataGrid Новая_таблица(string tag)
    {
        // With AutoGenerateColumns off the table starts with no columns, and CanUserAddRows off
        // hides the blank new-row line.
        return new DataGrid
        {
            Tag = tag,
            Focusable = true,
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            Background = Brushes.Transparent,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }

    /// Системная команда — подпись, которая видна при редактировании пульта.
    private static TextBlock ReturnCommandPattern(string tag)
    {
        // Wrapping keeps long command text inside the element's width.
        return new TextBlock
        {
            Tag = tag,
            Focusable = true,
            Foreground = Brushes.White,
            Background = Brushes.Transparent,
            TextWrapping = TextWrapping.Wrap,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }

    /// Строка — поле ввода строкового значения параметра.
    private static TextBox ReturnLabelPattern(string tag)
    {
        // The text is centred vertically, so it stays in the middle when the box is taller than
        // one line.
        return new TextBox
        {
            Tag = tag,
            Focusable = true,
            Foreground = Brushes.White,
            Background = Brushes.Transparent,
            VerticalContentAlignment = VerticalAlignment.Center,
            RenderTransformOrigin = new Point(0.5, 0.5)
        };
    }
}
