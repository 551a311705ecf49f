/*
 * Holds the installation state of one Stream Deck plugin for binding, refreshing it from
 * StreamDeckHelper. The expected version is fixed at construction from the cached bundled package.
 * UpdateStatus re-reads the running, detected, installed and installed-version values. Optional
 * polling repeats UpdateStatus every three seconds on a thread-pool task until Dispose.
 */
using PropertyChanged;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Helpers
{
    /// <summary>
    /// The PropertyChanged weaver adds change notification to the property setters, including those
    /// run from the polling task.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class StreamDeckHelperInstance : System.IDisposable
    {
        public StreamDeckHelperInstance(string name, bool withStatusPolling)
        {
            PluginName = name;
            PluginExpectedVersion = StreamDeckHelper.GetCurrentPluginVersion(name);

            UpdateStatus();

            if (withStatusPolling)
            {
                // The loop checks disposed only after each delay, so one last update can run after
                // Dispose; the task is not awaited.
                _ = System.Threading.Tasks.Task.Run(async () =>
                {
                    while (!disposed)
                    {
                        await System.Threading.Tasks.Task.Delay(3000);
                        UpdateStatus();
                    }
                });
            }
        }

        public void UpdateStatus()
        {
            IsStreamDeckRunning = StreamDeckHelper.IsStreamDeckRunning();
            IsStreamDeckDetected = StreamDeckHelper.IsStreamDeckDetected();
            CurrentInstalledVersion = StreamDeckHelper.GetPluginVersion(PluginName);
            CurrentInstalledVersion = StreamDeckHelper.GetPluginVersion(PluginName);
            PluginInstalled = StreamDeckHelper.IsPluginInstalled(PluginName);
            // Valid needs both the folder and an exact match with the bundled version; a null
            // expected version matches only a null installed version.
            PluginInstalledIsValid = PluginInstalled && PluginExpectedVersion == CurrentInstalledVersion;
        }

        public void InstallPlugin()
        {
            StreamDeckHelper.InstallPlugin(PluginName);
        }

        private bool disposed = false;

        public void Dispose()
        {
            disposed = true;
        }

        public string PluginName { get; }

        public string PluginExpectedVersion { get; }

        public bool IsStreamDeckRunning { get; private set; }

        public bool IsStreamDeckDetected { get; private set; }

        public string CurrentInstalledVersion { get; private set; }

        public bool PluginInstalled { get; private set; }

        /// <summary>
        /// True whenever the versions differ, including when nothing is installed: expected "1.2"
        /// against installed null gives true.
        /// </summary>
        public bool PluginUpdateAvailable => PluginExpectedVersion != CurrentInstalledVersion;

        public bool PluginInstalledIsValid { get; private set; }
    }
}
