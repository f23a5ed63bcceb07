/*
 * Edits the USB transport port as a buffered copy of the model. The model stores a value that
 * TryGetUsbPath produces, and the user picks from names that TryGetUsbName produces. The list of
 * available names is refreshed from ObservableUsbNames and after every commit or revert. The
 * selected name is kept visible even when its device is absent.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using DynamicData;
using MViewer.Base;
using MViewer.Connection.Extensions;
using MViewer.Connection.Models;
using MViewer.Protocols.Common.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels.Transport;

public class UsbConfigViewModel : ReactiveValidationObject, IViewModel<UsbConfigModel>,
	ITransportViewModel
{
	private readonly CompositeDisposable _disposables = [];

	public UsbConfigViewModel(UsbConfigModel model)
	{
		Model = model;
		// Shows the converted name when conversion succeeds and the stored value when it fails; a
		// null name becomes empty here.
		UsbPortName = Model.UsbPortName.TryGetUsbName(out var name) ? name ?? string.Empty : Model.UsbPortName;
		ObservableUsbPortNames.ObservableUsbNames.Subscribe(PortsUpdated).DisposeWith(_disposables);
	}

	public ObservableCollection<string> UsbDisplayPorts { get; } = [];
	[Reactive]
	public string UsbPortName { get; set; }
	public string Name => "USB";
	public UsbConfigModel Model { get; }
	public bool ShowSettings { get; set; }  = true;

	ITransportModel IReadOnlyViewModel<ITransportModel>.Model => Model;

	public void ChangeModel()
	{
		// Converts the selected name back for storage and keeps the name itself when no path is
		// found.
		Model.UsbPortName = UsbPortName.TryGetUsbPath(out var path) ? path ?? UsbPortName : UsbPortName;

		PortsUpdated(ObservableUsbPortNames.UsbNames.ToArray());
	}

	public void RevertModel()
	{
		UsbPortName = Model.UsbPortName.TryGetUsbName(out var name) ? name ?? Model.UsbPortName : Model.UsbPortName;

		PortsUpdated(ObservableUsbPortNames.UsbNames.ToArray());
	}

	/// <summary>
	/// Unlike the serial version, names are compared as given. An empty selection prefers the
	/// model's name when it is present, before falling back to the first port.
	/// </summary>
	private void PortsUpdated(string[] ports)
	{
		var preservedPort = UsbPortName;

		UsbDisplayPorts.Clear();
		foreach (var port in ports)
			UsbDisplayPorts.Add(port);

		var notExistedPorts = new List<string>();
		var cleanedPorts = ports
			.ToHashSet();
		var modelPortName = Model.UsbPortName.TryGetUsbName(out var name) ? name ?? string.Empty : Model.UsbPortName;
		if (!string.IsNullOrEmpty(preservedPort))
		{
			if (!cleanedPorts.Contains(preservedPort))
			{
				notExistedPorts.Add(preservedPort);
				UsbPortName = preservedPort;
			}
			else if (cleanedPorts.Contains(preservedPort))
			{
				UsbPortName = preservedPort;
			}
		}
		else if (!string.IsNullOrWhiteSpace(modelPortName) && cleanedPorts.Contains(modelPortName))
			UsbPortName = modelPortName;
		else
			UsbPortName = cleanedPorts.FirstOrDefault() ?? string.Empty;

		// A blank model name is never appended, and missing names are added unsorted.
		if (!string.IsNullOrWhiteSpace(modelPortName) && !modelPortName.Equals(UsbPortName) &&
		    !UsbDisplayPorts.Contains(modelPortName))
			notExistedPorts.Add(modelPortName);

		UsbDisplayPorts.AddRange(notExistedPorts);
	}

	protected override void Dispose(bool disposing)
	{
		AllViewModels.Remove(this);

		_disposables.Dispose();

		base.Dispose(disposing);
	}

	private static List<UsbConfigViewModel> AllViewModels { get; } = [];
}
