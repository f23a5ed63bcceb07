// Stand-in for the ReactiveUI.WPF package, which is not served by any registry here. ReactiveUI, when it
// starts, creates ReactiveUI.Wpf.Registrations from the assembly ReactiveUI.Wpf if that assembly is
// present; this one makes RxApp.MainThreadScheduler run its work on the WPF application's dispatcher,
// so the view models that observe on it may touch WPF objects.
using System;
using System.Reactive.Concurrency;
using System.Windows;
using Splat;

namespace ReactiveUI.Wpf
{
    public class Registrations : IWantsToRegisterStuff
    {
        public void Register(Action<Func<object>, Type> registerFunction)
        {
            // Under a unit-test runner ReactiveUI keeps its own test scheduler and no dispatcher runs.
            if (ModeDetector.InUnitTestRunner()) return;
            // Until the WPF application exists, work runs on the calling thread; from then on, on its dispatcher.
            RxApp.MainThreadScheduler = new WaitForDispatcherScheduler(() =>
                new DispatcherScheduler(Application.Current?.Dispatcher ?? throw new InvalidOperationException("No WPF application is running yet.")));
        }
    }
}
