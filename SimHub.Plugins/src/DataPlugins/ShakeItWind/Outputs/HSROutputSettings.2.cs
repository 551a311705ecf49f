/*
 * Bindable models for output devices, plus the base contract for wind outputs. HSROutputSettings
 * keeps a device collection and can build a view that shows only connected devices, and OutputBase
 * declares the send, connection and finalize steps that concrete outputs implement.
 */
using PropertyChanged;
using SimHub.Plugins.DataPlugins.ShakeItV3;
using System.CodeDom.Compiler;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.ShakeItWind.Outputs
{
    [AddINotifyPropertyChangedInterface]
    public class HSROutputSettings
    {
        /// <summary>
        /// Live filtering on IsConnected makes the view re-evaluate a device whenever that property
        /// raises change notification, which the weaving attribute supplies. A device that
        /// disconnects drops out of the view without a rebuild.
        /// </summary>
        protected System.Windows.Data.CollectionViewSource GetMappedCollectionViewSource<T>(System.Collections.ObjectModel.ObservableCollection<T> source)
            where T : HSROutputDevice
            => new System.Windows.Data.CollectionViewSource
            {
                Source = source,
                IsLiveFilteringRequested = true,
                LiveFilteringProperties = { nameof(HSROutputDevice.IsConnected) },
                View = { Filter = o => (o as HSROutputDevice).IsConnected },
            };
        public System.Collections.ObjectModel.ObservableCollection<HSROutputDevice> Devices { get; } = new System.Collections.ObjectModel.ObservableCollection<HSROutputDevice>();

    }

    [AddINotifyPropertyChangedInterface]
    public class HSROutputDevice
    {
        public bool IsConnected { get; set; }
        public string SerialNumber { get; set; }

        public HSROutput Output { get; set; }

        public bool Identify { get; internal set; }

        /// <summary>
        /// Each device starts mapped to the Center role.
        /// </summary>
        public ChannelMapping ChannelMapping { get; } = new ChannelMapping { Role = Role.Center };
    }

    [AddINotifyPropertyChangedInterface]
    public abstract class OutputBase
    {
        public bool? Connected { get; set; }
        public bool IsEnabled { get; set; }

        public virtual void Init() { }

        protected virtual void OnIsEnabledChanged() { }

        public abstract bool? IsConnected();

        public abstract void Send(Settings.OutputStatus status);

        public abstract void FinalizeOutput();
    }
}
