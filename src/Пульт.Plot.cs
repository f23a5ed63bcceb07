/*
 * Mouse handlers for PlotView charts. Each finds the dashboard control whose Тэг equals the plot's
 * Tag string and updates its state: a left press sets Левая_кнопка_мыши_нажата, release clears it,
 * and a left double-click flips График_остановлен and logs the new value. A plot without a Tag, an
 * empty control list or a missing match leaves everything unchanged.
 */
using MViewer.Классы;
using MViewer.Классы.Пульт;
using OxyPlot.Wpf;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Приложение = MViewer.Классы.Приложение;

namespace MViewer
{
    public partial class Пульт
    {
        private void Plot_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var plot = sender as PlotView;
            var tag = plot?.Tag;

            if (tag is null || Приложение.Данные.Контролы_пульта is null || Приложение.Данные.Контролы_пульта.Count <= 0)
                return;

            // The first control whose Тэг matches the tag's string form is used, and null entries
            // are skipped.
            var control = Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control?.Тэг == tag.ToString());

            if (control is null)
                return;

            // This flag stays true until the matching left-button-up handler clears it.
            control.Левая_кнопка_мыши_нажата = true;
        }

        private void Plot_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PlotView? plot = sender as PlotView;
            var tag = plot?.Tag;

            if (tag is null || Приложение.Данные.Контролы_пульта is null || Приложение.Данные.Контролы_пульта.Count <= 0)

                return;

            var control = Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control?.Тэг == tag.ToString());

            if (control is null)
                return;

            control.Левая_кнопка_мыши_нажата = false;
        }

        private void Plot_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var plot = sender as PlotView;
            var tag = plot?.Tag;

            // Only double-clicks with the left button pass this check.
            if (tag is null || Приложение.Данные.Контролы_пульта is null || Приложение.Данные.Контролы_пульта.Count <= 0 || e == null || e.ChangedButton != MouseButton.Left)

                return;

            var control = Приложение.Данные.Контролы_пульта.FirstOrDefault(control => control?.Тэг == tag.ToString());

            if (control is null)

                return;

            // Each double-click flips the flag. For example, false becomes true and is logged as
            // stopped, and a second double-click sets it back to false.
            control.График_остановлен = !control.График_остановлен;

            MViewer.LogService.Logger.Debug("Обновление графика контрола " + control.Наименование +
            " остановлено = " + control.График_остановлен);
        }
    }
}
