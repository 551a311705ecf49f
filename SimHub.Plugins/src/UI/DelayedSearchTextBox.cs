/*
 * Debounces typing in a search box. Every key release or text change restarts a 0.3 second
 * DispatcherTimer. Only when the timer ticks after a pause is FilterChanged raised with the
 * current text, and only if that text differs from the last one reported. For example, typing
 * "abc" quickly restarts the timer several times and yields one FilterChanged with "abc".
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WelraLix;

namespace SimHub.Plugins.UI
{
    public class DelayedSearchTextBox : TextBox
    {
        DispatcherTimer dashboardSearchRefreshTimer; 
        static DelayedSearchTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DelayedSearchTextBox),
                new FrameworkPropertyMetadata(typeof(DelayedSearchTextBox)));
        }

        public DelayedSearchTextBox()
        {
            // create a timer which is used to postpone the search on the dashboards for a better user experience
            dashboardSearchRefreshTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(0.3)
            };

            // Attaching Tick through WeakEventManager keeps the timer's subscription from holding
            // the text box strongly.
            WeakEventManager<DispatcherTimer, EventArgs>.AddHandler(dashboardSearchRefreshTimer, "Tick", dashboardSearchRefreshTimer_Tick);

            TextBoxHelper.SetWatermark(this, SLoc.GetValue("Constants_SearchNameOrText"));
            TextBoxHelper.SetClearTextButton(this, true);

            KeyUp += TxtSearch_KeyUp;
            TextChanged += TxtSearch_TextChanged;
        }

        public event EventHandler<string> FilterChanged;

        void dashboardSearchRefreshTimer_Tick(object sender, EventArgs e)
        {
            dashboardSearchRefreshTimer.Stop();
            // lastSubmittedFilter starts null, so the first tick reports even an empty text. After
            // that, unchanged text raises nothing, for example typing "c" after "ab" and deleting
            // it again within one pause.
            if (lastSubmittedFilter != Text)
            {
                FilterChanged?.Invoke(this, Text);
                lastSubmittedFilter = Text;

            }
        }

        private void TxtSearch_KeyUp(object sender, KeyEventArgs e)
        {
            dashboardSearchRefreshTimer.Stop();
            dashboardSearchRefreshTimer.Start();
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            dashboardSearchRefreshTimer.Stop();
            dashboardSearchRefreshTimer.Start();
        }

        private string lastSubmittedFilter;
    }
}
