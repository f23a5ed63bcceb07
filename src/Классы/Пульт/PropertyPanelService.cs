/*
 * Shows and hides rows of a property-panel grid by setting each RowDefinition height to Auto or to
 * zero pixels. ShowRows makes the requested rows the tracked visible set: it hides tracked rows
 * left out of the request, shows the requested ones, and records the new set. HideAll collapses
 * every row in the map and empties that set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MViewer.Классы.Пульт
{
    public sealed class PropertyPanelService
    {
        private static readonly GridLength HiddenHeight = new GridLength(0, GridUnitType.Pixel);
        private static readonly GridLength VisibleHeight = GridLength.Auto;
        private readonly IReadOnlyDictionary<PropertyPanelRow, RowDefinition> _rows;
        /// <summary>
        /// Rows shown by the last ShowRows call. This lets a repeated request be skipped and limits
        /// hiding to rows this service showed.
        /// </summary>
        private readonly HashSet<PropertyPanelRow> _visibleRows = new HashSet<PropertyPanelRow>();

        public PropertyPanelService(Dictionary<PropertyPanelRow, RowDefinition> rows)
        {
            _rows = rows;
        }

        public void HideAll()
        {
            foreach (RowDefinition row in _rows.Values)
            {
                if (row != null)
                {
                    row.Height = HiddenHeight;
                }
            }

            _visibleRows.Clear();
        }

        public void ShowRows(params PropertyPanelRow[] rows) => ShowRows((IEnumerable<PropertyPanelRow>)rows);

        public void ShowRows(IEnumerable<PropertyPanelRow> rows)
        {
            if (rows == null)
            {
                return;
            }

            ISet<PropertyPanelRow> requestedRows = rows as ISet<PropertyPanelRow> ?? new HashSet<PropertyPanelRow>(rows);
            // A request for the same set as the current one changes nothing, even if row heights
            // were altered elsewhere.
            if (_visibleRows.SetEquals(requestedRows))
            {
                return;
            }

            // Example: with {A, B} visible and a request for {B, C}, A is hidden, B and C are
            // shown, and the tracked set becomes {B, C}.
            foreach (PropertyPanelRow row in new List<PropertyPanelRow>(_visibleRows))
            {
                if (!requestedRows.Contains(row))
                {
                    SetRowVisibility(row, false);
                }
            }

            foreach (PropertyPanelRow row in requestedRows)
            {
                SetRowVisibility(row, true);
            }

            _visibleRows.Clear();
            foreach (PropertyPanelRow row in requestedRows)
            {
                _visibleRows.Add(row);
            }
        }

        public void ShowRow(PropertyPanelRow row)
        {
            // Not additive: showing one row hides every other row this service tracked as visible.
            ShowRows(new[] { row });
        }

        private void SetRowVisibility(PropertyPanelRow row, bool visible)
        {
            // Rows missing from the map, or mapped to null, are ignored here but are still
            // recorded as visible by ShowRows.
            if (!_rows.TryGetValue(row, out RowDefinition definition) || definition == null)
            {
                return;
            }

            GridLength targetHeight = visible ? VisibleHeight : HiddenHeight;
            // The height is assigned only when it actually differs.
            if (definition.Height != targetHeight)
            {
                definition.Height = targetHeight;
            }
        }
    }
}
