using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;

namespace GameReaderCommon
{
    /// <summary>
    /// Remembers whether the port was busy on the last check so the warning dialog appears once per
    /// busy period, not on every poll.
    /// </summary>
    public class UDPChecker
    {
        /*
         * Not very robust: if other app is using the UDP port before simhub is already started and the game has been launched, SimHub telemetry parsing will be stuck
         */
        private bool busy = false;

        /// <summary>
        /// Counts the port as busy only when exactly one active UDP listener uses it; a call on a
        /// UI-capable thread may block on the message box.
        /// </summary>
        public bool IsBusy(int port)
        {
            var busy = IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Where(p => p.Port == port).Count() == 1;

            if (busy && !this.busy)
            {
                MessageBox.Show($"UDP port {port} is already in use, please stop any other application using it", "SimHub", MessageBoxButton.OK, MessageBoxImage.Hand);
                SimHub.Logging.Current.Error($"UDP port {port} is already in use, please stop any other application using it");
                this.busy = true;
            }

            // Storing the current result lets the warning show again after the port has been freed
            // and then taken again.
            this.busy = busy;
            return this.busy;
        }
    }


}
