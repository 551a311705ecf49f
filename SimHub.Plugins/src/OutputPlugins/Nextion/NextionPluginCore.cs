// Written for the Nextion plugin: one screen of NextionPlugin: its template (page parser
// over the .hmistruct and .hmijmap files of NextionTemplate), its serial port and the worker that
// sends the frames; started again when the worker stopped (error or template changed).
using System;
using System.IO.Ports;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    internal class NextionPluginCore
    {
        private NextionDisplaySettings settings;
        private int index;
        private SerialPort port;
        private NextionWorker worker;
        private DateTime lastStart;

        public PluginManager PluginManager { get; set; }

        public void Init(PluginManager pluginManager, NextionDisplaySettings displaySettings, int index)
        {
            PluginManager = pluginManager;
            settings = displaySettings;
            this.index = index;
            Start();
        }

        private void Start()
        {
            lastStart = DateTime.Now;
            NextionTemplateParserV2 template = null;
            try
            {
                template = new NextionTemplateParserV2(PluginManager, $@"NextionTemplate\{settings.TemplateName}.hmistruct", $@"NextionTemplate\{settings.TemplateName}.hmijmap", settings.Debug, index, settings.ControlsDebouncing, settings.RGBDriver);
                port = new SerialPort(settings.ComPort, settings.BaudRate);
                port.Open();
                var display = new NextionDisplayEx(port.BaseStream);
                template.SetDisplay(display);
                worker = new NextionWorker(display, template, settings);
            }
            catch (Exception e)
            {
                Logging.Current.Warn($"Nextion #{index} could not start on {settings.ComPort}", e);
                template?.Dispose();
                CloseNextion();
            }
        }

        /// <summary>
        /// Starts the screen again, at most every 5 seconds, once its worker has stopped.
        /// </summary>
        public void DataUpdate()
        {
            if ((worker == null || worker.HasError) && (DateTime.Now - lastStart).TotalSeconds > 5)
            {
                CloseNextion();
                Start();
            }
        }

        public void CloseNextion()
        {
            worker?.Dispose();
            worker = null;
            try
            {
                port?.Close();
            }
            catch { }
            port = null;
        }

        public void End()
        {
            CloseNextion();
        }
    }
}
