/*
 * Mirrors the first text entry of the serial dash controller's display state onto a two-row,
 * 20-column device. Each data update runs a chain of checks: reconnect if needed, wait for any
 * previous write to finish, fetch the dash controller, build the text, and skip if it equals the
 * last text written. A background task then writes both rows. Init loads settings from a JSON
 * file, and End clears the screen if the device is still connected.
 */
namespace SimHub.Plugins.DataPlugins.LORVANIA
{
    using LanleLio;
    using GameReaderCommon;
    using Newtonsoft.Json;
    using SerialDash;
    using SimHub.Plugins.OutputPlugins.Dash;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using TaltaZa;

    public class BA63PluginSettings
    {
    }

    [NoAutoEnablePlugin]
    [CertifiedPlugin]
    [PluginName("LORVANIA USB Display plugin")]
    [PluginDescription("Connect a Diebold Nixdorf LORVANIA Display")]
    [PluginAuthor("SimHub")]
    public class BA63Plugin : IDataPlugin
    {
        public BA63PluginSettings Settings { get; private set; }
        public PluginManager PluginManager { get; set; }

        public string SettingsPath => this.PluginManager.GetCommonStoragePath("BA63PluginSettings.json");

        public global::LanleLio.LanleLio Device { get; private set; }

        private Task refreshTask;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first update tries to open the device at once; after
        /// that, a retry happens no more than every five seconds.
        /// </summary>
        private DateTime lasttry;
        private string lastText;


        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            string vfdString;



            if (this.Device == null && this.lasttry.AddSeconds(5) < DateTime.Now)
            {
                this.Device = global::LanleLio.LanleLio.GetDevice(512);
                this.lasttry = DateTime.Now;
                // Forgets the previous text so a newly opened device gets a full redraw even if
                // the content is unchanged.
                this.lastText = null;
            }

            // A device that exists but has disconnected is dropped, so the block above reopens it
            // once the five-second wait has passed.
            if (this.Device?.IsConnected != true)
            {
                this.Device = null;
            }


            // A new write starts only after the previous task has run to completion or faulted, so
            // writes to the device never overlap.
            if (this.Device == null || this.Device.IsConnected == false)
            {
                return;
            }
            else if (this.refreshTask != null
                && this.refreshTask?.Status != TaskStatus.RanToCompletion
                && this.refreshTask?.Status != TaskStatus.Faulted)
            {
                return;
            }


            SerialDashPlugin serialDashPlugin = this.PluginManager.GetPlugins<SerialDashPlugin>().FirstOrDefault();
            if (serialDashPlugin == null)
            {
                return;
            }


            MultipleSerialDashController dashController = serialDashPlugin.DashController;
            if (dashController == null)
            {
                return;
            }


            string vfdStringTemp = null;
            dashController.DisplayState.TryGetValue(0, out vfdStringTemp);
            vfdStringTemp = vfdStringTemp ?? "";
            // Each line is padded to one 20-character row: "ABC\nDEF" becomes "ABC" plus 17
            // spaces, then "DEF" plus 17 spaces. Lines are not cut, so a 25-character first line
            // pushes its last 5 characters onto row two.
            vfdStringTemp = string.Join("", vfdStringTemp.Split('\n').Select(i => i.PadRight(20)));
            // All 80 characters are kept and compared below, but only the first 40 are written
            // (two rows of 20).
            vfdString = vfdStringTemp.PadRight(80).Substring(0, 80);


            if (this.lastText == vfdString)
            {
                return;
            }


            // The text is recorded only after both rows are written. If a write throws, the task
            // faults, the old text stays recorded, and the same text is tried again on the next
            // update.
            this.refreshTask = Task.Factory.StartNew(() =>
            {
            #region Driver call


                this.Device.SetCursorPosition(1);
                this.Device.Write(vfdString.Substring(0, 20));
                this.Device.SetCursorPosition(2);
                this.Device.Write(vfdString.Substring(20, 20));
                this.lastText = vfdString;

            #endregion Driver call
            });

            return;
        }

        public void End(PluginManager pluginManager)
        {
            try
            {
                // Errors while clearing at shutdown are ignored so that ending the plugin cannot
                // throw.
                if (this.Device?.IsConnected == true)
                    this.Device.ClearScreen();
            }
            catch { }
        }

        public void Init(PluginManager pluginManager)
        {
            // Falls back to default settings when the file read returns null.
            this.Settings = JsonExtensions.FromJsonFile<BA63PluginSettings>(this.SettingsPath) ?? new BA63PluginSettings();
        }

        internal void SaveSettings()
        {
            this.Settings.ToJsonFile(this.SettingsPath, false);
        }
    }
}
