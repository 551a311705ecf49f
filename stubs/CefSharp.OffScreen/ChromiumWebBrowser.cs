// Stand-in for CefSharp.OffScreen (outside library, not served): the windowless browser as the parts
// use it. No Chromium engine is behind it, so its browser is never created: GetBrowser gives null and
// IsBrowserInitialized stays false; the render handler's buffer is a blank 32-bit frame of the browser's
// Size, and no paint or console message is ever raised.
using System;
using System.Drawing;

namespace CefSharp.OffScreen
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class OnPaintEventArgs : EventArgs
    {
    }

    public class BitmapBuffer
    {
        public byte[] Buffer { get; internal set; } = new byte[0];
    }

    public class DefaultRenderHandler : IRenderHandler
    {
        public BitmapBuffer BitmapBuffer { get; } = new BitmapBuffer();

        internal void Resize(Size size)
        {
            BitmapBuffer.Buffer = new byte[Math.Max(0, size.Width) * Math.Max(0, size.Height) * 4];
        }
    }

    public class ChromiumWebBrowser : IWebBrowser
    {
        private Size size = new Size(1366, 768);

        public ChromiumWebBrowser(string address, BrowserSettings browserSettings, object requestContext = null, bool autoDispose = true, Action<IBrowser> onAfterBrowserCreated = null, bool automaticallyCreateBrowser = true)
        {
            Address = address;
            var handler = new DefaultRenderHandler();
            handler.Resize(size);
            RenderHandler = handler;
        }

        public IRenderHandler RenderHandler { get; set; }

        public IRenderProcessMessageHandler RenderProcessMessageHandler { get; set; }

        public bool IsBrowserInitialized => false;

        /// <summary>The page asked for; with no engine, nothing is fetched.</summary>
        public string Address { get; private set; }

        public void Load(string url)
        {
            Address = url;
        }

        public Size Size
        {
            get => size;
            set
            {
                size = value;
                (RenderHandler as DefaultRenderHandler)?.Resize(value);
            }
        }

        public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;

        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;

        /// <summary>Raised after each paint; not public, as the parts reach it by reflection.</summary>
        private event EventHandler<OnPaintEventArgs> AfterPaint;

        public IBrowser GetBrowser() => null;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
