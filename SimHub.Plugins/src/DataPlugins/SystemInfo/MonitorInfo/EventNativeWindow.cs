/*
 * A native window that raises a Message event for each window message before default processing.
 */
using System;
using System.Windows.Forms;

namespace SimHub.Plugins.DataPlugins.SystemInfo.MonitorInfo
{
    internal class EventNativeWindow : NativeWindow
    {
        protected override void WndProc(ref Message m)
        {
            Message?.Invoke(this, m);
            base.WndProc(ref m);
        }

        public event EventHandler<Message> Message;
    }



}
