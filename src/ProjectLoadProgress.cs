using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace MViewer
{
    /// <summary>
    /// Ход открытия проекта: этап и процент показываются в заголовке окна, время каждого этапа
    /// копится для журнала (Итог). По окончании заголовок окна восстанавливается.
    /// </summary>
    public sealed class ProjectLoadProgress : IDisposable
    {
        private readonly Window _окно;
        private readonly string _заголовок;
        private readonly string _файл;
        private readonly Stopwatch _всего = Stopwatch.StartNew();
        private readonly Stopwatch _этап = new();
        private readonly List<(string Этап, TimeSpan Время)> _этапы = new();
        private string _текущий_этап;

        public ProjectLoadProgress(Window окно, string имя_файла)
        {
            _окно = окно;
            _заголовок = окно?.Title;
            _файл = System.IO.Path.GetFileName(имя_файла);
        }

        /// <summary>Открытие восстанавливает окна настроек пульта и графика.</summary>
        public bool Restore { get; set; }

        /// <summary>Число выполненных восстановлений окон настроек.</summary>
        public int Выполнено { get; set; }

        public static string Секунды(TimeSpan время) =>
            время.TotalSeconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " с";

        /// <summary>Начинает новый этап; окно успевает перерисоваться до его работы.</summary>
        public Task Этап(string этап, int процент)
        {
            Закрыть_этап();
            _текущий_этап = этап;
            _этап.Restart();
            return Показать(этап, процент);
        }

        /// <summary>Шаг внутри этапа: меняет только показ.</summary>
        public Task Шаг(string шаг, int процент) => Показать($"{_текущий_этап}: {шаг}", процент);

        public string Итог()
        {
            Закрыть_этап();
            return $"всего {Секунды(_всего.Elapsed)}" +
                   (_этапы.Count > 0 ? "; " + string.Join(", ", _этапы.Select(э => $"{э.Этап} {Секунды(э.Время)}")) : "");
        }

        public void Dispose()
        {
            if (_окно != null)
                _окно.Title = _заголовок;
        }

        private void Закрыть_этап()
        {
            if (_текущий_этап == null) return;
            _этапы.Add((_текущий_этап, _этап.Elapsed));
            _текущий_этап = null;
        }

        private async Task Показать(string текст, int процент)
        {
            if (_окно == null) return;
            _окно.Title = $"{_заголовок} — {_файл}: {текст} ({Math.Max(0, Math.Min(100, процент))}%)";
            await Dispatcher.Yield(DispatcherPriority.Background);
        }
    }
}
