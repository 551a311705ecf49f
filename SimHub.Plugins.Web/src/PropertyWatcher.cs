/*
 * Forwards PropertyChanged notifications from attached objects through a single
 * WatchedPropertyChanged event, filtered to a fixed set of property names. Subscriptions go
 * through WeakEventManager, so being attached to a target does not by itself keep this watcher
 * alive. Call Detach for each target to stop its notifications explicitly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace SimHub.Plugins.Web
{
    public class PropertyWatcher<T> where T : class, INotifyPropertyChanged
    {
        private readonly HashSet<string> _propertiesToWatch;

        public event EventHandler<PropertyChangedEventArgs> WatchedPropertyChanged;

        public PropertyWatcher(params string[] propertiesToWatch)
        {
            if (propertiesToWatch == null)
            {
                throw new ArgumentNullException(nameof(propertiesToWatch));
            }

            // The names are copied into a set, so duplicates collapse and lookups use
            // case-sensitive ordinal comparison.
            this._propertiesToWatch = new HashSet<string>(propertiesToWatch);
        }

        public void Attach(T target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            WeakEventManager<T, PropertyChangedEventArgs>.AddHandler(target, nameof(INotifyPropertyChanged.PropertyChanged), this.OnPropertyChanged);
        }

        public void Detach(T target)
        {
            if (target == null)
            {
                return;
            }

            WeakEventManager<T, PropertyChangedEventArgs>.RemoveHandler(target, nameof(INotifyPropertyChanged.PropertyChanged), this.OnPropertyChanged);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty name means that all properties changed, so it is always forwarded.
            // The original sender is passed on with the event.
            if (string.IsNullOrEmpty(e.PropertyName) || this._propertiesToWatch.Contains(e.PropertyName))
            {
                this.WatchedPropertyChanged?.Invoke(sender, e);
            }
        }
    }
}
