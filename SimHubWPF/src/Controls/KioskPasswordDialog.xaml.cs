/*
 * Dialog that asks for a new kiosk password, and also for the current one when one exists. Ok runs
 * its checks in this order: the current password must match, the new password must equal the
 * confirmation, and the new password must not be blank when no password existed before. The first
 * check that fails shows its message, focuses the field at fault and returns false. On success,
 * NewPassword holds the entered text for the caller to read.
 */
using SimHub.Plugins;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;
using WelraLix;

namespace SimHubWPF.Controls
{
    public partial class KioskPasswordDialog : SHDialogContentBase
    {
        private readonly string currentPassword;

        public KioskPasswordDialog(string currentPassword)
        {
            InitializeComponent();
            // Null becomes empty here, and a whitespace-only current password counts as no
            // password.
            this.currentPassword = currentPassword ?? string.Empty;
            HasExistingPassword = !string.IsNullOrWhiteSpace(this.currentPassword);
            ShowOk = true;
            ShowCancel = true;
        }

        public static readonly DependencyProperty HasExistingPasswordProperty = DependencyProperty.Register(
            nameof(HasExistingPassword),
            typeof(bool),
            typeof(KioskPasswordDialog),
            new PropertyMetadata(false));

        public bool HasExistingPassword
        {
            get => (bool)GetValue(HasExistingPasswordProperty);
            set => SetValue(HasExistingPasswordProperty, value);
        }

        public string NewPassword { get; private set; }

        public override string Title => HasExistingPassword
            ? SLoc.GetValue("SettingsPanel_KioskPasswordDialog_Title_Change", "Change kiosk password")
            : SLoc.GetValue("SettingsPanel_KioskPasswordDialog_Title_Define", "Define kiosk password");

        public override bool Ok()
        {
            // Hides any earlier error before checking again.
            ErrorText.Visibility = Visibility.Collapsed;

            if (HasExistingPassword && CurrentPasswordBox.Password != currentPassword)
            {
                ShowError(SLoc.GetValue("SettingsPanel_KioskPasswordDialog_Error_CurrentPassword", "The current password is invalid."));
                CurrentPasswordBox.SelectAll();
                CurrentPasswordBox.Focus();
                return false;
            }

            if (NewPasswordBox.Password != ConfirmPasswordBox.Password)
            {
                ShowError(SLoc.GetValue("SettingsPanel_KioskPasswordDialog_Error_PasswordMismatch", "The new password and confirmation do not match."));
                ConfirmPasswordBox.SelectAll();
                ConfirmPasswordBox.Focus();
                return false;
            }

            // When a password already exists, a blank new password passes this check, so
            // NewPassword can end up empty.
            if (!HasExistingPassword && string.IsNullOrWhiteSpace(NewPasswordBox.Password))
            {
                ShowError(SLoc.GetValue("SettingsPanel_KioskPasswordDialog_Error_EmptyPassword", "Enter a kiosk password."));
                NewPasswordBox.Focus();
                return false;
            }

            NewPassword = NewPasswordBox.Password;
            return true;
        }

        protected override void Showing()
        {
            if (HasExistingPassword)
            {
                // Focuses the first field the user has to fill in.
                CurrentPasswordBox.Focus();
            }
            else
            {
                NewPasswordBox.Focus();
            }
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }
    }
}
