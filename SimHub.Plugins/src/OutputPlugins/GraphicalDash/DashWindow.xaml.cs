/*
 * Shows one dashboard in a WPF window, either as native content in `host` or as a web page loaded
 * into a browser control from the local web server, and handles its overlay behaviour. In
 * transparent mode a 5 ms mouse timer polls the cursor and switches Win32 click-through so only
 * the title controls take input. A 1 s refresh timer fades the controls out after two idle
 * seconds, and `MouseMove` fades them back in. Plugin messages appear in an animated overlay
 * unless the dash draws them itself. Toggling transparency builds a replacement window, hands it
 * the same model, raises `OnReplaceWindow` and closes this one without stopping the model.
 */
using GameReaderCommon;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.UI;
using SimHub.Plugins.UI.Scaling;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using TaltaZa.WPF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public partial class DashWindow : Window, IClickThroughWindows
	{
		/// <summary>
		/// Set only in web mode and null otherwise; the action buttons, `debug_Click` and
		/// `DashWindow_Closing` test for null to skip browser calls.
		/// </summary>
		private ICWebBrowser Browser;
		/// <summary>
		/// The last opacity animation started on the message overlay, cleared by `Da_Completed`
		/// once a fade-out ends.
		/// </summary>
		private DoubleAnimation daOverlay;
		/// <summary>
		/// The dashboard model that `GetEditorModel` returns in web mode; `OnRenderSizeChanged`
		/// also reads its base size for the aspect ratio.
		/// </summary>
		public EditorModel model;

		public DashWindow(string dashname, bool transparency, bool web, ICWebBrowser browserinstance = null)
		{
			StickyMonitorHelper = new SolnoLio.StickyMonitorHelper(this);

			InitializeComponent();
			// The overlay starts hidden at opacity 0, so the first message fades in from nothing.
			MessageOverlay.Opacity = 0;

			MessageOverlay.Visibility = Visibility.Hidden;
			IsWeb = web;
			Closing += DashWindow_Closing;
			if (web)
			{
				browser.Visibility = Visibility.Visible;
				StateChanged += DashWindowWeb_StateChanged;
				if (browserinstance != null)
					Browser = browserinstance;
				else
				{
					// A browser passed in by the caller is used as it is; only a browser from the
					// factory gets the pixel-snapping settings here.
					Browser = CWebBrowserFactory.GetInstance(transparency);
					Browser.SnapsToDevicePixels = true;
					Browser.UseLayoutRounding = true;
				}

				// Remove the browser if it already has a parent (usefull for pooled instance)
				if ((Browser as FrameworkElement).Parent != null)
				{
					((Browser as FrameworkElement).Parent as Grid).Children.Remove(Browser as FrameworkElement);
				}

				// The browser is detached from any previous Grid above, because an element can
				// have only one parent.
				browserContainer.Children.Add(Browser as FrameworkElement);
				LoadWebDash(dashname);
				// This handler runs after every page load, so each reload removes the `controls2`
				// element again and re-reads the cookie into `ClientId` on a background task.
				Browser.LoadEnd += (sender, args) =>
				{
					Browser.ExecuteJavaScriptAsync("$('#controls2').remove();");
					Task.Run(async () =>
					{
						ClientId = await Browser.ReadCookie();

					});

				};
			}


			// Drives the idle auto-hide of the controls; the weak handler keeps the timer's `Tick`
			// from holding a strong reference to the window.
			RefreshWorker = new DispatcherTimer();
			RefreshWorker.Interval = TimeSpan.FromSeconds(1);
			WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(RefreshWorker, "Tick", RefreshWorker_Tick);
			RefreshWorker.IsEnabled = true;

			MouseLeave += (a, e) =>
			{
				CloseControls();
			};
			MouseMove += DashWindow_MouseMove;
			Loaded += DashWindow_Loaded;
			Unloaded += DashWindow_UnLoaded;
			// WPF accepts this only before the window is shown, which holds inside the
			// constructor.
			AllowsTransparency = transparency;
			if (transparency)
			{
				transparent = true;
				// Alpha 1 rather than 0 keeps the otherwise invisible background receiving mouse
				// input on a layered window.
				Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
				btnTopMost.Visibility = Visibility.Hidden;
				if (AllowsTransparency) Topmost = true;
				bottomControls.Visibility = System.Windows.Visibility.Hidden;
			}

		}

		/// <summary>
		/// Loads an empty page first, then the dash URL with the escaped name in the fragment,
		/// followed by pipe-separated flags; for example "My Dash" gives
		/// `/Dash#My%20Dash|overlay|nocontrols|nomessages`.
		/// </summary>
		private void LoadWebDash(string dashname)
		{
			var args = "|overlay|nocontrols|nomessages";

			Browser.Load(string.Empty);
			Browser.Load("http://127.0.0.1:" + GraphicalDashPlugin.WebPort + "/Dash#" + Uri.EscapeDataString(dashname) + args);
			Browser.Background = System.Windows.Media.Brushes.Transparent;

			DashName = dashname;
		}

		/// <summary>
		/// A hit test in screen coordinates: the left and top edges are exclusive and the right and
		/// bottom edges inclusive. For an element at (100,50) sized 40x20, (140,70) counts and
		/// (100,60) does not. Returns false before the window has a presentation source or if
		/// `PointToScreen` throws.
		/// </summary>
		public bool IsControlHovered(FrameworkElement elt, Point cursor)
		{
			try
			{
				if (PresentationSource.FromVisual(this) != null)
				{
					var p1 = elt.PointToScreen(new Point(0, 0));
					return (cursor.X > p1.X && cursor.Y > p1.Y && cursor.X <= p1.X + elt.ActualWidth && cursor.Y <= p1.Y + elt.ActualHeight);
				}

			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Whether the cursor was inside the window bounds at the previous poll; only a change in
		/// this value shows or closes the controls.
		/// </summary>
		bool controlWasHovered = false;
		/// <summary>
		/// A click-through window receives no WPF mouse events, so the cursor is polled here. The
		/// timer is paused during the pass and re-enabled at the end, so each 5 ms interval counts
		/// from the end of the previous pass.
		/// </summary>
		private void MouseTimer_Tick(object sender, EventArgs e)
		{
			mouseTimer.IsEnabled = false;

			var enableTransparency = true;
			// Only an explicit false on the dashboard turns click-through off; with no model or no
			// dashboard it stays enabled.
			if (GetEditorModel()?.Dashboard?.EnableClickThroughOverlay == false)
			{
				enableTransparency = false;
			}

			var isHover = false;

			var newP = GetCursorPosition();
			if (transparent)
			{
				// The window bounds are checked only when the cursor has moved, so a still cursor
				// causes no repeated show or close calls.
				if (!oldP.Equals(newP))
				{
					if ((newP.X > this.Left && newP.Y > this.Top && newP.X <= this.Left + this.Width && newP.Y <= this.Top + this.Height))
					{

						// Entering the window reuses the `MouseMove` handler, with null arguments,
						// to show the controls.
						if (!controlWasHovered)
							DashWindow_MouseMove(sender, null);

						controlWasHovered = true;
					}
					else
					{
						if (controlWasHovered)
							CloseControls();

						controlWasHovered = false;
					}
				}

				isHover = IsControlHovered(titlecontrols, newP);
				// Click-through is turned off while the title controls are hovered, while the
				// dashboard disables it, or during placement mode; otherwise it is turned on. The
				// Win32 call is made only when `IsClickThrough` is null or differs from the wanted
				// state.
				if (isHover || !enableTransparency || OverlayPlacementMode)
				{
					if (IsClickThrough == null || IsClickThrough == true)
					{
						WindowsServices.SetWindowExTransparent(new WindowInteropHelper(this).Handle, false, this);
					}
				}
				else if (!isHover)
				{
					if (IsClickThrough == null || IsClickThrough == false)
					{
						WindowsServices.SetWindowExTransparent(new WindowInteropHelper(this).Handle, true, this);
					}
				}
				oldP = newP;
			}

			mouseTimer.IsEnabled = true;
		}

		/// <summary>
		/// Swaps the web dash: loads the model from the item's file, points the browser at the
		/// item's `Code` and reloads.
		/// </summary>
		internal void LoadWebModel(GraphicalDashItem graphicalDashItem)
		{
			model = EditorModel.LoadFromFile(graphicalDashItem.Path, null, false);
			LoadWebDash(graphicalDashItem.Code);
			Browser.Reload();
		}
		/// <summary>
		/// A null background is not hit-testable in WPF, so when the window is maximized clicks on
		/// `mover` reach what lies beneath; a transparent brush catches them.
		/// </summary>
		private void DashWindowWeb_StateChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Maximized)
			{
				mover.Background = null;
			}
			else
			{
				mover.Background = Brushes.Transparent;
			}
		}

		/// <summary>
		/// Undoes what `DashWindow_Loaded` sets up, so repeated load and unload cycles leave no
		/// timer or subscription behind.
		/// </summary>
		private void DashWindow_UnLoaded(object sender, RoutedEventArgs e)
		{
			if (mouseTimer != null)
			{
				mouseTimer.Stop();
				WeakEventManager<DispatcherTimer, EventArgs>.RemoveHandler(mouseTimer, "Tick", MouseTimer_Tick);
				mouseTimer = null;
			}

			GraphicalDashPlugin.Instance.MessageChanged -= Instance_MessageChanged;
		}

		/// <summary>
		/// The timer is always created so that `Unloaded` finds it, but it runs only in transparent
		/// mode. The window handle exists by this point, which the click-through call needs.
		/// </summary>
		private void DashWindow_Loaded(object sender, RoutedEventArgs e)
		{
			mouseTimer = new DispatcherTimer();
			mouseTimer.Interval = TimeSpan.FromMilliseconds(5);
			WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(mouseTimer, "Tick", MouseTimer_Tick);
			if (transparent)
			{
				WindowsServices.SetWindowExTransparent(new WindowInteropHelper(this).Handle, true, this);
				mouseTimer.IsEnabled = true;
			}

			GraphicalDashPlugin.Instance.MessageChanged += Instance_MessageChanged;
		}
		/// <summary>
		/// The Win32 index of the extended window style, and the no-activate style bit that
		/// `OnActivated` adds to it.
		/// </summary>
		private const int GWL_EXSTYLE = (-20);
		private const int WS_EX_NOACTIVATE = 0x08000000;

		[DllImport("user32.dll")]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

		[DllImport("user32.dll")]
		public static extern int GetWindowLong(IntPtr hWnd, int nIndex);
		/// <summary>
		/// Set by the constructor when the window is created with transparency; it gates cursor
		/// polling, click-through and dragging.
		/// </summary>
		public bool transparent = false;
		/// <summary>
		/// The cursor position, in screen pixels, seen at the previous poll.
		/// </summary>
		private Point oldP;

		/// <summary>
		/// Matches the Win32 POINT layout that `GetCursorPos` fills; the implicit conversion yields
		/// a WPF `Point` in screen pixels.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int X;
			public int Y;

			public static implicit operator Point(POINT point)
			{
				return new Point(point.X, point.Y);
			}
		}


		[DllImport("user32.dll")]
		public static extern bool GetCursorPos(out POINT lpPoint);

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new FakeWindowsPeer(this);
		}

		protected override void OnGotFocus(RoutedEventArgs e)
		{
			base.OnGotFocus(e);
			ScaledMetroWindow.RemoveAutomationClients(this);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			ScaledMetroWindow.RemoveAutomationClients(this);
			base.OnClosing(e);
		}

		public TaltaZa.WPF.WINDOWPLACEMENT GetPlacement()
		{
			var handle = new WindowInteropHelper(this).Handle;
			var placement = TaltaZa.WPF.WindowPlacement.GetPlacement(handle);

			return placement;
		}
		public static readonly DependencyProperty OverlayTitleProperty = DependencyProperty.Register("OverlayTitle", typeof(string), typeof(DashWindow), new PropertyMetadata(""));

		public string OverlayTitle
		{
			get { return (string)GetValue(OverlayTitleProperty); }
			set { SetValue(OverlayTitleProperty, value); }
		}

		/// <summary>
		/// After each activation, ORs `WS_EX_NOACTIVATE` into the current extended style and keeps
		/// the other bits, so later clicks do not make the window the foreground window.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			var helper = new WindowInteropHelper(this);
			SetWindowLong(helper.Handle, GWL_EXSTYLE, GetWindowLong(helper.Handle, GWL_EXSTYLE) | WS_EX_NOACTIVATE);
		}

		/// <summary>
		/// The last known click-through state, or null when unknown; `MouseTimer_Tick` compares
		/// against it before each Win32 call.
		/// </summary>
		public bool? IsClickThrough
		{
			get;
			set;
		}
		public static Point GetCursorPosition()
		{
			POINT w32Mouse;
			GetCursorPos(out w32Mouse);
			return w32Mouse;
		}
		/// <summary>
		/// These write-only setters use Collapsed, so a hidden button also frees its layout space.
		/// </summary>
		public bool ShowMaximize
		{
			set
			{
				btnMaximize.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public bool ShowCloseButton
		{
			set
			{
				btnClose.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public bool ShowOverlayToggle
		{
			set
			{
				btnTransparency.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}
		public bool ShowTopMost
		{
			set
			{
				btnTopMost.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
			}
		}

		/// <summary>
		/// While true, the window stays non-click-through, can be dragged even when transparent,
		/// and ignores double-click maximize.
		/// </summary>
		public static readonly DependencyProperty OverlayPlacementModeProperty =
			DependencyProperty.Register("OverlayPlacementMode", typeof(bool), typeof(DashWindow),
			new PropertyMetadata(false, OverlayPlacementModeChanged));

		public bool OverlayPlacementMode
		{
			get { return (bool)GetValue(OverlayPlacementModeProperty); }
			set { SetValue(OverlayPlacementModeProperty, value); }
		}

		private static void OverlayPlacementModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}

		/// <summary>
		/// Logs when the garbage collector finalizes the window.
		/// </summary>
		~DashWindow()
		{
			Logging.Current.Info("Window destroyed");
		}

		/// <summary>
		/// True while the controls are shown or fading in. `CloseControls` and
		/// `DashWindow_MouseMove` flip it, so each fade runs once per change.
		/// </summary>
		bool controlsstate = true;

		/// <summary>
		/// Runs the update on the dispatcher and blocks the raising thread with `Wait` until it
		/// finishes. When the overlay is shown, the progress value is Current/(Max-Min)*100; for
		/// example, 30 of 0..60 gives 50.
		/// </summary>
		private void Instance_MessageChanged(object sender, PluginMessageEventArgs e)
		{
			Dispatcher.InvokeAsync(() =>
			{
				if (e != null)
				{
					// With on-dash messaging enabled globally and by the dashboard, the dash draws
					// the message itself, so no overlay is shown. A null e always falls through to
					// the hide branch below.
					if (GraphicalDashPlugin.Instance.Settings.EnableOnDashMessaging && GetEditorModel()?.Dashboard.EnableOnDashboardMessaging == true)
					{
						return;
					}
				}

				// With no model, the null-coalescing fallback treats the dash as an overlay.
				if (e != null && (GetEditorModel()?.Dashboard.IsOverlay ?? true))
				{
					MessageOverlay.Visibility = Visibility.Visible;
					if (e != null && e.CurrentValue != null && e.MaxValue != null && e.MinValue != null)
					{
						double value = ((double)e.CurrentValue) / (((double)e.MaxValue) - ((double)e.MinValue)) * 100;
						pbmessage.Value = value;
						pbmessage.Visibility = Visibility.Visible;
					}
					else
					{
						pbmessage.Visibility = Visibility.Collapsed;
					}

					lblMesageTitle.Content = e?.MessageTitle;
					lblMesageValue.Content = e?.Value;

					// The new animation replaces any running one on the overlay and starts from
					// the tracked or current opacity, so a fade-in that interrupts a fade-out
					// continues without a jump.
					DoubleAnimation da = new DoubleAnimation();
					da.From = daOverlay?.GetValue(OpacityProperty) as double? ?? MessageOverlay.Opacity;
					MessageOverlay.BeginAnimation(OpacityProperty, null);
					da.To = 1.0;
					da.Duration = new Duration(TimeSpan.FromSeconds(0.2));
					MessageOverlay.BeginAnimation(OpacityProperty, da);
					daOverlay = da;
				}
				else
				{
					// A fade-out leaves `Visibility` as Visible at opacity 0, and `Da_Completed`
					// then drops the tracked animation.
					DoubleAnimation da = new DoubleAnimation();
					da.Completed += Da_Completed;
					da.From = daOverlay?.GetValue(OpacityProperty) as double? ?? MessageOverlay.Opacity;
					da.To = 0;
					da.Duration = new Duration(TimeSpan.FromSeconds(0.2));
					MessageOverlay.BeginAnimation(OpacityProperty, da);
					daOverlay = da;
				}
			}).Wait();
		}

		private void Da_Completed(object sender, EventArgs e)
		{
			daOverlay = null;
		}

		/// <summary>
		/// Fades the controls to 0 over 0.4 s at 30 fps and hides the cursor. The guard means
		/// repeated calls from mouse leave, the refresh timer and polling start only one animation.
		/// </summary>
		void CloseControls()
		{
			if (controlsstate)
			{
				controlsstate = false;
				CloseAnimation = new DoubleAnimation();
				CloseAnimation.From = controls.Opacity;
				CloseAnimation.To = 0;
				CloseAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.4));
				Timeline.SetDesiredFrameRate(CloseAnimation, 30);
				controls.BeginAnimation(OpacityProperty, CloseAnimation);
				Cursor = Cursors.None;
			}
		}

		/// <summary>
		/// Rescales the controls and shows the bottom bar only for non-transparent windows whose
		/// dashboard asks for on-screen controls. Records `lastMove` for the idle timer and fades
		/// the controls in to 0.8 if they are hidden.
		/// </summary>
		private void DashWindow_MouseMove(object sender, MouseEventArgs e)
		{

			ScaleControls();

			bottomControls.Visibility = GetEditorModel().Dashboard.ShowOnScreenControls && !AllowsTransparency ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

			lastMove = DateTime.Now;
			if (!controlsstate)
			{
				controlsstate = true;
				Cursor = null;
				controls.Opacity = 0.01;
				DoubleAnimation da = new DoubleAnimation();
				da.From = controls.Opacity;
				da.To = 0.8;
				da.Duration = new Duration(TimeSpan.FromSeconds(0.25));
				Timeline.SetDesiredFrameRate(da, 30);
				controls.BeginAnimation(OpacityProperty, da);
			}
		}
		/// <summary>
		/// Web windows keep the model in the `model` field; native windows read it from the
		/// DataContext of the `host` content.
		/// </summary>
		public EditorModel GetEditorModel()
		{
			if (IsWeb)
			{
				return model;
			}
			else
			{
				return (host.Content as FrameworkElement).DataContext as EditorModel;
			}
		}

		public void WatchForUpdates()
		{
			if (!IsWeb && host.DataContext != null)
			{
				(host.DataContext as EditorModel).WatchForUpdates();
			}
		}

		DateTime lastMove;
		DispatcherTimer mouseTimer = null;
		/// <summary>
		/// The timer is stopped during the check and restarted afterwards, even after a logged
		/// error. Controls still visible more than 2 s after the last move are closed; a move at t
		/// followed by a tick at t+2.5 s closes them.
		/// </summary>
		private void RefreshWorker_Tick(object sender, EventArgs e)
		{
			RefreshWorker.Stop();
			try
			{
				if (controls.Opacity > 0 && lastMove.AddSeconds(2) < DateTime.Now)
				{
					CloseControls();
				}
			}
			catch (Exception ec) { Logging.Current.Error(ec.ToString()); }
			RefreshWorker.Start();
		}

		/// <summary>
		/// The model is stopped unless it was handed to a replacement window (`donotstopmodel`),
		/// and the browser is disposed.
		/// </summary>
		private void DashWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			RefreshWorker.Stop();
			WeakEventManager<DispatcherTimer, EventArgs>.RemoveHandler(RefreshWorker, "Tick", RefreshWorker_Tick);
			if (!donotstopmodel)
				GetEditorModel().Stop();
			if (Browser != null)
				Browser.Dispose();
		}

		public DispatcherTimer RefreshWorker
		{
			get;
			private set;
		}

		/// <summary>
		/// When true, `OnRenderSizeChanged` leaves the size alone instead of enforcing the
		/// dashboard's aspect ratio.
		/// </summary>
		public bool SelfResizing
		{
			get;
			set;
		}

		public DoubleAnimation CloseAnimation
		{
			get;
			private set;
		}

		/// <summary>
		/// The state from before maximizing, which `SwitchMaximize` restores.
		/// </summary>
		WindowState oldWindowState = WindowState.Normal;
		/// <summary>
		/// Set on the old window when `transparency_Click` replaces it.
		/// </summary>
		public bool IsReopening
		{
			get;
			private set;
		}
		public string DashName
		{
			get;
			private set;
		}

		/// <summary>
		/// A double-click toggles maximize when the button is visible and placement mode is off. A
		/// single press drags a non-maximized window, but a transparent window can be dragged only
		/// in placement mode.
		/// </summary>
		private void StackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
			{
				if (!OverlayPlacementMode && btnMaximize.Visibility == Visibility.Visible)
				{
					SwitchMaximize();
					e.Handled = true;
				}
			}
			else
			if (e.ClickCount == 1 && e.LeftButton == MouseButtonState.Pressed && WindowState != WindowState.Maximized)
			{
				if (OverlayPlacementMode || !transparent)
					DragMove();
			}

		}

		/// <summary>
		/// Remembers the state before maximizing, and switches the `mover` background between null
		/// and transparent as `DashWindowWeb_StateChanged` does.
		/// </summary>
		internal void SwitchMaximize()
		{
			if (WindowState != WindowState.Maximized)
			{
				oldWindowState = WindowState;
				WindowState = WindowState.Maximized;
				mover.Background = null;    // Double click
				this.UpdateLayout();
			}
			else
			{
				WindowState = oldWindowState;
				mover.Background = Brushes.Transparent; // Double click
			}
		}

		/// <summary>
		/// Does not record `oldWindowState`, so a later `SwitchMaximize` restores whatever state
		/// that field last held.
		/// </summary>
		public void SetFullScreen()
		{
			WindowState = WindowState.Maximized;
			titlecontrols.Background = null;
		}
		/// <summary>
		/// In the Normal state, keeps the dashboard's base aspect ratio. With an 800x480 base
		/// (ratio about 1.667), a new width of 1000 sets the height to 600, and a new height of 300
		/// sets the width to 500. The resize that follows computes the same size, so it settles.
		/// </summary>
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			var model = this.model.Dashboard;
			var ratio = (double)model.BaseWidth / (double)model.BaseHeight;
			if (WindowState == WindowState.Normal && !SelfResizing)
			{
				if (sizeInfo.WidthChanged)
					this.Height = sizeInfo.NewSize.Width / ratio;
				else
					this.Width = sizeInfo.NewSize.Height * ratio;
			}

			if (browser != null)
				browser.Width = Math.Min(Width, browser.ActualHeight * ratio);
		}

		/// <summary>
		/// Each action button forwards the command to a native model when one is set and, in web
		/// mode, triggers the matching action by numeric id and name in the page; 7 is NextScreen,
		/// 6 PreviousScreen, and 1 to 4 are ActionA to ActionD.
		/// </summary>
		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.NextScreen);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(7, 'NextScreen');");
			}
		}

		private void btnPrevious_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.PreviousScreen);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(6, 'PreviousScreen');");
			}
		}

		private void btnActionA_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.ActionA);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(1, 'ActionA');");
			}
		}

		private void btnActionB_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.ActionB);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(2, 'ActionB');");
			}
		}

		private void btnActionC_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.ActionC);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(3, 'ActionC');");
			}
		}

		private void btnActionD_Click(object sender, RoutedEventArgs e)
		{
			if (host.DataContext != null)
			{
				(host.DataContext as EditorModel).Instance_CommandReceived(DashActions.ActionD);
			}

			if (Browser != null)
			{
				Browser.ExecuteJavaScriptAsync("window.simhub.client.actionTriggered(4, 'ActionD');");
			}
		}

		public bool IsWeb
		{
			get;
			private set;
		}

		public string ClientId
		{
			get;
			set;
		}

		public System.Windows.Forms.Screen CurrentMonitor { get; private set; }
		public string CurrentMonitorName { get; private set; }

		public SolnoLio.StickyMonitorHelper StickyMonitorHelper { get; }

		private void TitleBarMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed && WindowState != WindowState.Maximized)
			{
				var window = this;

				if (window.WindowState == WindowState.Maximized)
				{
					// this works around a (seemingly undocumented) problem with dragging when maximized
					window.BeginInit();
					var titleBarHeight = 40d;
					var pos = e.MouseDevice.GetPosition(window);
					var w1 = Math.Max(window.ActualWidth - 2 * titleBarHeight, titleBarHeight);
					window.WindowState = WindowState.Normal;
					var w2 = Math.Max(window.ActualWidth - 2 * titleBarHeight, titleBarHeight);
					window.Left = (pos.X - titleBarHeight) * (1 - w2 / w1);
					window.Top = -7;
					window.EndInit();
					window.DragMove();
				}
			}
		}

		private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Raised by `transparency_Click` with the old and new windows before the old one closes.
		/// </summary>
		public event ReplaceWindowDelegate OnReplaceWindow;

		public delegate void ReplaceWindowDelegate(DashWindow oldwindow, DashWindow newwindow);

		/// <summary>
		/// Builds a window with the opposite transparency, copies owner, title, topmost, state,
		/// DataContext and model, and sets `donotstopmodel` so closing this window leaves the
		/// shared model running. Placement is applied on `Loaded`, and a native model is restarted
		/// once the new window is shown.
		/// </summary>
		private void transparency_Click(object sender, RoutedEventArgs e)
		{
			var nw = new DashWindow(DashName, !AllowsTransparency, IsWeb);
			nw.Owner = Owner;
			var oldPlacement = TaltaZa.WPF.WindowPlacement.GetLocation(this);
			nw.Title = Title;
			nw.Topmost = Topmost;
			nw.WindowState = WindowState;
			IsReopening = true;
			nw.DataContext = DataContext;
			nw.model = model;
			donotstopmodel = true;
			OnReplaceWindow?.Invoke(this, nw);
			Close();
			if (nw.WindowState == WindowState.Maximized)
			{
				// To force app switching and avoid unwanted behaviors
				nw.ShowActivated = true;
			}
			nw.Loaded += (s2, e2) =>
			{
				TaltaZa.WPF.WindowPlacement.SetLocation(nw, oldPlacement);
			};
			nw.Show();


			// `AllowsTransparency` still describes this old window, so the new, transparent window
			// is made topmost.
			if (!AllowsTransparency)
				nw.Topmost = true;

			if (!IsWeb)
				(nw.DataContext as EditorModel).Start();
		}

		/// <summary>
		/// Tells `DashWindow_Closing` not to stop the model, because a replacement window now owns
		/// it.
		/// </summary>
		bool donotstopmodel = false;

		/// <summary>
		/// Below 300 px of width the controls shrink in proportion, the title controls to at least
		/// 0.5 and the bottom controls to at least 0.2. At 120 px both get 0.4; at 45 px they get
		/// 0.5 and 0.2.
		/// </summary>
		private void ScaleControls()
		{
			var ratio = 1.0;
			var scaleLimit = 300.0;
			if (this.ActualWidth < scaleLimit)
			{
				ratio = Math.Max(0.5, ((this.ActualWidth) / scaleLimit));
			}

			(titlecontrols.LayoutTransform as ScaleTransform).ScaleX = ratio;
			(titlecontrols.LayoutTransform as ScaleTransform).ScaleY = ratio;

			if (this.ActualWidth < scaleLimit)
			{
				ratio = Math.Max(0.2, ((this.ActualWidth) / scaleLimit));
			}
			(bottomControls.LayoutTransform as ScaleTransform).ScaleX = ratio;
			(bottomControls.LayoutTransform as ScaleTransform).ScaleY = ratio;

		}
		private void btnMaximize_Click(object sender, RoutedEventArgs e)
		{
			SwitchMaximize();
		}

		private void bottomControls_MouseEnter(object sender, MouseEventArgs e)
		{
			bottom2.Margin = new Thickness(-20, 0, 0, -20);
		}

		/// <summary>
		/// Moves `bottom2` 348 units to the left when the pointer leaves, and back to -20 on enter.
		/// </summary>
		private void bottomControls_MouseLeave(object sender, MouseEventArgs e)
		{
			bottom2.Margin = new Thickness(-348, 0, 0, -20);
		}

		/// <summary>
		/// Both events pass this window as sender and as argument.
		/// </summary>
		public event EventHandler<DashWindow> CloseOverlayClicked;
		public event EventHandler<DashWindow> StopOverlayEditClicked;

		private void btnOverlayClose_Click(object sender, RoutedEventArgs e)
		{
			CloseOverlayClicked?.Invoke(this, this);
		}

		private void btnOverlayStopEditLayout_Click(object sender, RoutedEventArgs e)
		{
			StopOverlayEditClicked?.Invoke(this, this);
			Activate();
			// Switching Topmost on and then off brings the window to the front without leaving it
			// always on top.
			Topmost = true;
			Topmost = false;
			this.Focus();
		}

		private void debug_Click(object sender, RoutedEventArgs e)
		{
			if (Browser != null)
				Browser.ShowDevTools();
		}

		public bool IsFromLayoutManager { get; internal set; }
		public System.Windows.Forms.Screen TargetScreen { get; internal set; }
	}


}
