/*
 * A single shared hub, reached through the static Instance, where plugins subscribe to game, car,
 * track, connection, axis and pre-update notifications. The rest of the assembly fires these
 * events through the internal Raise and Trigger methods. Each method invokes subscribers only when
 * some are attached and passes the hub as sender. CollectDynamicAxis works the other way round: it
 * raises a poll whose args the subscribers fill, then returns what they added.
 */
using System;
using System.Collections.Generic;

namespace SimHub.Plugins
{
    public class PluginManagerEvents
    {
        public delegate void PreUpdateDelegate(PluginManager pluginManager, ref GameReaderCommon.GameData data);

        public static PluginManagerEvents Instance { get; } = new PluginManagerEvents();

        public event EventHandler<PreUpdateEventArgs> PreUpdate;

        public event EventHandler GameLoaded;

        public event EventHandler ActiveCarChanged;

        public event EventHandler ActiveTrackChanged;

        public event EventHandler GameConnected;

        public event EventHandler<AxisListChangedEventArgs> AxisListChanged;

        public event EventHandler<DynamicButtonActionPollEventArgs> DynamicActionsButtonsPoll;

        internal void RaisePluginManagerLoaded()
        {
            // Fires GameLoaded, not an event whose name matches the method.
            GameLoaded?.Invoke(this, new EventArgs());
        }

        internal void RaiseActiveCarChanged()
        {
            ActiveCarChanged?.Invoke(this, new EventArgs());
        }

        internal void RaiseActiveTrackChanged()
        {
            ActiveTrackChanged?.Invoke(this, new EventArgs());
        }

        internal void RaiseGameConnected()
        {
            GameConnected?.Invoke(this, new EventArgs());
        }

        internal void RaiseAxisListChanged(string axisName, RegisteredAxis registeredAxis)
        {
            AxisListChanged?.Invoke(this, new AxisListChangedEventArgs(axisName, registeredAxis));
        }

        internal IEnumerable<DynamicButtonAction> CollectDynamicAxis()
        {
            DynamicButtonActionPollEventArgs dynamicButtonActionPollEventArgs = new DynamicButtonActionPollEventArgs();
            // Subscribers run in subscription order and all add into the same args object. With no
            // subscribers, the empty set is returned.
            DynamicActionsButtonsPoll?.Invoke(this, dynamicButtonActionPollEventArgs);
            return dynamicButtonActionPollEventArgs.DynamicButtons;
        }

        internal void TriggerPreUpdate(PluginManager pluginManager, ref GameReaderCommon.GameData data)
        {
            // Subscribers receive the GameData through PreUpdateEventArgs. The pluginManager
            // argument is not forwarded.
            this.PreUpdate?.Invoke(this, new PreUpdateEventArgs(data));
        }

    }
}
