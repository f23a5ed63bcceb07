using MViewer.Connection.Models;
using MViewer.Connection.ViewModels.Transport;
using ReactiveUI.Validation.Extensions;
using Xunit;

namespace MViewer.Tests.Fody;

/// <summary> A [Reactive] property raises its change, so the view model's own WhenAnyValue rule sees it. </summary>
public class ReactiveWeavingTests
{
    [Fact]
    public void EthernetAddressRuleFollowsTheReactiveProperty()
    {
        using var ethernet = new EthernetConfigViewModel(new EthernetConfigModel(502, "127.0.0.1"));
        var states = new List<bool>();
        using var _ = ethernet.IsValid().Subscribe(states.Add);

        ethernet.Address = "127.0.0";
        Assert.NotEmpty(ethernet.GetErrors("Address").Cast<object>());
        ethernet.Address = "127.0.0.1";

        Assert.Equal(new[] { true, false, true }, states);
        Assert.False(ethernet.HasErrors);
    }
}
