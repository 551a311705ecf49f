using System.Windows;
using System.Windows.Controls;
using GameReaderCommon;
using HidSharp;
using MahApps.Metro.Controls;
using NAudio.CoreAudioApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimHub.Plugins
{
    public static class DeviceInstanceExtensions
    {
        /// <summary>
        /// Returns the same instance so the call can be chained.
        /// </summary>
        public static T DisableSecondaryName<T>(this T instance) where T : DeviceInstance
        {
            instance.ShowSecondaryName = false;
            return instance;
        }
    }

    /// <summary>
    /// Represents a device instance that can be composited with other devices.
    /// </summary>
    public abstract class CompositableDeviceInstance : DeviceInstance
    {
        /// <summary>
        /// Gets the display label for this device instance in a composite configuration
        /// </summary>
        public abstract string CompositeLabel { get; }
        /// <summary>
        /// Gets the unique identifier code for this device instance in a composite configuration
        /// </summary>
        public abstract string CompositeCode { get; }

        /// <summary>
        /// Null until SetRootInstance is called. Until then, RootInstance returns this instance.
        /// </summary>
        private DeviceInstance _RootInstance;

        protected CompositableDeviceInstance()
        {
        }

        /// <summary>
        /// Sets the root device instance for this device instance.
        /// </summary>
        /// <param name="root">The root device instance</param>
        public virtual void SetRootInstance(DeviceInstance root)
        {
            // Passing null makes RootInstance return this instance again.
            _RootInstance = root;
        }

        /// <summary>
        /// Gets the root device instance, or this instance when none was set
        /// </summary>
        public override DeviceInstance RootInstance => _RootInstance ?? this;
    }
}
