/*
 * Window that acts as the IDialogHost for an SHDialog. Any close not started by ForceClose is
 * cancelled and replaced by the dialog's cancel path, so the content can refuse it, and only an
 * accepted cancel closes the window. A fixed-size window also keeps its vertical centre in place
 * as its height changes.
 */
using SimHub.Plugins.UI.Scaling;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Forms;
using System.Windows.Input;

namespace SimHub.Plugins.UI
{
    /// <summary>
    /// Interaction logic for SHDialogWindowHost.xaml
    /// </summary>
    public partial class SHDialogWindowHost : SHMetroWindow, IDialogHost
    {
        public SHDialog Dialog { get; internal set; } 
        /// <summary>
        /// True once closing has been approved, which lets OnClosing pass the close through instead
        /// of redirecting it.
        /// </summary>
        private bool _isCloseConfirmed;
        public double OriginalHeight { get; private set; }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FakeWindowsPeer(this);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            AutomationHelper.RemoveAutomationClients(this);   
        }

        public void ForceClose()
        {
            _isCloseConfirmed = true;
            base.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_isCloseConfirmed)
            {
                e.Cancel = true;
                // The cancel check is async, so it runs after this event has returned, and the
                // close is retried only if the content accepts. close is false because the window
                // closes itself here.
                Dispatcher.BeginInvoke(new Action(async () =>
                {
                    if(await Dialog.SimulateCancelAsync(false))
                    { 
                        _isCloseConfirmed = true;
                        AutomationHelper.RemoveAutomationClients(this);
                        base.Close();           
                    }
                }));
            }
            else
            {
                base.OnClosing(e);
            }
        }



        public bool CloseOnEscape { get; set; } = true;

        public SHDialogWindowHost()
        {
            this.InitializeComponent(); 
            this.Loaded += SHDialogWindowHost_Loaded;
        
        }

        private void SHDialogWindowHost_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= SHDialogWindowHost_Loaded;
            this.SizeChanged += SHDialogWindowHost_SizeChanged;
            // Measured once after the first layout, since the handler detaches itself; from then
            // on the size handler tracks changes in height.
            OriginalHeight = ActualHeight;
        }

        private void SHDialogWindowHost_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ResizeMode == ResizeMode.NoResize)
            {
                // Move up by half the change in height so the centre stays put: a height going
                // from 400 to 500 moves Top up by 50, and a shrink moves it down.
                Top -= ((ActualHeight - OriginalHeight)/2);
                OriginalHeight = ActualHeight;
            }
        }

        /// <summary>
        /// A cancel with close true goes through SHDialog.Close, which calls ForceClose, so
        /// OnClosing lets the close through without asking again.
        /// </summary>
        private async void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (CloseOnEscape)
            {
                await Dialog.SimulateCancelAsync();
            }
        }
    }
}
