/*
 * Wraps an off-screen Chromium browser behind the offline-browser interface. It renders at a given
 * frame rate without a window, exposes the pixel buffer, and forwards scripts, reloads, dev tools
 * and left-button mouse input. The constructor attaches a private handler to the base class's
 * non-public AfterPaint event through reflection. Each paint bumps a counter that IsDirty reads
 * and resets, and then raises OnPaint. The nested handler injects the startup script into frames,
 * and page console output goes to the log.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using CefSharp.OffScreen;
using static SimHub.Logging;
using SimHub.Plugins;
using SimHubWPF.Properties;
namespace SimHubWPF
{
	public class CefSharpOfflineWebBrowser : ChromiumWebBrowser, IOfflineWebBrowser
	{
		internal class RenderProcessMessageHandler : IRenderProcessMessageHandler
		{
			public CefSharpOfflineWebBrowser Browser { get; }

			public RenderProcessMessageHandler(CefSharpOfflineWebBrowser browser)
			{
				Browser = browser;
				// StartupJS is read when each event fires, so a later SetStartupJavascript applies
				// from the next load on.
				Browser.FrameLoadStart += Browser_FrameLoadStart;
			}

			private void Browser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
			{
				if (Browser.StartupJS != null)
				{
					e.Frame.ExecuteJavaScriptAsync(Browser.StartupJS);
				}
			}

			public void OnContextReleased(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame)
			{
			}

			public void OnFocusedNodeChanged(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IDomNode node)
			{
			}

			public void OnUncaughtException(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, JavascriptException exception)
			{
			}

			/// <summary>
			/// Also runs on context creation, so the startup script can execute more than once per
			/// frame load.
			/// </summary>
			void IRenderProcessMessageHandler.OnContextCreated(IWebBrowser browserControl, IBrowser browser, IFrame frame)
			{
				if (Browser.StartupJS != null)
				{
					frame.ExecuteJavaScriptAsync(Browser.StartupJS);
				}
			}
		}

		/// <summary>
		/// Paint counter; it is an int so Interlocked can update it from CEF's paint callback.
		/// </summary>
		private int _IsDirty;

		private ConcurrentBag<Rectangle> DrawnRectangles = new ConcurrentBag<Rectangle>();

		/// <summary>
		/// Tells whether a button-down was sent, turning repeat SetPressed calls into drags.
		/// </summary>
		private bool pressed;

		private EventInfo afterPainteventInfo;

		private Delegate afterPaintHandler;

		private string StartupJS;

		public event EventHandler OnPaint;

		public event EventHandler<Rectangle> AfterPaint;

		/// <summary>
		/// fps becomes the windowless frame rate; WebGL is enabled and the browser is created at
		/// once on about:blank.
		/// </summary>
		public CefSharpOfflineWebBrowser(int fps)
			: base("about:blank", new BrowserSettings(cefNamesAsIndependentWords: false)
			{
				WindowlessFrameRate = fps,
				WebGl = CefState.Enabled
			}, null, autoDispose: true, null, automaticallyCreateBrowser: true)
		{
			new BrowserSettings(cefNamesAsIndependentWords: false);
			// AfterPaint is non-public, so reflection is used; if the method name string stops
			// matching, GetMethod yields null and the constructor throws.
			afterPainteventInfo = typeof(ChromiumWebBrowser).GetEvent("AfterPaint", BindingFlags.Instance | BindingFlags.NonPublic);
			afterPaintHandler = Delegate.CreateDelegate(afterPainteventInfo.EventHandlerType, this, GetType().GetMethod("CefSharpOfflineWebBrowser_AfterPaint", BindingFlags.Instance | BindingFlags.NonPublic));
			MethodInfo addMethod = afterPainteventInfo.GetAddMethod(nonPublic: true);
			object obj = this;
			object[] parameters = new Delegate[1] { afterPaintHandler };
			addMethod.Invoke(obj, parameters);
			base.ConsoleMessage += CefSharpOfflineWebBrowser_ConsoleMessage;
			base.RenderProcessMessageHandler = new RenderProcessMessageHandler(this);
		}

		private string FormatMessage(ConsoleMessageEventArgs e)
		{
			return $"{e.Browser?.MainFrame?.Url}, Source {e.Source}, line {e.Line} : {e.Message}";
		}

		private void CefSharpOfflineWebBrowser_ConsoleMessage(object sender, ConsoleMessageEventArgs e)
		{
			// Warning, Error and higher severities are logged as errors; Info and below go to
			// debug.
			if (e.Level <= LogSeverity.Info)
			{
				Current.Debug("CefSharpOfflineWebBrowser " + FormatMessage(e));
			}
			else
			{
				Current.Error("CefSharpOfflineWebBrowser " + FormatMessage(e));
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Detaches the exact delegate added in the constructor before base disposal.
			MethodInfo removeMethod = afterPainteventInfo.GetRemoveMethod(nonPublic: true);
			object obj = this;
			object[] parameters = new Delegate[1] { afterPaintHandler };
			removeMethod.Invoke(obj, parameters);
			base.Dispose(disposing);
		}

		public void ExecuteJavaScriptAsync(string v)
		{
			base.GetBrowser()?.MainFrame?.ExecuteJavaScriptAsync(v);
		}

		public async Task<JavascriptResponseEx> EvaluateJavaScriptAsync(string v)
		{
			// With no browser or main frame yet, an empty response is returned instead of
			// throwing.
			if (base.GetBrowser()?.MainFrame != null)
			{
				JavascriptResponse response = await base.GetBrowser().MainFrame.EvaluateScriptAsync(v).ConfigureAwait(continueOnCapturedContext: false);
				return new JavascriptResponseEx
				{
					Result = response.Result,
					Message = response.Message,
					Success = response.Success
				};
			}
			return new JavascriptResponseEx();
		}

		public void Reload()
		{
			base.GetBrowser()?.Reload(ignoreCache: false);
		}

		/// <summary>
		/// The first call sends a move and a left-button down; later calls while pressed send only
		/// moves with the button flag set.
		/// </summary>
		public void SetPressed(Point value)
		{
			if (!pressed)
			{
				base.GetBrowser()?.GetHost()?.SendMouseMoveEvent(value.X, value.Y, mouseLeave: false, CefEventFlags.LeftMouseButton);
				base.GetBrowser()?.GetHost()?.SendMouseClickEvent(value.X, value.Y, MouseButtonType.Left, mouseUp: false, 1, CefEventFlags.LeftMouseButton);
			}
			else
			{
				base.GetBrowser()?.GetHost()?.SendMouseMoveEvent(value.X, value.Y, mouseLeave: false, CefEventFlags.LeftMouseButton);
			}
			pressed = true;
		}

		public void SetReleased(Point lastPoint)
		{
			// Mouse-up is sent only after a press; the flag clears either way.
			if (pressed)
			{
				base.GetBrowser()?.GetHost()?.SendMouseClickEvent(lastPoint.X, lastPoint.Y, MouseButtonType.Left, mouseUp: true, 1, CefEventFlags.None);
			}
			pressed = false;
		}

		private void CefSharpOfflineWebBrowser_AfterPaint(object sender, OnPaintEventArgs e)
		{
			Interlocked.Increment(ref _IsDirty);
			this.OnPaint?.Invoke(this, e);
		}

		public void ShowDebugger()
		{
			base.GetBrowser()?.ShowDevTools();
		}

		public bool IsDirty
		{
			get
			{
				// Reading is destructive: three paints since the last read give true once, then
				// false until another paint.
				if (Interlocked.Exchange(ref _IsDirty, 0) > 0)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// The as-cast yields null with any other render handler type, and this then throws.
		/// </summary>
		public byte[] Bitmap => (base.RenderHandler as DefaultRenderHandler).BitmapBuffer.Buffer;

		/// <summary>
		/// Null stops injection; otherwise it applies at the next frame load or context creation.
		/// </summary>
		public void SetStartupJavascript(string startupJavascript)
		{
			StartupJS = startupJavascript;
		}

		Size IOfflineWebBrowser.Size
		{
			get
			{
				return base.Size;
			}
			set
			{
				base.Size = value;
			}
		}

		bool IOfflineWebBrowser.IsBrowserInitialized => base.IsBrowserInitialized;
	}
}
