using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MViewer
{
    /// <summary>
    /// Замер времени переноса контролов на пульт при открытии проекта: время копится по шагам
    /// (создание, привязки, раскладка) и по типам контролов, а итог уходит в журнал.
    /// </summary>
    public sealed class DashboardLoadTimings
    {
        private readonly Dictionary<string, TimeSpan> _шаги = new();
        private readonly Dictionary<string, (int Количество, TimeSpan Время)> _типы = new();

        public void Добавить_шаг(string шаг, TimeSpan время)
        {
            _шаги[шаг] = _шаги.TryGetValue(шаг, out var было) ? было + время : время;
        }

        public void Тип(string тип, TimeSpan время)
        {
            var было = _типы.TryGetValue(тип, out var т) ? т : (0, TimeSpan.Zero);
            _типы[тип] = (было.Item1 + 1, было.Item2 + время);
        }

        public string Итог()
        {
            var шаги = _шаги.OrderByDescending(шаг => шаг.Value).Select(шаг => $"{шаг.Key} {ProjectLoadProgress.Секунды(шаг.Value)}");
            var типы = _типы.OrderByDescending(тип => тип.Value.Время)
                .Select(тип => $"{тип.Key} ×{тип.Value.Количество} {ProjectLoadProgress.Секунды(тип.Value.Время)}");
            return string.Join(", ", шаги) + (_типы.Count > 0 ? "; по типам: " + string.Join(", ", типы) : "");
        }
    }

    /// <summary>
    /// Замер шага, когда замер ведётся; без замера (null) действие просто выполняется.
    /// </summary>
    public static class DashboardLoadTimingsExtensions
    {
        public static T Замерить<T>(this DashboardLoadTimings замер, string шаг, Func<T> действие)
        {
            if (замер == null) return действие();
            var часы = Stopwatch.StartNew();
            try { return действие(); }
            finally { замер.Добавить_шаг(шаг, часы.Elapsed); }
        }

        public static void Замерить(this DashboardLoadTimings замер, string шаг, Action действие) =>
            замер.Замерить<object>(шаг, () => { действие(); return null; });
    }
}
