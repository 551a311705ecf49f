/*
 * Shows a browser-rendered dashboard on a 480×272 USB LCD and turns taps on the screen into
 * screen-change actions. ShowUSBD480 runs once per update and starts at most one background frame
 * task. That task opens the display if needed, checks its serial number, creates the off-screen
 * browser, loads the selected dash, sets brightness, sends the frame and reads touch. islcdopen,
 * lastdispcount, webBrowser and USBDTask are shared between the caller's thread and that task. A
 * lastdispcount of -1 means the next frame should try to open a display; device changes, draw
 * failures and serial mismatches set it. ClearLCD blanks and closes the screen, while Dispose only
 * unhooks the device-change handler.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.USBD480;
using static SimHub.Plugins.OutputPlugins.GraphicalDash.USBD480.Wrapper;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class USBD480Manager : IDisposable
	{
		public Action LedCallback;

		public ICOfflineWebBrowser webBrowser;

		/// <summary>
		/// Target of the 180-degree turn when the display is flipped, the same 480×272 size the
		/// browser is given in CreateWebBrowser.
		/// </summary>
		private Bitmap CopyBitmap = new Bitmap(480, 272, PixelFormat.Format32bppPArgb);

		private const string KERNEL32 = "Kernel32.dll";

		private bool islcdopen;

		private DateTime lastlcdtry;

		private int lastdispcount = -1;

		private string lastLoadedAddress;

		/// <summary>
		/// 480 × 272 pixels × 4 bytes = 522240 zero bytes, a full black frame for the BGRA32 draw
		/// call.
		/// </summary>
		private byte[] blackscreen = new byte[522240];

		private DateTime lasttouch;

		private DateTime lastBrightnessSet;

		/// <summary>
		/// Set to -1 after opening and after a frame error; that differs from any brightness of 0
		/// or more, so the next SetBrightness sends it.
		/// </summary>
		private int USBD480Luminosity = -1;

		/// <summary>
		/// Counts consecutive 10 ms waits that ended with the frame task still running.
		/// </summary>
		private int retries;

		private DateTime lastAttempt;

		private string requestedSerialNumber;

		/// <summary>
		/// Starting at construction time holds back frames for the first 2 seconds, the same pause
		/// a not-responding error causes.
		/// </summary>
		private DateTime lastError = DateTime.Now;

		private DateTime lastRender;

		[DllImport("Kernel32.dll", EntryPoint = "CopyMemory")]
		public static extern void CopyMemory(IntPtr dest, IntPtr src, uint length);

		public USBD480Manager()
		{
			USBChangeDetectorService.DevicesChanged += USBChangeDetectorService_DevicesChanged;
		}

		private void USBChangeDetectorService_DevicesChanged(object sender, EventArgs e)
		{
			lastdispcount = -1;
		}

		private DisplayInfo OpenedDisplay { get; set; }

		public Task USBDTask { get; private set; }

		public DisplayInfo? GetDisplayInfo()
		{
			if (!islcdopen)
			{
				return null;
			}

			return OpenedDisplay;
		}

		public void ClearLCD()
		{
			if (USBDTask != null)
			{
				// Waits at most half a second so a running frame is not cut off by the close; the
				// task reference is dropped either way.
				USBDTask.Wait(TimeSpan.FromSeconds(0.5));
				USBDTask = null;
			}

			if (islcdopen)
			{
				DisplayInfo di = OpenedDisplay;
				USBD480.Wrapper.USBD480_DrawFullScreenBGRA32(ref di, blackscreen);
				if (GraphicalDashPlugin.Instance.Settings.USBD480PowerOffBacklightOnExit)
				{
					USBD480.Wrapper.USBD480_SetBrightness(ref di, 0u);
				}
				USBD480.Wrapper.USBD480_Close(ref di);

				islcdopen = false;
				// -1 lets the next frame reopen a display.
				lastdispcount = -1;
				try
				{
					webBrowser?.Dispose();
				}
				catch
				{
				}

				webBrowser = null;
			}
		}

		public void ForceUSBD480Reload()
		{
			lastLoadedAddress = null;
		}

		public void ShowUSBD480(GameData data, string serialNumber)
		{
			if (USBDTask != null)
			{
				if (!USBDTask.IsFaulted)
				{
					try
					{
						// Wait throws if the task ends faulted or canceled between the check and
						// this call; the catch ignores that.
						if (USBDTask.Wait(10))
						{
							retries = 0;
						}
						else
						{
							retries++;
							// After 200 misses in a row, which is at least 2 seconds of waiting,
							// the error is logged and lastError pauses new frames for 2 seconds.
							// Resetting to 1 instead of 0 keeps the stuck task and repeats the log
							// after every further 200 misses.
							if (retries > 200)
							{
								Logging.Current.Error("USBD480 was not responding");
								lastError = DateTime.Now;
								retries = 1;
							}
						}
					}
					catch
					{
						// ignored
					}
				}

				// A faulted task is also cleared here when no misses were counted, so a new frame
				// can start.
				if (retries == 0)
				{
					USBDTask = null;
				}
			}

			if (GraphicalDashPlugin.Instance.Settings.USBD480Enabled &&
			    (DateTime.Now - lastError).TotalSeconds > 2.0)
			{
				if (USBDTask == null)
				{
					requestedSerialNumber = serialNumber;
					ShowUSBD480_Core(data);
				}
			}
			// A frame task that is still running keeps the screen and browser until it ends.
			else if (USBDTask == null)
			{
				ClearLCD();
				if (webBrowser != null)
				{
					webBrowser.Dispose();
					webBrowser = null;
				}
			}
		}

		/// <summary>
		/// Copies each 32-bit pixel (x, y) to (W-1-x, H-1-y) in the target, which turns the image
		/// 180 degrees. With 480×272, for example, the first source pixel lands at index
		/// 271×480+479, the last one. Both bitmaps must be 32-bit and the target at least as large
		/// as the source.
		/// </summary>
		private static unsafe void InternalRotateImage(Bitmap originalBitmap, Bitmap rotatedBitmap)
		{
			var rotatedWidth = rotatedBitmap.Width;
			var rotatedHeight = rotatedBitmap.Height;
			var originalWidth = originalBitmap.Width;
			var originalHeight = originalBitmap.Height;
			var offsetRotatedWidth = rotatedWidth - 1;
			var offsetRotatedHeight = rotatedHeight - 1;
			var srcData = originalBitmap.LockBits(new Rectangle(0, 0, originalWidth, originalHeight),
				ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
			var destData = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height),
				ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
			var src = (int*)((void*)srcData.Scan0);
			var dst = (int*)((void*)destData.Scan0);
			for (var y = 0; y < originalHeight; y++)
			{
				var originalPixelOffset = y * originalWidth;
				var rotatedPixelOffset = (offsetRotatedHeight - y) * rotatedWidth;
				for (var x = 0; x < originalWidth; x++)
				{
					var srcPos = x + originalPixelOffset;
					var dstPos = offsetRotatedWidth + rotatedPixelOffset - x;
					dst[dstPos] = src[srcPos];
				}
			}

			originalBitmap.UnlockBits(srcData);
			rotatedBitmap.UnlockBits(destData);
		}

		private void RotateReport(ref TouchReport tr)
		{
			// Mirrors both axes to match the turned image; for example, X 100 becomes 380 and Y 0
			// becomes 272.
			tr.X = (ushort)(480 - tr.X);
			tr.Y = (ushort)(272 - tr.Y);
		}

		private void ShowUSBD480_Core(GameData data)
		{
			// While no display is open, attempts are limited to one per second; an open display
			// gets a new frame task whenever the previous one has ended.
			if (!islcdopen && (DateTime.Now - lastAttempt).TotalMilliseconds <= 1000.0)
			{
				return;
			}

			lastAttempt = DateTime.Now;
			USBDTask = Task.Factory.StartNew(() =>
			{
				try
				{
					ShowUSBD480_Picture(data);
				}
				catch (Exception exception)
				{
					Logging.Current.Error(exception);
					// Clearing the cached brightness makes the next good frame send it again.
					USBD480Luminosity = -1;
				}
			});
		}

		private void ShowUSBD480_Picture(GameData data)
		{
			// An open is tried only when lastdispcount is -1; a failed open leaves it at the
			// display count, so retries wait for a reset.
			if (!islcdopen && lastdispcount == -1)
			{
				OpenDisplay();
			}

			if (islcdopen)
			{
				// When a different serial number is requested, this screen is blanked and marked
				// closed with lastdispcount -1, so the next frame opens the requested display.
				if (!string.IsNullOrEmpty(requestedSerialNumber) &&
				    !requestedSerialNumber.Equals(OpenedDisplay.GetSerialNumber()))
				{
					DisplayInfo di3 = OpenedDisplay;
					USBD480.Wrapper.USBD480_DrawFullScreenBGRA32(ref di3, blackscreen);
					lastdispcount = -1;
					islcdopen = false;
				}
				else
				{
					if (webBrowser == null)
					{
						CreateWebBrowser();
					}

					// Until the browser has initialised, frames do no brightness, picture or touch
					// work.
					if (webBrowser.IsBrowserInitialized)
					{
						LoadCurrentDash(data);
						if (webBrowser.Bitmap != null && islcdopen)
						{
							DisplayInfo di = OpenedDisplay;
							SetBrightness(data, di);
							SendPicture(di);
							GetTouch(di);
						}
					}
				}
			}
		}

		private void OpenDisplay()
		{
			lastlcdtry = DateTime.Now;
			USBD480Luminosity = -1;
			int num = USBD480.Wrapper.USBD480_GetNumberOfDisplays();
			// The count is logged only when it differs from the last one, so repeated failed opens
			// do not repeat the message.
			if (num != lastdispcount)
			{
				Logging.Current.InfoFormat("USBD480 : Found {0} display(s)", num);
			}

			if (num > 0)
			{
				for (int i = 0; i < num; i++)
				{
					DisplayInfo disp = GetDisplayConfiguration(i);
					// With no requested serial number, the first display that opens is used.
					if (string.IsNullOrEmpty(requestedSerialNumber) ||
					    requestedSerialNumber.Equals(disp.GetSerialNumber()))
					{
						islcdopen = USBD480.Wrapper.USBD480_Open(ref disp, 0u) > 0;
						if (islcdopen)
						{
							Logging.Current.InfoFormat("USBD480 : Opened");
							disp = SettouchMode(disp);
							Logging.Current.InfoFormat("USBD480 : Touch mode configured");
							OpenedDisplay = disp;
							Logging.Current.InfoFormat("USBD480 : Connected");
							// Storing the count instead of -1 stops further open attempts until a
							// device change or a draw failure resets it.
							lastdispcount = num;
							return;
						}

						Logging.Current.InfoFormat("USBD480 : Failed to connect");
					}
				}

				if (!string.IsNullOrEmpty(requestedSerialNumber))
				{
					Logging.Current.InfoFormat("USBD480 : Display with SN {0} not found", requestedSerialNumber);
				}
			}

			// Ending here with the count, 0 included, likewise stops retries until lastdispcount
			// is reset to -1.
			islcdopen = false;
			lastdispcount = num;
		}

		private void GetTouch(DisplayInfo d)
		{
			if (GraphicalDashPlugin.Instance.Settings.USBD480enableTouch && webBrowser != null)
			{
				TouchReport tr = default(TouchReport);
				USBD480.Wrapper.USBD480_GetTouchReport(ref d, ref tr);
				// Touch is mirrored only when the image is flipped, so the touch axes and the
				// shown image agree.
				if (GraphicalDashPlugin.Instance.Settings.USBD480FlipDisplay)
				{
					RotateReport(ref tr);
				}

				// A report counts as a tap when Pen is 0 and Pressure is above 4, at most once per
				// 300 ms. X below 240 goes back a screen and X from 240 to 479 goes forward; any
				// other X still restarts the 300 ms wait.
				if (tr.Pen == 0 && tr.Pressure > 4 && (DateTime.Now - lasttouch).TotalMilliseconds > 300.0)
				{
					if (tr.X < 240)
					{
						webBrowser.ExecuteJavaScriptAsync(
							"window.simhub.client.actionTriggered(6, 'PreviousScreen');");
					}
					else if (tr.X >= 240 && tr.X < 480)
					{
						webBrowser.ExecuteJavaScriptAsync(
							"window.simhub.client.actionTriggered(7, 'NextScreen');");
					}

					lasttouch = DateTime.Now;
				}
			}
		}

		private DisplayInfo SendPicture(DisplayInfo d)
		{
			Bitmap bitmap = webBrowser.Bitmap;
			BitmapData data = null;
			BitmapData data2 = null;
			try
			{
				// A limit of 60 or more never throttles; otherwise frames are spaced 1000/limit ms
				// apart, so a limit of 20 gives 50 ms.
				if (GraphicalDashPlugin.Instance.Settings.USBD480RefreshRateLimit >= 60 ||
				    (DateTime.Now - lastRender).TotalMilliseconds > 1000.0 /
				    GraphicalDashPlugin.Instance.Settings.USBD480RefreshRateLimit)
				{
					lastRender = DateTime.Now;
					// Only changed browser frames are drawn, but LedCallback still fires on every
					// rate tick.
					if (webBrowser.IsDirty)
					{
						if (!GraphicalDashPlugin.Instance.Settings.USBD480FlipDisplay)
						{
							data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
								ImageLockMode.ReadWrite, bitmap.PixelFormat);
							// A result of 0 or less marks the display closed, and the check below
							// then sets lastdispcount to -1 so the next frame reopens it.
							islcdopen = USBD480.Wrapper.USBD480_DrawFullScreenBGRA32(ref d, data.Scan0) > 0;
						}
						else
						{
							InternalRotateImage(bitmap, CopyBitmap);
							// The copy is locked with the browser bitmap's size and format, so the
							// browser frame must fit CopyBitmap.
							data2 = CopyBitmap.LockBits(
								new Rectangle(0, 0, webBrowser.Bitmap.Width, webBrowser.Bitmap.Height),
								ImageLockMode.ReadWrite, webBrowser.Bitmap.PixelFormat);
							islcdopen = USBD480.Wrapper.USBD480_DrawFullScreenBGRA32(ref d, data2.Scan0) > 0;
						}
					}

					LedCallback?.Invoke();
				}
			}
			catch (Exception ex)
			{
				Logging.Current.Error(ex.ToString());
				// Dropping the browser makes the next frame create a fresh one and reload the
				// dash, because CreateWebBrowser clears lastLoadedAddress.
				webBrowser.Dispose();
				webBrowser = null;
			}
			finally
			{
				try
				{
					// Unlocking runs even after a failed draw, so neither bitmap stays locked for
					// the next frame.
					if (data != null)
					{
						bitmap.UnlockBits(data);
					}

					if (data2 != null)
					{
						CopyBitmap.UnlockBits(data2);
					}
				}
				catch (Exception ex2)
				{
					Logging.Current.Error(ex2.ToString());
					webBrowser.Dispose();
					webBrowser = null;
				}
			}

			if (!islcdopen)
			{
				lastdispcount = -1;
			}

			return d;
		}

		private void LoadCurrentDash(GameData data)
		{
			// The in-game dash is used while a game runs or when the idle dash option is off;
			// otherwise the first item marked for idle is used. If no item qualifies, the current
			// page stays.
			GraphicalDashItem graphicalDashItem =
				(data.GameRunning || !GraphicalDashPlugin.Instance.Settings.USBD480UseIdleDash)
					? GraphicalDashPluginList.GraphicalDashPluginListModel.Items.FirstOrDefault(
						(GraphicalDashItem i) => i.Parameters.SendToUSBD480)
					: GraphicalDashPluginList.GraphicalDashPluginListModel.Items.FirstOrDefault(
						(GraphicalDashItem i) => i.Parameters.SendToUSBD480Idle);
			if (graphicalDashItem != null)
			{
				string localAddress = graphicalDashItem.GetLocalAdress();
				// A page is only loaded when its address changes. Clearing lastLoadedAddress forces
				// a reload.
				if (lastLoadedAddress != localAddress)
				{
					Logging.Current.InfoFormat("USBD480 : Loading {0}", localAddress);
					webBrowser.Load(localAddress);
					webBrowser.Reload();
					lastLoadedAddress = localAddress;
				}
			}
		}

		private void CreateWebBrowser()
		{
			Logging.Current.InfoFormat("USBD480 : Creating browser instance");
			webBrowser = COfflineWebBrowserFactory.GetInstance();
			webBrowser.BrowserSettingsWindowlessFrameRate = 60;
			webBrowser.Size = new Size(480, 272);
			lastLoadedAddress = null;
		}

		private static DisplayInfo GetDisplayConfiguration(int idx)
		{
			DisplayInfo disp = default(DisplayInfo);
			USBD480.Wrapper.USBD480_GetDisplayConfiguration((uint)idx, ref disp);
			Logging.Current.InfoFormat("USBD480 : Serial Number " +
			                           string.Concat(disp.SerialNumber.Select(j =>
				                           j == '\0' ? "" : j.ToString())) + ", Model " +
			                           string.Concat(disp.Name.Select(j =>
				                           j == '\0' ? "" : j.ToString())));
			return disp;
		}

		private static DisplayInfo SettouchMode(DisplayInfo disp)
		{
			USBD480.Wrapper.USBD480_SetTouchMode(ref disp, 103u);
			return disp;
		}

		private void SetBrightness(GameData data, DisplayInfo d)
		{
			// The brightness is 0 while no game runs if the power-off option is set.
			if (GraphicalDashPlugin.Instance.Settings.USBD480PowerOffwhenNotIngame && !data.GameRunning)
			{
				SetBrightness(d, 0);
			}
			else
			{
				SetBrightness(d, GraphicalDashPlugin.Instance.Settings.USBD480Luminosity);
			}
		}

		private void SetBrightness(DisplayInfo d, int brightness)
		{
			// Sends when the value changes, and also repeats it every 5 seconds even when it is
			// unchanged.
			if (USBD480Luminosity != brightness ||
			    (DateTime.Now - lastBrightnessSet).TotalSeconds > 5.0)
			{
				lastBrightnessSet = DateTime.Now;
				USBD480.Wrapper.USBD480_SetBrightness(ref d, (uint)brightness);
				USBD480Luminosity = brightness;
			}
		}

		public void Dispose()
		{
			// Only the device-change handler is released here; blanking and closing the screen are
			// left to ClearLCD.
			USBChangeDetectorService.DevicesChanged -= USBChangeDetectorService_DevicesChanged;
		}

		internal void ForceDashReload()
		{
			lastLoadedAddress = null;
		}
	}
}
