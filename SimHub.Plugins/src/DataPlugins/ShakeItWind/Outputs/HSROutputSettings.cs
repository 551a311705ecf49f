/*
 * Holds the HSR device list and builds views that show only connected devices.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    public class HSROutputSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Live filtering on IsConnected re-runs the filter when a device's connection flag
        /// changes, so devices appear and disappear without a refresh. The constraint guarantees
        /// every item is an HSROutputDevice, which the filter cast relies on.
        /// </summary>
        protected CollectionViewSource GetMappedCollectionViewSource<T>(ObservableCollection<T> source) where T : HSROutputDevice
        {
            var csvs = new CollectionViewSource
            {
                Source = source,
                IsLiveFilteringRequested = true,
                LiveFilteringProperties = { nameof(HSROutputDevice.IsConnected) },
                View = { Filter = o => (o as HSROutputDevice)!.IsConnected }
            };
            return csvs;
        }

        public ObservableCollection<HSROutputDevice> Devices { get; } = new ObservableCollection<HSROutputDevice>();

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
