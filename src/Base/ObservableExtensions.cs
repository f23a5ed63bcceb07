/*
 * Turns one property of a ReactiveObject into a stream of booleans that says whether the value is
 * null or not null. A fresh result is emitted for the current value and again on each change.
 */
using System;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ReactiveUI;

namespace MViewer.Base;

public static class ObservableExtensions
{
    public static IObservable<bool> IsNull<TSender, TValue>(this TSender sender, Expression<Func<TSender, TValue>> propertyExpression)
        where TSender : ReactiveObject =>
        sender.WhenAnyValue(propertyExpression).Select(value => value == null);

    public static IObservable<bool> IsNotNull<TSender, TValue>(this TSender sender, Expression<Func<TSender, TValue>> propertyExpression)
        where TSender : ReactiveObject =>
        sender.WhenAnyValue(propertyExpression).Select(value => value != null);
}
