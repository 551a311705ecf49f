/*
 * Drives an offline web browser that renders a dashboard page into a raw bitmap for a bitmap
 * display. DisplayDashboard loads a page only when its address changes, and it injects offset,
 * margin and pixel-ratio JavaScript at startup. Contrast, overlay and brightness each keep a
 * last-applied value and a background task, so a page call is made only when the value changes and
 * no earlier call for it is still running. Touch and actions are forwarded as JavaScript calls
 * into window.simhub.client. Callers poll RenderReady and BrowserIsDirty before reading
 * BrowserBitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class BitmapDisplayRenderer : IDisposable, IBitmapDisplayRenderer
	{
		/// <summary>
		/// Starts true so the first BrowserIsDirty call reports a frame to draw.
		/// </summary>
		private bool isDirty = true;
		private DateTime lastKeepAliveSent;
		private GraphicalDashItem lastLoadedDash;
		/// <summary>
		/// -1 means unknown, so any real contrast counts as a change and is sent.
		/// </summary>
		private double lastContrast = -1;
		private double lastVirtualBrightness = -1;
		private string lastVirtualOverlay;
		/// <summary>
		/// Holds the contrast call that is running, which allows at most one at a time.
		/// </summary>
		private Task setContrastTask;
		private string lastLoadedAddress;
		private Task setOverlayTask;
		private Task setBrightnessTask;

		public IOfflineWebBrowser webBrowser { get; private set; }
		public BitmapDisplayBase Source { get; }
		public IScreenOffsetsSettings OffsetSettings { get; private set; }

		public bool IsPortrait { get; }

		public int RenderWidth { get; private set; }
		public int RenderHeight { get; private set; }

		public void MarkDirty()
		{
			isDirty = true;
		}

		public void TriggerDashAction(DashActions dashAction, RenderTarget renderTarget)
		{
			webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.actionTriggered({ (int)dashAction }, '{ dashAction }');");
		}
		public void TriggerAction(string actionNAme, RenderTarget renderTarget)
		{
			try
			{
				if (this != null)
				{
					webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.actionTriggered({ (int)Enum.Parse(typeof(DashActions), actionNAme) }, '{ actionNAme }');");
				}
			}
			catch
			{ }
		}
		public void TriggerOverlayAction(string actionNAme, RenderTarget renderTarget)
		{
			try
			{
				if (this != null)
				{
					webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.overlayActionTriggered({ (int)Enum.Parse(typeof(DashActions), actionNAme) }, '{ actionNAme }');");
				}
			}
			catch
			{}
		}

		public void AddTouchTrace(Point p)
		{
			webBrowser?.ExecuteJavaScriptAsync($"window.simhub.client.AddTouchTrace({p.X}, '{p.Y}');");
		}

		/// <summary>
		/// Dispatches a visibilitychange event into the page at most once every 10 seconds, however
		/// often it is called.
		/// </summary>
		public void KeepVideoAlive()
		{
			if (DateTime.UtcNow - lastKeepAliveSent > TimeSpan.FromSeconds(10))
			{
				try
				{
					webBrowser.ExecuteJavaScriptAsync($"document.dispatchEvent(new Event('visibilitychange'));");
				}
				catch
				{ }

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

		/// <summary>
		/// The page is ready only when the bitmap holds 4 bytes per pixel for the current size, for
		/// example 800x480 gives 1,536,000 bytes. A null bitmap gives a null length, which never
		/// matches.
		/// </summary>
		public bool RenderReady()
		{
			if (!BrowserReady())
			{
				return false;
			}

			var length = webBrowser?.Bitmap?.Length;
			return length == RenderWidth * RenderHeight * 4;
		}

		public byte[] BrowserBitmap()
		{
			return webBrowser?.Bitmap;
		}


		/// <summary>
		/// Combines the manual flag with the browser's own flag and then clears the manual flag, so
		/// a MarkDirty call is reported once.
		/// </summary>
		public bool BrowserIsDirty()
		{
			bool dirty = isDirty;
			dirty |= webBrowser.IsDirty;
			isDirty = false;

			return dirty;
		}

		/// <summary>
		/// Reloads only when the code matches the loaded dash, ignoring case. With no dash loaded,
		/// the code is compared against an empty string.
		/// </summary>
		public void ForceDashReloadFromName(string dashCode)
		{
			if (dashCode == null)
			{
				return;
			}

			if (!dashCode.Equals(lastLoadedDash?.Code ?? "", StringComparison.InvariantCultureIgnoreCase))
			{
				return;
			}

			ForceDashReload();
		}

		/// <summary>
		/// A null argument falls back to default offsets. When the browser isn't initialized, the
		/// values are only stored and then reach the page through the startup script in
		/// DisplayDashboard.
		/// </summary>
		public void ApplyOffsets(IScreenOffsetsSettings screenOffsetsSettings)
		{
			OffsetSettings = screenOffsetsSettings ?? new ScreenOffsetsSettings();

			string jsOffsets = GetOffsetsAsJs(OffsetSettings) + "ApplyOffsets();ApplyMargins();";
			if(webBrowser?.IsBrowserInitialized ?? false)
				webBrowser?.ExecuteJavaScriptAsync(jsOffsets);
		}

		public void SetPressed(Point point)
		{
			webBrowser.SetPressed(point);
		}

		public void SetReleased(Point point)
		{
			webBrowser.SetReleased(point);
		}

		public void DisplayDashboard(GraphicalDashItem shownDash, RenderTarget renderTarget)
		{
			if (shownDash == null)
			{
				return;
			}

			// The flag is true for every render target except PrimarySplit.
			string wantedAddress = shownDash.GetLocalAdress(renderTarget != RenderTarget.PrimarySplit);

			if (Source.Settings.SaveLastScreens)
			{
				// The contextid suffix makes the address unique per device instance and render
				// target, so switching either one triggers a reload.
				wantedAddress += "|contextid," + Source.OwnerDevice.RootInstance.InstanceId + "_" + renderTarget;
			}

			if (lastLoadedAddress != wantedAddress)
			{
				// After a page load the new page has default contrast and brightness, so the
				// sentinels force both to be sent again.
				lastContrast = -1;
				lastVirtualBrightness = -1;
				Logging.Current.InfoFormat(Source.DisplayTypeName + " : Loading {0}", wantedAddress);

				string jsOffsets = GetOffsetsAsJs(OffsetSettings);

				if (Source.PixelRatio() != 1.0)
				{
					jsOffsets += $"document.renderPixelRatio = {Source.PixelRatio().ToString(CultureInfo.InvariantCulture)};";
				}

				// The startup script is set before Load so that offsets and pixel ratio are
				// defined when the page starts.
				webBrowser.SetStartupJavascript(jsOffsets);

				webBrowser.Load("about:blank");
				webBrowser.Load(wantedAddress);
				lastLoadedDash = shownDash;
				lastLoadedAddress = wantedAddress;
				// Clearing the overlay makes the next SetOverlay call resend it to the freshly
				// loaded page.
				lastVirtualOverlay = null;
			}
		}

		public void SetRenderSize(int renderWidth, int renderHeight)
		{
			var browserSize = new Size(renderWidth, renderHeight);
			webBrowser.Size = browserSize;

			RenderWidth = browserSize.Width;
			RenderHeight = browserSize.Height;
		}


		private string GetOffsetsAsJs(IScreenOffsetsSettings screenOffsetsSettings)
		{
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

			// The browser frame rate is the refresh limit plus 10%, capped at the display maximum.
			// A limit of 20 gives 22, while a limit of 30 gives 33, which is then capped to 30.
			webBrowser = COfflineWebBrowserFactory.CreateInstance(Math.Min((int)(source.Settings.RefreshRateLimit * 1.1), source.Settings.MaximumSupportedFramerate));

			webBrowser.Size = new Size(initialRenderWidth, initialRenderHeight);
			lastLoadedAddress = null;

			lastContrast = -1;
			Source = source;
			OffsetSettings = initialOffsetSettings ?? new ScreenOffsetsSettings();

			SetRenderSize(initialRenderWidth, initialRenderHeight);
		}

		/// <summary>
		/// Calls arriving while a previous task is still running are dropped, so the caller must
		/// keep calling until the value sticks. The value is checked again inside the task, and
		/// lastContrast changes only on success, so a failed call is retried on a later call.
		/// </summary>
		public void SetContrast(double contrast)
		{
			if (setContrastTask == null || (setContrastTask?.IsCompleted == true || setContrastTask?.IsFaulted == true))
			{
				if (lastContrast != contrast && webBrowser != null)
				{
					setContrastTask = Task.Run(async () =>
					{
						try
						{
							if (lastContrast != contrast && webBrowser != null)
							{
								var result = await webBrowser.EvaluateJavaScriptAsync($"window.simhub.client.setContrast({contrast.ToString(CultureInfo.InvariantCulture)});").ConfigureAwait(false);

								if (result.Success)
								{
									lastContrast = contrast;
								}
							}

							setContrastTask = null;
						}
						catch (Exception ex)
						{
							Logging.Current.Error(ex.ToString());
						}
					});
				}
			}
		}


		/// <summary>
		/// Clearing the address makes the next DisplayDashboard call reload even the same
		/// dashboard.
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
				webBrowser = null;
			}
		}

		/// <summary>
		/// Follows the same single-task pattern as SetContrast. A null overlay calls
		/// LoadOverlay(null), and any other overlay is wrapped in double quotes.
		/// </summary>
		public void SetOverlay(string overlay, RenderTarget renderTarget)
		{
			if (setOverlayTask == null || (setOverlayTask?.IsCompleted == true || setOverlayTask?.IsFaulted == true))
			{
				if (lastVirtualOverlay != overlay && webBrowser != null)
				{
					setOverlayTask = Task.Run(async () =>
					{
						try
						{
							if (lastVirtualOverlay != overlay && webBrowser != null)
							{
								JavascriptResponseEx result;

								if (overlay == null)
								{
									result = await webBrowser.EvaluateJavaScriptAsync($"LoadOverlay(null);").ConfigureAwait(false);
								}
								else
								{
									var overlayAsJsonLiteral = "\"" + overlay + "\"";
									result = await webBrowser.EvaluateJavaScriptAsync($"LoadOverlay({overlayAsJsonLiteral});").ConfigureAwait(false);
								}

								if (result.Success)
								{
									lastVirtualOverlay = overlay;
								}
							}

							setOverlayTask = null;
						}
						catch (Exception ex)
						{
							Logging.Current.Error(ex.ToString());
						}
					});
				}
			}
		}

		/// <summary>
		/// Same single-task, retry-on-failure pattern as SetContrast, tracked in
		/// lastVirtualBrightness.
		/// </summary>
		public void SetBrightness(double brightness)
		{
			if (setBrightnessTask == null || (setBrightnessTask?.IsCompleted == true || setBrightnessTask?.IsFaulted == true))
			{
				if (lastVirtualBrightness != brightness && webBrowser != null)
				{
					setBrightnessTask = Task.Run(async () =>
					{
						try
						{
							if (lastVirtualBrightness != brightness && webBrowser != null)
							{
								var result = await webBrowser.EvaluateJavaScriptAsync($"window.simhub.client.setBrightness({brightness.ToString(CultureInfo.InvariantCulture)});").ConfigureAwait(false);

								if (result.Success)
								{
									lastVirtualBrightness = brightness;
								}
							}

							setBrightnessTask = null;
						}
						catch (Exception ex)
						{
							Logging.Current.Error(ex.ToString());
						}
					});
				}
			}
		}

        /// <summary>
        /// Splits the screen vertically at half width. With a width of 800, x=399 goes to the
        /// previous screen, x=400 goes to the next one, and x=800 or more does nothing.
        /// </summary>
        public void ProcessSimpleTouch(Point coordinates)
        {
            if (coordinates.X < this.RenderWidth/2)
            {
                this.TriggerDashAction(DashActions.PreviousScreen,RenderTarget.PrimarySplit);
                return;
            }
            if (coordinates.X >= this.RenderWidth/2 && coordinates.X< this.RenderWidth)
            {
                this.TriggerDashAction(DashActions.NextScreen, RenderTarget.PrimarySplit);
            }
        }
    }
}
