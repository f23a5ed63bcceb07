using System.Diagnostics;

namespace MViewer
{
    /// <summary>
    /// Загрузка процессора этой программой, в процентах от всех ядер: замеряется раз в заданный
    /// интервал (Start из Window_SourceInitialized) и показывается в строке состояния; при загрузке
    /// от 90 % график перерисовывается реже.
    /// </summary>
    public static class CpuLoader
    {
        private static System.Threading.Timer таймер;
        private static TimeSpan прошлое_время_процессора;
        private static DateTime прошлый_замер;

        /// <summary>Замеры идут (Start вызван).</summary>
        public static bool IsActive => таймер != null;

        /// <summary>Последний замер, 0–100.</summary>
        public static float Value { get; private set; }

        /// <summary>Каждый новый замер; вызывается из потока таймера.</summary>
        public static event Action<float> ValueChanged;

        public static void Start(int интервал_мс)
        {
            if (таймер != null) return;
            прошлое_время_процессора = Process.GetCurrentProcess().TotalProcessorTime;
            прошлый_замер = DateTime.UtcNow;
            таймер = new System.Threading.Timer(_ => Замер(), null, интервал_мс, интервал_мс);
        }

        private static void Замер()
        {
            TimeSpan время_процессора = Process.GetCurrentProcess().TotalProcessorTime;
            DateTime сейчас = DateTime.UtcNow;
            double прошло = (сейчас - прошлый_замер).TotalMilliseconds * Environment.ProcessorCount;
            double занято = (время_процессора - прошлое_время_процессора).TotalMilliseconds;
            прошлое_время_процессора = время_процессора;
            прошлый_замер = сейчас;
            if (прошло <= 0) return;
            Value = (float)Math.Min(100, Math.Max(0, занято / прошло * 100));
            ValueChanged?.Invoke(Value);
        }
    }
}
