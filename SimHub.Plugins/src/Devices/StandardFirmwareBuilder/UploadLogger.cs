/*
 * Adapts the uploader's logging interface to a WPF label. Error, Warn and Info each replace the
 * label's content with the message through the application dispatcher, so only the latest message
 * stays visible. The exception argument and all Debug and Trace messages are dropped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ArduinoUploader;

namespace SimHub.Plugins.Devices.StandardFirmwareBuilder
{
    class UploadLogger : IArduinoUploaderLogger
    {
        public Label label;
        public UploadLogger(Label label) {
            this.label = label;
        }

        public void Error(string message, Exception exception)
        {
            Application.Current.Dispatcher.Invoke(() => { label.Content = message; });
        }

        public void Warn(string message)
        {
            Application.Current.Dispatcher.Invoke(() => { label.Content = message; });
        }

        public void Info(string message)
        {
            Application.Current.Dispatcher.Invoke(() => { label.Content = message; });
        }

        public void Debug(string message)
        {
            
        }

        public void Trace(string message)
        {
            
        }
    }
}
