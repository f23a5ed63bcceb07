/*
 * Bundles the model, the WPF view and the descriptor of a control that has just been made.
 */
using System.Windows;

namespace MViewer.Классы.Пульт;

public sealed class CreatedControl
{
    public CreatedControl(Класс_контрола model, FrameworkElement view, ControlDescriptor descriptor)
    {
        Model = model;
        View = view;
        Descriptor = descriptor;
    }

    public Класс_контрола Model { get; }
    public FrameworkElement View { get; }
    public ControlDescriptor Descriptor { get; }
}
