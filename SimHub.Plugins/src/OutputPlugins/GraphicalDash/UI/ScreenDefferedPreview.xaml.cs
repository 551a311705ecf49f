/*
 * Produces a thumbnail of one dashboard screen by laying it out offscreen in a DashHostRendering
 * sized to the dashboard's base size and capturing that host into a frozen bitmap. When Screen or
 * EditorModel changes, the control shows a cached bitmap for that screen if one exists; otherwise
 * it shows a black placeholder of the right size and queues a render at background dispatcher
 * priority. A weak subscription to the owning dashboard's ScreenChanged event triggers re-renders,
 * throttled at 200 ms. Unloading flags the control so queued renders are skipped, and disposes the
 * offscreen host's disposable children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TaltaZa;
using TaltaZa.WPF;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour ScreenDefferedPreview.xaml
    /// </summary>
    public partial class ScreenDefferedPreview : UserControl
    {
        public static readonly DependencyProperty EditorModelProperty =
            DependencyProperty.Register("EditorModel", typeof(EditorModel),
                typeof(ScreenDefferedPreview), new PropertyMetadata(null, OnPreviewSourceChanged));

        /// <summary>
        /// Static and keyed weakly on Screen: a screen's last bitmap outlives any one preview
        /// control, but it can be collected together with the screen.
        /// </summary>
        private static readonly ConditionalWeakTable<Screen, ImageSource> _InternalPreview = new ConditionalWeakTable<Screen, ImageSource>();

        private TaltaZa.WPF.DebounceDispatcher DebounceDispatcher = new DebounceDispatcher();
        private TaltaZa.WPF.DebounceDispatcher DebounceDispatcher2 = new DebounceDispatcher();
        /// <summary>
        /// Offscreen host created by the first render after a load and reused by later renders
        /// until unload clears it.
        /// </summary>
        private DashHostRendering tempHost;
        /// <summary>
        /// Set on unload and cleared on load; queued renders read it when they run and return early
        /// if it is set.
        /// </summary>
        private bool unloaded;

        public ScreenDefferedPreview()
        {
            this.InitializeComponent();
            this.Unloaded += this.ScreenDefferedPreview_Unloaded;
            this.Loaded += this.ScreenDefferedPreview_Loaded;
        }

        private void ScreenDefferedPreview_Loaded(object sender, RoutedEventArgs e)
        {
            unloaded = false;
            if (this.EditorModel != null && this.Screen?.Owner != null)
            {
                // Removing before adding leaves exactly one subscription even if Loaded fires more
                // than once.
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.RemoveHandler(this.Screen.Owner, "ScreenChanged", Dashboard_ScreenChanged);
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.AddHandler(this.Screen.Owner, "ScreenChanged", Dashboard_ScreenChanged);
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk below depObj (depObj itself excluded) that yields every
        /// descendant of type T. A match nested inside another match yields both, parent first.
        /// </summary>
        public static IEnumerable<T> FindVisualChilds<T>(DependencyObject depObj)
        {
            int count = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                if (child != null)
                {
                    if (child is T match)
                    {
                        yield return match;
                    }
                    foreach (T childOfChild in ScreenDefferedPreview.FindVisualChilds<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        private void ScreenDefferedPreview_Unloaded(object sender, RoutedEventArgs e)
        {
            unloaded = true;
            if (tempHost != null)
            {
                var host = this.tempHost;
                // Disposes each disposable element inside the host before its data and screen are
                // detached.
                foreach (var ch in FindVisualChilds<IDisposable>(host))
                {
                    ch.Dispose();
                }
                host.DataContext = null;
                host.ShownScreen = null;

                host.DataContext = null;
                host.UpdateLayout();
            }
            // With the reference cleared, the first render after a reload builds a new host.
            this.tempHost = null;
            if (this.Screen?.Owner != null)
            {
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.RemoveHandler(this.EditorModel.Dashboard, "ScreenChanged", Dashboard_ScreenChanged);
            }
        }

        public EditorModel EditorModel
        {
            get => (EditorModel)GetValue(EditorModelProperty);
            set => SetValue(EditorModelProperty, value);
        }

        /// <summary>
        /// Shared by the EditorModel and Screen properties, so a change to either refreshes the
        /// preview.
        /// </summary>
        private static void OnPreviewSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RefreshPreview(d, e);
        }
        private static void RefreshPreview(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var preview = d as ScreenDefferedPreview;
            // Runs only when EditorModel itself changed; it detaches from the previous model's
            // dashboard. For a Screen change, OldValue is a Screen and this branch is skipped.
            if (e.OldValue is EditorModel oldModel)
            {
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.RemoveHandler(oldModel.Dashboard, "ScreenChanged", preview.Dashboard_ScreenChanged);
            }
            // Both values are needed; until both are set nothing renders and Thumbnail keeps its
            // previous value.
            if (preview.EditorModel != null && preview.Screen is Screen)
            {
                // On a cache hit, the stored bitmap is shown and the change subscription restored
                // without rendering again.
                if (_InternalPreview.TryGetValue(preview.Screen, out ImageSource cachedPreview))
                {
                    preview.Thumbnail = cachedPreview;
                    WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.AddHandler(preview.Screen.Owner, "ScreenChanged", preview.Dashboard_ScreenChanged);
                    return;
                }
                // A single black Bgr24 pixel (stride 3) scaled by the base width and height makes
                // a placeholder with the dashboard's dimensions. For example, an 800x480 base
                // gives an 800x480 black image.
                var src = BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgr24, null, new byte[3], 3);
                preview.Thumbnail = new TransformedBitmap(src, new ScaleTransform(preview.EditorModel.Dashboard.BaseWidth, preview.EditorModel.Dashboard.BaseHeight));

                // The subscription is dropped here and restored by RenderAsync once a bitmap has
                // been captured.
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.RemoveHandler(preview.Screen.Owner, "ScreenChanged", preview.Dashboard_ScreenChanged);
                RenderAsync(preview);
            }
        }
        private static void RenderPreview(ScreenDefferedPreview preview)
        {
            // Routes the render through the instance's throttling dispatcher with a 200 ms
            // interval, so a burst of changes does not queue a full render for each one.
            preview.DebounceDispatcher.Throttle(200, (k) => RenderAsync(preview));
        }

        private static void RenderAsync(ScreenDefferedPreview preview)
        {
            // Background priority lets pending input and layout run first. The unloaded flag is
            // read when the work executes, so renders queued before an unload are dropped.
            preview.Dispatcher.InvokeAsync(() =>
            {
                if (preview.unloaded)
                {
                    Logging.Current.Info($"Skipping Rendering screen ");
                    return;
                }
                else
                {
                    Logging.Current.Info($"Rendering screen {preview.Screen.Name} {preview.Screen.Owner.Editor.FileName}");
                }
                // Built once per load cycle; later renders only switch ShownScreen.
                if (preview.tempHost == null)
                {
                    preview.tempHost = new DashHostRendering
                    {
                        DataContext = preview.EditorModel,
                        Width = preview.EditorModel.Dashboard.BaseWidth,
                        Height = preview.EditorModel.Dashboard.BaseHeight,
                        ShownScreen = preview.Screen
                    };
                }
                preview.tempHost.ShownScreen = preview.Screen;

                // The host is never part of a visible tree, so measure, arrange and layout are run
                // by hand at the base size; without them the capture would be of an element that
                // was never laid out.
                preview.tempHost.Measure(new System.Windows.Size(preview.EditorModel.Dashboard.BaseWidth, preview.EditorModel.Dashboard.BaseHeight));
                preview.tempHost.Arrange(new Rect(new System.Windows.Size(preview.EditorModel.Dashboard.BaseWidth, preview.EditorModel.Dashboard.BaseHeight)));
                preview.tempHost.UpdateLayout();
                var rtb = preview.GetBitmap(preview.tempHost);

                // ConditionalWeakTable.Add throws when the key is already present, so the old
                // entry is removed first.
                _InternalPreview.Remove(preview.Screen);
                _InternalPreview.Add(preview.Screen, rtb);
                preview.Thumbnail = rtb;
                // Removing before adding keeps a single subscription across repeated renders.
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.RemoveHandler(preview.Screen.Owner, "ScreenChanged", preview.Dashboard_ScreenChanged);
                WeakEventManager<Dashboard, Dashboard.ScreenEventArgs>.AddHandler(preview.Screen.Owner, "ScreenChanged", preview.Dashboard_ScreenChanged);



            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Supplies a peer that reports no children, so UI automation does not walk into the
        /// rendered preview content.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeControlPeer(this);
        }

        public class FakeControlPeer : UserControlAutomationPeer
        {
            public FakeControlPeer(UserControl window) : base(window) { }

            protected override List<AutomationPeer> GetChildrenCore()
            {
                return null;
            }

            protected override string GetNameCore()
            {
                return "CustomControlAutomationPeer";
            }
        }

        private void Dashboard_ScreenChanged(object sender, Dashboard.ScreenEventArgs e)
        {
            // Re-renders for changes to this screen, its effective background screen or its
            // foreground layer; Screen must be non-null when the event arrives.
            if (this.Screen == e.Screen || e.Screen == this.Screen.EffectiveBackgroundScreen || e.Screen == this.Screen.ForegroundLayer)
            {
                RenderPreview(this);
            }
        }

        public RenderTargetBitmap GetBitmap(FrameworkElement ticksHost)
        {
            // Uses the base size truncated to int at 96 DPI, so one pixel per device-independent
            // unit; for example, a width of 800.6 becomes 800. Pbgra32 is the pixel format
            // RenderTargetBitmap requires.
            var rtb = new RenderTargetBitmap(
                              (int)this.EditorModel.Dashboard.BaseWidth, (int)this.EditorModel.Dashboard.BaseHeight,
                              96, 96,
                              PixelFormats.Pbgra32
                            );

            rtb.Render(ticksHost);
            // Freezing makes the bitmap immutable and shareable across threads, so one instance
            // can sit in the static cache and be shown by several previews.
            rtb.Freeze();
            return rtb;
        }

        public static readonly DependencyProperty ThumbnailProperty =
            DependencyProperty.Register("Thumbnail", typeof(ImageSource),
                typeof(ScreenDefferedPreview), new PropertyMetadata(null));

        public static readonly DependencyProperty ScreenProperty =
                    DependencyProperty.Register("Screen", typeof(Screen),
                        typeof(ScreenDefferedPreview), new PropertyMetadata(null, OnPreviewSourceChanged));

        public ImageSource Thumbnail
        {
            get => (ImageSource)GetValue(ThumbnailProperty);
            set => SetValue(ThumbnailProperty, value);
        }

        public Screen Screen
        {
            get => (Screen)GetValue(ScreenProperty);
            set => SetValue(ScreenProperty, value);
        }
    }
}
