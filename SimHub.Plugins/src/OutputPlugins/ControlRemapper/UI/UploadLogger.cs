/*
 * Adapters that route the Arduino uploader's log messages and progress reports into WPF controls
 * through the application dispatcher. Error, Warn and Info each replace the label text with the
 * latest message; Debug and Trace are discarded, and the exception passed to Error is not
 * displayed.
 */
using System;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.ControlRemapper.UI
{
    internal class UploadLogger : ArduinoUploader.IArduinoUploaderLogger
    {
        public Label label;
        public UploadLogger(Label label)
        {
            this.label = label;
        }

        public void Error(string message, Exception exception)
        {
            // Dispatcher.Invoke marshals the update to the UI thread and blocks the calling thread
            // until it has run.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => label.Content = message));
        }

        public void Warn(string message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => label.Content = message));
        }

        public void Info(string message)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => label.Content = message));
        }

        public void Debug(string message)
        {
            
        }

        public void Trace(string message)
        {
            
        }
    }

    internal class UploadProgressLogger : IProgress<double>
    {
        public ProgressBar progressBar;
        public UploadProgressLogger(ProgressBar progressBar)
        {
            this.progressBar = progressBar;
        }

        public void Report(double value)
        {
            // Progress arrives as a fraction and is scaled by 100, so a report of 0.25 sets the
            // bar's value to 25.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => progressBar.Value = value * 100));
        }
    }
}
