/*
 * Wires a newly built control view to its model through five injected steps in a fixed order:
 * property bindings, settings binding, a settings detach call with true, event handlers, and tab
 * placement, which is skipped for Системная_команда controls. If the view or the model is null,
 * Initialize does nothing.
 */
using System;
using System.Windows;

namespace MViewer.Классы.Пульт
{
    public sealed class DashboardControlInitializationService
    {
        private readonly DashboardControlViewInitializer _bindControlProperties;
        private readonly Action<Класс_контрола> _bindControlSettings;
        private readonly Action<bool> _detachControlSettings;
        private readonly DashboardControlViewInitializer _attachControlEvents;
        private readonly DashboardControlViewInitializer _bindControlToTab;

        public DashboardControlInitializationService(
            DashboardControlViewInitializer bindControlProperties,
            Action<Класс_контрола> bindControlSettings,
            Action<bool> detachControlSettings,
            DashboardControlViewInitializer attachControlEvents,
            DashboardControlViewInitializer bindControlToTab)
        {
            _bindControlProperties = bindControlProperties ?? throw new ArgumentNullException(nameof(bindControlProperties));
            _bindControlSettings = bindControlSettings ?? throw new ArgumentNullException(nameof(bindControlSettings));
            _detachControlSettings = detachControlSettings ?? throw new ArgumentNullException(nameof(detachControlSettings));
            _attachControlEvents = attachControlEvents ?? throw new ArgumentNullException(nameof(attachControlEvents));
            _bindControlToTab = bindControlToTab ?? throw new ArgumentNullException(nameof(bindControlToTab));
        }

        public void Initialize(FrameworkElement controlView, Класс_контрола control)
        {
            if (controlView == null || control == null)
            {
                return;
            }

            // Each view step takes the view by ref, so a step that replaces the element passes the
            // replacement to the steps after it; the caller's own reference is not changed.
            _bindControlProperties(ref controlView, control);
            _bindControlSettings(control);
            _detachControlSettings(true);
            _attachControlEvents(ref controlView, control);

            if (control.Тип != Тип_контрола.Системная_команда)
            {
                _bindControlToTab(ref controlView, control);
            }
        }
    }
}
