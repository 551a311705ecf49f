/*
 * Publishes OctoPrint temperatures and job progress as SimHub properties and refreshes them from a
 * background poll. Init loads the account settings from common storage, declares the properties
 * with zeroed temperatures, and starts a loop that runs Callback every second while
 * Account.Connected is true and every ten seconds otherwise. Callback builds a fresh Everything
 * snapshot from the account address and API key, copies values into the properties, and sets
 * Connected by whether that succeeded. End stops the loop and saves the settings.
 */
using System;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.OctoPrint.Settings;
using TaltaZa;

namespace SimHub.Plugins.DataPlugins.OctoPrint
{
    /// <summary>
    /// SimHub plugin with a WPF settings page; PluginManager is assigned in Init and must be set
    /// before Callback or SaveSettings run.
    /// </summary>
    [PluginAuthor("Cylarix")]
    [PluginName("Octoprint")]
    [PluginDescription("Reads data from an octoprint instance")]
    [CertifiedPlugin]
    public class OctoPrintPlugin : IWPFSettings, IWPFGroupedSettings, IReusable
    {
        private OctoPrintSettingsWPF pluginUI;

        public void Finalize()
        {
        }

        public PluginManager PluginManager { get; set; }

        public string Server { get; private set; }

        /// <summary>
        /// Loaded in Init from OctoPrintPluginSettings.json, or a new instance when that read
        /// yields null; Callback reads Address and ApiKey from it and writes Connected.
        /// </summary>
        public AccountSettings Account { get; private set; }

        /// <summary>
        /// Set only by End; the poll loop checks it before each Callback.
        /// </summary>
        public bool Stop { get; private set; }

        public System.Threading.Thread PollThread { get; private set; }

        /// <summary>
        /// Raises Stop first so the loop ends, then aborts the thread, which may be asleep for up
        /// to 10 seconds, and then saves the account settings.
        /// </summary>
        public void End(PluginManager pluginManager)
        {
            Stop = true;
            PollThread.Abort();
            this.SaveSettings();
        }

        public void Init(PluginManager pluginManager)
        {
            Account = pluginManager.GetCommonStoragePath("OctoPrintPluginSettings.json").FromJsonFile<AccountSettings>() ?? new AccountSettings();
            this.PluginManager = pluginManager;

            PluginManager.AddProperty("JobFileName", this.GetType(), typeof(string));
            PluginManager.AddProperty("JobProgressCompletion", this.GetType(), typeof(double));
            PluginManager.AddProperty("JobProgressPrintTimeLeft", this.GetType(), typeof(TimeSpan));
            PluginManager.AddProperty("JobProgressFinishTime", this.GetType(), typeof(DateTime));
            PluginManager.AddProperty("Tool0Actual", this.GetType(), typeof(double));
            PluginManager.AddProperty("Tool0Temp", this.GetType(), typeof(double));
            PluginManager.AddProperty("Tool0Actual", this.GetType(), typeof(double));
            // Temperatures start at 0.0 so they hold a value before the first successful poll.
            PluginManager.SetPropertyValue("Tool0Temp", this.GetType(), 0.0);
            PluginManager.SetPropertyValue("Tool0Actual", this.GetType(), 0.0);
            PluginManager.AddProperty("BedTemp", this.GetType(), typeof(double));
            PluginManager.AddProperty("BedActual", this.GetType(), typeof(double));
            PluginManager.SetPropertyValue("BedTemp", this.GetType(), 0.0);
            PluginManager.SetPropertyValue("BedActual", this.GetType(), 0.0);
            PluginManager.AddEvent("PrintFinished", this.GetType());
            PollThread = new System.Threading.Thread(() =>
            {
                while (!Stop)
                {
                    Callback(null);
                    if (Account.Connected)
                        System.Threading.Thread.Sleep(1000);
                    else
                        System.Threading.Thread.Sleep(10000);
                }
            });
            // As a background thread, it does not keep the process alive on exit.
            PollThread.IsBackground = true;
            PollThread.Start();
        }

        /// <summary>
        /// Writes Account back to the same storage file Init read it from.
        /// </summary>
        internal void SaveSettings()
        {
            Account.ToJsonFile(PluginManager.GetCommonStoragePath("OctoPrintPluginSettings.json"), false);
        }

        private void Callback(object state)
        {
            try
            {
                // Without both an address and an API key nothing is fetched and Connected keeps
                // its value.
                if (string.IsNullOrEmpty(Account.Address) || string.IsNullOrEmpty(Account.ApiKey))
                    return;

                var address = Account.Address;
                // Drops one trailing slash so the endpoint paths, which begin with a slash, are
                // not doubled.
                if (address.EndsWith("/"))
                    address = address.Substring(0, address.Length - 1);
                var everything = new Everything(address, Account.ApiKey);
                // When the printer sends no temperature block, all four temperature properties go
                // back to zero.
                if (everything.Printer.temperature == null)
                {
                    PluginManager.SetPropertyValue("Tool0Temp", this.GetType(), 0.0);
                    PluginManager.SetPropertyValue("Tool0Actual", this.GetType(), 0.0);
                    PluginManager.SetPropertyValue("BedTemp", this.GetType(), 0.0);
                    PluginManager.SetPropertyValue("BedActual", this.GetType(), 0.0);
                }
                else
                {
                    // A null target or actual becomes 0 before conversion; a missing tool0 or bed
                    // block throws and is caught below.
                    PluginManager.SetPropertyValue("Tool0Temp", this.GetType(), Convert.ToDouble(everything.Printer.temperature.tool0.target ?? 0));
                    PluginManager.SetPropertyValue("Tool0Actual", this.GetType(), Convert.ToDouble(everything.Printer.temperature.tool0.actual ?? 0));
                    PluginManager.SetPropertyValue("BedTemp", this.GetType(), Convert.ToDouble(everything.Printer.temperature.bed.target ?? 0));
                    PluginManager.SetPropertyValue("BedActual", this.GetType(), Convert.ToDouble(everything.Printer.temperature.bed.actual ?? 0));
                }

                PluginManager.SetPropertyValue("JobFileName", this.GetType(), everything.Job.job.file.name);
                PluginManager.SetPropertyValue("JobProgressCompletion", this.GetType(), Convert.ToDouble(everything.Job.progress.completion ?? 0));
                PluginManager.SetPropertyValue("JobProgressPrintTimeLeft", this.GetType(), TimeSpan.FromSeconds(everything.Job.progress.printTimeLeft ?? 0));
                // Finish time is now plus the time left: 90 seconds left at 14:00:00 gives
                // 14:01:30.
                PluginManager.SetPropertyValue("JobProgressFinishTime", this.GetType(), DateTime.Now.Add(TimeSpan.FromSeconds(everything.Job.progress.printTimeLeft ?? 0)));

                Account.Connected = true;
            }
            catch (Exception)
            {
                // Any exception, including a null member in the job data, marks the account
                // disconnected, which slows polling to every 10 seconds; the properties keep their
                // last values.
                Account.Connected = false;
            }
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return pluginUI = pluginUI ?? new OctoPrintSettingsWPF(this);
        }

        
    }
}
