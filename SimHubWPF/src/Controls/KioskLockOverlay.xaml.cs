/*
 * Overlay that unlocks MainModel's kiosk lock from a password box. Every edit of the box is
 * checked at once, and Return or the unlock button check it again. Only failed button or Return
 * attempts add to InvalidUnlockAttempts and show the error. A 30-second timer, restarted on each
 * wrong entry, clears the box and the error. A successful unlock, hiding the overlay and the timer
 * tick all go through ClearUnlock, which mutes the PasswordChanged handler while it empties the
 * box.
 */
using SimHub.Plugins;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace SimHubWPF.Controls
{
    public partial class KioskLockOverlay : UserControl
    {
        /// <summary>
        /// Created on the first wrong entry and reused after that.
        /// </summary>
        private DispatcherTimer invalidPasswordClearTimer;
        /// <summary>
        /// True while ClearUnlock empties the box, so the PasswordChanged handler ignores the
        /// change it causes itself.
        /// </summary>
        private bool isClearingPassword;

        public KioskLockOverlay()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            "Model",
            typeof(MainModel),
            typeof(KioskLockOverlay),
            new PropertyMetadata(null));

        public static readonly DependencyProperty InvalidUnlockAttemptsProperty = DependencyProperty.Register(
            nameof(InvalidUnlockAttempts),
            typeof(int),
            typeof(KioskLockOverlay),
            new PropertyMetadata(0));

        public MainModel Model
        {
            get => (MainModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        public int InvalidUnlockAttempts
        {
            get => (int)GetValue(InvalidUnlockAttemptsProperty);
            set => SetValue(InvalidUnlockAttemptsProperty, value);
        }

        private void KioskUnlock_Click(object sender, RoutedEventArgs e)
        {
            TryUnlockKiosk();
        }

        private void KioskUnlockPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TryUnlockKiosk();
                e.Handled = true;
            }
        }

        private void KioskUnlockPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (isClearingPassword)
            {
                return;
            }

            // The right password unlocks as soon as it is typed, without Return. A wrong non-empty
            // entry only restarts the clear timer and does not count as an attempt.
            if ((Model?.IsKioskLockActive ?? false) && Model.UnlockKiosk(KioskUnlockPassword.Password))
            {
                ResetInvalidUnlockAttempts();
                ClearUnlock();
                FocusManager.SetFocusedElement(this, this);
            }
            else if ((Model?.IsKioskLockActive ?? false) && !string.IsNullOrEmpty(KioskUnlockPassword.Password))
            {
                RestartInvalidPasswordClearTimer();
            }
            else
            {
                // A missing model, an inactive lock or an empty box leaves nothing for the timer
                // to clear later.
                StopInvalidPasswordClearTimer();
            }
        }

        private void TryUnlockKiosk()
        {
            // A null Model does not compare equal to true, so it falls to the failure branch and
            // still counts an attempt.
            if (Model?.UnlockKiosk(KioskUnlockPassword.Password) == true)
            {
                ResetInvalidUnlockAttempts();
                ClearUnlock();
                FocusManager.SetFocusedElement(this, this);
            }
            else
            {
                InvalidUnlockAttempts++;
                KioskUnlockError.Visibility = Visibility.Visible;
                // Selecting the text lets the next keystrokes replace the wrong entry.
                KioskUnlockPassword.SelectAll();
                KioskUnlockPassword.Focus();
                RestartInvalidPasswordClearTimer();
            }
        }

        private void ClearUnlock()
        {
            StopInvalidPasswordClearTimer();
            isClearingPassword = true;
            KioskUnlockPassword.Password = "";
            isClearingPassword = false;
            KioskUnlockError.Visibility = Visibility.Collapsed;
        }

        private void RestartInvalidPasswordClearTimer()
        {
            if (invalidPasswordClearTimer == null)
            {
                invalidPasswordClearTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(30)
                };
            }

            // Removing the handler before adding it keeps exactly one handler attached however
            // often this runs. Stop followed by Start restarts the full 30-second interval.
            invalidPasswordClearTimer.Tick -= InvalidPasswordClearTimer_Tick;
            invalidPasswordClearTimer.Tick += InvalidPasswordClearTimer_Tick;
            invalidPasswordClearTimer.Stop();
            invalidPasswordClearTimer.Start();
        }

        private void StopInvalidPasswordClearTimer()
        {
            invalidPasswordClearTimer?.Stop();
        }

        private void InvalidPasswordClearTimer_Tick(object sender, EventArgs e)
        {
            ClearUnlock();
        }

        private void ResetInvalidUnlockAttempts()
        {
            InvalidUnlockAttempts = 0;
        }

        private void KioskLockOverlay_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                StopInvalidPasswordClearTimer();
                KioskUnlockError.Visibility = Visibility.Collapsed;
                // Focus is queued on the dispatcher so it runs after the visibility change has
                // finished.
                KioskUnlockPassword.Dispatcher.BeginInvoke(new Action(() => KioskUnlockPassword.Focus()), DispatcherPriority.Input);
            }
            else
            {
                // Hiding wipes any typed text and the error, so none of it is left when the
                // overlay is shown again.
                ClearUnlock();
            }
        }
    }
}
