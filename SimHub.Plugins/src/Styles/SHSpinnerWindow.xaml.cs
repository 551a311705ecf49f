/*
 * Shows an owner-bound busy window after a delay and closes it when the returned handle is
 * disposed. CreateSpinner builds the window and starts a background delay. After the delay, the
 * window is shown on the UI thread unless disposal already cancelled it, and a SpinnerCloser is
 * returned to the caller. Disposing cancels the pending show and, if the window is visible, lifts
 * the close block and closes it. The system menu is stripped and ordinary close attempts are
 * cancelled, so only the closer ends the window.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace SimHub.Plugins.Styles
{
    public partial class SHSpinnerWindow : Window
    {
        #region DP

        public static readonly DependencyProperty SpinnerTextProperty =
            DependencyProperty.Register(nameof(SpinnerText), typeof(string), typeof(SHSpinnerWindow),
                new PropertyMetadata(null));

        public string SpinnerText
        {
            get => (string)GetValue(SpinnerTextProperty);
            set => SetValue(SpinnerTextProperty, value);
        }

        #endregion


        /// <summary>
        /// Stays false until AllowAndClose runs, and OnClosing cancels every close request while it
        /// is false.
        /// </summary>
        private bool _allowClose;

        #region Win32

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 524288;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        private SHSpinnerWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;

            SpinnerText = WelraLix.SLoc.GetValue("SHSpinnerWindow_Label_Finishing", "Finishing ...");
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var hwnd = new WindowInteropHelper(this).Handle;
            var v = GetWindowLong(hwnd, GWL_STYLE);
            // Clearing the WS_SYSMENU bit removes the title-bar system menu together with its
            // close button.
            v &= ~WS_SYSMENU;
            SetWindowLong(hwnd, GWL_STYLE, v);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_allowClose)
            {
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        public static IDisposable CreateSpinner(Window owner, int delayMs = 200, string label = null)
        {
            var spinner = new SHSpinnerWindow(owner);
            // A null label keeps the localized default text set in the constructor.
            spinner.SpinnerText = label ?? spinner.SpinnerText;

            var cts = new CancellationTokenSource();


            _ = Task.Run(async () =>
            {
                try
                {
                    // With the default 200 ms, work that finishes and disposes within that time
                    // never shows the window.
                    await Task.Delay(delayMs);
                    spinner.Dispatcher.Invoke(() =>
                    {
                        // The token is checked on the UI thread, so a Dispose that cancelled
                        // earlier prevents Show.
                        if (!cts.Token.IsCancellationRequested) spinner.Show();
                    });
                }
                catch (TaskCanceledException)
                {
                }
            });

            return new SpinnerCloser(spinner, cts);
        }

        private void AllowAndClose()
        {
            _allowClose = true;
            Close();
        }

        private class SpinnerCloser : IDisposable
        {
            private readonly SHSpinnerWindow _spinner;
            private readonly CancellationTokenSource _cts;

            public SpinnerCloser(SHSpinnerWindow spinner, CancellationTokenSource cts)
            {
                _spinner = spinner;
                _cts = cts;
            }

            public void Dispose()
            {
                // Cancel comes first so that a show still waiting on the delay sees the request.
                _cts.Cancel();
                _spinner.Dispatcher.Invoke(() =>
                {
                    // A spinner that was never shown is skipped here and not closed.
                    if (_spinner.IsVisible)
                    {
                        _spinner.AllowAndClose();
                    }
                });
            }
        }
    }
}
