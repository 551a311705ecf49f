/*
 * A tab control that lays all tabs' content out in one scroll area and keeps the selected tab and
 * the scroll position in step both ways, with a stack of flyouts on top. Selecting a tab computes
 * where that tab's container sits and animates a helper property whose change callback scrolls the
 * viewer. User scrolling selects the first item with at least 20 pixels in view. The reentrant
 * flag, isAnimatingScroll and lastRequestedOffset stop each path from setting off the other. Both
 * paths do nothing until OnApplyTemplate has found the template's scroll viewer and items control.
 * Flyouts are pushed by SetFlyout and popped by BackCommand, UnstackFlyout or the mouse back
 * button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using SimHub.Plugins.ChartingWindow;

namespace SimHub.Plugins.Styles
{
    public class SHTabbedScrollViewerControl : SHTabControl
    {
        // logical children must include the menufooter!
        protected override IEnumerator LogicalChildren
        {
            // Yields the base children first and the footer last. A null base enumerator yields
            // just the footer.
            get
            {
                var baseEnumerator = base.LogicalChildren;

                while (baseEnumerator?.MoveNext() == true)
                    yield return baseEnumerator.Current;

                if (MenuFooter != null)
                    yield return MenuFooter;
            }
        }

        /// <summary>
        /// Its change callback transfers logical parenthood from the old footer object to the new
        /// one.
        /// </summary>
        public static readonly DependencyProperty MenuFooterProperty =
            DependencyProperty.Register(
                nameof(MenuFooter),
                typeof(object),
                typeof(SHTabbedScrollViewerControl),
                new PropertyMetadata(null, OnChildChanged));

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHTabbedScrollViewerControl)d).OnChildChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Null values are skipped, so clearing MenuFooter only detaches the old footer, and
        /// setting a first footer only attaches.
        /// </summary>
        protected virtual void OnChildChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);

            if (newContent != null)
                AddLogicalChild(newContent);
        }

        public object MenuFooter
        {
            get => GetValue(MenuFooterProperty);
            set => SetValue(MenuFooterProperty, value);
        }

        /// <summary>
        /// True from the start of AnimateScroll until the animation's Completed handler runs. While
        /// it is set, Sv_ScrollChanged ignores every scroll event, so intermediate frames cannot
        /// change the selection.
        /// </summary>
        private bool isAnimatingScroll;

        /*
         * WPF quirk: VerticalOffset is NOT a real animatable property until custom scrollviewer.
         * Animating it via BeginAnimation just creates a separate “shadow” storage and doesn’t change the actual scrolled content.
         * Solution: AnimatedVerticalOffset + animate that, and apply changes in DP changed callback.
         */

        public double AnimatedVerticalOffset
        {
            get => (double)GetValue(AnimatedVerticalOffsetProperty);
            set => SetValue(AnimatedVerticalOffsetProperty, value);
        }

        /// <summary>
        /// The default is 0. The callback sends each animated value straight to the scroll viewer
        /// and does nothing before the template has supplied it.
        /// </summary>
        public static readonly DependencyProperty AnimatedVerticalOffsetProperty =
            DependencyProperty.Register(
                nameof(AnimatedVerticalOffset),
                typeof(double),
                typeof(SHTabbedScrollViewerControl),
                new PropertyMetadata(0d, OnAnimatedVerticalOffsetChanged));

        private static void OnAnimatedVerticalOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SHTabbedScrollViewerControl ctrl && ctrl.sv != null)
                ctrl.sv.ScrollToVerticalOffset((double)e.NewValue);
        }

        /// <summary>
        /// Animates from the viewer's real current offset to targetOffset, and optionally flashes
        /// an item once it arrives.
        /// </summary>
        private void AnimateScroll(double targetOffset, SHTabbedScrollViewerControlItem flashItem = null)
        {
            if (sv == null) return;

            // ScrollChanged can cause lots of implicit updates while we do programmatic scrolling.
            isAnimatingScroll = true;
            // Recorded so that scroll events landing on this offset are later taken for this jump
            // rather than for user scrolling.
            lastRequestedOffset = targetOffset;

            double distance = Math.Abs(targetOffset - sv.VerticalOffset);
            double duration = 2500;
            double minMs = 200;
            double maxMs = 800;
            // Speed is 2500 pixels per second, clamped to 200–800 ms. For example, 1000 px gives
            // 400 ms, 250 px gives 100 ms and is raised to 200 ms, and 3000 px gives 1200 ms and
            // is cut to 800 ms.
            double ms = (distance / duration) * 1000;
            ms = Math.Min(Math.Max(ms, minMs), maxMs);

            // From is the viewer's VerticalOffset, not AnimatedVerticalOffset, so the animation
            // starts where the content really is, even after the user has scrolled by hand.
            var anim = new DoubleAnimation
            {
                From = sv.VerticalOffset,
                To = targetOffset,
                Duration = TimeSpan.FromMilliseconds(ms),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut }
            };

            //Flash the selected item:
            anim.Completed += async (_, __) =>
            {
                // Cleared before the flash delay, so scroll tracking resumes right away.
                isAnimatingScroll = false;

                if (flashItem != null)
                {
                    // Keeps IsFlashing set for 500 ms.
                    flashItem.IsFlashing = true;
                    await System.Threading.Tasks.Task.Delay(500);
                    flashItem.IsFlashing = false;
                }

            };

            // SnapshotAndReplace replaces any scroll animation that is still running on this
            // property with the new one.
            BeginAnimation(AnimatedVerticalOffsetProperty, anim, HandoffBehavior.SnapshotAndReplace);
        }
        // BackCommand exposes a back action which can be triggered by BackButton
        // BackCommand closes flyout dialog
        #region BackCommand
        public ICommand BackCommand
        {
            get { return (ICommand)GetValue(BackCommandProperty); }
            set { SetValue(BackCommandProperty, value); }
        }

        public static readonly DependencyProperty BackCommandProperty =
            DependencyProperty.Register(
                "BackCommand",     
                typeof(ICommand),
                typeof(SHTabbedScrollViewerControl),
                new PropertyMetadata()
        );
        /// <summary>
        /// The constructor sets up the flyout stack, rebuilds the wrapper list whenever Items
        /// changes, and drives scrolling from SelectionChanged. It sets DefaultStyleKey on the
        /// instance instead of in a static constructor.
        /// </summary>
        public SHTabbedScrollViewerControl()
        {
            // Must exist before the handlers and the back command run, because they dereference
            // it.
            CurrentFlyouts = new ObservableCollection<SHTabbedScrollViewerControlFlyout>();
            CurrentFlyouts.CollectionChanged += CurrentFlyouts_CollectionChanged;
            DefaultStyleKey = typeof(SHTabbedScrollViewerControl);
            ((INotifyCollectionChanged)Items).CollectionChanged += SHTabbedScrollViewerControl_CollectionChanged;
            SelectionChanged += SHTabbedScrollViewerControl_SelectionChanged;
            // Pops only the topmost flyout. On an empty stack the command does nothing.
            BackCommand = new RelayCommand((o) =>
            {
                if (CurrentFlyouts?.Any() == true)
                    CurrentFlyouts.RemoveAt(CurrentFlyouts.Count - 1);
            });
        }

        #endregion

        #region CurrentFlyout
        /// <summary>
        /// Always the last element of CurrentFlyouts, or null when the stack is empty. Only the
        /// collection-changed handler assigns it.
        /// </summary>
        public SHTabbedScrollViewerControlFlyout CurrentFlyout
        {
            get { return (SHTabbedScrollViewerControlFlyout)GetValue(CurrentFlyoutProperty); }
            private set { SetValue(CurrentFlyoutProperty, value); }
        }
        public static readonly DependencyProperty CurrentFlyoutProperty =
            DependencyProperty.Register("CurrentFlyout", typeof(SHTabbedScrollViewerControlFlyout), typeof(SHTabbedScrollViewerControl),
              new PropertyMetadata());
        #endregion

        #region CurrentFlyouts
        public ObservableCollection<SHTabbedScrollViewerControlFlyout> CurrentFlyouts
        {
            get { return (ObservableCollection<SHTabbedScrollViewerControlFlyout>)GetValue(CurrentFlyoutsProperty); }
            private set { SetValue(CurrentFlyoutsProperty, value); }
        }
        public static readonly DependencyProperty CurrentFlyoutsProperty =
            DependencyProperty.Register("CurrentFlyouts", typeof(ObservableCollection<SHTabbedScrollViewerControlFlyout>), typeof(SHTabbedScrollViewerControl),
              new PropertyMetadata());
        #endregion

        #region Flyout
        public static readonly DependencyProperty FlyoutProperty =
            DependencyProperty.Register("Flyout", typeof(SHTabbedScrollViewerControlFlyout), typeof(SHTabbedScrollViewerControl),
              new PropertyMetadata());
        #endregion

        #region ShowFlyout
        /// <summary>
        /// True exactly when CurrentFlyout is non-null, and set in the same handler.
        /// </summary>
        public bool ShowFlyout
        {
            get { return (bool)GetValue(ShowFlyoutProperty); }
            private set { SetValue(ShowFlyoutProperty, value); }
        }
        public static readonly DependencyProperty ShowFlyoutProperty =
                  DependencyProperty.Register("ShowFlyout", typeof(bool), typeof(SHTabbedScrollViewerControl),
              new PropertyMetadata(false));
        #endregion

        #region Title
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SHTabbedScrollViewerControl), new PropertyMetadata());
        #endregion

        #region Control Template Logic
        /// <summary>
        /// Runs on every push, pop or clear. It recomputes the top flyout and its visibility, hooks
        /// the window's mouse back button while any flyout is open, and unhooks it when the stack
        /// empties.
        /// </summary>
        private void CurrentFlyouts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CurrentFlyout = CurrentFlyouts?.LastOrDefault();
            ShowFlyout = CurrentFlyout != null;
            if (CurrentFlyouts.Any())
                HookBackMouseButton();
            else
                UnhookBackMouseButton();
        }

        /// <summary>
        /// Template parts named "scrollArea" and "contentItemsControls". They stay null until
        /// OnApplyTemplate.
        /// </summary>
        private ScrollViewer sv;
        private ItemsControl itemsControl;

        /// <summary>
        /// Set while either handler is changing scroll or selection. The SelectedItem assignment in
        /// Sv_ScrollChanged then returns early from the selection handler instead of starting an
        /// animation back.
        /// </summary>
        private bool reentrant;
        /// <summary>
        /// Offset of the last programmatic scroll. A scroll event within 1 pixel of it is skipped,
        /// and it is cleared after every scroll event that is handled while no animation runs.
        /// </summary>
        private double? lastRequestedOffset;
        /// <summary>
        /// SelectionChanged is a routed event, so events raised by nested selectors inside tab
        /// content are ignored through the OriginalSource check. The selected tab is matched to its
        /// wrapper by reference, and the wrapper to the container that itemsControl generated for
        /// it.
        /// </summary>
        private void SHTabbedScrollViewerControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (reentrant || itemsControl == null || sv == null) return;
            if (e.OriginalSource != this) return;

            reentrant = true;
            try
            {
                if (SelectedItem is null) return;
                var selectedContainer = InternalItems?.FirstOrDefault(x => x.Item == SelectedItem);
                if (selectedContainer == null) return;

                var container = itemsControl.ItemContainerGenerator.ContainerFromItem(selectedContainer) as FrameworkElement;
                if (container == null) return;

                // if selecteditem is first item, scroll to top
                double target;
                // The first item scrolls to exactly 0, so any padding above it also comes into
                // view.
                if (InternalItems.FirstOrDefault() == selectedContainer)
                    target = 0;
                else
                {
                    // Target is the current offset plus the container's top relative to the
                    // viewer, minus 15, then clamped to [0, ScrollableHeight]. For example, offset
                    // 300 and top 120 give 405, and with ScrollableHeight 380 the result is 380.
                    Point pointInScroll = container.TransformToAncestor(sv)
                                          .Transform(new Point(0, 0));

                    target = sv.VerticalOffset + pointInScroll.Y - 15; // little offset to keep header visible
                    target = Math.Max(0, Math.Min(target, sv.ScrollableHeight));
                }
                lastRequestedOffset = Math.Round(target);
                // The item flashes only when the left mouse button is held at the moment of
                // selection, as during a header click. Keyboard or code selection scrolls without
                // a flash.
                AnimateScroll(lastRequestedOffset.Value, Mouse.LeftButton == MouseButtonState.Pressed ? selectedContainer : null);
            }
            finally
            {
                reentrant = false;
            }
        }


        /// <summary>
        /// Finds the template parts and subscribes to scrolling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            sv = GetTemplateChild("scrollArea") as ScrollViewer;
            itemsControl = GetTemplateChild("contentItemsControls") as ItemsControl;
            sv.ScrollChanged += Sv_ScrollChanged;

            //attached event to header to clear flyout:
            if (GetTemplateChild("HeaderPanel") is System.Windows.Controls.Primitives.TabPanel headerPanel)
            {
                // Uses a preview handler, so a click anywhere inside a header TabItem clears all
                // flyouts before the tab handles the click.
                headerPanel.PreviewMouseLeftButtonDown += (_, e) =>
                {
                    var tab = FindAncestor<TabItem>(e.OriginalSource as DependencyObject);
                    if (tab != null)
                        this.CurrentFlyouts.Clear(); // removes flyout when tab clicked
                };
            }

        }

        /// <summary>
        /// Walks up the visual tree starting at current itself and returns the first element of
        /// type T. It returns null when current is null or no ancestor matches.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T correctlyTyped)
                {
                    return correctlyTyped;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            return null;
        }

        // ignore scrollevents caused by programmatic scrolling:
        private void Sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // don't mess with anything if we're animating:
            if (isAnimatingScroll)
                return;

            try
            {
                // The outer finally still clears lastRequestedOffset when any of these early
                // returns is taken.
                if (reentrant || itemsControl == null || sv == null || InternalItems == null) return;

                // Skip if this is our own jump:
                if (lastRequestedOffset.HasValue &&
                    Math.Abs(sv.VerticalOffset - lastRequestedOffset.Value) < 1.0)
                {
                    return;
                }
                reentrant = true;
                try
                {
                    // Goes through the wrappers in order. Visible height is min(bottom, viewport)
                    // minus max(top, 0), and the first item with at least 20 pixels showing wins.
                    // For example, with a 600 px viewport, an item at top −500 with height 510
                    // shows 10 px and is skipped, while the next at top 10 with height 400 shows
                    // 400 px and is chosen.
                    var top = InternalItems
                        .Select(itm =>
                        {
                            var container = itemsControl.ItemContainerGenerator.ContainerFromItem(itm) as FrameworkElement;
                            // Containers that are not generated or not visible are never chosen.
                            if (container == null || !container.IsVisible) return (itm, off: double.MaxValue, size: false);
                            double off = container.TransformToAncestor(sv).Transform(new Point(0, 0)).Y;

                            bool largestItem = (Math.Min(off + container.ActualHeight, sv.ViewportHeight) - Math.Max(off, 0)) >= 20;
                            return (itm, off, size: largestItem);
                        })
                        .FirstOrDefault(t => t.size);

                    // If no item qualifies, FirstOrDefault yields a default tuple with a null item
                    // and the selection stays. Selection is assigned only when it changes.
                    if (top.itm != null && top.itm.Item != this.SelectedItem)
                        this.SelectedItem = top.itm.Item;
                }
                finally
                {
                    reentrant = false;
                }
            }
            finally
            {
                // Cleared after each handled event, so only the first event after a jump is
                // compared against the requested offset.
                lastRequestedOffset = null;
            }
        }
        #endregion


        #region nested Class
        /// <summary>
        /// Wraps one tab for the items control. AnimateScroll sets IsFlashing on it for 500 ms.
        /// </summary>
        public class SHTabbedScrollViewerControlItem : INotifyPropertyChanged
        {
            public SHTabItem Item { get; }
            public SHTabbedScrollViewerControlItem(SHTabItem item) => Item = item;

            public bool IsFlashing { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        #endregion nested Class
        #region InternalItems
        /// <summary>
        /// Replaced with a new collection on every Items change, not edited in place.
        /// </summary>
        public static readonly DependencyProperty InternalItemsProperty =
            DependencyProperty.Register("InternalItems", typeof(IEnumerable<SHTabbedScrollViewerControlItem>), typeof(SHTabbedScrollViewerControl),
              new PropertyMetadata());
        public IEnumerable<SHTabbedScrollViewerControlItem> InternalItems
        {
            get { return (IEnumerable<SHTabbedScrollViewerControlItem>)GetValue(InternalItemsProperty); }
            set { SetValue(InternalItemsProperty, value); }
        }
        /// <summary>
        /// Keeps only SHTabItem entries, in order, and wraps each one fresh, so wrapper objects and
        /// their flags do not survive a change. For example, Items [A, a plain TabItem, B] gives
        /// wrappers for A and B.
        /// </summary>
        private void SHTabbedScrollViewerControl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            List<SHTabItem> list = new List<SHTabItem>();
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i] is SHTabItem x)
                    list.Add(x);
            }
            ObservableCollection<SHTabbedScrollViewerControlItem> items = new ObservableCollection<SHTabbedScrollViewerControlItem>(list.Select(i => new SHTabbedScrollViewerControlItem(i)));
            InternalItems = items;
        }
        #endregion InternalItems

        /// <summary>
        /// Makes the given flyout the only one on the stack. Clear fires a change that unhooks the
        /// back button, and Add hooks it again.
        /// </summary>
        internal void SetFlyout(SHTabbedScrollViewerControlFlyout sHTabbedScrollViewerControlFlyout)
        {
            CurrentFlyouts.Clear();
            CurrentFlyouts.Add(sHTabbedScrollViewerControlFlyout);
        }

        #region Back via hardware mouse max button:      
        /// <summary>
        /// The window found when hooking, kept so the same window can be unhooked later.
        /// </summary>
        private Window parentWindow;
        private bool isMouseBackHooked;

        /// <summary>
        /// Does nothing when already hooked. If the control is not in a window yet, nothing is
        /// hooked and the flag stays false, so the next flyout change tries again.
        /// </summary>
        private void HookBackMouseButton()
        {
            if (isMouseBackHooked) return;
            parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.PreviewMouseDown += OnPreviewMouseDown;
                isMouseBackHooked = true;
            }
        }
        private void UnhookBackMouseButton()
        {
            if (!isMouseBackHooked || parentWindow == null) return;
            parentWindow.PreviewMouseDown -= OnPreviewMouseDown;
            isMouseBackHooked = false;
        }

        /// <summary>
        /// XButton1 pops the top flyout and marks the event handled, so the press goes no further.
        /// With no flyouts open, the event is left untouched.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.XButton1)
            {
                if (CurrentFlyouts?.Any() == true)
                {
                    CurrentFlyouts.RemoveAt(CurrentFlyouts.Count - 1);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Public form of the back action, the same as BackCommand: it pops the top flyout and does
        /// nothing on an empty stack.
        /// </summary>
        public void UnstackFlyout()
        {
            if (CurrentFlyouts?.Any() == true)
            {
                CurrentFlyouts.RemoveAt(CurrentFlyouts.Count - 1);
            }
        }
        #endregion
    }
}
