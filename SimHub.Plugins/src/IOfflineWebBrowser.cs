using System;
using System.Drawing;
using System.Threading.Tasks;

namespace SimHub.Plugins
{
    /// <summary>
    /// A windowless web browser that renders a page into a bitmap (the dashboards shown on devices and the
    /// web server's dash previews). The program supplies it through COfflineWebBrowserFactory.
    /// </summary>
    public interface IOfflineWebBrowser : IDisposable
    {
        Size Size { get; set; }

        bool IsBrowserInitialized { get; }

        /// <summary>The rendered page, 4 bytes a pixel.</summary>
        byte[] Bitmap { get; }

        /// <summary>True once after the page painted since the last read.</summary>
        bool IsDirty { get; }

        void Load(string url);

        void ExecuteJavaScriptAsync(string script);

        Task<JavascriptResponseEx> EvaluateJavaScriptAsync(string script);

        /// <summary>A script run in each frame as it starts loading.</summary>
        void SetStartupJavascript(string startupJavascript);

        /// <summary>The full set of current contacts; those missing are released.</summary>
        void SetTouchPoints(OfflineWebBrowserTouchPoint[] points);

        void ShowDebugger();
    }

    public enum OfflineWebBrowserTouchPointState
    {
        Pressed,
        Updated,
        /// <summary>The device side's name of Updated.</summary>
        Moved = Updated,
        Released,
        Cancelled
    }

    public class OfflineWebBrowserTouchPoint
    {
        public OfflineWebBrowserTouchPoint(int id, Point point, OfflineWebBrowserTouchPointState state, float pressure)
        {
            Id = id;
            Point = point;
            State = state;
            Pressure = pressure;
        }

        public int Id { get; }

        public Point Point { get; }

        public OfflineWebBrowserTouchPointState State { get; }

        public float Pressure { get; }
    }
}
