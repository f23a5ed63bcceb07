/*
 * Drives ParametersTableEditorViewModel against a device with one parameter. It adds a group to
 * the tree copy, adds one parameter to that group, renames it and applies the copy. The device's
 * Ветви stay unchanged until Apply. After Apply, the tree, the flat Параметры list and each
 * parameter's index reflect the additions. Apply throws at its window-closing step, so the test
 * catches that exception and checks the state left behind.
 */
using System.Collections.ObjectModel;
using MViewer.Классы.Дерево;
using MViewer.Классы.Устройство;
using MViewer.Классы.Устройство.Параметр;
using MViewer.ParametersTableEditor.ViewModels;
using Xunit;

namespace MViewer.Tests.ParametersTableEditor;

/// <summary>
/// The parameter table editor edits a copy of the device's tree and applies it to the device.
/// </summary>
public class ParametersTableEditorTests
{
    [Fact]
    public void Группа_и_параметр_добавляются_и_применяются_к_устройству() => WpfLoadContext.Run(typeof(ParametersTableEditorTests), nameof(Добавление_и_применение));

    private static void Добавление_и_применение()
    {
        var ток = new Parameter("Ток", "I", 0);
        var устройство = new Устройство("Привод")
        {
            Ветви = new Нод_коллекция { new Node(ток) },
            Параметры = new ObservableCollection<Parameter> { ток },
        };
        var редактор = new ParametersTableEditorViewModel(устройство);

        редактор.AddGroupCommand.Execute(null);
        // The new group follows the device's existing Ток node, at index 1.
        var группа = редактор.DeviceParametersTreeCopy[1];
        редактор.SelectedNode = группа;
        // With one parameter per command, the group gets exactly one child.
        редактор.DefaultAddedParametersCount = 1;
        редактор.AddParameterCommand_Tree.Execute(null);
        группа.Nodes[0].Имя = "Скорость";

        // After the additions the editor is on tab index 1, and AddedParameters lists the group
        // and its parameter in the order they were added.
        Assert.Equal(1, редактор.SelectedTabIndex);
        Assert.Equal(new[] { группа, группа.Nodes[0] }, редактор.AddedParameters);
        // The device itself is untouched until Apply.
        Assert.Single(устройство.Ветви);

        // After applying, the editor closes its window through Application.Current, null here.
        Assert.Throws<NullReferenceException>(() => редактор.ApplyCommand.Execute(null));

        Assert.Equal(new[] { "Ток", "Group" }, устройство.Ветви.Select(n => n.Имя));
        Assert.Equal("Скорость", устройство.Ветви[1].Nodes.Single().Имя);
        Assert.Equal(new[] { "Ток", "Group", "Скорость" }, устройство.Параметры.Select(p => p.Название));
        // Indexes among all parameters are renumbered in tree order, with the group counted too.
        Assert.Equal(new[] { 0, 1, 2 }, устройство.Параметры.Select(p => p.Индекс_среди_всех_параметров));
        Assert.Empty(редактор.AddedParameters);
    }
}
