using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace SimHub.Plugins.HomeWidgets
{
    /// <summary>
    /// Manage all widget container and how they got initialized from plugins
    /// </summary>
    public class WidgetManager
    {
        /// <summary>
        /// Widget settings
        /// </summary>
        public WidgetSettings WidgetSettings { get; private set; } = new WidgetSettings();

        /// <summary>
        /// Only the plugins that implement IWidgetProvider, filtered once in Init; InitContainer
        /// searches this list and reads it before any null check.
        /// </summary>
        IEnumerable<IWidgetProvider> plugins;

        /// <summary>
        /// Init widgets and container based on <paramref name="plugins"/> with some <paramref name="settings"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="settings"></param>
        /// <param name="plugins"></param>
        public void Init<T>(WidgetSettings settings, IEnumerable<T> plugins) where T: IPlugin
        {
            // The given settings object replaces the current one, so containers added later go
            // into the caller's collection.
            WidgetSettings = settings;

            //Adds only plugins that can provide a widget
            this.plugins = plugins.OfType<IWidgetProvider>().ToList();

            // Every saved container is resolved, even ones whose plugin is gone; those stay in the
            // list but are flagged Disconnected.
            foreach (var container in WidgetSettings.Containers)
            {
                
                InitContainer(container);

            }
        }

        /// <summary>
        /// The widget is identified by the plugin's full type name plus an id that the plugin
        /// interprets.
        /// </summary>
        public void AddWidget<T>(string PluginSourceId) where T : IPlugin
        {
            var widget = new WidgetContainer()
            {
                PluginSourceType = typeof(T).FullName,
                PluginSourceId = PluginSourceId
            };

            InitContainer(widget);

            // A container that no plugin can resolve is dropped here rather than saved, unlike
            // containers loaded in Init.
            if (!widget.Disconnected)
            {
                WidgetSettings.Containers.Add(widget);
            }
        }

        private void InitContainer(WidgetContainer container)
        {
            // Matches by full type name, so a renamed or moved plugin class no longer resolves
            // saved containers.
            var SearchPlugin = plugins.FirstOrDefault(i => i.GetType().FullName == container.PluginSourceType);

            // A null plugin or a null control from the plugin both lead to the disconnected
            // branch.
            var SearchWidget = SearchPlugin?.GetWidgetFor(container.PluginSourceId);
            if (SearchWidget != null)
            {
                container.WidgetControl = SearchWidget;
            }
            else
            {
                MarkAsDisconnected(container);
                return;
            }  
        }

        /// <summary>
        /// Clears the control so a disconnected container never holds a stale UI element.
        /// </summary>
        private static void MarkAsDisconnected(WidgetContainer container)
        {
            container.WidgetControl = null;
            container.Disconnected = true;
        }

        /// <summary>
        /// Interface for a plugin wanting to provide widgets
        /// </summary>
        public interface IWidgetProvider : IPlugin
        {
            /// <summary>
            /// Returns a widget to hold
            /// </summary>
            /// <param name="PluginSourceId"> ID of the widget to provide</param>
            Control GetWidgetFor(string PluginSourceId);
        }
    }
}
