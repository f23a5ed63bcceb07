/*
 * Edits serial transport settings as a buffered copy of the model and keeps the port list current
 * as ports appear and disappear. Views opted in through WithSharedConfig share baud rate, parity
 * and stop bits per port name through static state. A change in one such view is written to the
 * shared entry and copied to every other shared view on the same port. Selecting a port loads that
 * port's shared values. The selected port stays in the list even when it is absent from the
 * system.
 */
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using DynamicData;
using MViewer.Base;
using MViewer.Connection.Extensions;
using MViewer.Connection.Models;
using MViewer.Protocols.Common.Utility;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using ReactiveUI.Validation.Helpers;

namespace MViewer.Connection.ViewModels.Transport;

public class SerialPortConfigViewModel : ReactiveValidationObject, IViewModel<SerialPortConfigModel>, ITransportViewModel
{
	private readonly CompositeDisposable _disposables = [];

	/// <summary>
	/// One shared entry per port name, holding the line settings that shared views keep in sync.
	/// </summary>
	private class SharedSerialPortSettings
	{
		public int BaudRate { get; set; }
		public StopBits StopBits { get; set; }
		public Parity Parity { get; set; }
	}
	
	/// <summary>
	/// Static and therefore process-wide; the keys are exact PortName strings.
	/// </summary>
	private static Dictionary<string, SharedSerialPortSettings> SharedConfigs { get; } = [];
	private static List<SerialPortConfigViewModel> AllViewModels { get; } = [];

	public SerialPortConfigViewModel(SerialPortConfigModel model)
	{
		Model = model;

		Parity = (Parity)Model.ParityIndex;
		PortName = Model.PortName;
		BaudRate = Model.BaudRate;
		StopBits = (StopBits)Model.StopBitsIndex;
		
		// Only views that called WithSharedConfig push their values to the shared entry and to
		// other views of the same port.
		this.WhenAnyValue(x => x.BaudRate, x => x.Parity, x => x.StopBits)
			.Where(_ => IsShared)
			.Subscribe(_ => UpdateSharedSettings())
			.DisposeWith(_disposables);

		ObservablePortNames.ObservablePorts
			.Subscribe(PortsUpdated)
			.DisposeWith(_disposables);
	}

	private bool IsShared { get; set; }
	
	[Reactive]
	public string PortName { get; set; }
	
	[Reactive]
	public int BaudRate { get; set; }
	
	[Reactive]
	public StopBits StopBits { get; set; }
	[Reactive]
	public Parity Parity { get; set; }
	
	public bool ShowSettings { get; set; } = true;

	public ObservableCollection<string> DisplayPorts { get; } = [];

	public string Name => "SerialPort";
	
	public SerialPortConfigModel Model { get; }

	ITransportModel IReadOnlyViewModel<ITransportModel>.Model => Model;

	/// <summary>
	/// WhenAnyValue fires immediately, so a non-blank port loads any existing shared entry, or else
	/// seeds a new one from the model. IsShared is set after subscribing, so that first load is not
	/// pushed to other views.
	/// </summary>
	public SerialPortConfigViewModel WithSharedConfig()
	{
		// all instances needed to reload last values to ui
		AllViewModels.Add(this);
		
		this.WhenAnyValue(x => x.PortName)
			.Where(port => !string.IsNullOrWhiteSpace(port))
			.Subscribe(LoadSharedConfig)
			.DisposeWith(_disposables);

		IsShared = true;
		return this;
	}

	public void ChangeModel()
	{
		Model.PortName = PortName;
		Model.BaudRate = BaudRate;
		Model.ParityIndex = (byte)Parity;
		Model.StopBitsIndex = (byte)StopBits;

		// Rebuilds the list so the committed port is shown even if it is no longer connected.
		PortsUpdated(ObservablePortNames.Ports.ToArray());
		
		if (IsShared)
			UpdateSharedSettings();
	}

	public void RevertModel()
	{
		PortName = Model.PortName;
		BaudRate = Model.BaudRate;
		Parity = (Parity)Model.ParityIndex;
		StopBits = (StopBits)Model.StopBitsIndex;

		PortsUpdated(ObservablePortNames.Ports.ToArray());
	}

	/// <summary>
	/// Loading values raises property changes, which in a shared view push the same values back to
	/// the entry and to peers.
	/// </summary>
	private void LoadSharedConfig(string portName)
	{
		if (SharedConfigs.TryGetValue(portName, out var settings))
		{
			var sharedBaudRate = settings.BaudRate;
			var sharedParity = settings.Parity;
			var sharedStopBits = settings.StopBits;
			BaudRate = sharedBaudRate;
			Parity = sharedParity;
			StopBits = sharedStopBits;
			
			return;
		}

		var newSettings = new SharedSerialPortSettings
		{
			BaudRate = Model.BaudRate, Parity = (Parity)Model.ParityIndex, StopBits = (StopBits)Model.StopBitsIndex
		};
		SharedConfigs[portName] = newSettings;
	}
	
	private void UpdateSharedSettings()
	{
		if (string.IsNullOrWhiteSpace(PortName))
			return;
		
		if (!SharedConfigs.TryGetValue(PortName, out var settings))
		{
			settings = new SharedSerialPortSettings();
			SharedConfigs[PortName] = settings;
		}

		settings.BaudRate = BaudRate;
		settings.Parity = Parity;
		settings.StopBits = StopBits;

		// Each peer that is also shared re-enters this method, but its values already match, so no
		// further change notifications fire and the cascade stops.
		foreach (var vm in AllViewModels.Where(vm => vm != this && vm.PortName == PortName))
		{
			vm.BaudRate = BaudRate;
			vm.Parity = Parity;
			vm.StopBits = StopBits;
		}
	}

	/// <summary>
	/// Replaces DisplayPorts with the current ports and then appends missing entries. A non-empty
	/// selection is kept even if it is absent, and is listed as missing. An empty selection takes
	/// the first port, or an empty string if there are none. In a shared view, a new PortName
	/// triggers LoadSharedConfig.
	/// </summary>
	private void PortsUpdated(string[] ports)
	{
		var preservedPort = PortName.CleanPortName();

		DisplayPorts.Clear();
		foreach (var port in ports)
			DisplayPorts.Add(port);
		
		var notExistedPorts = new List<string>();
		
		var cleanedPorts = ports
			.Select(SerialPortExtensions.CleanPortName)
			.ToHashSet();

		if (!string.IsNullOrEmpty(preservedPort))
		{
			if (!cleanedPorts.Contains(preservedPort))
			{
				notExistedPorts.Add(preservedPort);
				PortName = preservedPort;
			}
			else if (cleanedPorts.Contains(preservedPort))
			{
				PortName = preservedPort;
			}
		}
		else
		{
			PortName = cleanedPorts.FirstOrDefault() ?? string.Empty;
		}
		
		// The committed model port is also listed when it differs from the selection and is not
		// displayed, so the user can still choose it.
		if (!Model.PortName.Equals(PortName) && !DisplayPorts.Contains(Model.PortName))
			notExistedPorts.Add(Model.PortName.CleanPortName());

		// Missing ports are sorted by COM number, so COM10 and COM3 become COM3, COM10; names
		// without a number get key 0 and come first.
		var sortedPorts = notExistedPorts
			.OrderBy(input =>
			{
				var match = Regex.Match(input, @"COM(\d+)");
				return match.Success && int.TryParse(match.Groups[1].Value, out var num) ? num : 0;
			});

		DisplayPorts.AddRange(sortedPorts);
	}

	protected override void Dispose(bool disposing)
	{
		// Drops this view from the static list so peers stop updating it.
		AllViewModels.Remove(this);
		
		_disposables.Dispose();
		
		base.Dispose(disposing);
	}
}
