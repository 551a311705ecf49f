/*
 * Window showing a controller log, whose title tracks the attached settings: output display name,
 * logging name and current log file name. Assigning SerialPortSettings runs AttachTitle, which
 * subscribes weakly to the settings' property changes and rebuilds the title on the dispatcher
 * after each change. Once data logging is off, the next title refresh closes the window.
 */
using System.Windows;
using System.Windows.Threading;
using Simhub.Plugins.Motion.Models;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.UI
{
    /// <summary>
    /// Interaction logic for SerialLoggingWindow.xaml
    /// </summary>
    public partial class SerialLoggingWindow : SHMetroWindow
    {
        public SerialLoggingWindow()
        {
            InitializeComponent();
        }

        public void AttachTitle()
        {
            if (SerialPortSettings != null)
            {
                if (SerialPortSettings is OutputSettingsBase outputSettings)
                {
                    // Removing before adding on the same object keeps repeated calls from
                    // registering the handler twice. The weak manager keeps the settings from
                    // holding the window alive.
                    WeakEventManager<OutputSettingsBase, System.ComponentModel.PropertyChangedEventArgs>.RemoveHandler(outputSettings, "PropertyChanged", PropertyChanged);
                    WeakEventManager<OutputSettingsBase, System.ComponentModel.PropertyChangedEventArgs>.AddHandler(outputSettings, "PropertyChanged", PropertyChanged);
                }
            }
            SetTitle();
        }

        private void PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Queues the refresh on the window's own dispatcher, so the title is set on its UI
            // thread whichever thread raised the change.
            this.Dispatcher.InvokeAsync(() =>
                                        {
                                            SetTitle();
                                        });
        }

        private void SetTitle()
        {
            // Settings that are not OutputSettingsBase leave the title unchanged and never close
            // the window.
            if (SerialPortSettings is OutputSettingsBase outputSettings)
            {
                var baseString = $"Controller log - {outputSettings.Output.DisplayName} - {SerialPortSettings.LoggingName} ";
                if (SerialPortSettings.CurrentLoggingFile != null)
                {
                    baseString += $"- {System.IO.Path.GetFileName(SerialPortSettings.CurrentLoggingFile)}";
                }

                Title = baseString;
                // AttachTitle also calls SetTitle, so a window attached to settings with logging
                // already off closes right away. Exceptions from Close are discarded.
                if (!SerialPortSettings.EnableDataLogging)
                {
                    try { Close(); }
                    catch { }
                }
            }
        }

        /// <summary>
        /// The change callback runs for every new value, including null, where AttachTitle only
        /// calls SetTitle, which then does nothing.
        /// </summary>
        public static readonly DependencyProperty SerialPortSettingsProperty =
            DependencyProperty.Register(
                         nameof(SerialPortSettings)
                         , typeof(ILoggableOutputSettings)
                         , typeof(SerialLoggingWindow)
                         , new PropertyMetadata(
                                default
                                , (d, e) =>
                                {
                                    (d as SerialLoggingWindow)?.AttachTitle();
                                }));

        public ILoggableOutputSettings SerialPortSettings
        {
            get => (ILoggableOutputSettings)GetValue(SerialPortSettingsProperty);
            set
            {
                SetValue(SerialPortSettingsProperty, value);
            }
        }
    }
}
