/*
 * P/Invoke declarations for winmm timeBeginPeriod and timeEndPeriod, which request and release a
 * minimum Windows timer resolution in milliseconds. Each begin call should be paired with an end
 * call that passes the same value.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace MViewer;

public static class WinApi
{
    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint TimeBeginPeriod(uint uMilliseconds);

    [DllImport("winmm.dll", EntryPoint = "timeEndPeriod", SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint TimeEndPeriod(uint uMilliseconds);
}
