/*
 * Drives an offscreen web browser that renders a dashboard page into a raw bitmap for a physical
 * display. DisplayDashboard loads a page only when its address changes, first installing startup
 * JavaScript that carries screen offsets, margins and the pixel ratio. Contrast, brightness and
 * overlay are pushed by background tasks; a new task starts only once the previous one is done,
 * and the last value applied is remembered so repeated calls send nothing. Dash actions, touch
 * traces and keep-alive events are sent to the page as JavaScript calls. Callers poll RenderReady
 * and BrowserIsDirty before reading BrowserBitmap.
 */
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public class BitmapDisplayRenderer : IDisposable, IBitmapDisplayRenderer
    {
        /// <summary>
        /// Starts true so the first BrowserIsDirty call reports a frame even before the browser
        /// marks anything.
        /// </summary>
        private bool isDirty = true;

        public void MarkDirty()
        {
            isDirty = true;
        }

        public void TriggerDashAction(DashActions dashAction, RenderTarget renderTarget)
        {
            // The page receives the action both as its numeric value and as its name.
            webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.actionTriggered({(int)dashAction}, '{dashAction.ToString()}');");
        }

        public void TriggerAction(string actionNAme, RenderTarget renderTarget)
        {
            try
            {
                if (this != null)
                {
                    // Enum.Parse is case-sensitive and throws on a name that is not a DashActions
                    // member; the empty catch then drops the call, so nothing reaches the page.
                    webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.actionTriggered({(int)Enum.Parse(typeof(DashActions), actionNAme)}, '{actionNAme.ToString()}');");
                }
            }
            catch { }
        }
        public void TriggerOverlayAction(string actionNAme, RenderTarget renderTarget)
        {
            try
            {
                if (this != null)
                {
                    // Overlay actions are still parsed against DashActions, but go to the page's
                    // overlay handler instead.
                    webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.overlayActionTriggered({(int)Enum.Parse(typeof(DashActions), actionNAme)}, '{actionNAme.ToString()}');");
                }
            }
            catch { }
        }

        public void AddTouchTrace(Point p, string color)
        {
            webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.AddTouchTrace({p.X}, {p.Y}, '{color}');");
        }

        public void SetTouchTraceStatus(int id, bool active, string color)
        {
            webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.SetTouchTraceStatus({id}, " + (active? "true": "false") + $", '{color}');");
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first KeepVideoAlive call sends at once.
        /// </summary>
        DateTime lastKeepAliveSent;

        public void KeepVideoAlive()
        {
            // Sends at most once every 10 seconds; the timestamp is updated even when the script
            // call throws, so a failure is not retried until the next window.
            if (DateTime.UtcNow - lastKeepAliveSent > TimeSpan.FromSeconds(10))
            {
                try
                {
                    webBrowser.ExecuteJavaScriptAsync("document.dispatchEvent(new Event('visibilitychange'));");
                }
                catch { }

                lastKeepAliveSent = DateTime.UtcNow;
            }
        }

        public void ShowDebugger(RenderTarget renderTarget)
        {
            webBrowser?.ShowDebugger();
        }

        public bool BrowserReady()
        {
            return webBrowser?.IsBrowserInitialized ?? false;
        }

        public bool RenderReady()
        {
            // A frame is usable only once its byte count matches 4 bytes per pixel at the current
            // size, e.g. 800 x 480 needs 1,536,000 bytes; a bitmap left from before SetRenderSize
            // fails this check.
            return BrowserReady() && webBrowser?.Bitmap?.Length == RenderWidth * RenderHeight * 4;
        }

        public byte[] BrowserBitmap()
        {
            return webBrowser?.Bitmap;
        }

        public bool BrowserIsDirty()
        {
            // Merges the local mark with the browser's own flag; only the local mark is cleared,
            // so a second call right after returns just what the browser reports.
            var isActuallyDirty = isDirty;
            isActuallyDirty |= webBrowser.IsDirty;
            isDirty = false;

            return isActuallyDirty;
        }

        public void ForceDashReloadFromName(string dashCode)
        {
            // Matches case-insensitively against the code of the last loaded dash; with no dash
            // loaded the code compares to "", and a null dashCode never matches.
            if(dashCode?.Equals(lastLoadedDash?.Code??"", StringComparison.InvariantCultureIgnoreCase) == true)
            {
                ForceDashReload();
            }
        }

        public void ApplyOffsets(IScreenOffsetsSettings screenOffsetsSettings)
        {
            // Stored even when the browser is not ready, so the next DisplayDashboard carries
            // these offsets in its startup script.
            OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();

            var script = GetOffsetsAsJs(OffsetSettings) + "ApplyOffsets();ApplyMargins();";
            // Before initialization the script is skipped; the values then reach the page only
            // through the next load.
            if (webBrowser?.IsBrowserInitialized??false)
            {
                webBrowser?.ExecuteJavaScriptAsync(script);
            }
        }

        public void SetTouchPoints(global::SimHub.BitmapDisplay.Core.BitmapTouchPoint[] points)
        {
            // A null array becomes an empty one in the conversion below.
            webBrowser.SetTouchPoints(ToOfflineWebBrowserTouchPoints(points));
        }

        private static OfflineWebBrowserTouchPoint[] ToOfflineWebBrowserTouchPoints(global::SimHub.BitmapDisplay.Core.BitmapTouchPoint[] points)
        {
            return global::System.Linq.Enumerable.ToArray(
                global::System.Linq.Enumerable.Select(
                    points ?? new global::SimHub.BitmapDisplay.Core.BitmapTouchPoint[0],
                    point => new OfflineWebBrowserTouchPoint(
                        point.Id,
                        point.Point,
                        ToOfflineWebBrowserTouchPointState(point.State),
                        point.Pressure)));
        }

        private static OfflineWebBrowserTouchPointState ToOfflineWebBrowserTouchPointState(global::SimHub.BitmapDisplay.Core.BitmapTouchPointState state)
        {
            switch (state)
            {
                case global::SimHub.BitmapDisplay.Core.BitmapTouchPointState.Pressed:
                    return OfflineWebBrowserTouchPointState.Pressed;
                case global::SimHub.BitmapDisplay.Core.BitmapTouchPointState.Moved:
                    return OfflineWebBrowserTouchPointState.Moved;
                case global::SimHub.BitmapDisplay.Core.BitmapTouchPointState.Cancelled:
                    return OfflineWebBrowserTouchPointState.Cancelled;
                // Released and any state not listed above map to Released.
                default:
                    return OfflineWebBrowserTouchPointState.Released;
            }
        }

        GraphicalDashItem lastLoadedDash;
        string lastVirtualOverlay;

        public void DisplayDashboard(GraphicalDashItem shownDash, RenderTarget renderTarget)
        {
            if(shownDash != null)
            {
                // The argument is true for every render target other than PrimarySplit.
                string dashAddress = shownDash.GetLocalAdress(renderTarget!=RenderTarget.PrimarySplit);
                if (Source.Settings.SaveLastScreens)
                {
                    // Appends the device instance id and target, giving e.g.
                    // "...|contextid,<id>_PrimarySplit", so each device and target gets its own
                    // address.
                    dashAddress += "|contextid," + Source.OwnerDevice.RootInstance.InstanceId.ToString() + "_" + renderTarget.ToString();
                }

                // Same address means no reload; ForceDashReload clears lastLoadedAddress so that
                // this check passes on the next call.
                if (lastLoadedAddress != dashAddress)
                {
                    // A fresh page has no contrast or brightness applied, so clearing these forces
                    // SetContrast and SetBrightness to send them again.
                    lastContrast = -1;
                    lastVirtualBrightness = -1;

                    Logging.Current.InfoFormat(Source.DisplayTypeName + " : Loading {0}", dashAddress);

                    var additionalParameters = GetOffsetsAsJs(OffsetSettings);
                    // A ratio of exactly 1 adds nothing; invariant culture keeps the decimal point
                    // a '.' in the script.
                    if(Source.PixelRatio() != 1)
                    {
                        if(Source.Settings.ScreenRotation == ScreenRotation.Portrait || Source.Settings.ScreenRotation == ScreenRotation.PortraitReversed)
                        {
                            // Portrait layouts get the reciprocal, e.g. a ratio of 1.06 is sent as
                            // about 0.943.
                            additionalParameters += $"document.renderPixelRatio = {Convert.ToString(1 / Source.PixelRatio(), CultureInfo.InvariantCulture)};";
                        }
                        else
                        {
                            additionalParameters += $"document.renderPixelRatio = {Convert.ToString(Source.PixelRatio(), CultureInfo.InvariantCulture)};";
                        }
                    }

                    // Set before Load so the new page starts with these values.
                    webBrowser.SetStartupJavascript(additionalParameters);

                    webBrowser.Load("about:blank");
                    webBrowser.Load(dashAddress);

                    lastLoadedDash = shownDash;
                    lastLoadedAddress = dashAddress;
                    // A freshly loaded page has no overlay, so clearing this makes the next
                    // SetOverlay send even an unchanged overlay.
                    lastVirtualOverlay = null;
                }

            }
        }

        string GetOffsetsAsJs(IScreenOffsetsSettings screenOffsetsSettings)
        {
            // Builds plain JavaScript assignments, e.g. a LeftRightShift of 5 gives
            // "document.offsetX = 5;".
            return
                $"document.offsetX = {screenOffsetsSettings.LeftRightShift};" +
                $"document.offsetY = {screenOffsetsSettings.TopBottomShift};" +
                $"document.renderTopMargin = {screenOffsetsSettings.ScreenMargin.Top};  " +
                $"document.renderRightMargin = {screenOffsetsSettings.ScreenMargin.Right};  " +
                $"document.renderLeftMargin = {screenOffsetsSettings.ScreenMargin.Left};  " +
                $"document.renderBottomMargin = {screenOffsetsSettings.ScreenMargin.Bottom};";
        }

        public BitmapDisplayRenderer(BitmapDisplayBase source, int initialRenderWidth, int initialRenderHeight, IScreenOffsetsSettings initialOffsetSettings)
        {
            Logging.Current.InfoFormat(source.DisplayTypeName + " : Creating browser instance");

            // Browser frame rate is 10% over the refresh limit, capped at the display maximum: a
            // limit of 20 gives 22, a limit of 30 with a maximum of 30 gives 30.
            webBrowser = COfflineWebBrowserFactory.CreateInstance(Math.Min((int)(source.Settings.RefreshRateLimit * 1.1), source.Settings.MaximumSupportedFramerate));
            webBrowser.Size = new Size(initialRenderWidth, initialRenderHeight);
            lastLoadedAddress = null;
            lastContrast = -1;
            Source = source;
            OffsetSettings = initialOffsetSettings ?? new ScreenOffsetsSettings();
            // Also records RenderWidth and RenderHeight, which RenderReady and ProcessSimpleTouch
            // depend on.
            SetRenderSize(initialRenderWidth, initialRenderHeight);
        }

        public void SetRenderSize(int renderWidth, int renderHeight)
        { 
            var requestedSize = new Size(renderWidth, renderHeight);
            webBrowser.Size = requestedSize;
            RenderWidth = requestedSize.Width;
            RenderHeight = requestedSize.Height;
        }

        double lastContrast = -1;

        Task setContrastTask;

        public void SetContrast(double contrast)
        {
            // While a task is still running, further calls are dropped rather than queued, so a
            // value sent during that time is applied only if it is sent again later.
            if (setContrastTask == null || (setContrastTask?.IsCompleted ?? false) || (setContrastTask?.IsFaulted ?? false))
            {
                if (lastContrast != contrast)
                {
                    if (webBrowser != null)
                    {
                        setContrastTask = Task.Run(async () => {
                            try
                            {
                                // Checked again inside the task because lastContrast may have
                                // changed between the caller's check and the task starting.
                                if (lastContrast != contrast)
                                {
                                    if (webBrowser != null)
                                    {
                                        var result = await webBrowser.EvaluateJavaScriptAsync($"window.simhub.client.setContrast({contrast.ToString(CultureInfo.InvariantCulture)});").ConfigureAwait(false);

                                        // Only a successful script run records the value, so a
                                        // failed one is retried on the next call.
                                        if (result.Success)
                                        {
                                            lastContrast = contrast;
                                        }
                                    }
                                }

                                // Exceptions are caught inside the task, so it still completes
                                // normally and the IsCompleted check lets the next call start a
                                // new one.
                                setContrastTask = null;
                            }
                            catch (Exception err)
                            {
                                Logging.Current.Error(err.ToString());
                            }
                        });
                    }
                }
            }
        }


        public IOfflineWebBrowser webBrowser { get; private set; }

        public BitmapDisplayBase Source { get; }

        public IScreenOffsetsSettings OffsetSettings { get; private set; }

        public bool IsPortrait { get; }

        public int RenderWidth { get; private set; }
        string lastLoadedAddress;

        public int RenderHeight { get; private set; }

        /// <summary>
        /// Only resets state; the actual reload happens on the next DisplayDashboard call, which
        /// then reloads even an unchanged address and resends contrast.
        /// </summary>
        public void ForceDashReload()
        {
            lastLoadedAddress = null;
            lastContrast = -1;
        }

        public void Dispose()
        {
            if (webBrowser != null)
            {
                webBrowser.Dispose();
                // Cleared so the null checks in the setters skip work after disposal.
                webBrowser = null;
            }
        }

        Task setOverlayTask;

        public void SetOverlay(string overlay, RenderTarget renderTarget)
        {
            // Same single-task gate as SetContrast; a null overlay is a valid value that is
            // remembered like any other.
            if (setOverlayTask == null || (setOverlayTask?.IsCompleted ?? false) || (setOverlayTask?.IsFaulted ?? false))
            {
                if (lastVirtualOverlay != overlay)
                {
                    if (webBrowser != null)
                    {
                        setOverlayTask = Task.Run(async () => {
                            try
                            {
                                if (lastVirtualOverlay != overlay)
                                {
                                    if (webBrowser != null)
                                    {
                                        JavascriptResponseEx result;
                                        if (overlay == null)
                                        {
                                            // Passing null asks the page to remove the current
                                            // overlay.
                                            result = await webBrowser.EvaluateJavaScriptAsync($"LoadOverlay(null);").ConfigureAwait(false);
                                        }
                                        else
                                        {
                                            result = await webBrowser.EvaluateJavaScriptAsync($"LoadOverlay(\"{overlay}\");").ConfigureAwait(false);
                                        }

                                        // Only a successful call records the overlay, so failed
                                        // loads are retried on the next call.
                                        if (result.Success)
                                        {
                                            lastVirtualOverlay = overlay;
                                        }
                                    }
                                }

                                setOverlayTask = null;
                            }
                            catch (Exception err)
                            {
                                Logging.Current.Error(err.ToString());
                            }
                        });
                    }
                }
            }
        }

        Task setBrightnessTask;
        /// <summary>
        /// -1 makes the first real brightness differ from the stored value, so it is always sent.
        /// </summary>
        double lastVirtualBrightness = -1;

        public void SetBrightness(double brightness)
        {
            // Same single-task gate as SetContrast: calls made while a task is running are
            // dropped.
            if (setBrightnessTask == null || (setBrightnessTask?.IsCompleted ?? false) || (setBrightnessTask?.IsFaulted ?? false))
            {
                if (lastVirtualBrightness != brightness)
                {
                    if (webBrowser != null)
                    {
                        setBrightnessTask = Task.Run(async () => {
                            try
                            {
                                if (lastVirtualBrightness != brightness)
                                {
                                    if (webBrowser != null)
                                    {
                                        var result = await webBrowser.EvaluateJavaScriptAsync($"window.simhub.client.setBrightness({brightness.ToString(CultureInfo.InvariantCulture)});").ConfigureAwait(false);

                                        if (result.Success)
                                        {
                                            lastVirtualBrightness = brightness;
                                        }
                                    }
                                }

                                setBrightnessTask = null;
                            }
                            catch (Exception err)
                            {
                                Logging.Current.Error(err.ToString());
                            }
                        });
                    }
                }
            }
        }

        public void ProcessSimpleTouch(Point coordinates)
        {
            // Splits the screen in half: with a width of 800, x = 399 goes to the previous screen
            // and x = 400 to the next; negative x counts as left, and x of 800 or more does
            // nothing.
            if(coordinates.X < RenderWidth/2)
            {
                TriggerDashAction(DashActions.PreviousScreen, RenderTarget.PrimarySplit);
            }

            if (coordinates.X >= RenderWidth / 2 && coordinates.X < RenderWidth)
            {
                TriggerDashAction(DashActions.NextScreen, RenderTarget.PrimarySplit);
            }
        }
    }
}
