/*
 * Extends the shared command arguments with the bootloader command to send and the optional status
 * flags that BootCommand waits for after each write.
 */
using MViewer.Bootloader.Model.Core;
using MViewer.Bootloader.Model.Settings;
using System.Collections.Generic;
using MViewer.Services.Protocols;

namespace MViewer.Bootloader.Services.Commands;

public class BootCommandEventArgs : CommandEventArgs
{
    public BootCommandEventArgs(IApplicationProtocol protocol,
        List<BootAddressModel> addresses,
        BootCommands command, int timeout = 3000) : base(protocol, addresses, timeout)
    {
        this.Command = command;
    }

    public BootCommands Command { get ; }

    public bool RequestStatuses { get; set; }

    public BootStatusFlags StatusFlags { get; set; }

    /// <summary>
    /// Copies protocol, addresses and timeout from existing arguments, so one connection setup can
    /// issue several commands; status options start unset.
    /// </summary>
    public BootCommandEventArgs(CommandEventArgs args, BootCommands command) : this(args.Protocol, args.Addresses, command, args.Timeout)
    { }
}
