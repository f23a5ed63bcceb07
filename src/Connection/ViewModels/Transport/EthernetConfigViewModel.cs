/*
 * Edits Ethernet transport settings as a buffered copy of the model. The constructor loads Address
 * and Port from the model. ChangeModel commits the edited values and RevertModel restores the
 * stored ones. A validation rule flags any address that fails the IPv4 check.
 */
using System.Reactive.Disposables;
using System.Text.RegularExpressions;
using MViewer.Base;
using MViewer.Connection.Models;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Extensions;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels.Transport;

public class EthernetConfigViewModel : ReactiveValidationObject, IViewModel<EthernetConfigModel>, ITransportViewModel
{
	private readonly CompositeDisposable _disposables = [];
	
	public EthernetConfigViewModel(EthernetConfigModel model)
	{
		Model = model;

		Port = Model.Port;
		Address = Model.Address;
		
		// WhenAnyValue emits the current Address at once and again on every change, so the rule is
		// checked from construction onward.
		var ipAddressValidator = this.WhenAnyValue(x => x.Address, IsIpAddressValid);
		
		// The rule is kept in _disposables, so Dispose releases the subscription.
		this.ValidationRule(x => x.Address, ipAddressValidator, "Некорректное значение IP-адреса")
			.DisposeWith(_disposables);
	}
	
	[Reactive]
	public ushort Port { get; set; }
	
	[Reactive]
	public string Address { get; set; }

	public string Name => "Ethernet";
	
	public EthernetConfigModel Model { get; }

	ITransportModel IReadOnlyViewModel<ITransportModel>.Model => Model;
	
	public void ChangeModel()
	{
		Model.Address = Address;
		Model.Port = Port;
	}

	public void RevertModel()
	{
		Address = Model.Address;
		Port = Model.Port;
	}
	
	protected override void Dispose(bool disposing)
	{
		_disposables.Dispose();

		base.Dispose(disposing);
	}
	
	private static bool IsIpAddressValid(string address)
	{
		if (string.IsNullOrEmpty(address))
			return false;
		
		const string pattern = @"^((25[0-5]|(2[0-4]|1\d|[1-9]|)\d)\.?\b){4}$";
		return Regex.IsMatch(address, pattern);
	}
}
