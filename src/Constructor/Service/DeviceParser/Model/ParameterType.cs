/*
 * Parameter value kinds: number, string, typed arrays, union, time, date, reserved, float, IP and
 * MAC.
 */
namespace MViewer.Constructor.Service.DeviceParser.Model;

public enum ParameterType
{
    Number,
    String,
    CharArray,
    UInt16Array,
    Int16Array,
    FloatArray,
    UInt32Array,
    Int32Array,
    Union,
    Time,
    Date,
    Reserved,
    Float,
    Ip,
    Mac
}
