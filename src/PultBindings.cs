using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using MViewer.Классы.Пульт;
using Xceed.Wpf.Toolkit;
using static MViewer.Классы.Приложение.Данные;

namespace MViewer;

/// <summary>
/// Привязки свойств параметров и контролов пульта к полям окна и запись значений, введённых в
/// контролы пульта.
/// </summary>
public partial class Пульт
{
    /// Двусторонняя привязка поля окна к свойству параметра пульта; без параметра или свойства — null.
    private static Binding? Привязка_параметра_пульта(string свойство, Класс_параметра_пульта? параметр)
    {
        if (параметр == null || string.IsNullOrWhiteSpace(свойство))
            return null;
        return new Binding
        {
            Source = параметр,
            Path = new PropertyPath(свойство),
            Mode = BindingMode.TwoWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    /// Привязка элемента пульта к свойству его контрола (только чтение).
    private static Binding Привязка_контрола(Класс_контрола контрол, string свойство)
    {
        return new Binding
        {
            Source = контрол,
            Path = new PropertyPath(свойство),
            Mode = BindingMode.OneWay,
            UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
        };
    }

    private static void Удалить_привязку_контрола(DependencyObject? элемент, DependencyProperty? свойство)
    {
        if (элемент == null || свойство == null) return;
        if (BindingOperations.GetBindingBase(элемент, свойство) != null)
            BindingOperations.ClearBinding(элемент, свойство);
    }

    /// Текст значения параметра с числом знаков после запятой его контрола (подпись стрелочного).
    private static Binding? Привязка_значения_текста(Класс_параметра_пульта? параметр)
    {
        if (параметр?.Параметр_устройства == null)
            return null;
        return Привязка_числового_значения_параметра(параметр.Параметр_устройства, new Не_пустой_текст_Converter(), параметр.Текущий_контрол);
    }

    /// Число, введённое в контрол «число», ставится в очередь записи первого параметра контрола.
    private void Добавить_параметр_текстового_контрола_на_запись(Класс_контрола контрол, object sender)
    {
        if (sender is not DoubleUpDown поле || поле.Value is not double значение)
            return;
        Поставить_на_запись(контрол, значение.ToString(CultureInfo.CurrentCulture));
    }

    /// Элемент, выбранный в выпадающем списке, ставится в очередь записи первого параметра контрола.
    private void Добавить_параметр_выпадающего_списка_на_запись(Класс_контрола контрол, object sender)
    {
        if (sender is not Selector список || список.SelectedItem?.ToString() is not { Length: > 0 } текст)
            return;
        Поставить_на_запись(контрол, текст);
    }

    private static void Поставить_на_запись(Класс_контрола контрол, string текст)
    {
        var параметр = контрол?.Параметры_контрола?.FirstOrDefault();
        if (параметр == null || !параметр.Разрешена_запись || параметр.Параметр_устройства == null)
            return;
        var поток = MainWindow.Поток_записи;
        if (поток == null || Записываемые_параметры == null)
            return;
        Записываемые_параметры.Add(MainWindow.Новый_записываемый_параметр(текст, параметр.Параметр_устройства, false));
        if (!поток.IsBusy)
            поток.RunWorkerAsync();
    }

    /// В контрол «число» вводятся только цифры, знак, разделитель дробной части и порядок.
    private void Кнопка_пульта_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        e.Handled = e.Text.Any(символ => !char.IsDigit(символ) && "+-.,eE".IndexOf(символ) < 0);
    }
}
