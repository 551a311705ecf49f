/*
 * A renderer that draws a dashboard and an optional overlay for a RenderTarget. Callers set the
 * render size, brightness, contrast and screen offsets, and pass in touches and actions. Flags
 * such as BrowserReady, RenderReady and BrowserIsDirty sit beside BrowserBitmap, which returns the
 * output as a byte array; MarkDirty and the reload methods ask for new output.
 */
using System;
using System.Drawing;
using SimHub.BitmapDisplay.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Inherits IDisposable, so whoever owns a renderer must dispose it when finished.
    /// </summary>
    public interface IBitmapDisplayRenderer : IDisposable
    {
        /// <summary>
        /// AddTouchTrace adds a trace at a point with a color; SetTouchTraceStatus turns an
        /// existing trace on or off by its id.
        /// </summary>
        void AddTouchTrace(Point p, string color);

        void SetTouchTraceStatus(int id, bool active, string color);

        void ApplyOffsets(IScreenOffsetsSettings screenOffsetsSettings);

        byte[] BrowserBitmap();

        bool BrowserIsDirty();

        bool BrowserReady();

        bool RenderReady();

        void DisplayDashboard(GraphicalDashItem shownDash, RenderTarget renderTarget);

        void ForceDashReload();

        void ForceDashReloadFromName(string dashCode);

        void KeepVideoAlive();

        void MarkDirty();

        void ProcessSimpleTouch(Point coordinates);

        void SetBrightness(double brightness);

        void SetContrast(double contrast);

        void SetOverlay(string overlay, RenderTarget renderTarget);

        void SetTouchPoints(BitmapTouchPoint[] points);

        void SetRenderSize(int renderWidth, int renderHeight);

        void ShowDebugger(RenderTarget renderTarget);

        void TriggerAction(string actionNAme, RenderTarget renderTarget);

        void TriggerDashAction(DashActions dashAction, RenderTarget renderTarget);

        void TriggerOverlayAction(string actionNAme, RenderTarget renderTarget);
    }
}
