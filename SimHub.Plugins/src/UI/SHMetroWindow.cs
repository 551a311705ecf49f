/*
 * A MahApps Metro window base that adds a topmost toggle to the title bar and shrinks the window
 * to fit its monitor's working area when it loads. It also scales its content by a UI scale held
 * in one static configuration that every instance shares. Once the template is applied, the scale
 * is set at once and set again whenever that configuration raises PropertyChanged. WithLayer
 * places an element in a dialog container of the template while an async action runs.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Threading.Tasks;
using MahApps.Metro.Controls;
using System.Windows.Automation.Peers;
using SimHub.Plugins.UI.Scaling;
using TaltaZa.WPF.Converters;
using System.Windows.Media;
using TaltaZa.MonitorExtendedInfos;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SimHub.Plugins.UI
{
    public class SHMetroWindow : MetroWindow
    {
        public SHMetroWindow()
        {
            this.Loaded += new RoutedEventHandler(this.SHMetroWindow_Loaded);
        }

        private void SHMetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.RightWindowCommands.ShowSeparators = false;
            this.RightWindowCommands.ShowLastSeparator = false;

            // The toggle button binds itself to this window's Topmost and ShowTopMostButton when
            // it loads.
            this.RightWindowCommands.Items.Add(new WindowCommandsItem()
            {
                IsSeparatorVisible = false,
                Content = new SHTopMostToggleButton()
            });

            try
            {
                Monitor monitor = MonitorHelper.FromWindow(this); 

                // The height is clamped only when it exceeds the working area: a window 1200 high
                // on a working area 1040 high becomes 1040 and moves to the working area's top.
                // Any exception, such as failing to find a monitor, is swallowed and the size
                // stays as it was.
                if (this.Height > monitor.WorkingArea.Height)
                {
                    this.Height = monitor.WorkingArea.Height;
                    this.Top = monitor.WorkingArea.Top;
                }
            } catch { }
        }

        /// <summary>
        /// Changes go through OnLogicalChildChanged, so the assigned content joins the window's
        /// logical tree.
        /// </summary>
        public static readonly DependencyProperty RightTitleContentProperty = DependencyProperty.Register("RightTitleContent", typeof(object), typeof(SHMetroWindow), new PropertyMetadata(null, OnLogicalChildChanged));
        /// <summary>
        /// Defaults to true, and SHTopMostToggleButton binds its visibility to this value.
        /// </summary>
        public static readonly DependencyProperty ShowTopMostButtonProperty = DependencyProperty.Register("ShowTopMostButton", typeof(bool), typeof(SHMetroWindow), new PropertyMetadata(true));

        /// <summary>
        /// This single instance is shared by all windows, so changing UIScale rescales every window
        /// that has applied its template.
        /// </summary>
        public static SHMetroWindowConfiguration WindowConfiguration { get; } = new SHMetroWindowConfiguration();

        static SHMetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SHMetroWindow), new FrameworkPropertyMetadata(typeof(SHMetroWindow)));
        }

        public object RightTitleContent
        {
            get => GetValue(RightTitleContentProperty);
            set => SetValue(RightTitleContentProperty, value);
        }

        public bool ShowTopMostButton
        {
            get => (bool)GetValue(ShowTopMostButtonProperty);
            set => SetValue(ShowTopMostButtonProperty, value);
        }        
        
        /// <summary>
        /// Only the first visual child's opacity changes, to 40%, and input stays enabled;
        /// EnabledVisual sets it back to full opacity.
        /// </summary>
        public void DisabledVisual()
        {
            if (GetVisualChild(0) is UIElement container)
            {
                container.Opacity = 0.4;
            }
        }
        public void EnabledVisual()
        {
            if (GetVisualChild(0) is UIElement container)
            {
                container.Opacity = 1;
            }
        }


        /// <summary>
        /// The scale is applied here because the template root exists only after the template is
        /// applied. The weak subscription keeps the static configuration from holding windows
        /// alive.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            settingsChanged();

            WeakEventManager<SHMetroWindowConfiguration, PropertyChangedEventArgs>.RemoveHandler(WindowConfiguration, nameof(SHMetroWindowConfiguration.PropertyChanged), (o, e) => settingsChanged());
            WeakEventManager<SHMetroWindowConfiguration, PropertyChangedEventArgs>.AddHandler(WindowConfiguration, nameof(SHMetroWindowConfiguration.PropertyChanged), (o, e) => settingsChanged());
        }

        /// <summary>
        /// Uses the active dialog container, or the inactive one if the first is missing. It adds
        /// the layer on the dispatcher, awaits the action, and removes the layer in finally so it
        /// goes even if the action throws. With neither container found, the action still runs.
        /// </summary>
        public async Task WithLayer(FrameworkElement layer, Func<Task> action)
        {
            Grid metroDialogContainer = null;
            try
            {
                metroDialogContainer = this.Template.FindName("PART_MetroDialogContainer", this) as Grid;
                metroDialogContainer = metroDialogContainer ?? this.Template.FindName("PART_MetroInactiveDialogsContainer", this) as Grid;

                if (metroDialogContainer != null)
                {
                    await this.Dispatcher.InvokeAsync(() =>
                    {
                        metroDialogContainer.Children.Add(layer);

                    });
                }

                await action();

            }
            finally
            {
                if (metroDialogContainer != null)
                {
                    metroDialogContainer.Children.Remove(layer);
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            AutomationHelper.RemoveAutomationClients(this);
            base.OnClosing(e);
        }
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            AutomationHelper.RemoveAutomationClients(this);
        }
        /// <summary>
        /// The old value is detached before the new one is attached, and a null on either side is
        /// skipped.
        /// </summary>
        protected virtual void OnLogicalChildChanged(object oldContent, object newContent)
        {
            if (oldContent != null) { this.RemoveLogicalChild(oldContent); }
            if (newContent != null) { this.AddLogicalChild(newContent); }
        }


        private static void OnLogicalChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((SHMetroWindow)d).OnLogicalChildChanged(e.OldValue, e.NewValue); }

        private void settingsChanged()
        {
            if (GetVisualChild(0) is FrameworkElement contentContainer)
            {
                // A LayoutTransform takes part in measure and arrange, so a UIScale of 1.25 lays
                // the content out 125% larger in both directions.
                contentContainer.LayoutTransform = new ScaleTransform(WindowConfiguration.UIScale, WindowConfiguration.UIScale);
            }
        }
    }
}
