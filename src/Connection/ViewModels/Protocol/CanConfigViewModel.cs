/*
 * Plain CAN editor: the shared CAN base named "CAN".
 */
using MViewer.Connection.Models;

namespace MViewer.Connection.ViewModels.Protocol;

public class CanConfigViewModel(CanConfigModel model) : CanConfigBaseViewModel(model)
{
    public override string Name => "CAN";
}
