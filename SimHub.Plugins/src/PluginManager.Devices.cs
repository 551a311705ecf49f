namespace SimHub.Plugins
{
    public partial class PluginManager
    {
        private bool? monitorPowerStatus;

        /// <summary>
        /// Whether the monitor is on, as last reported by the window receiving the system power
        /// notifications; null while nothing was reported. Devices and lights hold their output
        /// while it is false.
        /// </summary>
        public bool? GetMonitorPowerStatus() => monitorPowerStatus;

        public void SetMonitorPowerStatus(bool? isOn)
        {
            monitorPowerStatus = isOn;
        }
    }
}
