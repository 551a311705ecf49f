/*
 * Shows a dashboard by loading it from the plugin's local web server into a WebView2 control.
 * SetCurrentModel builds the dashboard URL from the model's file location. The core-initialization
 * handler prepares the browser and injects scripts that report clicks back to the host. The
 * control stays hidden until a navigation completes, and actions reach the page as executed
 * script.
 */
using Microsoft.Web.WebView2.Core;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Renderers
{
    public class WebViewRenderer : Microsoft.Web.WebView2.Wpf.WebView2, IDashRenderer
    {
        private EditorModel currentModel;

        public string CurrentUrl { get; private set; }

        public WebViewRenderer()
        {
            Visibility = Visibility.Hidden;
            CoreWebView2InitializationCompleted += WebViewRenderer_CoreWebView2InitializationCompleted;
            NavigationCompleted += WebViewRenderer_NavigationCompleted;
            WebMessageReceived += WebViewRenderer_WebMessageReceived;
            SnapsToDevicePixels = true;
        }

        private void WebViewRenderer_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Any message the page posts, including the click and mousedown reports from the injected
        /// scripts, brings the owning DashWindowCore to the front. The message content is not read.
        /// </summary>
        private void WebViewRenderer_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            (Window.GetWindow(this) as DashWindowCore)?.BringToFront();
        }

        private async void WebViewRenderer_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            await EnsureCoreWebView2Async();

            CoreWebView2.Settings.UserAgent = "SimHubWebView2";
            CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            // Each injected script posts a {Key, Value} object to the host. Clicks report the
            // target's name, id or tag name, and mouse-downs report screen coordinates.
            await CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("document.addEventListener(\"click\", (e) => { let val = e.target; let message = {Key:'click', Value:val.name || val.id || val.tagName || 'Unkown'}; window.chrome.webview.postMessage(message) });");
            await CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("document.addEventListener(\"mousedown\", (e) => { let message = {Key: 'mousedown', Value: {X: e.screenX, Y: e.screenY}}; window.chrome.webview.postMessage(message) });");

            CoreWebView2.FrameCreated += (frameSender, frameArgs) =>
            {
                frameArgs.Frame.NavigationStarting += (_, e1) =>
                {
                    // Lets frames created in the page accept any ancestor as their embedder.
                    e1.AdditionalAllowedFrameAncestors = "*";
                };
            };
        }

        public void InitialPlacementDone()
        {
        }

        public void OpenDevToolsWindow()
        {
            CoreWebView2?.OpenDevToolsWindow();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }

        public void SetCurrentModel(EditorModel model, bool force)
        {
            currentModel = model;
            var overlayParam = "|overlay|nocontrols|nomessages|nostartup";
            // model must not be null, since its ContextId and FileName are read directly.
            if(!string.IsNullOrEmpty(model.ContextId))
            {
                overlayParam += "|contextid," + model.ContextId;
            }

            // The widget flag is added only when the file name differs from its folder name.
            // Example: ...\Track\Track.x adds no flag, while ...\Track\Gauge.x adds
            // |widget,Gauge.x. The fragment starts with Track in both cases.
            if(!Path.GetFileNameWithoutExtension(model.FileName).Equals(Path.GetFileName(Path.GetDirectoryName(model.FileName)), StringComparison.OrdinalIgnoreCase))
            {
                overlayParam += "|widget," + Uri.EscapeDataString(Path.GetFileName(model.FileName));
            }

            var url = $"http://127.0.0.1:{ GraphicalDashPlugin.WebPort }/Dash#{ Uri.EscapeDataString(Path.GetFileName(Path.GetDirectoryName(model.FileName))) }{ overlayParam }";
            if (!url.Equals(CurrentUrl))
            {
                // The millisecond timestamp query makes each new navigation URL distinct.
                // CurrentUrl keeps the unstamped form, so an unchanged model is recognized and
                // reloads only when force is set.
                Source = new Uri(url.Replace("/Dash#", "/Dash?v=" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + "#"));
                CurrentUrl = url;
            }
            else if (force)
            {
                Reload();
            }
            // The background is transparent only when the hosting window allows transparency, and
            // black otherwise.
            DefaultBackgroundColor = Window.GetWindow(this)?.AllowsTransparency ?? false ? System.Drawing.Color.Transparent : System.Drawing.Color.Black;
        }

        public void TriggerAction(DashActions dashActions)
        {
            // Wait blocks the caller until the dispatcher has run the delegate far enough to start
            // the script. The script's result is not awaited.
            Dispatcher.InvokeAsync(async () => {
                return await CoreWebView2.ExecuteScriptAsync($"window.simhub.client.actionTriggered({(int)dashActions}, '{dashActions.ToString()}');");
            }).Wait();
        }

        protected override void Dispose(bool disposing)
        {
            WebMessageReceived -= WebViewRenderer_WebMessageReceived;
            CoreWebView2InitializationCompleted -= WebViewRenderer_CoreWebView2InitializationCompleted;
            base.Dispose(disposing);
        }
    }
}
