/*
 * Wraps the CefSharp offscreen browser behind IOfflineWebBrowser so the host can render pages
 * without a window, poll for new frames and send input. The constructor uses reflection to hook
 * the base class's non-public AfterPaint event. Each paint bumps a dirty counter and raises
 * OnPaint. Consumers read IsDirty, which clears the counter, and then take the pixel buffer from
 * Bitmap. Touch input is passed in as full snapshots of the current contacts, which are turned
 * into CEF press, move and release events. A nested handler injects the startup script on each
 * frame load and script-context creation.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System;
using System.Threading.Tasks;
using CefSharp.OffScreen;
using CefSharp;
using SimHub.Plugins;
using System.Threading;
using System.Windows.Forms;
using static SimHub.Logging;
using CefSharp.Structs;
using CefSharp.Enums;
using System.Linq;
using CefSharp.Callback;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Reflection;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace SimHubWPF
{
    public class CefSharpOfflineWebBrowser : ChromiumWebBrowser, IOfflineWebBrowser
    {

        /// <summary>
        /// Counts paints since IsDirty was last read. Only whether it is above zero matters.
        /// </summary>
        private int _IsDirty = 0;
        /// <summary>
        /// The event info and delegate are kept so Dispose can remove the same handler the
        /// constructor added.
        /// </summary>
        private EventInfo afterPainteventInfo;
        private Delegate afterPaintHandler;
        private string StartupJS;
        /// <summary>
        /// Maps each touch id that is still down to its last position. It is used to send releases
        /// for contacts that vanish and to choose between press and move events.
        /// </summary>
        private readonly Dictionary<int, Point> activeTouchPoints = new Dictionary<int, Point>();
        ConcurrentBag<Rectangle> DrawnRectangles = new ConcurrentBag<Rectangle>();

        public CefSharpOfflineWebBrowser(int fps) : base("about:blank", new BrowserSettings()
        {
            WindowlessFrameRate = fps,
            WebGl = CefState.Enabled,

        })
        {
            new BrowserSettings() { };
            // AfterPaint is non-public, so both the event and its add accessor are reached through
            // reflection. The handler is found by its method name, so renaming
            // CefSharpOfflineWebBrowser_AfterPaint makes GetMethod return null and CreateDelegate
            // throw during construction.
            afterPainteventInfo = typeof(ChromiumWebBrowser).GetEvent("AfterPaint", BindingFlags.NonPublic | BindingFlags.Instance);
            afterPaintHandler = Delegate.CreateDelegate(afterPainteventInfo.EventHandlerType, this, GetType().GetMethod("CefSharpOfflineWebBrowser_AfterPaint", BindingFlags.NonPublic | BindingFlags.Instance));
            afterPainteventInfo.GetAddMethod(true).Invoke(this, new[] { afterPaintHandler });
            this.ConsoleMessage += CefSharpOfflineWebBrowser_ConsoleMessage;
            // Creating the handler also subscribes it to FrameLoadStart.
            base.RenderProcessMessageHandler = new RenderProcessMessageHandler(this);

        }

        private string FormatMessage(ConsoleMessageEventArgs e)
        {
            return string.Format("{0}, Source {1}, line {2} : {3}", e.Browser?.MainFrame?.Url, e.Source, e.Line, e.Message);
        }

        private void CefSharpOfflineWebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
        {
            // Warning, Error and any higher severity go to the error log. Info and lower go to
            // debug.
            if (e.Level > LogSeverity.Info)
            {
                Current.Error($"{nameof(CefSharpOfflineWebBrowser)} {FormatMessage(e)}");
            }
            else
            {
                Current.Debug($"{nameof(CefSharpOfflineWebBrowser)} {FormatMessage(e)}");
            }
        }

        protected override void Dispose(bool disposing)
        {
            afterPainteventInfo.GetRemoveMethod(true).Invoke(this, new[] { afterPaintHandler });
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hides the base member with this name. It is raised from the reflected AfterPaint hook
        /// and carries the paint arguments as plain EventArgs.
        /// </summary>
        public new event EventHandler OnPaint;
        public event EventHandler<Rectangle> AfterPaint;

        public bool IsDirty
        {
            get
            {
                // Exchange reads the count and resets it in one atomic step, so a paint that lands
                // during the read is reported either now or on the next read. For example, three
                // paints give 3, which returns true, and an immediate second read then returns
                // false.
                if (Interlocked.Exchange(ref _IsDirty, 0) > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires RenderHandler to be a DefaultRenderHandler. With any other handler the cast
        /// yields null and this access throws.
        /// </summary>
        public byte[] Bitmap => (RenderHandler as DefaultRenderHandler).BitmapBuffer.Buffer;

        public void ExecuteJavaScriptAsync(string v)
        {
            // Does nothing if the browser or its main frame does not exist yet.
            GetBrowser()?.MainFrame?.ExecuteJavaScriptAsync(v);
        }

        public async Task<JavascriptResponseEx> EvaluateJavaScriptAsync(string v)
        {
            if (GetBrowser()?.MainFrame != null)
            {
                // ConfigureAwait(false) lets the continuation run on a pool thread instead of the
                // caller's context, such as the UI thread.
                var response = await GetBrowser().MainFrame.EvaluateScriptAsync(v).ConfigureAwait(false);
                return new JavascriptResponseEx { Result = response.Result, Message = response.Message, Success = response.Success };
            }
            // Without a main frame, returns a response with no fields set instead of throwing.
            return new JavascriptResponseEx();
        }

        public void Reload()
        {
            // Passing false reloads without bypassing the cache.
            GetBrowser()?.Reload(false);
        }

        /// <summary>
        /// Each call must list every contact currently down. For example, with ids 1 and 2 active,
        /// the input Updated 2 and Pressed 3 sends a release for 1 at its last position, a move for
        /// 2 and a press for 3, leaving 2 and 3 tracked.
        /// </summary>
        public void SetTouchPoints(OfflineWebBrowserTouchPoint[] points)
        {
            var browserHost = GetBrowser()?.GetHost();
            if (browserHost == null)
            {
                return;
            }

            // A null input counts as no contacts, which releases every tracked point.
            points = points ?? new OfflineWebBrowserTouchPoint[0];

            var currentPointIds = new HashSet<int>(points.Select(p => p.Id));
            // Iterates over a snapshot, because removing entries from the dictionary while
            // enumerating it would throw.
            foreach (var activePoint in activeTouchPoints.ToArray())
            {
                if (!currentPointIds.Contains(activePoint.Key))
                {
                    SendTouchEvent(browserHost, activePoint.Key, activePoint.Value, OfflineWebBrowserTouchPointState.Released, 0);
                    activeTouchPoints.Remove(activePoint.Key);
                }
            }

            foreach (var point in points)
            {
                var state = point.State;
                if (state == OfflineWebBrowserTouchPointState.Pressed || state == OfflineWebBrowserTouchPointState.Updated)
                {
                    // The caller's Pressed or Updated is replaced by the tracked state. An
                    // untracked id is always sent as Pressed, and a repeated Pressed becomes a
                    // move.
                    state = activeTouchPoints.ContainsKey(point.Id)
                        ? OfflineWebBrowserTouchPointState.Updated
                        : OfflineWebBrowserTouchPointState.Pressed;
                }

                SendTouchEvent(browserHost, point.Id, point.Point, state, point.Pressure);

                if (state == OfflineWebBrowserTouchPointState.Pressed || state == OfflineWebBrowserTouchPointState.Updated)
                {
                    activeTouchPoints[point.Id] = point.Point;
                }
                else
                {
                    // Released, Cancelled or any other state stops tracking the id. Removing an id
                    // that is not tracked does nothing.
                    activeTouchPoints.Remove(point.Id);
                }
            }
        }

        private static void SendTouchEvent(IBrowserHost browserHost, int id, Point point, OfflineWebBrowserTouchPointState state, float pressure)
        {
            // Contacts use a fixed radius of 1. Active contacts get a pressure of at least 0.1, so
            // an input of 0 is sent as 0.1. Ended contacts are sent with 0.
            browserHost.SendTouchEvent(new TouchEvent
            {
                Id = id,
                X = point.X,
                Y = point.Y,
                RadiusX = 1,
                RadiusY = 1,
                RotationAngle = 0,
                PointerType = PointerType.Touch,
                Pressure = state == OfflineWebBrowserTouchPointState.Released || state == OfflineWebBrowserTouchPointState.Cancelled
                    ? 0
                    : Math.Max(0.1f, pressure),
                Type = ToCefTouchEventType(state),
                Modifiers = CefEventFlags.None
            });
        }

        private static TouchEventType ToCefTouchEventType(OfflineWebBrowserTouchPointState state)
        {
            switch (state)
            {
                case OfflineWebBrowserTouchPointState.Pressed:
                    return TouchEventType.Pressed;
                case OfflineWebBrowserTouchPointState.Updated:
                    return TouchEventType.Moved;
                case OfflineWebBrowserTouchPointState.Cancelled:
                    return TouchEventType.Cancelled;
                // Released and any unlisted state value both map to a release.
                default:
                    return TouchEventType.Released;
            }
        }

        private void CefSharpOfflineWebBrowser_AfterPaint(object sender, OnPaintEventArgs e)
        {
            // The counter is incremented before OnPaint fires, so a handler that reads IsDirty
            // sees the new paint.
            Interlocked.Increment(ref _IsDirty);
            OnPaint?.Invoke(this, e);
        }

        public void ShowDebugger()
        {
            var browser = GetBrowser();
            if (browser == null) return;
            browser.ShowDevTools();
        }

        public void SetStartupJavascript(string startupJavascript)
        {
            // Only stored here. It takes effect at the next frame load start or context creation,
            // so setting it after a page has loaded affects only later loads.
            StartupJS = startupJavascript;
        }

        Size IOfflineWebBrowser.Size { get => Size; set => Size = value; }

        bool IOfflineWebBrowser.IsBrowserInitialized => IsBrowserInitialized;

        internal class RenderProcessMessageHandler : IRenderProcessMessageHandler
        {
            public RenderProcessMessageHandler(CefSharpOfflineWebBrowser browser)
            {
                Browser = browser;
                Browser.FrameLoadStart += Browser_FrameLoadStart;
            }

            private void Browser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
            {
                // Runs in every frame that starts loading, including subframes, and can run again
                // from OnContextCreated for the same load.
                if (Browser.StartupJS != null)
                {
                    e.Frame.ExecuteJavaScriptAsync(Browser.StartupJS);
                }
            }

            public CefSharpOfflineWebBrowser Browser { get; }

            #region IRenderProcessMessageHandler Members

            public void OnContextCreated(IWebBrowser browserControl, IBrowser browser, IFrame frame)
            {
                if (Browser.StartupJS != null)
                {
                    frame.ExecuteJavaScriptAsync(Browser.StartupJS);
                }

            }

            /// <summary>
            /// Context release, focus changes and uncaught script exceptions are ignored.
            /// </summary>
            public void OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
            {
            }

            public void OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node)
            {
            }

            public void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception)
            {
            }

            #endregion IRenderProcessMessageHandler Members
        }

    }
}
