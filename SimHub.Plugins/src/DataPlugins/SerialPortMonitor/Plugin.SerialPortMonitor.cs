/*
 * Polls the serial port list twice a second and shows a toast naming ports that appeared or
 * vanished since the previous poll. Init takes the current list as the baseline and starts a
 * dispatcher timer. Each tick compares a fresh sorted list with the baseline, replaces the
 * baseline and builds the message. FinalizePlugin detaches the handler and stops the timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json;
using TaltaZa;
using TaltaZa.Extensions;
using TaltaZa.Serial;

namespace SimHub.Plugins.DataPlugins.SerialPortMonitor
{

    [PluginDescription("Shows a notification when a serial port is added or removed, allowing you to easily keep track of what’s been plugged in and out."),
    PluginAuthor("SimHub"),
    PluginName("Serial port notifier"),
    NoAutoEnablePlugin,
    CertifiedPlugin]
    public class SerialPortMonitorPlugin : IPlugin, IReusable
    {
        public PluginManager PluginManager { get; set; }

        private bool initialised = false;

        public void End(PluginManager pluginManager)
        {

        }

        public void FinalizePlugin()
        {
            // Relies on Init having created the timer first.
            timer.Tick -= this.Timer_Tick;
            timer.Stop();
        }

        DispatcherTimer timer;

        public void Init(PluginManager pluginManager)
        {
            lastPorts = GetPortList();
            SerialPortDescriptionHelper.GetSerialPorts();


            if (!initialised)
            {
                timer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromMilliseconds(500) };

                timer.Tick += this.Timer_Tick;
                timer.Start();

            }
        }

        List<string> lastPorts;

        /// <summary>
        /// Distinct and sorted, so SequenceEqual ignores ordering and repeated names.
        /// </summary>
        static List<string> GetPortList()
        {
            return SerialPortDescriptionHelper.GetPortNames().Distinct().OrderBy(i => i).ToList();
        }

        private object lockObj = new object();

        /// <summary>
        /// The timer is stopped during the work and restarted at the end, so a slow port scan
        /// cannot queue overlapping ticks.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            lock (lockObj)
            {
                var newPorts = GetPortList();
                if (!newPorts.SequenceEqual(lastPorts))
                {
                    Logging.Current.Debug("Serial port monitor : change detected. Old ports list [" + string.Join(";", lastPorts) + "], new ports list [" + string.Join(";", newPorts) + "]");
                    // Except takes the old list reference now, so these deferred sequences still
                    // compare against the previous ports after the field is reassigned below.
                    var addedPorts = newPorts.Except(lastPorts);
                    var removedPorts = lastPorts.Except(newPorts);

                    lastPorts = newPorts;

                    var messages = new List<string>();

                    if (addedPorts.Any())
                    {
                        // Adds an s when more than one port changed, so two added ports give the
                        // heading "Serial ports added :" followed by one line per port.
                        messages.Add($"Serial port{(addedPorts.Count() > 1 ? "s" : "")} added : \r\n" + string.Join("\r\n", addedPorts.Select(GetDescription)));
                    }

                    if (removedPorts.Any())
                    {
                        messages.Add($"Serial port{(removedPorts.Count() > 1 ? "s" : "")} removed : \r\n" + string.Join("\r\n", removedPorts.Select(GetDescription)));
                    }

                    if (messages.Any())
                    {
                        this.PluginManager.ToastManager.ShowInformation(string.Join("\r\n", messages));

                    }
                }
            }

            timer.Start();
        }

        /// <summary>
        /// Falls back to the raw port name when no description is found.
        /// </summary>
        private object GetDescription(string source)
        {
            var desc = SerialPortDescriptionHelper.GetSerialPort(source);

            if (desc != null)
            {
                return desc.CompleteName;
            }

            return source;
        }
    }
}
