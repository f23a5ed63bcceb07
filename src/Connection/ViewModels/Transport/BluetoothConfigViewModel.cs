/*
 * Bluetooth entry in the transport list. It exposes its model both typed and as an
 * ITransportModel, and its commit and revert methods do nothing.
 */
using MViewer.Base;
using MViewer.Connection.Models;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels.Transport;

public class BluetoothConfigViewModel(BluetoothConfigModel model) : ReactiveValidationObject, IViewModel<BluetoothConfigModel>, ITransportViewModel
{
	public string Name => "Bluetooth";
	
	public BluetoothConfigModel Model { get; } = model;
	
	ITransportModel IReadOnlyViewModel<ITransportModel>.Model => Model;

	public void ChangeModel() { }

	public void RevertModel() { }
}
