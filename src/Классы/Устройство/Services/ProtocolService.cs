/*
 * Maps a protocol configuration model to an application protocol over a given transport client,
 * and to the identifier of the device it addresses. CreateProtocol picks a Modbus or CAN factory
 * by the model's concrete type. It wraps the result in ApplicationProtocolAdapter with retry
 * settings, and returns null for unknown models or invalid CAN settings. The CAN helpers share one
 * pattern: find the bus speed's index in a bitrate table, parse the request and response IDs as
 * hex, and give up on any failure.
 */
using MViewer.Bluetooth.BleWindow;
using MViewer.Connection.Models;
using MViewer.Protocols.Can;
using MViewer.Protocols.Common.Communication;
using MViewer.Protocols.Common.Transport;
using MViewer.Protocols.Modbus;
using MViewer.Services.Protocols;
using System;

namespace MViewer.Классы.Устройство.Services
{
	public class ProtocolService : IProtocolService
	{
		public IApplicationProtocol CreateProtocol(IProtocolModel config, ITransportClient client,
			int requestPause = 1000, int retriesCount = 0)
		{
			// The first matching arm wins, so the listed CAN types are tested before the
			// CanConfigModel arm; UnitId is cast to uint.
			ICommunicationProtocol? adapted = config switch
			{
				ModbusRtuConfigModel m => ModbusProtocol.CreateRtu(client, (uint)m.UnitId),
				ModbusTcpConfigModel m => ModbusProtocol.CreateTcp(client, (uint)m.UnitId),
				CanCanableConfigModel c => CreateCanCanable(c, client),
				Can3ConfigModel c => CreateCan3(c, client),
				CanConfigModel c => CreateCan(c, client),
				_ => null
			};

			if (adapted is null) return null;

			// requestPause becomes the wait between retries, and retriesCount defaults to no
			// retries.
			return new ApplicationProtocolAdapter(adapted)
			{
				WaitToRetryMilliseconds = requestPause,
				RetriesCount = retriesCount
			};
		}

		public DeviceIdentifier GetDeviceIdentifier(IProtocolModel config)
		{
			// Unlike CreateProtocol, this throws NotSupportedException for other models. The CAN
			// identifier comes from the response ID.
			return config switch
			{
				ModbusRtuConfigModel m => DeviceIdentifier.ModbusUnit(m.UnitId),
				ModbusTcpConfigModel m => DeviceIdentifier.ModbusUnit(m.UnitId),
				CanConfigModel c => DeviceIdentifier.Can(ParseResponseId(c)),
				_ => throw new NotSupportedException(
					$"Protocol model '{config?.GetType().Name}' is not supported.")
			};
		}

		private static ICommunicationProtocol? CreateCan3(Can3ConfigModel cfg, ITransportClient client)
		{
			// The bus speed is passed on as its position in Can3BitRates, not as its value; a
			// speed missing from the table returns null.
			var bitrateIndex = Constants.CanBitrate.Can3BitRates.IndexOf(cfg.BusSpeed);
			if (bitrateIndex < 0) return null;

			var request = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.RequestIdHex, cfg.IsExtendedId);

			var response = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.ResponseIdHex, cfg.IsExtendedId);

			if (request is null || response is null) return null;

			// Channel 2 selects flag 64; any other channel number selects 32.
			var channelFlag = cfg.ChannelNumber == 2
				? (byte)64
				: (byte)32;

			return CanProtocol.CreateCan3(client,
				request.Value,
				response.Value,
				cfg.IsExtendedId,
				(byte)bitrateIndex,
				0,
				channelFlag);
		}

		/// <summary>
		/// Same steps as CreateCan3, but it uses the CanBitRates table and has no channel flag.
		/// </summary>
		private static ICommunicationProtocol CreateCan(CanConfigModel cfg, ITransportClient client)
		{
			var bitrateIndex = Constants.CanBitrate.CanBitRates.IndexOf(cfg.BusSpeed);
			if (bitrateIndex < 0) return null;

			var request = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.RequestIdHex, cfg.IsExtendedId);

			var response = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.ResponseIdHex, cfg.IsExtendedId);

			if (request is null || response is null) return null;

			return CanProtocol.CreateCan(
				client,
				request.Value,
				response.Value,
				cfg.IsExtendedId,
				(byte)bitrateIndex,
				0);
		}

		/// <summary>
		/// Same steps again, using the CanCanableBitRates table.
		/// </summary>
		private static ICommunicationProtocol CreateCanCanable(CanCanableConfigModel cfg, ITransportClient client)
		{
			var bitrateIndex = Constants.CanBitrate.CanCanableBitRates.IndexOf(cfg.BusSpeed);
			if (bitrateIndex < 0) return null;

			var request = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.RequestIdHex, cfg.IsExtendedId);

			var response = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(cfg.ResponseIdHex, cfg.IsExtendedId);

			if (request is null || response is null) return null;

			return CanProtocol.CreateCanCanable(
				client,
				request.Value,
				response.Value,
				cfg.IsExtendedId,
				(byte)bitrateIndex,
				0);
		}

		/// <summary>
		/// Throws InvalidOperationException on an unparsable response ID, so GetDeviceIdentifier
		/// fails instead of building an identifier.
		/// </summary>
		private static uint ParseResponseId(CanConfigModel config)
		{
			var response = MViewer.Connection.ViewModels.Protocol.CanConfigBaseViewModel
				.TryParseHex(config.ResponseIdHex, config.IsExtendedId);
			return response is null
				? throw new InvalidOperationException("Invalid CAN response identifier.")
				: response.Value;
		}
	}
}
