using MViewer.Bluetooth.Models;
using MViewer.Bluetooth.Services.Database;
using Xunit;

namespace MViewer.Tests.Connection;

/// <summary>
/// A Bluetooth characteristic's pattern is found by the position of its name in the database's
/// pattern table, taken as the position in Pattern.Available.
/// </summary>
public class BluetoothPatternsTests
{
    [Fact]
    public void Шаблоны_базы_читаются_в_порядке_Pattern_Available()
    {
        var шаблоны = BluetoothDbContext.Instance.Patterns.ToArray();

        Assert.Equal(Pattern.Available.Select(шаблон => шаблон.Name.ToString()), шаблоны.Select(шаблон => шаблон.Name));
    }
}
