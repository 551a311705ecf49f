/*
 * Lets the user move the button descriptions in itemsList by dragging with the left mouse button
 * or by nudging with the arrow keys. A press records the start point and the item under the
 * cursor. Once the pointer passes the system drag threshold, the move becomes a drag that captures
 * the mouse. Each later move then shifts all selected ButtonDescription entries by how far the
 * pointer travelled since the previous move, and releasing the button clears that shared state.
 */
using SimHub.Plugins.Devices.Registry.DescriptorBuilder.LEDS;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SimHub.Plugins.Devices.Registry.DescriptorBuilder
{
    /// <summary>
    /// Interaction logic for ButtonsEditor.xaml
    /// </summary>
    public partial class ButtonsEditor : UserControl
    {
       
        /// <summary>
        /// Backs ButtonsSection. It defaults to null and registers no change callback, so this
        /// class's code does not react when it is set.
        /// </summary>
        public static readonly DependencyProperty 
            ButtonsSectionProperty = DependencyProperty.Register("ButtonsSection", typeof(ButtonsSection), typeof(ButtonsEditor), new PropertyMetadata(null));

        public ButtonsEditor()
        {
            InitializeComponent();
        }

        public ButtonsSection ButtonsSection
        {
            get { return (ButtonsSection)GetValue(ButtonsSectionProperty); }
            set { SetValue(ButtonsSectionProperty, value); }
        }
     
        /// <summary>
        /// Drag state shared by the three mouse handlers. _isDragging turns true only after the
        /// threshold is crossed. _downPos holds the last pointer position in itemsList coordinates.
        /// _capturedItem is the container that was pressed, or null when the press missed every
        /// item.
        /// </summary>
        bool _isDragging;
        Point _downPos;
        ListBoxItem _capturedItem;

        /// <summary>
        /// The event is not marked handled, so the ListBox still updates its selection on the
        /// press. A null _capturedItem later stops MouseMove from starting a drag.
        /// </summary>
        private void ListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _downPos = e.GetPosition(itemsList);
            _isDragging = false;

            // find the ListBoxItem under the cursor
            _capturedItem = ItemsControl.ContainerFromElement(itemsList, e.OriginalSource as DependencyObject) as ListBoxItem;
        }

        private void ListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && _capturedItem != null)
            {
                var pos = e.GetPosition(itemsList);
                if (!_isDragging)
                {
                    // wait for a minimum drag distance
                    if (Math.Abs(pos.X - _downPos.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(pos.Y - _downPos.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        _isDragging = true;
                        // capture mouse to continue dragging beyond listbox bounds
                        _capturedItem.CaptureMouse();
                        _downPos = pos; // reset start point for incremental delta
                    }
                }
                else
                {
                    // compute incremental delta and move ALL selected items
                    // to stay consistent with the keyboard arrow options.
                    double dx = pos.X - _downPos.X;
                    double dy = pos.Y - _downPos.Y;

                    if (dx != 0 || dy != 0)
                    {
                        // Only selected items move, so the pressed item moves only if it belongs
                        // to the selection.
                        foreach (var btn in itemsList.SelectedItems.OfType<ButtonDescription>())
                        {
                            // Each move's delta is rounded on its own, and then the start point
                            // advances to pos, so fractions are not carried over. A 2.6 px move
                            // adds 3, while a 0.4 px move adds 0 and that 0.4 is dropped.
                            btn.Left += (int)Math.Round(dx);
                            btn.Top += (int)Math.Round(dy);
                        }

                        _downPos = pos;
                    }
                }
            }
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_isDragging && _capturedItem != null)
            {
                // Capture is taken only when the threshold is crossed, so it is released only in
                // that case.
                _capturedItem.ReleaseMouseCapture();
            }
            _isDragging = false;
            _capturedItem = null;
        }

        /// <summary>
        /// Nudge selected buttons with arrow keys.
        /// Shift + arrow = 10 px step.
        /// </summary>
        private void ListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Either Shift key gives a 10 px step, otherwise the step is 1 px. For example,
            // Shift+Left subtracts 10 from Left on every selected button.
            int step = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift) ? 10 : 1;
            int dx = 0, dy = 0;

            switch (e.Key)
            {
                case Key.Left: dx = -step; break;
                case Key.Right: dx = step; break;
                case Key.Up: dy = -step; break;
                case Key.Down: dy = step; break;
                // Other keys return without setting Handled, so the ListBox processes them as
                // usual.
                default: return;
            }

            foreach (var btn in itemsList.SelectedItems.OfType<ButtonDescription>())
            {
                btn.Left += dx;
                btn.Top += dy;
            }

            // Marking arrow keys handled keeps the ListBox from also using them to move the
            // selection.
            e.Handled = true;
        }

    }
}
