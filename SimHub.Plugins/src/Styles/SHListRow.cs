/*
 * Turns a templated row into a clickable item that raises its own Click and DoubleClick events.
 * Handlers on the template's "button" part drop clicks that come from a ButtonBase nested inside
 * the row. They also drop clicks within 200 ms of a keyboard focus change recorded by
 * FocusReturnSuppressor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace SimHub.Plugins.Styles
{
    public static class FocusReturnSuppressor
    {
        /// <summary>
        /// Starts at MinValue, so nothing is suppressed until a focus change is recorded.
        /// </summary>
        private static DateTime _lastFocusTime = DateTime.MinValue;
        private static readonly TimeSpan SuppressDuration = TimeSpan.FromMilliseconds(200);

        static FocusReturnSuppressor()
        {
            // The process-wide input hook is installed when this class is first used.
            InputManager.Current.PreProcessInput += OnPreProcessInput;
        }

        private static void OnPreProcessInput(object sender, PreProcessInputEventArgs e)
        {
            // Focus moved by a left mouse press belongs to the click itself and is not recorded.
            if (e.StagingItem.Input is KeyboardFocusChangedEventArgs && Mouse.LeftButton == MouseButtonState.Released)
            {
                // A focus change is about to happen - this may be followed by focus returning
                // to a nested button. Record the time so we can ignore that return-focus event.
                _lastFocusTime = DateTime.UtcNow;
            }
        }

        public static bool IsSuppressed()
        {
            // For example, a focus change at time t suppresses a click at t + 150 ms but not one
            // at t + 250 ms.
            return (DateTime.UtcNow - _lastFocusTime) < SuppressDuration;
        }
    }

    public class SHListRow : ContentControl
    {
        public event RoutedEventHandler Click;
        public event RoutedEventHandler DoubleClick;
        private ButtonBase _rowButton;

        static SHListRow()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHListRow), new FrameworkPropertyMetadata(typeof(SHListRow)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _rowButton = GetTemplateChild("button") as ButtonBase;
            // Without a "button" part in the template, Click and DoubleClick are never raised.
            if (_rowButton == null)
            {
                return;
            }
            _rowButton.Click += (s, e) =>
            {
                if (FocusReturnSuppressor.IsSuppressed()) return;
                if (IsFromNestedButton(e)) return;
                // Raised with new arguments and with this row, not the inner button, as sender.
                Click?.Invoke(this, new RoutedEventArgs());
            };
            _rowButton.MouseDoubleClick += (s, e) =>
            {
                if (FocusReturnSuppressor.IsSuppressed()) return;
                if (IsFromNestedButton(e)) return;
                DoubleClick?.Invoke(this, new RoutedEventArgs());
            };
        }

        private bool IsFromNestedButton(RoutedEventArgs e)
        {
            DependencyObject dep = e.OriginalSource as DependencyObject;
            // The walk stops at the row button itself, so a click whose source is that button
            // returns false.
            while (dep != null && dep != _rowButton)
            {
                if (dep is ButtonBase)
                {
                    return true;
                }
                dep = VisualTreeHelper.GetParent(dep);
            }
            return false;
        }
    }
}
