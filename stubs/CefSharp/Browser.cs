// Stand-in for CefSharp's common types (outside library, not served): the browser, frame and host
// interfaces, the handler interface, the event arguments, enums and the touch event that the parts use.
// No Chromium engine is behind them: a browser here is never created, so nothing implements IBrowser.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public enum LogSeverity
    {
        /// <summary>
        /// LogSeverity numbers Verbose as 0 and Info as 1 here, unlike CefSharp, which puts Default
        /// at 0 first, so each value is one lower.
        /// </summary>
        Verbose,
        Info,
    }

    public enum CefState
    {
        /// <summary>
        /// Enabled is 0 here, so an unset CefState such as BrowserSettings.WebGl reads as Enabled,
        /// unlike CefSharp, whose zero is Default.
        /// </summary>
        Enabled,
    }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        LeftMouseButton = 1 << 4,
    }

    public enum MouseButtonType
    {
        Left,
    }

    public interface IWebBrowser : IDisposable
    {
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }

        IBrowserHost GetHost();

        void Reload(bool ignoreCache);

        void ShowDevTools();
    }

    public interface IFrame
    {
        string Url { get; }

        void ExecuteJavaScriptAsync(string code);

        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IBrowserHost
    {
        void SendTouchEvent(Structs.TouchEvent touchEvent);

        void SendMouseMoveEvent(int x, int y, bool mouseLeave, CefEventFlags modifiers);

        void SendMouseClickEvent(int x, int y, MouseButtonType mouseButtonType, bool mouseUp, int clickCount, CefEventFlags modifiers);
    }

    public interface IDomNode
    {
    }

    public class JavascriptException
    {
    }

    public class JavascriptResponse
    {
        public object Result { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; }
    }

    public interface IRenderProcessMessageHandler
    {
        void OnContextCreated(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        void OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);

        void OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node);

        void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception);
    }

    /// <summary>
    /// IRenderHandler declares no members in this stub, unlike CefSharp's, which declares the
    /// render callbacks.
    /// </summary>
    public interface IRenderHandler
    {
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public IBrowser Browser { get; set; }

        public string Source { get; set; }

        public int Line { get; set; }

        public string Message { get; set; }

        public LogSeverity Level { get; set; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
    }
}

namespace CefSharp.Enums
{
    public enum PointerType
    {
        Touch,
    }

    public enum TouchEventType
    {
        Released,
        Pressed,
        Moved,
        Cancelled,
    }
}

namespace CefSharp.Structs
{
    using CefSharp.Enums;

    public struct TouchEvent
    {
        public int Id { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
        public float RotationAngle { get; set; }
        public float Pressure { get; set; }
        public TouchEventType Type { get; set; }
        public CefEventFlags Modifiers { get; set; }
        public PointerType PointerType { get; set; }
    }
}

namespace CefSharp.Callback
{
    // The parts import this namespace but call none of its members, so it holds no public type.
    internal static class NamespaceMarker
    {
    }
}
