/*
 * Defines settings objects that raise change notifications and are serialized through
 * AbstractConverter, plus a store that keeps one settings instance per concrete type. The store
 * creates that instance the first time it is requested.
 */
using Newtonsoft.Json;
using PropertyChanged;
using SimHub.Plugins.SettingsBuilderModule;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings
{
    [AddINotifyPropertyChangedInterface]
    [JsonConverter(typeof(AbstractConverter<AbstractSettingsBase>))]
    public abstract class AbstractSettingsBase : IAbstractSerialize, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Exposes the runtime class name, so each concrete subclass reports its own name rather
        /// than the abstract base name.
        /// </summary>
        public string TypeName => GetType().Name;
    }

    [AddINotifyPropertyChangedInterface]
    public class AbstractSettingsStore
    {
        public List<AbstractSettingsBase> Settings = new();

        public T GetSettings<T>() where T : AbstractSettingsBase, new()
        {
            T result;

            result =
                Settings
                    .OfType<T>()
                    .FirstOrDefault();

            // A missing instance is looked up again under the lock, so two callers racing on the
            // first request end with one shared instance instead of adding two.
            if (result == null)
            {
                lock (Settings)
                {
                    result =
                        Settings
                            .OfType<T>()
                            .FirstOrDefault();

                    if (result == null)
                    {
                        result = new T();
                        Settings.Add(result);
                    }
                }
            }

            return result;
        }
    }
}
