/*
 * Forwards upload progress to a WPF progress bar on the UI thread, multiplying by 100 so a
 * reported 0.42 becomes 42.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    class UploadProgressLogger : IProgress<double>
    {
        public ProgressBar progressBar;
        public UploadProgressLogger(ProgressBar progressBar) {
            this.progressBar = progressBar;
        }
        public void Report(double value) {
            Application.Current.Dispatcher.Invoke(() =>
            {
                progressBar.Value = value * 100;
            });
        }
    }
}
