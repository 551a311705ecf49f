/*
 * A templated info button that opens its tooltip on click and closes it shortly after the pointer
 * leaves both the button and the tooltip. OnApplyTemplate finds PART_Button and PART_ToolTip and
 * wires the handlers. Leaving either part starts _tooltipCloseTimer and entering either part stops
 * it. When the timer ticks, it closes the tooltip only if neither part is under the mouse.
 * SHInfoButtonExponent is the same control with its own default style key.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace SimHub.Plugins.Styles
{
    public class SHInfoButtonExponent : SHInfoButton
    {
        static SHInfoButtonExponent()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHInfoButtonExponent), new FrameworkPropertyMetadata(typeof(SHInfoButtonExponent)));
        }
    }

    [ContentProperty("Content")]
    public class SHInfoButton : Control
    {
        static SHInfoButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SHInfoButton), new FrameworkPropertyMetadata(typeof(SHInfoButton)));
        }

        /// <summary>
        /// Set when a click opens the tooltip and cleared when the timer closes it; while it is
        /// false, a tick does nothing.
        /// </summary>
        public bool opened = false;
        private readonly DispatcherTimer _tooltipCloseTimer = new DispatcherTimer();

        public SHInfoButton()
        {
            // The first interval is 500 ms, but every mouse leave sets it to 300 ms, and it stays
            // at 300 ms from then on.
            _tooltipCloseTimer.Interval = TimeSpan.FromMilliseconds(500);
            _tooltipCloseTimer.Tick += TooltipCloseTimer_Tick;
        }

        private void TooltipCloseTimer_Tick(object sender, EventArgs e)
        {
            // The timer is one-shot: it stops on every tick and only a later mouse leave starts it
            // again.
            _tooltipCloseTimer.Stop();
            if (!opened)
                return;
            try
            {
                // Hover is checked again here, so moving from the button onto the tooltip, or
                // back, keeps the tooltip open.
                if (_tooltip != null && !_tooltip.IsMouseOver && !_button.IsMouseOver)
                {
                    if (opened)
                        _tooltip.IsOpen = false;
                    opened = false;
                    // Clearing PlacementTarget leaves the next click to set it again before
                    // reopening.
                    _tooltip.PlacementTarget = null;
                }
            }
            catch (TaskCanceledException)
            {

            }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(
                "Content", typeof(object), typeof(SHInfoButton),
                new PropertyMetadata(null, OnContentChanged));

        private Button _button;
        private ToolTip _tooltip;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _button = GetTemplateChild("PART_Button") as Button;
            _tooltip = GetTemplateChild("PART_ToolTip") as ToolTip;
            if (_button != null)
            {
                // Removing each handler before adding it keeps a single subscription if the
                // template is applied again with the same parts.
                _button.Click -= Button_Click;
                _button.Click += Button_Click;

                _button.MouseLeave -= InfoButton_MouseLeave;
                _button.MouseLeave += InfoButton_MouseLeave;

                _tooltip.MouseLeave -= InfoButton_MouseLeave;
                _tooltip.MouseLeave += InfoButton_MouseLeave;

                _button.MouseEnter -= InfoButton_MouseEnter;
                _button.MouseEnter += InfoButton_MouseEnter;

                _tooltip.MouseEnter -= InfoButton_MouseEnter;
                _tooltip.MouseEnter += InfoButton_MouseEnter;
            }
        }

        private void InfoButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // Stopping before starting restarts the countdown from zero on each leave.
            _tooltipCloseTimer.Stop();
            _tooltipCloseTimer.Interval = TimeSpan.FromMilliseconds(300);
            _tooltipCloseTimer.Start();
        }

        private void InfoButton_MouseEnter(object sender, MouseEventArgs e)
        {
            _tooltipCloseTimer.Stop();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (_tooltip == null)
                return;

            var tooltip = _tooltip;
            // A click while the tooltip is already open does nothing; only the close timer closes
            // it.
            if (tooltip != null && !tooltip.IsOpen)
            {
                tooltip.PlacementTarget = _button;
                tooltip.IsOpen = true;
                opened = true;
            }
        }

        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SHInfoButton)d).OnContentChanged(e.OldValue, e.NewValue);
        }

        /// <summary>
        /// Keeping Content as a logical child of this control lets it take part in the logical
        /// tree, for example in resource lookup.
        /// </summary>
        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            if (oldContent != null)
                RemoveLogicalChild(oldContent);

            if (newContent != null)
                AddLogicalChild(newContent);
        }

        protected override System.Collections.IEnumerator LogicalChildren
        {
            get { if (Content != null) yield return Content; }
        }
    }
}
