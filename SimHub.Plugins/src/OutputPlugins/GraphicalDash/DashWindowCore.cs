/*
 * Hosts a WPF dashboard window that remembers its last windowed rectangle, switches to and from
 * fullscreen, and follows its monitor when the display layout changes. Setting IsFullScreen first
 * runs a coerce callback, which saves the windowed location, tracks the monitor and sets taskbar
 * visibility. A change callback then applies fullscreen or restores LastPlacement. Moves the
 * window makes by itself are wrapped in SelfPlacement, so the location and size events they raise
 * do not overwrite LastPlacement. Initial placement runs once, on SourceInitialized, from the
 * WindowPositionSettings given to the constructor.
 */
using SimHub.Plugins.ScreenCapture;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using TaltaZa;
using TaltaZa.MonitorExtendedInfos;
using TaltaZa.WPF;
using TaltaZa.WPF.WindowHelper;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
	public class DashWindowCore : DashWindowBase
	{
		/// <summary>
		/// Created when fullscreen is entered; disposed and nulled when fullscreen is left or the
		/// window closes.
		/// </summary>
		private TaskbarTopMostHelper currentTaskBar;
		private WindowPositionSettings initialPositionSettings;
		/// <summary>
		/// The monitor the window was on when fullscreen was entered; it is matched against the
		/// attached monitors after each layout change.
		/// </summary>
		private Monitor lastFullScreenMonitor;
		/// <summary>
		/// Set only when transparency is on, since that forces Topmost to true; it keeps the
		/// TopMost value that was asked for, so the saved settings report it instead of the forced
		/// one.
		/// </summary>
		private bool? requestedNonTransparentPlacement;
		/// <summary>
		/// False until the first SelfPlacement ends and during each one, so that SaveLastLocation
		/// ignores events caused by the window's own moves unless forced.
		/// </summary>
		private bool selfPlacementDone;
		/// <summary>
		/// IsFullScreenChanging is a coerce callback, so it sees the new value while the old one is
		/// still stored; IsFullScreenChanged runs after the value is stored.
		/// </summary>
		public static readonly DependencyProperty IsFullScreenProperty = DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(DashWindowCore), new FrameworkPropertyMetadata(false, IsFullScreenChanged, IsFullScreenChanging));
		public static readonly DependencyProperty LastPlacementProperty = DependencyProperty.Register("LastPlacement", typeof(Rect), typeof(DashWindowCore), new PropertyMetadata());
		/// <summary>
		/// A change here updates taskbar visibility at once; ShowInTaskbarNormal has no callback
		/// and only takes effect at the next fullscreen transition.
		/// </summary>
		public static readonly DependencyProperty ShowInTaskBarFullscreenProperty = DependencyProperty.Register("ShowInTaskBarFullscreen", typeof(bool), typeof(DashWindowCore), new PropertyMetadata(true, delegate(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DashWindowCore)d).UpdateTaskbarState();
		}));
		public static readonly DependencyProperty ShowInTaskbarNormalProperty = DependencyProperty.Register("ShowInTaskbarNormal", typeof(bool), typeof(DashWindowCore), new PropertyMetadata(true));
		public DashWindowCore() : this(true, false)
		{
		}

		public DashWindowCore(bool noActivate, bool closeOnMonitorLoss) : base(noActivate)
		{
			this.CloseOnMonitorLoss = closeOnMonitorLoss;
			base.LocationChanged += delegate(object s, EventArgs e)
			{
				this.SaveLastLocation();
			};
			base.SizeChanged += delegate(object s, SizeChangedEventArgs e)
			{
				this.SaveLastLocation();
			};
			base.StateChanged += delegate(object s, EventArgs e)
			{
				this.UpdateTaskbarState();
			};
			base.Closing += delegate(object s, System.ComponentModel.CancelEventArgs e)
			{
				// The location is saved before the monitor handler and the taskbar helper are
				// released.
				this.SaveLastLocation();
				MonitorHelper.Instance.LayoutChanged -= this.Monitor_LayoutChanged;
				this.ReleaseTaskbar();
			};
		}

		public DashWindowCore(WindowPositionSettings positionSettings, int? initialWidth, int? initialHeight) : this(positionSettings.NoWindowActivate, positionSettings.CloseOnMonitorLoss)
		{
			if (initialHeight.HasValue && initialWidth.HasValue)
			{
				base.Width = initialWidth.Value;
				base.Height = initialHeight.Value;
			}
			this.initialPositionSettings = positionSettings;
			// A null AllowTransparency counts as false.
			this.AllowsTransparency = positionSettings.AllowTransparency.GetValueOrDefault();
			// A transparent window is always made topmost, whatever TopMost says.
			base.Topmost = base.AllowsTransparency || positionSettings.TopMost;
			if (this.initialPositionSettings.TargetScreen != null)
			{
				Rectangle bounds = this.initialPositionSettings.TargetScreen.Bounds;
				// Opens 100 pixels inside the target screen, so the window is on that screen
				// before SourceInitialized sizes it.
				base.Left = bounds.Left + 100;
				base.Top = bounds.Top + 100;
			}
			this.requestedNonTransparentPlacement = (base.AllowsTransparency ? new bool?(positionSettings.TopMost) : null);
			this.SourceInitialized += this.DashWindowCore_SourceInitialized;
		}

		public event EventHandler LastPlacementChanged;
		public bool CloseOnMonitorLoss { get; }

		public bool IsFullScreen
		{
			get
			{
				return (bool)base.GetValue(IsFullScreenProperty);
			}

			set
			{
				base.SetValue(IsFullScreenProperty, value);
			}
		}

		public Rect LastPlacement
		{
			get
			{
				return (Rect)base.GetValue(LastPlacementProperty);
			}

			set
			{
				base.SetValue(LastPlacementProperty, value);
			}
		}

		public bool MonitorLost { get; private set; }

		public bool ShowInTaskBarFullscreen
		{
			get
			{
				return (bool)base.GetValue(ShowInTaskBarFullscreenProperty);
			}

			set
			{
				base.SetValue(ShowInTaskBarFullscreenProperty, value);
			}
		}

		public bool ShowInTaskbarNormal
		{
			get
			{
				return (bool)base.GetValue(ShowInTaskbarNormalProperty);
			}

			set
			{
				base.SetValue(ShowInTaskbarNormalProperty, value);
			}
		}

		public WindowPositionSettings GetWindowPositionSettings()
		{
			// TopMost falls back to the actual Topmost only when no requested value was kept.
			return new WindowPositionSettings
			{
				IsFullScreen = this.IsFullScreen,
				Position = this.LastPlacement,
				TopMost = this.requestedNonTransparentPlacement.GetValueOrDefault(base.Topmost),
				AllowTransparency = base.AllowsTransparency,
				NoWindowActivate = base.IsNoActivateWindow,
				CloseOnMonitorLoss = this.CloseOnMonitorLoss
			};
		}

		public virtual void OnFullScreenChanged()
		{
		}

		public virtual void OnFullScreenChanging(bool newState)
		{
		}

		public virtual void OnInitialPlacementDone()
		{
		}

		private static void IsFullScreenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DashWindowCore w = d as DashWindowCore;
			w.SelfPlacement(delegate
			{
				// Leaving fullscreen restores the windowed rectangle that was saved before
				// fullscreen was entered. Topmost is then set to true and returned to its previous
				// value.
				FullScreenHelper.SetFullscreen(w, w.IsFullScreen);
				if (!w.IsFullScreen)
				{
					w.SetLocation(w.LastPlacement);
				}
				bool topmost = w.Topmost;
				w.Topmost = true;
				w.Topmost = topmost;
			});
			if (w.IsFullScreen)
			{
				w.CaptureTaskbar();
			}
			w.OnFullScreenChanged();
		}

		/// <summary>
		/// Returns the value unchanged. Setting the same value again skips the transition branches
		/// but still reapplies ShowInTaskbar.
		/// </summary>
		private static object IsFullScreenChanging(DependencyObject d, object baseValue)
		{
			DashWindowCore w = d as DashWindowCore;
			if (baseValue is bool b)
			{
				if (b && !w.IsFullScreen)
				{
					// This has to happen here, because SaveLastLocation does nothing once
					// IsFullScreen is true.
					w.SaveLastLocation();
					w.OnFullScreenChanging(true);
					w.lastFullScreenMonitor = MonitorHelper.FromWindow(w);
					MonitorHelper.Instance.LayoutChanged += w.Monitor_LayoutChanged;
				}
				else if (!b && w.IsFullScreen)
				{
					w.ReleaseTaskbar();
					MonitorHelper.Instance.LayoutChanged -= w.Monitor_LayoutChanged;
					w.OnFullScreenChanging(false);
				}
				if (b)
				{
					w.ShowInTaskbar = w.ShowInTaskBarFullscreen;
				}
				else
				{
					w.ShowInTaskbar = w.ShowInTaskbarNormal;
				}
			}
			return baseValue;
		}

		private void CaptureTaskbar()
		{
			this.currentTaskBar = new TaskbarTopMostHelper(this);
		}

		/// <summary>
		/// Runs once, because the handler unsubscribes itself.
		/// </summary>
		private void DashWindowCore_SourceInitialized(object sender, EventArgs e)
		{
			this.SelfPlacement(delegate
			{
				this.SourceInitialized -= this.DashWindowCore_SourceInitialized;
				if (this.initialPositionSettings.TargetScreen != null)
				{
					// A 1920x1080 screen at the origin gives a windowed rectangle of 1152x648 at
					// (100,100), which is saved as LastPlacement before fullscreen is entered.
					Rectangle tsBounds = this.initialPositionSettings.TargetScreen.Bounds;
					int x = tsBounds.Left + 100;
					int y = tsBounds.Top + 100;
					int width = (int)(tsBounds.Width * 0.6);
					int height = (int)(tsBounds.Height * 0.6);
					this.SetLocation(x, y, width, height);
					// Forced, because selfPlacementDone is false inside SelfPlacement.
					this.SaveLastLocation(true);
					this.IsFullScreen = true;
				}
				else if (this.initialPositionSettings?.Position.HasValue ?? false)
				{
					this.SetLocation(this.initialPositionSettings.Position.Value);
					this.SaveLastLocation(true);
					this.IsFullScreen = this.initialPositionSettings.IsFullScreen;
				}
				else
				{
					// With no settings, the width is capped at 800 and the aspect ratio is kept:
					// 1600x900 becomes 800x450.
					if (this.Width > 800.0)
					{
						this.Height = Math.Ceiling(800.0 * this.Height / this.Width);
						this.Width = 800.0;
					}
					this.SaveLastLocation(true);
				}
			});
			this.OnInitialPlacementDone();
			this.LastPlacementChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// A monitor is matched with IsSameMonitor. If its bounds moved, the window drops
		/// fullscreen, moves to the new origin plus 10 pixels and re-enters fullscreen. If no
		/// monitor matches, the window closes only when CloseOnMonitorLoss is set.
		/// </summary>
		private void Monitor_LayoutChanged(object sender, EventArgs e)
		{
			ICollection<Monitor> monitors = MonitorHelper.AttachedMonitors;
			Monitor newmon = monitors.FirstOrDefault((i) => i.IsSameMonitor(this.lastFullScreenMonitor));
			this.Dispatcher.InvokeAsync(async delegate
			{
				if (newmon != null)
				{
					Rectangle oldBounds = this.lastFullScreenMonitor.Bounds;
					if (!oldBounds.Equals(newmon.Bounds))
					{
						Logging.Current.Info($"Dashwindow : Monitor position changed from {this.lastFullScreenMonitor.Bounds} to {newmon.Bounds}, reajusting window position.");
						this.SelfPlacement(delegate
						{
							FullScreenHelper.SetFullscreen(this, false);
							// The size comes from LastPlacement, the saved windowed size.
							this.SetLocation(newmon.Bounds.Left + 10, newmon.Bounds.Top + 10, (int)this.LastPlacement.Width, (int)this.LastPlacement.Height);
							FullScreenHelper.SetFullscreen(this, true);
						});
						this.lastFullScreenMonitor = newmon;
						// After 2 seconds Topmost is cycled false, true, then back to its previous
						// value, 100 ms apart.
						await Task.Delay(2000);
						bool topmost = this.Topmost;
						this.Topmost = false;
						await Task.Delay(100);
						this.Topmost = true;
						await Task.Delay(100);
						this.Topmost = topmost;
					}
				}
				else if (this.CloseOnMonitorLoss)
				{
					Logging.Current.Warn($"Dashwindow : Monitor could not be found (old monitor position : {this.lastFullScreenMonitor.Bounds}), closing dashboard");
					// This marks the close as caused by a lost monitor, for code that checks it
					// after the window closes.
					this.MonitorLost = true;
					this.Close();
				}
				else
				{
					Logging.Current.Warn($"Dashwindow : Monitor could not be found (old monitor position : {this.lastFullScreenMonitor.Bounds})");
				}
			}, DispatcherPriority.Render).Wait();
		}

		private void ReleaseTaskbar()
		{
			this.currentTaskBar?.Dispose();
			this.currentTaskBar = null;
		}

		/// <summary>
		/// Saves only while windowed, and only outside SelfPlacement unless forced. Each save
		/// raises LastPlacementChanged.
		/// </summary>
		private void SaveLastLocation(bool force = false)
		{
			if ((this.selfPlacementDone || force) && !this.IsFullScreen)
			{
				this.LastPlacement = this.GetLocation();
				this.LastPlacementChanged?.Invoke(this, new EventArgs());
			}
		}

		private void SelfPlacement(Action a)
		{
			this.selfPlacementDone = false;
			a.Invoke();
			this.selfPlacementDone = true;
		}

		/// <summary>
		/// In fullscreen a minimized window always shows in the taskbar; otherwise
		/// ShowInTaskBarFullscreen decides. In windowed mode nothing changes here.
		/// </summary>
		private void UpdateTaskbarState()
		{
			if (this.IsFullScreen)
			{
				this.ShowInTaskbar = base.WindowState == WindowState.Minimized || this.ShowInTaskBarFullscreen;
			}
		}
	}
}
