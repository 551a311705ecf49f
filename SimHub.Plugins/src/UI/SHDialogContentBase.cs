/*
 * Base class for content shown inside an SHDialog, which is hosted in its own SHDialogWindowHost
 * window. Every show method funnels into ShowDialogInternal, which builds the dialog and window
 * and sizes them from DialogOptions and optional dimensions. Unless DisableModal is set, it also
 * blocks the owner window and the owner's docking floating windows until the dialog closes. The
 * async variants wrap this in a TaskCompletionSource, completed from the close callback with the
 * current DialogResult, which derived content sets through Close(result). Bottom-bar buttons are
 * toggled by dependency properties, and extra button content is added to the logical tree so it
 * inherits the DataContext.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using AvalonDock.Controls;
using AvalonDock;
using TaltaZa.MonitorExtendedInfos;
using SimHub.Plugins;
using MahApps.Metro.Controls;
using TaltaZa;
using WelraLix;

namespace SimHub.Plugins.UI
{
    public class SHDialogContentBase : UserControl, ISHDialogContent
    {
        public static readonly DependencyProperty EnableLimitedWidthProperty = DependencyProperty.Register("EnableLimitedWidth", typeof(bool), typeof(SHDialog), new PropertyMetadata(false));

        public bool EnableLimitedWidth
        {
            get => (bool)GetValue(EnableLimitedWidthProperty);
            set => SetValue(EnableLimitedWidthProperty, value);
        }

        /// <summary>
        /// Win32 call used to block and unblock input to the owner and its floating windows;
        /// passing false makes a window ignore mouse and keyboard input.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
        private SHDialogWindowHost windowHost;

        /// <summary>
        /// Hook awaited from the window's Closed handler after the window is gone; the base returns
        /// a completed task.
        /// </summary>
        protected virtual Task ClosedAsync()
        {
            return Task.CompletedTask;
        }

        public bool UseLimitedWidth { get; set; }

        /// <summary>
        /// Hook awaited at the start of the window's Closing handler, before the owner is
        /// re-enabled; it cannot cancel closing, because that handler never sets Cancel.
        /// </summary>
        protected virtual Task ClosingAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Change callback shared by both bottom-button content properties. It moves the logical
        /// parent link from the old value to the new one, and works together with the
        /// LogicalChildren override so the tree matches.
        /// </summary>
        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var sender = (SHDialogContentBase)d;

            // Without this, the child itemsControl won't set its DataContext properly
            if (e.OldValue != null)
            {
                sender.RemoveLogicalChild(e.OldValue);
            }
            sender.AddLogicalChild(e.NewValue);
        }



        /// <summary>
        /// Yields the base class children first, then the left and right bottom content when
        /// non-null, mirroring what OnContentChanged added.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                // See if base class has a non-empty enumerator...
                var baseEnumerator = base.LogicalChildren;
                while (baseEnumerator?.MoveNext() ?? false)
                {
                    yield return baseEnumerator.Current;
                }

                // ...and add our children.
                if (LeftBottomButtonContent != null)
                {
                    yield return LeftBottomButtonContent;
                }


                if (RightBottomButtonContent != null)
                {
                    yield return RightBottomButtonContent;
                }
            }
        }

        /// <summary>
        /// Set by ShowDialogInternal before Showing runs; it stays null until a show method has
        /// been called, so Close cannot work before then.
        /// </summary>
        public SHDialog Dialog { get; set; }

        protected void Close()
        {
            Dialog.Close();
        }

        /// <summary>
        /// Called once per show, after Dialog and DialogContent are linked but before the host
        /// window exists.
        /// </summary>
        protected virtual void Showing() { }

        /// <summary>
        /// Stores the result before closing, because the async show methods read DialogResult in
        /// their close callback; for example, Close(DialogResult.OK) makes ShowDialogAsync complete
        /// with OK.
        /// </summary>
        protected void Close(System.Windows.Forms.DialogResult result)
        {
            this.DialogResult = result;
            Dialog.Close();
        }


        /// <summary>
        /// Does not add ForceNewWindow, unlike the other show methods. The task completes when the
        /// window closes, with DialogResult at that moment. With DisableModal it completes at once
        /// with Ignore, and the later TrySetResult from the close callback does nothing.
        /// </summary>
        public Task<System.Windows.Forms.DialogResult> ShowDialogAsync(System.Windows.DependencyObject item, DialogOptions dialogOptions = DialogOptions.None)
        {
            var tcs = new TaskCompletionSource<System.Windows.Forms.DialogResult>();
           
            ShowDialogInternal(item, () => { tcs.TrySetResult(this.DialogResult); }, dialogOptions);

            if (dialogOptions.HasFlag(DialogOptions.DisableModal))
            {
                tcs.TrySetResult(System.Windows.Forms.DialogResult.Ignore);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Returns the first open host window whose SHDialog holds content of type TContentType, or
        /// null when there is none.
        /// </summary>
        public static Window FindDialogWindow<TContentType>()
        {
            return Application.Current.Windows.OfType<SHDialogWindowHost>().Where(i => (i.Content as SHDialog)?.DialogContent is TContentType).FirstOrDefault();
        }

        /// <summary>
        /// Groups the options and optional sizes for ShowDialogWindowAsync; a null size leaves that
        /// dimension to the options and the content.
        /// </summary>
        public class WindowOptions
        {
            public DialogOptions DialogOptions { get; set; }
            public double? WindowMinWidth;
            public double? WindowMinHeight;
            public double? WindowStartWidth;
            public double? WindowStartHeight;
        }

        /// <summary>
        /// Same as ShowDialogAsync, except that it always adds ForceNewWindow and forwards all four
        /// optional sizes.
        /// </summary>
        public Task<System.Windows.Forms.DialogResult> ShowDialogWindowAsync(System.Windows.DependencyObject item, WindowOptions options)
        {
            var tcs = new TaskCompletionSource<System.Windows.Forms.DialogResult>();

            ShowDialogInternal(item, () => { tcs.TrySetResult(this.DialogResult); }, options.DialogOptions | DialogOptions.ForceNewWindow
                                                                                   , options.WindowMinWidth
                                                                                   , options.WindowMinHeight
                                                                                   ,options.WindowStartWidth
                                                                                   ,options.WindowStartHeight
                                                                                   );

            if (options.DialogOptions.HasFlag(DialogOptions.DisableModal))
            {
                tcs.TrySetResult(System.Windows.Forms.DialogResult.Ignore);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Forwards only the minimum sizes; the start sizes stay null.
        /// </summary>
        public Task<System.Windows.Forms.DialogResult> ShowDialogWindowAsync(System.Windows.DependencyObject item, DialogOptions dialogOptions = DialogOptions.None
                                                                                                                                                    , double? windowMinWidth = null
                                                                                                                                                    , double? windowMinHeight = null)
        {
            var tcs = new TaskCompletionSource<System.Windows.Forms.DialogResult>();

            ShowDialogInternal(item, () => { tcs.TrySetResult(this.DialogResult); }, dialogOptions | DialogOptions.ForceNewWindow, windowMinWidth, windowMinHeight);

            if (dialogOptions.HasFlag(DialogOptions.DisableModal))
            {
                tcs.TrySetResult(System.Windows.Forms.DialogResult.Ignore);
            }

            return tcs.Task;
        }

        /// <summary>
        /// This method and ShowDialogWindow both add ForceNewWindow and return immediately; onClose
        /// runs from the window's Closed event.
        /// </summary>
        public void ShowDialog(System.Windows.DependencyObject item, Action onClose = null, DialogOptions dialogOptions = DialogOptions.None)
        {
            ShowDialogInternal(item, onClose, dialogOptions | DialogOptions.ForceNewWindow);
        }

        public void ShowDialogWindow(System.Windows.DependencyObject item, Action onClose = null, DialogOptions dialogOptions = DialogOptions.None)
        {
            ShowDialogInternal(item, onClose, dialogOptions | DialogOptions.ForceNewWindow);
        }


        /// <summary>
        /// Creates a new SHDialog and host window on each call and shows it with the non-blocking
        /// Show; modality is emulated by disabling the owner. item is only used to find the owner
        /// through Window.GetWindow. When there is no owner, the dialog is centred on screen and
        /// gets its own taskbar button.
        /// </summary>
        public void ShowDialogInternal(System.Windows.DependencyObject item, Action onClose = null, DialogOptions dialogOptions = DialogOptions.None
                                                                                                                         , double? windowMinWidth = null
                                                                                                                         , double? windowMinHeight = null
                                                                                                                         , double? windowStartWidth = null
                                                                                                                         , double? windowStartHeight = null)
        {
            // Setup the dialog and it's default properties
            var dialog = new SHDialog();
            Dialog = dialog;
            dialog.DialogContent = this;
            
            
            
            Window parentWindow = item == null ? null : Window.GetWindow(item);



            // Let the content handle if something needs to be done when the dialog is showed
            this.Showing();

            // Setup the window and it's default properties
            var ownerhandle = parentWindow == null ? IntPtr.Zero : (new WindowInteropHelper(parentWindow)).Handle;
            // Topmost is copied from the owner so the dialog is not hidden behind a topmost
            // parent; Escape closes the window unless DoNotCloseOnEscape is set.
            var window = windowHost = new SHDialogWindowHost
            {
                Content = dialog,
                Dialog = dialog,
                Topmost = parentWindow?.Topmost ?? false,
                CloseOnEscape = !dialogOptions.HasFlag(DialogOptions.DoNotCloseOnEscape),
                ShowMinButton = false,
            };

            if (dialogOptions.HasFlag(DialogOptions.Resizable) == true)
            {
                // Mahapps has problems with there "Dialog" styles and resizing. So change it.
                window.ResizeMode = ResizeMode.CanResize;
                window.ShowMaxRestoreButton = true;
            }

            // Large and FullScreen start at a fixed 1280x800 with manual sizing; FullScreen then
            // maximizes, so 1280x800 becomes the restore size.
            if (dialogOptions.HasFlag(DialogOptions.Large) || dialogOptions.HasFlag(DialogOptions.FullScreen))
            {
                window.ResizeMode = ResizeMode.CanResize;
                window.ShowMaxRestoreButton = true;
                window.SizeToContent = SizeToContent.Manual;
                window.Width = 1280;
                window.Height = 800;
                if (dialogOptions.HasFlag(DialogOptions.FullScreen))
                {
                    window.WindowState = WindowState.Maximized;
                }
            }

            // The size blocks run in order and later ones win. For example, Large with
            // windowMinWidth 600 gives Width and MinWidth 600 while Height stays 800, and a start
            // width then overrides that Width again.
            if (windowMinWidth != null)
            {
                window.MinWidth = windowMinWidth.Value;
                window.Width = windowMinWidth.Value;
                window.SizeToContent = SizeToContent.Manual;
            }

            if (windowStartWidth != null)
            {
                window.Width = windowStartWidth.Value;
                window.SizeToContent = SizeToContent.Manual;
            }

            if (windowStartHeight != null)
            {
                window.Height = windowStartHeight.Value;
                window.SizeToContent = SizeToContent.Manual;
            }

            // ResizableWidth or ResizableHeight alone switches SizeToContent back to Height,
            // undoing any Manual set above; only both flags together, or a windowMinHeight, leave
            // it Manual.
            if (dialogOptions.HasFlag(DialogOptions.ResizableWidth) == true)
            {
                // Mahapps has problems with there "Dialog" styles and resizing. So change it.
                window.ResizeMode = ResizeMode.CanResize;
                window.SizeToContent = SizeToContent.Height;
                window.ShowMaxRestoreButton = false;
            }

            if (dialogOptions.HasFlag(DialogOptions.ResizableHeight) == true)
            {
                // Mahapps has problems with there "Dialog" styles and resizing. So change it.
                window.ResizeMode = ResizeMode.CanResize;
                window.SizeToContent = SizeToContent.Height;
                window.ShowMaxRestoreButton = false;
            }

            if (dialogOptions.HasFlag(DialogOptions.ResizableHeight) == true && dialogOptions.HasFlag(DialogOptions.ResizableWidth) == true)
            {
                // Mahapps has problems with there "Dialog" styles and resizing. So change it.
                window.ResizeMode = ResizeMode.CanResize;
                window.SizeToContent = SizeToContent.Manual;
                window.ShowMaxRestoreButton = false;
            }

            // Applied last, so a minimum height always sets the starting Height and forces Manual
            // sizing, whatever the resizable flags are.
            if (windowMinHeight != null)
            {
                window.MinHeight = windowMinHeight.Value;
                window.Height = windowMinHeight.Value;
                window.SizeToContent = SizeToContent.Manual;
            }

            // An ownerless dialog, or one whose owner is hidden, gets its own taskbar button.
            if ( parentWindow == null || parentWindow.Visibility != Visibility.Visible)
            {
                window.ShowInTaskbar = true;
            }

            // Caps the height at the monitor working area minus 40 device pixels, both converted
            // to device-independent units. For example, a 1080-pixel working area at 150% scaling
            // gives 720 - 26.7, or about 693 units. This step is skipped when there is no owner.
            if (dialogOptions.HasFlag(DialogOptions.AutoLimitHeight) && parentWindow != null)
            {
                var display = MonitorHelper.FromWindow(parentWindow);
                // Since it is not an extension method anymore, we use the windows PresentationSource for knowing the transform
                // See https://stackoverflow.com/questions/4122245/calculating-the-screen-resolution-in-wpf for some infos
                var transform = PresentationSource.FromVisual(parentWindow).CompositionTarget.TransformFromDevice;
                // We can make backward DPI conversion with the Matrix
                var workingArea = transform.Transform(new Point(display.WorkingArea.Width, display.WorkingArea.Height));
                window.MaxHeight = workingArea.Y - transform.Transform(new Point(0, 40)).Y;
            }

            // Emulates modality: Win32 input to the owner is disabled, an SHMetroWindow owner gets
            // its disabled look, and WPF hit testing on the owner is turned off. Modeless dialogs
            // get a minimize button instead.
            if (!dialogOptions.HasFlag(DialogOptions.DisableModal))
            {
                window.ShowTopMostButton = false;
                EnableWindow(ownerhandle, false);
                (parentWindow as SHMetroWindow)?.DisabledVisual();
                if (parentWindow != null)
                { 
                    parentWindow.IsHitTestVisible = false;
                }
            }
            else
            {
                window.ShowMinButton = true;
            }

            // The owner is set for modeless dialogs too, so WPF keeps the dialog above its owner
            // and minimizes it along with the owner.
            window.Owner = parentWindow;
            if (dialogOptions.HasFlag(DialogOptions.CenterPrimaryScreen) || parentWindow == null)
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Setup the dialog and define the window as it's host
            dialog.DialogHost = window;

            // The owner's docking floating windows are blocked as well; otherwise they would stay
            // usable while the dialog is open.
            if (!dialogOptions.HasFlag(DialogOptions.DisableModal))
            {
                ToggleFloatingWindowsState(parentWindow, false);
            }


            
            // Undoes the modal blocking while the window closes, using the captured parentWindow
            // and ownerhandle. The lambda is async, so everything after the awaited ClosingAsync
            // runs only once that task completes.
            window.Closing += async (s, e) =>
            {
                await ClosingAsync();
                if (!dialogOptions.HasFlag(DialogOptions.DisableModal))
                {
                    EnableWindow(ownerhandle, true);
                    (parentWindow as SHMetroWindow)?.EnabledVisual();
                    ToggleFloatingWindowsState(parentWindow, true);
                }
                parentWindow?.Focus();
            };

            // Runs ClosedAsync after the window has closed; dialog is a captured local that
            // nothing here resets.
            window.Closed += async (sc, ec) =>
            {
                if (dialog != null)
                {
                    await ClosedAsync();
                }
            };

            // Runs onClose, which completes the async show tasks, then closes the SHDialog. It
            // refocuses the owner unless that owner is INoActivate, and restores the hit testing
            // that the modal setup turned off.
            window.Closed += (s, e) =>  
            {
                onClose?.Invoke();
                dialog?.Close();
                if(!(parentWindow is INoActivate))
                    parentWindow?.Focus();
                if (!dialogOptions.HasFlag(DialogOptions.DisableModal) && parentWindow is not null)
                {
                    parentWindow.IsHitTestVisible = true;
                }

                // For an INoActivate owner, Focus is not called; instead Topmost is toggled off,
                // on, and back to its saved value to bring the owner to the top of the z-order.
                if (parentWindow is INoActivate)
                {
                    var isTopmost = parentWindow.Topmost;
                    parentWindow.Topmost = false;
                    parentWindow.Topmost = true;
                    parentWindow.Topmost = isTopmost;
                }

            };
            window.Show();
        }

        /// <summary>
        /// Sets both hit testing and the Win32 enabled state for every floating window of the
        /// owner's docking manager; it does nothing when the owner is null or not an
        /// IDockableWindowHost.
        /// </summary>
        private static void ToggleFloatingWindowsState(Window window, bool state)
        {
            if (window is IDockableWindowHost iDockableWindowHost)
            {
                foreach (var floatingWindow in iDockableWindowHost.DockingManager.FloatingWindows)
                {
                    if (floatingWindow is Window w)
                    {
                        floatingWindow.IsHitTestVisible = state;
                        EnableWindow(new WindowInteropHelper(w).Handle, state);
                    }
                }
            }
        }


        public bool ShowLowerContentBar
        {
            get => (bool)GetValue(ShowLowerContentBarProperty);
            set => SetValue(ShowLowerContentBarProperty, value);
        }

        public object RightBottomButtonContent
        {
            set => SetValue(RightBottomButtonContentProperty, value);
            get => GetValue(RightBottomButtonContentProperty);
        }

        public object LeftBottomButtonContent
        {
            set => SetValue(LeftBottomButtonContentProperty, value);
            get => GetValue(LeftBottomButtonContentProperty);
        }

        public bool ShowYes
        {
            get => (bool)GetValue(ShowYesProperty);
            set => SetValue(ShowYesProperty, value);
        }

        public bool ShowNo
        {
            get => (bool)GetValue(ShowNoProperty);
            set => SetValue(ShowNoProperty, value);
        }

        public bool ShowOk
        {
            get => (bool)GetValue(ShowOkProperty);
            set => SetValue(ShowOkProperty, value);
        }

        public bool ShowCancel
        {
            get => (bool)GetValue(ShowCancelProperty);
            set => SetValue(ShowCancelProperty, value);
        }

        public bool ShowApply
        {
            get => (bool)GetValue(ShowApplyProperty);
            set => SetValue(ShowApplyProperty, value);
        }

        public bool ShowReset
        {
            get => (bool)GetValue(ShowResetProperty);
            set => SetValue(ShowResetProperty, value);
        }

        public virtual string Title
        {
            get;
            set;
        }

        public virtual ITranslatableString TranslatableTitle
        {
            get;
            set;
        }

        /// <summary>
        /// The lower content bar is shown by default.
        /// </summary>
        public static readonly DependencyProperty ShowLowerContentBarProperty = DependencyProperty.Register(
        "ShowLowerContentBar", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(true));

        public static readonly DependencyProperty RightBottomButtonContentProperty = DependencyProperty.Register(
          "RightBottomButtonContent", typeof(object), typeof(SHDialogContentBase), new PropertyMetadata(null, OnContentChanged));

        public static readonly DependencyProperty LeftBottomButtonContentProperty = DependencyProperty.Register(
        "LeftBottomButtonContent", typeof(object), typeof(SHDialogContentBase), new PropertyMetadata(null, OnContentChanged));

        /// <summary>
        /// All button visibility flags default to false, so content turns on only the buttons it
        /// needs.
        /// </summary>
        public static readonly DependencyProperty ShowYesProperty = DependencyProperty.Register(
        "ShowYes", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowNoProperty = DependencyProperty.Register(
         "ShowNo", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowOkProperty = DependencyProperty.Register(
         "ShowOk", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowCancelProperty = DependencyProperty.Register(
         "ShowCancel", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowResetProperty = DependencyProperty.Register(
         "ShowReset", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowApplyProperty = DependencyProperty.Register(
         "ShowApply", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(false));

        /// <summary>
        /// OK is enabled by default.
        /// </summary>
        public static readonly DependencyProperty IsOkEnabledProperty = DependencyProperty.Register(
         "IsOkEnabled", typeof(bool), typeof(SHDialogContentBase), new PropertyMetadata(true));

        public bool IsOkEnabled
        {
            get => (bool)GetValue(IsOkEnabledProperty);
            set => SetValue(IsOkEnabledProperty, value);
        }

        /// <summary>
        /// Button hooks: the base versions have no side effect and return true, and derived content
        /// overrides them.
        /// </summary>
        public virtual bool Ok()
        {
            return true;
        }

        public virtual Task<bool> OkAsync()
        {
            return Task.FromResult<bool>(true);
        }

        public virtual Task<bool> CancelAsync()
        {
            return Task.FromResult<bool>(true);
        }

        public virtual bool Yes()
        {
            return true;
        }

        public virtual bool No()
        {
            return true;
        }

        public virtual bool Cancel()
        {
            return true;
        }

        public virtual bool Apply()
        {
            return true;
        }

        public virtual void Closed() { }

        public virtual void Reset()
        {
        }



        /// <summary>
        /// Defaults to Cancel, so a dialog closed by Escape or the window's close button, without a
        /// call to Close(result), reports Cancel to the async show methods.
        /// </summary>
        public System.Windows.Forms.DialogResult DialogResult { get; set; } = System.Windows.Forms.DialogResult.Cancel;
    }
}
