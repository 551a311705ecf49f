/*
 * Disposable renderer behind a bitmap display: it shows a dashboard or overlay on a chosen
 * RenderTarget split, sets render size, brightness, contrast and screen offsets, and returns
 * frames as a byte array from BrowserBitmap. BrowserReady, RenderReady and BrowserIsDirty report
 * state separately from that frame call, and MarkDirty sets the dirty state. Touch input arrives
 * either as a simple touch or as separate press and release points, and touch traces can be added
 * for display.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Drawing;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    public interface IBitmapDisplayRenderer : IDisposable
    {
        void AddTouchTrace(Point p);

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

        void SetPressed(Point point);

        void SetReleased(Point point);

        void SetRenderSize(int renderWidth, int renderHeight);

        void ShowDebugger(RenderTarget renderTarget);

        /// <summary>
        /// Takes a free-form action name string, unlike TriggerDashAction, which takes a fixed
        /// DashActions value.
        /// </summary>
        void TriggerAction(string actionNAme, RenderTarget renderTarget);

        void TriggerDashAction(DashActions dashAction, RenderTarget renderTarget);

        void TriggerOverlayAction(string actionNAme, RenderTarget renderTarget);
    }
}
