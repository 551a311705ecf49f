/*
 * Replaces the normal maximize on spanned displays with a fake one that fills a single 16:9-wide
 * zone of the monitor. A window message hook, added once the window has a handle, intercepts the
 * system maximize command. FakeMaximize saves the old placement and a flag in attached properties
 * on the window, and a second maximize command or any move or resize restores the window. The
 * move/resize handler also hides the maximize box on spanned displays and shows it on others.
 */
using TaltaZa.Extensions;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using TaltaZa.MonitorExtendedInfos;

namespace TaltaZa.WPF.MaximizerFix
{
	public class FakeMaximizer
	{
		#region Public Properties

		/// <summary>
		/// Both properties are registered with Window as owner, so the saved placement and the flag
		/// live on each window rather than on this object.
		/// </summary>
		public static readonly DependencyProperty FakeMaximizedOldPlacementProperty = DependencyProperty.Register("FakeMaximizedOldPlacement", typeof(Nullable<WINDOWPLACEMENT>), typeof(System.Windows.Window), new PropertyMetadata(null));
		public static readonly DependencyProperty FakeMaximizedProperty = DependencyProperty.Register("FakeMaximized", typeof(bool), typeof(System.Windows.Window), new PropertyMetadata(false));

		public static bool IsFakeMaximized(System.Windows.Window window)
		{
			return (bool)window.GetValue(FakeMaximizedProperty);
		}

		public static void SetIsFakeMaximized(System.Windows.Window window, bool value)
		{
			window.SetValue(FakeMaximizedProperty, value);
		}

		public static void SetFakeMaximizedOldPlacement(System.Windows.Window window, Nullable<WINDOWPLACEMENT> value)
		{
			window.SetValue(FakeMaximizedOldPlacementProperty, value);
		}

		public static Nullable<WINDOWPLACEMENT> GetFakeMaximizedOldPlacement(System.Windows.Window window)
		{
			return (Nullable<WINDOWPLACEMENT>)window.GetValue(FakeMaximizedOldPlacementProperty);
		}

		public System.Windows.Window Window
		{
			get
			{
				return window;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// The hook is installed only from SourceInitialized, because the window handle does not
		/// exist before then, so the instance must be created before that event fires.
		/// </summary>
		public FakeMaximizer(System.Windows.Window window)
		{
			this.window = window;

			Window.SourceInitialized += OnSourceInitialized;
			window.LocationChanged += OnWindowMovedOrResized;
			window.SizeChanged += OnWindowMovedOrResized;
		}

		private void OnWindowMovedOrResized(object sender, EventArgs e)
		{
			// While the window is fake-maximized, any move or resize, such as a title-bar drag,
			// ends the fake state and restores the old size under the cursor.
			if (IsFakeMaximized(Window))
				RestoreAtCursor();

			IntPtr handle = new WindowInteropHelper((System.Windows.Window)(sender)).Handle;

			int style = GetWindowLong(handle, GWL_STYLE);
			int styleToSet = style;
			Monitor currentMonitor = MonitorHelper.FromWindow(Window);
			if (currentMonitor == null)
				return;
			
			if (currentMonitor.IsNvidiaSurround)
			{
				// Remove the maximize box on a spanned display
				styleToSet = style & ~WS_MAXIMIZEBOX;
			}
			else
			{
				// Add the maximize box back on a regular display
				styleToSet = style | WS_MAXIMIZEBOX;
			}

			// The style is written only when it changes, which avoids an update on every move or
			// resize event.
			if (style != styleToSet)
				SetWindowLong(handle, GWL_STYLE, styleToSet);
		}

		#endregion

		#region Const Fields

		private const int GWL_STYLE = -16;
		private const int WS_MAXIMIZEBOX = 65536;
		private const int WS_THICKFRAME = 262144;

		#endregion

		#region Private Methods

		/// <summary>
		/// The low four bits of the command word are masked off before it is compared with
		/// maximize. The message is marked handled only on a spanned display, which suppresses the
		/// normal maximize there; elsewhere the message passes through.
		/// </summary>
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// If the message is WM_SYSCOMMAND & the command is SC_MAXIMIZE
			if (msg == wmSysCommand && scMaximize == (wParam.ToInt32() & 0xFFF0))
			{
				Monitor currentMonitor = MonitorHelper.FromWindow(Window);
				if (currentMonitor.IsNvidiaSurround)
				{
					// Set the rect in the NVidia monitor zone, or restore the old placement
					if (!IsFakeMaximized(Window))
						FakeMaximize(currentMonitor);
					else
						RestoreOldPlacement();
					handled = true;
				}
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Saves the current placement, then picks the zone that overlaps the window's restored
		/// rectangle the most. If no zone overlaps, the window falls back to the monitor working
		/// area.
		/// </summary>
		private void FakeMaximize(Monitor monitor)
		{
			WINDOWPLACEMENT oldPlacement = WindowPlacement.GetPlacement(new WindowInteropHelper(Window).Handle);
			SetFakeMaximizedOldPlacement(Window, oldPlacement);
			var validRects = GetZones(monitor);
			var winRect = FindBestZone(oldPlacement, validRects);
			if (!winRect.HasValue)
			{
				WindowPlacement.SetLocation(Window, monitor.WorkingArea.X, monitor.WorkingArea.Y, monitor.WorkingArea.Width, monitor.WorkingArea.Height);
			}
			else
			{
				var targetRect = winRect.Value;
				// Only non-auto-hide taskbars that overlap the zone by more than 2 pixels in width
				// or height count, and only the first of them is cut out of the zone.
				List<WindowHelper.Taskbar> list = WindowHelper.Taskbar.GetTaskbars().Where(taskbar => new Rectangle(taskbar.Position.X, taskbar.Position.Y, taskbar.Position.Width, taskbar.Position.Height).IntersectsWith(targetRect) && !taskbar.AutoHide)
					.Where(taskbar =>
					{
						var intersection = Rectangle.Intersect(new Rectangle(taskbar.Position.X, taskbar.Position.Y, taskbar.Position.Width, taskbar.Position.Height), targetRect);
						return intersection.Width > 2 || intersection.Height > 2;
					})
					.ToList();

				if (list.Any())
				{
					var workingArea = monitor.WorkingArea;
					targetRect = GetMaximizingArea(targetRect, list.First().Position);
				}

				WindowPlacement.SetLocation(Window, targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height);
			}

			// The flag is set only after the window has moved, so move or resize events raised
			// while repositioning still read it as false and do not call RestoreAtCursor.
			SetIsFakeMaximized(Window, true);
		}

		/// <summary>
		/// Example: with zones at X 0–1920 and 1920–3840, a window of full height from X 1800 to
		/// 2200 overlaps them by 120 and 280 pixels, so the second zone wins.
		/// </summary>
		private Rectangle? FindBestZone(WINDOWPLACEMENT oldPlacement, List<Rectangle> validZones)
		{
			System.Drawing.Rectangle oldWindowRect = new System.Drawing.Rectangle(oldPlacement.normalPosition.Left, oldPlacement.normalPosition.Top, oldPlacement.normalPosition.Right - oldPlacement.normalPosition.Left, oldPlacement.normalPosition.Bottom - oldPlacement.normalPosition.Top);

			List<System.Drawing.Rectangle> matchingZones = validZones.Where(rect => rect.IntersectsWith(oldWindowRect)).ToList();
			if (!matchingZones.Any())
				return null;
			else
				return matchingZones.OrderByDescending(rect => System.Drawing.Rectangle.Intersect(rect, oldWindowRect).Width * System.Drawing.Rectangle.Intersect(rect, oldWindowRect).Height).First();
		}

		/// <summary>
		/// Keeps the largest piece that Subtract returns. Example: target (0,0,1920,1080) minus a
		/// bottom taskbar (0,1040,1920,40) leaves only the piece (0,0,1920,1040).
		/// </summary>
		public static System.Drawing.Rectangle GetMaximizingArea(System.Drawing.Rectangle target, System.Drawing.Rectangle taskbar)
		{
			return Subtract(target, taskbar).OrderBy(rect => rect.Width * rect.Height).Last();
		}

		/// <summary>
		/// Splits the area of the minuend outside the overlap into up to four pieces that do not
		/// overlap one another. The strips above and below span the full width; the strips left and
		/// right span only the overlap's height.
		/// </summary>
		public static IEnumerable<Rectangle> Subtract(System.Drawing.Rectangle minuend, System.Drawing.Rectangle subtrahend)
		{
			var intersection = minuend;
			intersection.Intersect(subtrahend);

			if ((intersection.Width | intersection.Height) == 0)
			{
				// They don't intersect at all, so we can just return outer.
				yield return minuend;
			}
			else
			{
				// A
				int a_height = intersection.Top - minuend.Top;
				if (a_height > 0)
				{
					yield return new Rectangle(minuend.Left, minuend.Top, minuend.Width, a_height);
				}

				// C
				int c_width = intersection.Left - minuend.Left;
				if (c_width > 0)
				{
					yield return new System.Drawing.Rectangle(minuend.Left, intersection.Top, c_width, intersection.Height);
				}

				// B
				int b_width = minuend.Right - intersection.Right;
				if (b_width > 0)
				{
					yield return new System.Drawing.Rectangle(intersection.Right, intersection.Top, b_width, intersection.Height);
				}

				// D
				int d_height = minuend.Bottom - intersection.Bottom;
				if (d_height > 0)
				{
					yield return new System.Drawing.Rectangle(minuend.Left, intersection.Bottom, minuend.Width, d_height);
				}
			}
		}

		private List<Rectangle> GetZones(Monitor monitor)
		{
			List<Rectangle> rects = new List<Rectangle>();
			// The zone count is the aspect ratio divided by 16:9, truncated: 5760×1200 gives
			// 4.8/1.78 ≈ 2.7, so two zones 2880 wide. A monitor narrower than 16:9, such as
			// 1280×1024, gets no zones and falls back to the working area.
			var wide = Math.Truncate(monitor.Bounds.Width / (double)monitor.Bounds.Height / (16d / 9d));
			for (int i = 0; i < wide; i++)
			{
				rects.Add(new Rectangle((int)(monitor.Bounds.X + ((double)monitor.Bounds.Width / wide) * i), monitor.Bounds.Y, (int)((double)monitor.Bounds.Width / wide), monitor.Bounds.Height));
			}

			return rects;
		}

		private void RestoreOldPlacement()
		{
			// The flag is cleared first so that the move caused by SetPlacement is not treated as
			// a drag out of the fake-maximized state.
			SetIsFakeMaximized(Window, false);
			WINDOWPLACEMENT oldPlacement = (WINDOWPLACEMENT)GetFakeMaximizedOldPlacement(Window);
			WindowPlacement.SetPlacement(new WindowInteropHelper(Window).Handle, oldPlacement);
		}

		private void RestoreAtCursor()
		{
			SetIsFakeMaximized(Window, false);
			var position = CursorHelper.GetCursorPosition();
			var oldPlacement = (WINDOWPLACEMENT)GetFakeMaximizedOldPlacement(Window);
			var actualPlacement = WindowPlacement.GetPlacement(new WindowInteropHelper(Window).Handle);
			// Offsets are derived from the cursor against the current rectangle's spans and then
			// applied to the old width and height, so the window comes back at its old size around
			// the cursor.
			var deltaRight = MathExtensions.Offset(actualPlacement.normalPosition.Left, actualPlacement.normalPosition.Right, position.X, true);
			var deltaBottom = MathExtensions.Offset(actualPlacement.normalPosition.Top, actualPlacement.normalPosition.Bottom, position.Y, true);

			var sizedeltax = oldPlacement.normalPosition.Right - oldPlacement.normalPosition.Left;
			var sizedeltay = oldPlacement.normalPosition.Bottom - oldPlacement.normalPosition.Top;
			oldPlacement.normalPosition.Left = (int)(position.X - (sizedeltax * deltaRight));
			oldPlacement.normalPosition.Top = (int)(position.Y - (sizedeltay * deltaBottom));
			oldPlacement.normalPosition.Bottom = oldPlacement.normalPosition.Top + sizedeltay;
			oldPlacement.normalPosition.Right = oldPlacement.normalPosition.Left + sizedeltax;
			WindowPlacement.SetPlacement(new WindowInteropHelper(Window).Handle, oldPlacement);
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowLong")]
		private static extern int GetWindowLong(IntPtr hWnd, int index);

		[DllImport("user32.dll", EntryPoint = "SetWindowLong")]
		private static extern int SetWindowLong(IntPtr hWnd, int index, int newLong);

		private void OnSourceInitialized(object sender, EventArgs e)
		{
			var source = HwndSource.FromHwnd(new WindowInteropHelper(Window).Handle);
			source.AddHook(WndProc);
		}

		private readonly System.Windows.Window window;
		private int scMinimize = 61472;
		private int wmSysCommand = 274;
		private int scMaximize = 61488;
		private int scMaximizeAlt = 61488;
		private int wmEnterSizeMove = 561;
		private int wmMoving = 534;

		#endregion
	}
}
