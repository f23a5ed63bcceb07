using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace MViewer.Классы.Приложение
{
    /// <summary>
    /// Коллекция, которую можно менять из фонового потока: уведомления об изменениях
    /// передаются в поток, создавший коллекцию (поток окна), чтобы привязанный вид их принял.
    /// </summary>
    public class AsyncObservableCollection<T> : ObservableCollection<T>
    {
        private readonly SynchronizationContext _контекст = SynchronizationContext.Current;

        public AsyncObservableCollection()
        {
        }

        public AsyncObservableCollection(IEnumerable<T> list) : base(list)
        {
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) =>
            В_потоке_создателя(() => base.OnCollectionChanged(e));

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) =>
            В_потоке_создателя(() => base.OnPropertyChanged(e));

        private void В_потоке_создателя(System.Action действие)
        {
            if (_контекст == null || SynchronizationContext.Current == _контекст)
                действие();
            else
                _контекст.Send(_ => действие(), null);
        }
    }
}
