/*
 * Holds a title, a UI element and the owning plugin for one grouped settings entry. Changes are
 * reported through INotifyPropertyChanged so WPF bindings refresh. Each setter ignores a value
 * equal to the current one.
 */
using System.Windows;
using System.Windows.Controls;
using GameReaderCommon.GameSettings.Car;
using SimHub.Plugins;
using SimHub.Plugins.Styles;
using GameReaderCommon;
using System;
using System.ComponentModel;
using WelraLix;

namespace SimHubWPF.Controls
{
    public class GroupedSettingsModel : INotifyPropertyChanged
    {
        private ITranslatableString title;
        private UIElement control;
        private IPlugin plugin;

        public ITranslatableString  Title
        {
            get { return title; }
            set
            {
                // The static Equals handles nulls on either side, so assigning null twice raises
                // no second notification.
                if (Equals(title, value))
                {
                    return;
                }
                title = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
            }
        }

        public UIElement Control
        {
            get { return control; }
            set
            {
                if (Equals(control, value))
                {
                    return;
                }
                control = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Control)));
            }
        }

        public IPlugin Plugin
        {
            get { return plugin; }
            // Only code in this assembly can assign the plugin, although any caller can read it.
            internal set
            {
                if (Equals(plugin, value))
                {
                    return;
                }
                plugin = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Plugin)));
            }
        }

        /// <summary>
        /// Keeps the event's backing delegate field out of serialization, so subscribers are not
        /// serialized together with the model.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // With no subscribers the event is null and nothing happens.
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
