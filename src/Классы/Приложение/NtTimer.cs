using System.Runtime.InteropServices;

namespace MViewer.Классы.Приложение
{
    public static class NtTimer
    {
        /// Задержка с разрешением менее миллисекунды
        /// для использования с NtSetTimerResolution()
        /// delay interval in milliseconds
        [DllImport("ntdll.dll")]
        private static extern bool NtDelayExecution(bool Alertable, ref long DelayInterval);
        public static void Delay(long milliseconds)
        {
            // A negative interval means relative time in 100 ns units: 5 ms becomes -50,000.
            long reqtime = -(long)(milliseconds * 10000);
            NtDelayExecution(false, ref reqtime);
        }
        /// Системный таймер имеет разрешение по умолчанию 15.625 мс.
        /// NtSetTimerResolution() устанавливает новое разрешение в 100 наносекундных отметках
        /// resolution in milliseconds

        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern void NtSetTimerResolution(uint DesiredResolution, bool SetResolution, ref uint CurrentResolution);
        public static void SetResolution(uint resolutionMs)
        {
            // Converts to 100 ns units, so 1 ms becomes 10,000. The same variable is sent as the
            // request and receives the current resolution back.
            uint oldres = (uint)(resolutionMs * 10000);
            NtSetTimerResolution(oldres, true, ref oldres);
        }

    }
}
