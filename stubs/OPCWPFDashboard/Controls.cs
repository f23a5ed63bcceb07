// Stand-in for the OPCWPFDashboard package, which is not served by any registry here: the panel's
// buttons, switches and lamps. They are plain WPF buttons, toggle buttons and content controls; each
// draws itself in Themes/Generic.xaml, filled with its Background, with its Content as the caption.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace OPCWPFDashboard
{
    /// <summary>A round push button.</summary>
    public class OPCWPFButtonPush : Button
    {
        static OPCWPFButtonPush() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFButtonPush), new FrameworkPropertyMetadata(typeof(OPCWPFButtonPush)));
    }

    /// <summary>A rotary switch: the knob turns to the right while checked.</summary>
    public class OPCWPFButtonRotary : ToggleButton
    {
        static OPCWPFButtonRotary() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFButtonRotary), new FrameworkPropertyMetadata(typeof(OPCWPFButtonRotary)));
    }

    /// <summary>A mushroom button: the cap sinks while checked.</summary>
    public class OPCWPFButtonToggle1 : ToggleButton
    {
        static OPCWPFButtonToggle1() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFButtonToggle1), new FrameworkPropertyMetadata(typeof(OPCWPFButtonToggle1)));
    }

    /// <summary>A rocker power switch: the rocker tips down while checked.</summary>
    public class OPCWPFButtonTogglePower : ToggleButton
    {
        static OPCWPFButtonTogglePower() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFButtonTogglePower), new FrameworkPropertyMetadata(typeof(OPCWPFButtonTogglePower)));
    }

    /// <summary>A lever toggle switch: the lever points up while checked.</summary>
    public class OPCWPFButtonToggleSwitch : ToggleButton
    {
        static OPCWPFButtonToggleSwitch() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFButtonToggleSwitch), new FrameworkPropertyMetadata(typeof(OPCWPFButtonToggleSwitch)));
    }

    /// <summary>A round lamp in a raised bezel.</summary>
    public class OPCWPFLampRaised : ContentControl
    {
        static OPCWPFLampRaised() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFLampRaised), new FrameworkPropertyMetadata(typeof(OPCWPFLampRaised)));
    }

    /// <summary>A round lamp in a wide raised bezel.</summary>
    public class OPCWPFLampRaised1 : ContentControl
    {
        static OPCWPFLampRaised1() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFLampRaised1), new FrameworkPropertyMetadata(typeof(OPCWPFLampRaised1)));
    }

    /// <summary>A round lamp set into the panel.</summary>
    public class OPCWPFLampRecessed : ContentControl
    {
        static OPCWPFLampRecessed() => DefaultStyleKeyProperty.OverrideMetadata(typeof(OPCWPFLampRecessed), new FrameworkPropertyMetadata(typeof(OPCWPFLampRecessed)));
    }
}
