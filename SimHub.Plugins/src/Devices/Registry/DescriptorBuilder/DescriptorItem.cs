/*
 * Gives descriptor parts a PropertyChanged event whose raises run the owner's ItemChanged
 * synchronously, so a single raise can change the hardware interface and raise further events
 * before it returns.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Base for descriptor parts. The item subscribes to its own event, so every change raised here
    /// reaches Descriptor.ItemChanged.
    /// </summary>
    public class DescriptorItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Listeners receive the given source as sender, but the self-subscription still passes
        /// this item to ItemChanged.
        /// </summary>
        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected void NotifyPropertyChanged(string propertyName) => RaisePropertyChanged(this, propertyName);
        protected void Notify(string propertyName) => RaisePropertyChanged(this, propertyName);

        public DescriptorItem(DescriptorContent descriptor)
        {
            Descriptor = descriptor;

            // Subscribing in the base constructor means changes raised by subclass constructors
            // already reach ItemChanged.
            PropertyChanged += DescriptorItem_PropertyChanged;
        }

        private void DescriptorItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null descriptor makes the change a no-op here.
            Descriptor?.ItemChanged(this);
        }

        [JsonIgnore]
        public DescriptorContent Descriptor { get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
