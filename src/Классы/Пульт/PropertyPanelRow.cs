/*
 * Row kinds for the property panel, 23 values numbered implicitly. Inserting a member renumbers
 * every later one; KeyPicker is currently 22.
 */
namespace MViewer.Классы.Пульт;

/// <summary>
/// Режим отображения свойств на панели свойств
/// </summary>
public enum PropertyPanelRow
{
    RecordableAndResettableValue,
    ControlColor,
    Increment,
    OscilloscopePoint,
    WriteableProperty,
    Indicator,
    ControlDefaultState,
    ControlText,
    ReadableProperty,
    MinimumAndMaximum,
    BitNames,
    SliderProperties,
    ImageSelection,
    ChartLineProperties,
    ChartGridProperties,
    LabelProperties,
    TimeLine,
    SystemTime,
    Progress,
    Animation,
    SystemCommand,
    Precision,
    KeyPicker
}
