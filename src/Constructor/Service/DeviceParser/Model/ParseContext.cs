/*
 * Holds the mutable state of one device-parse pass: the save and device being filled, the output
 * folder and version, the current group and subgroup nodes, a pending subgroup parameter, and
 * three running indexes. All three indexes start at -1.
 */
using MViewer.Классы.Дерево;
using MViewer.Классы.Сохраняемые_данные;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;

namespace MViewer.Constructor.Service.DeviceParser.Model;

public sealed class ParseContext
{
    public ParseContext(Сохранение сохранение, MViewer.Классы.Устройство.Устройство устройство)
    {
        Сохранение = сохранение;
        Устройство = устройство;
        OutputFolderName = string.Empty;
        Version = string.Empty;
        GroupIndex = -1;
        SubGroupIndex = -1;
        ParameterIndex = -1;
    }

    public Сохранение Сохранение { get; }

    public MViewer.Классы.Устройство.Устройство Устройство { get; }

    public string OutputFolderName { get; set; }

    public string Version { get; set; }

    public Node? CurrentGroup { get; set; }

    public Node? CurrentSubGroup { get; set; }

    public Parameter? PendingSubGroupParameter { get; set; }

    public short GroupIndex { get; set; }

    public short SubGroupIndex { get; set; }

    public short ParameterIndex { get; set; }
}
