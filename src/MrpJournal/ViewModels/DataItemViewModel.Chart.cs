using System;
using System.Linq;
using MViewer.MrpJournal.Models;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using ReactiveUI;

namespace MViewer.MrpJournal.ViewModels
{
    /// <summary>
    /// The item's line on the journal chart: its values over the journal's time axis.
    /// </summary>
    public partial class DataItemViewModel
    {
        private static readonly OxyColor[] LineColors =
        [
            OxyColors.Orange, OxyColors.DeepSkyBlue, OxyColors.LimeGreen, OxyColors.Magenta,
            OxyColors.Yellow, OxyColors.Red, OxyColors.Cyan, OxyColors.Violet
        ];

        private static int _nextColorIndex;

        private LineSeries _series;
        private bool _usedLine;
        private OxyColor _lineColor = LineColors[_nextColorIndex++ % LineColors.Length];
        private double _scalingFactor = 1.0;

        private MrpJournalViewModel Journal => _device?.Journal;

        #region Chart line

        /// <summary>Shows or hides the item's line on the journal chart.</summary>
        public bool UsedLine
        {
            get => _usedLine;
            set
            {
                if (_usedLine == value)
                    return;

                _usedLine = value;
                this.RaisePropertyChanged();
                RefreshChartLine();
                if (!value)
                    Journal?.RemoveYAxisForLine(ChartLineName);
            }
        }

        /// <summary>Factor the chart multiplies the item's values by; the table keeps them as read.</summary>
        public double ScalingFactor
        {
            get => _scalingFactor;
            set
            {
                _scalingFactor = value;
                this.RaisePropertyChanged();
                if (UsedLine)
                    RefreshChartLine();
            }
        }

        public OxyColor LineOxyColor
        {
            get => _lineColor;
            set
            {
                _lineColor = value;
                this.RaisePropertyChanged();
                this.RaisePropertyChanged(nameof(LineColor));
                if (_series != null)
                {
                    _series.Color = value;
                    Journal?.UpdateYAxisColor(ChartLineName, value);
                    Journal?.PlotModel?.InvalidatePlot(false);
                }
            }
        }

        /// <summary>The line colour as the window's colour picker edits it.</summary>
        public System.Windows.Media.Color LineColor
        {
            get => System.Windows.Media.Color.FromArgb(_lineColor.A, _lineColor.R, _lineColor.G, _lineColor.B);
            set => LineOxyColor = OxyColor.FromArgb(value.A, value.R, value.G, value.B);
        }

        /// <summary>Line title and axis name: device and item, so equal item names of two devices differ.</summary>
        public string ChartLineName => _device == null ? Name : $"{_device.Name}: {Name}";

        /// <summary>
        /// Draws the line again from the device's rows, on the axis the chart now gives it; removes
        /// it when UsedLine is off.
        /// </summary>
        public void RefreshChartLine()
        {
            PlotModel plot = Journal?.PlotModel;
            if (_series != null)
            {
                _series.PlotModel?.Series.Remove(_series);
                _series = null;
            }

            if (plot == null || _device == null || !UsedLine)
            {
                plot?.InvalidatePlot(true);
                return;
            }

            int index = _device.DataItems.IndexOf(this);
            Journal.EnsureYAxisForLine(ChartLineName, LineOxyColor);
            _series = new LineSeries
            {
                Title = ChartLineName,
                Color = LineOxyColor,
                YAxisKey = Journal.GetYAxisKeyForLine(ChartLineName)
            };

            foreach (DataRow row in _device.DataRows ?? [])
            {
                // Event rows hold no values; a damaged line may hold fewer values than items.
                if (!string.IsNullOrEmpty(row.Event) || index < 0 || index >= row.Data.Count)
                    continue;
                if (!DateTime.TryParse($"{Journal.SelectedDate} {row.Time}", out DateTime time))
                    continue;
                _series.Points.Add(new DataPoint(DateTimeAxis.ToDouble(time), row.Data[index].key * ScalingFactor));
            }

            plot.Series.Add(_series);
            plot.InvalidatePlot(true);
        }

        #endregion
    }
}
