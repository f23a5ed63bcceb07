/*
 * Shared ReactiveObject base that gives the view models property-change notification.
 */
using ReactiveUI;

namespace MViewer.Base;

public abstract class ViewModelBase : ReactiveObject;
