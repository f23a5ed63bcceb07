/*
 * Holds one service's header, UUID and an observable list of characteristic view models for
 * display. The list is always created, so passing null for characteristics gives an empty
 * collection rather than a null property.
 */
using MViewer.Base;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MViewer.Bluetooth.Templates
{
    public class ServiceViewModel : ViewModelBase
    {
        public ServiceViewModel(string header, Guid uuid, IEnumerable<ICharacteristicViewModel>? characteristics = null)
        {
            Header = header;
            Uuid = uuid;

            Characteristics = characteristics is not null
                ? new ObservableCollection<ICharacteristicViewModel>(characteristics)
                : new ObservableCollection<ICharacteristicViewModel>();
        }

        public string Header { get; }

        public Guid Uuid { get; }

        public ObservableCollection<ICharacteristicViewModel> Characteristics { get; }
    }
}
