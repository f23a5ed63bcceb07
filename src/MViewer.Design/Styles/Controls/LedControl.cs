using System.Windows;
using System.Windows.Controls;

namespace MViewer.Design.Styles.Controls;

/// <summary>
/// A button with a lamp that shows State. Without a Command a click switches the lamp between
/// Default and Green, so it serves as an on/off check; with a Command the state comes from its
/// binding.
/// </summary>
public class LedControl : Button
{
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(
        nameof(State), typeof(LedState), typeof(LedControl),
        new FrameworkPropertyMetadata(LedState.Default));

    static LedControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(LedControl), new FrameworkPropertyMetadata(typeof(LedControl)));
    }

    public LedState State
    {
        get => (LedState)GetValue(StateProperty);
        set => SetValue(StateProperty, value);
    }

    protected override void OnClick()
    {
        if (Command is null)
        {
            SetCurrentValue(StateProperty, State == LedState.Green ? LedState.Default : LedState.Green);
        }

        base.OnClick();
    }
}
