/*
 * Base classes for the parts of a definition. DescriptorItem keeps a reference to its owning
 * DescriptorContent and subscribes to its own PropertyChanged. Every change it raises, through
 * either overload, therefore also calls the owner's ItemChanged. FeatureBase adds an IsEnabled
 * switch whose changes follow that same path and update the owner's NeedHardwareInterface.
 */
using HIDDeviceManager;
using HidSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PropertyChanged;
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using SimHub.Plugins.OutputPlugins.GraphicalDash.YawString;
using SimHub.Plugins.SettingsBuilderModule;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TaltaZa.Extensions;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    public class DescriptorItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Lets a subclass report a change with a different sender. The event still fires on this
        /// item, so the owner is notified as well.
        /// </summary>
        protected void RaisePropertyChanged(object source, string propertyName)
        {
            PropertyChanged?.Invoke(source, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public DescriptorItem(DescriptorContent descriptor)
        {
            Descriptor = descriptor;
            PropertyChanged += DescriptorItem_PropertyChanged;
        }

        private void DescriptorItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Null-conditional, so an item built without an owner still raises events without
            // failing.
            Descriptor?.ItemChanged(this);
        }

        [JsonIgnore]
        public DescriptorContent Descriptor { get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class FeatureBase : DescriptorItem
    {
        public FeatureBase(DescriptorContent descriptor) : base(descriptor)
        {
        }

        private bool isEnabled = false;
        /// <summary>
        /// Virtual so that derived features can override enabling. A change is raised only when the
        /// value actually differs.
        /// </summary>
        public virtual bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                RaisePropertyChanged();
            }
        }
    }
}
