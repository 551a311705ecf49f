/*
 * Provides a Header and Content control that opens a Popup, the PART_Popup template part, below
 * itself while IsExpanded is true. It closes the way a menu does: opening captures the mouse for
 * its subtree, and losing that capture to something outside, or clicking outside the popup
 * content, sets IsExpanded to false and releases capture. The static constructor registers class
 * handlers for mouse down, wheel and capture loss, which apply to every instance. MenuBaseHelper
 * calls WPF's non-public MenuBase.IsDescendant through reflection to test whether one element lies
 * under another. UpdatePopupState does nothing until OnApplyTemplate has found the popup.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace SimHub.Plugins.Styles
{
    public static class MenuBaseHelper
    {
        /// <summary>
        /// The lookup runs once. If it returns null, every call to IsDescendant throws.
        /// </summary>
        private static readonly MethodInfo IsDescendantMethod =
            typeof(MenuBase).GetMethod("IsDescendant", BindingFlags.Static | BindingFlags.NonPublic);

        public static bool IsDescendant(DependencyObject reference, DependencyObject node)
        {
            if (IsDescendantMethod == null)
                throw new MissingMethodException("MenuBase.IsDescendant method not found.");

            // The method is static, so the invoke target is null.
            return (bool)IsDescendantMethod.Invoke(null, new object[] { reference, node });
        }
    }
    public class SHPopupExpander : Control
    {
        public static readonly DependencyProperty IsExpandedProperty;
        public static readonly DependencyProperty HeaderProperty;
        public static readonly DependencyProperty ContentProperty;
        private Popup _popup;
        private bool _hasAppliedTemplate;
        static SHPopupExpander()
        {
            IsExpandedProperty = DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(SHPopupExpander), new PropertyMetadata(false, OnIsExpandedChanged));
            HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(object), typeof(SHPopupExpander), new PropertyMetadata(null, OnLogicalContentChanged));
            ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(SHPopupExpander), new PropertyMetadata(null, OnLogicalContentChanged));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHPopupExpander), new FrameworkPropertyMetadata(typeof(SHPopupExpander)));

            // The true argument on MouseDown and MouseWheel makes those handlers run even when a
            // child has already handled the event.
            EventManager.RegisterClassHandler(typeof(SHPopupExpander), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
            EventManager.RegisterClassHandler(typeof(SHPopupExpander), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseButtonDown), true);
            EventManager.RegisterClassHandler(typeof(SHPopupExpander), Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnPreviewMouseButtonDown));
            EventManager.RegisterClassHandler(typeof(SHPopupExpander), Mouse.MouseWheelEvent, new MouseWheelEventHandler(OnMouseWheel), true);
            
        }

        private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var menuItem = (SHPopupExpander)sender;
            // Marking the wheel event handled, while focused or open, stops it bubbling to
            // ancestors such as a scroll viewer.
            if (menuItem.IsKeyboardFocusWithin)
            {
                e.Handled = true;
            }
            else if (menuItem.IsExpanded)
            {
                e.Handled = true;
            }
        }

        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            SHPopupExpander menuItem = (SHPopupExpander)sender;
            // This branch runs when the expander itself lost capture. If no element took capture,
            // or one outside its subtree did, the popup closes.
            if(e.OriginalSource == menuItem)
            {
                if (Mouse.Captured == null || !MenuBaseHelper.IsDescendant(menuItem, Mouse.Captured as DependencyObject))
                {
                    menuItem.Close();
                }
            }
            // If capture was lost inside the subtree while the popup is open and nothing else
            // holds capture, subtree capture is taken back. A loss from outside the subtree closes
            // the popup.
            if (MenuBaseHelper.IsDescendant(menuItem, e.OriginalSource as DependencyObject))
            {
                if (menuItem.IsExpanded && Mouse.Captured == null)
                {
                    Mouse.Capture(menuItem, CaptureMode.SubTree);
                    e.Handled = true;
                }
            }
            else
            {
                menuItem.Close();
            }
        }

        private void Close()
        {
            // The guard avoids a redundant IsExpanded change callback. Capture is released in
            // every case.
            if (IsExpanded)
            {
                IsExpanded = false;
            }
            Mouse.Capture(null);
        }

        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            var menuItem = (SHPopupExpander)sender;
            if (!menuItem.IsKeyboardFocusWithin)
            {
                menuItem.Focus();
            }
            // Every mouse down is marked handled, so it does not bubble further.
            e.Handled = true;
            // Under subtree capture, a click outside the subtree is delivered to the capturing
            // element itself. A click with the expander as its original source therefore closes
            // it.
            if (Mouse.Captured == menuItem && e.OriginalSource == menuItem)
            {
                menuItem.Close();
            }
        }


        private static void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            var popupExpander = (SHPopupExpander)sender;
           
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // A left-button release outside the popup's child closes an open expander.
            if(this.IsExpanded && !MenuBaseHelper.IsDescendant(this._popup.Child, e.OriginalSource as DependencyObject))
            {
                this.Close();
                e.Handled = true;
                
            } 
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            SHPopupExpander menuItem = this;
            // The control only takes focus here; this handler never changes IsExpanded.
            if (!menuItem.IsExpanded && !menuItem.IsKeyboardFocusWithin)
            {
                menuItem.Focus();
            }
            e.Handled = true;
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHPopupExpander)d).UpdatePopupState();
        }

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        private static void OnLogicalContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHPopupExpander)d).OnContentPropertyChanged(e.OldValue, e.NewValue);
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _hasAppliedTemplate = true;
            // If the template has no Popup named PART_Popup, the cast yields null.
            _popup = GetTemplateChild("PART_Popup") as Popup;
            _popup.Closed += popupClosed;
            UpdatePopupState();
        }

        /// <summary>
        /// Keeps IsExpanded in step with the popup when it closes by some other route.
        /// </summary>
        private void popupClosed(object sender, EventArgs e)
        {
            Mouse.Capture(null);
            IsExpanded = false;
        }

        private void UpdatePopupState()
        {
            if (_popup != null)
            {
                if (_popup != null)
                {
                    // StaysOpen is true so the popup does not close itself, and closing is left to
                    // the capture handlers. The width copies ActualWidth at the time of the call,
                    // so it is refreshed only when this method runs again.
                    _popup.StaysOpen = true;
                    _popup.PlacementTarget = this;
                    _popup.Placement = PlacementMode.Bottom;
                    _popup.HorizontalOffset = 0;
                    _popup.VerticalOffset = 0;
                    _popup.AllowsTransparency = true;
                    _popup.PopupAnimation = PopupAnimation.Slide;
                    _popup.Width = this.ActualWidth;
                }
                // Capture is taken both before and after IsOpen changes, so the expander holds
                // subtree capture once the popup is open.
                if (IsExpanded)
                {
                    Mouse.Capture(this, CaptureMode.SubTree);
                }
                _popup.IsOpen = IsExpanded;
                if (IsExpanded)
                {
                    Mouse.Capture(this, CaptureMode.SubTree);
                }
            }
        }

        protected virtual void OnContentPropertyChanged(object oldContent, object newContent)
        {
            // Header and Content become logical children, so they inherit property values and
            // resolve resources through this control.
            if (oldContent != null)
                RemoveLogicalChild(oldContent);
            if (newContent != null)
                AddLogicalChild(newContent);
        }

        /// <summary>
        /// This must list the same objects that OnContentPropertyChanged added: Header first, then
        /// Content, skipping nulls.
        /// </summary>
        protected override IEnumerator LogicalChildren
        {
            get
            {
                if (Header != null)
                    yield return Header;

                if (Content != null)
                    yield return Content;
            }
        }
    }

}
