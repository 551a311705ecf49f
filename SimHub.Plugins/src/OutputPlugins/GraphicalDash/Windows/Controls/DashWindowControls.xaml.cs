/*
 * Slide-out control bar for a dash window. Mouse-enter and mouse-move handlers slide the button
 * grid into view, and a one-second timer slides it back down once a tick finds no pointer over the
 * control. Each button raises CommandClicked with a DashActions value for the host to handle. The
 * tab element doubles as the open or closed state: it is Collapsed while the bar is open and
 * Visible while it is closed.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Windows.Controls
{
    /// <summary>
    /// Interaction logic for DashWindowControls.xaml
    /// </summary>
    public partial class DashWindowControls : UserControl
    {
        public DispatcherTimer CloseControlsTimer { get; }
        public DashWindowControls()
        {
            InitializeComponent();
            // The timer runs for the control's whole life, and each tick either puts off closing
            // or closes again. WeakEventManager registers the handler, so the timer's Tick event
            // holds only a weak reference to this control.
            CloseControlsTimer = new DispatcherTimer(DispatcherPriority.Render);
            CloseControlsTimer.Interval = TimeSpan.FromSeconds(1);
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(source: CloseControlsTimer, eventName: nameof(CloseControlsTimer.Tick), handler: MouseTimer_Tick);
            CloseControlsTimer.Start();
        }

        public delegate void CommandClickedDelegate(object sender, DashActions action);
        public event CommandClickedDelegate CommandClicked;

        private void MouseTimer_Tick(object sender, EventArgs e)
        {
            // Stop followed by Start restarts the one-second countdown. Example: the bar opens at
            // 0 s and the pointer leaves at 0.5 s, so the tick at 1 s finds no hover and closes
            // the bar.
            if (IsMouseOver)
            {
                CloseControlsTimer.Stop();
                CloseControlsTimer.Start();
            }
            else
            {
                CloseControls();
            }
        }

        private void CloseControls()
        {
            // A bottom margin of -26 pushes the grid below the control's edge, and the tab shows
            // in its place.
            mainGrid.Margin = new Thickness(0, 0, 0, -26);
            tab.Visibility = Visibility.Visible;
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.NextScreen);
        }

        private void btnPrevious_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.PreviousScreen);
        }

        private void btnActionA_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.ActionA);
        }

        private void btnActionB_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.ActionB);
        }

        private void btnActionC_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.ActionC);
        }

        private void btnActionD_Click(object sender, RoutedEventArgs e)
        {
            CommandClicked?.Invoke(this, DashActions.ActionD);
        }

        private void mouseEnter(object sender, MouseEventArgs e)
        {
            OpenControls();
        }

        public void OpenControls()
        {
            CloseControlsTimer.Stop();
            CloseControlsTimer.Start();
            mainGrid.Margin = new Thickness(0);
            tab.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the state from the tab rather than from the margin; OpenControls and CloseControls
        /// keep the two in step.
        /// </summary>
        public bool IsControlVisible()
        {
            return tab.Visibility == Visibility.Collapsed; 
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            OpenControls();
        }
    }
}
