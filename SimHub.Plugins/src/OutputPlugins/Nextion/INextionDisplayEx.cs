// Written for the Nextion plugin: the screen as the page parsers and the worker drive it,
// over the Nextion serial instruction set (ASCII instructions ended by three 0xFF bytes; the screen
// answers touch and page events in the same framing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using JernejK.NextionNET.Driver;

namespace SimHub.Plugins.OutputPlugins.Nextion
{
    public interface INextionDisplayEx : IDisposable
    {
        bool IsConnected { get; }

        TouchMode TouchMode { set; }

        event EventHandler<int> PageEvent;

        event EventHandler<TouchEventArgs> TouchEvent;

        event EventHandler<TouchEventXYArgs> TouchXYEvent;

        /// <summary>
        /// Sends one instruction, e.g. <c>t0.txt="12"</c>.
        /// </summary>
        void SendCommand(string command);

        void SetPage(string page);

        void SetSleepMode(bool sleep);

        void StopRefresh();

        void StartRefresh();

        void SetLeds(int count, System.Drawing.Color[] colors);
    }

    /// <summary>
    /// A Nextion screen on a stream (the serial port's): writes the instructions, and reads the
    /// screen's answers on a background thread to raise the page and touch events.
    /// </summary>
    public class NextionDisplayEx : INextionDisplayEx
    {
        private static readonly Encoding encoding = Encoding.GetEncoding("ISO-8859-1");
        private readonly Stream stream;
        private bool? sleeping;
        private bool disposed;

        public NextionDisplayEx(Stream stream)
        {
            this.stream = stream;
            if (stream.CanRead)
                new Thread(ReadLoop) { IsBackground = true, Name = "NextionReader" }.Start();
        }

        public bool IsConnected => !disposed && stream.CanWrite;

        public TouchMode TouchMode
        {
            set => SendCommand(value == TouchMode.Xy ? "sendxy=1" : "sendxy=0");
        }

        /// <summary>
        /// The last LED colours given; the screens' LED boards take them from here.
        /// </summary>
        public System.Drawing.Color[] Leds { get; private set; }

        public event EventHandler<int> PageEvent;
        public event EventHandler<TouchEventArgs> TouchEvent;
        public event EventHandler<TouchEventXYArgs> TouchXYEvent;

        public void SendCommand(string command)
        {
            var bytes = encoding.GetBytes(command);
            lock (stream)
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Write(new byte[] { 0xFF, 0xFF, 0xFF }, 0, 3);
                stream.Flush();
            }
        }

        public void SetPage(string page) => SendCommand("page " + page);

        /// <summary>
        /// Sent only when the mode changes.
        /// </summary>
        public void SetSleepMode(bool sleep)
        {
            if (sleeping == sleep)
                return;
            sleeping = sleep;
            SendCommand(sleep ? "sleep=1" : "sleep=0");
        }

        public void StopRefresh() => SendCommand("ref_stop");

        public void StartRefresh() => SendCommand("ref_star");

        public void SetLeds(int count, System.Drawing.Color[] colors)
        {
            Leds = colors;
        }

        /// <summary>
        /// Frames end with FF FF FF: 0x65 page, component, event (1 press); 0x66 page; 0x67/0x68 x, y
        /// (two bytes each, high first), event.
        /// </summary>
        private void ReadLoop()
        {
            var frame = new List<byte>();
            var ends = 0;
            try
            {
                int b;
                while (!disposed && (b = stream.ReadByte()) >= 0)
                {
                    frame.Add((byte)b);
                    ends = b == 0xFF ? ends + 1 : 0;
                    if (ends < 3)
                        continue;
                    var f = frame.ToArray();
                    frame.Clear();
                    ends = 0;
                    if (f[0] == 0x65 && f.Length >= 6)
                        TouchEvent?.Invoke(this, new TouchEventArgs(f[1], f[2], f[3] == 1));
                    else if (f[0] == 0x66 && f.Length >= 4)
                        PageEvent?.Invoke(this, f[1]);
                    else if ((f[0] == 0x67 || f[0] == 0x68) && f.Length >= 9)
                        TouchXYEvent?.Invoke(this, new TouchEventXYArgs(f[1] << 8 | f[2], f[3] << 8 | f[4], f[5] == 1));
                }
            }
            catch (Exception e)
            {
                if (!disposed)
                    Logging.Current.Debug(e);
            }
        }

        public void Dispose()
        {
            disposed = true;
            stream.Dispose();
        }
    }
}
