using System;
using System.Collections.Concurrent;
using System.Threading;
using SerialDash;

namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        /// <summary>
        /// Raised with each debug message that an Arduino device sends.
        /// </summary>
        public event Action<DeviceDetails, string> ArduinoMessageArrived;

        public void RaiseArduinoMessage(DeviceDetails details, string message)
        {
            ArduinoMessageArrived?.Invoke(details, message);
        }

        private readonly ConcurrentDictionary<string, Timer> repeatingActions = new ConcurrentDictionary<string, Timer>();

        /// <summary>
        /// A repeatable action runs once when its input is pressed, then again every 100 ms after a
        /// first 400 ms while the input stays held, until it is released; a simple press runs it once.
        /// </summary>
        public void AddAction<TPlugin>(string name, Action<PluginManager, string> action, bool repeatable)
        {
            if (!repeatable)
            {
                AddAction<TPlugin>(name, action);
                return;
            }

            AddAction(name, typeof(TPlugin), true,
                (pm, s) =>
                {
                    action(pm, s);
                    var timer = new Timer(_ => action(pm, s), null, 400, 100);
                    if (repeatingActions.TryRemove(s ?? name, out var previous))
                        previous.Dispose();
                    repeatingActions[s ?? name] = timer;
                },
                (pm, s) =>
                {
                    if (repeatingActions.TryRemove(s ?? name, out var timer))
                        timer.Dispose();
                },
                action);
        }
    }
}
