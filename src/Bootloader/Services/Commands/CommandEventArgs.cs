/*
 * Bundles the connection protocol, boot address table and timeout shared by bootloader commands,
 * and records once whether the underlying transport is CAN.
 */
using MViewer.Bootloader.Model.Settings;
using MViewer.Protocols.Can;
using System.Collections.Generic;
using MViewer.Services.Protocols;

namespace MViewer.Bootloader.Services.Commands;

public class CommandEventArgs : System.EventArgs
{
    public CommandEventArgs(IApplicationProtocol protocol,
        List<BootAddressModel> addresses, int timeout = 3000)
    {
        this.Protocol = protocol;
        this.Addresses = addresses;
        this.Timeout = timeout;
        // False when protocol is null, because of the null-conditional access.
        this.StupidCanFlag = protocol?.CommunicationProtocol is CanProtocol;
    }

    public IApplicationProtocol Protocol { get; }

    public List<BootAddressModel> Addresses { get; }

    public int Timeout { get; }

    public bool StupidCanFlag { get; }
}
