/*
 * Shows one licence with primary and cancel buttons. On a licence that has not expired, the
 * primary click shows a reminder to keep the licence file when BackupChecked is false, waits until
 * it is dismissed, then completes the dialog as OK; on an expired licence it only shows a message
 * and leaves the dialog open. Cancel closes without OK.
 */
using System.Windows;
using SimHub.Licensing;
using SimHub.Plugins.Styles;
using SimHub.Plugins.UI;
using WelraLix;

namespace SimHubWPF.Controls;

/// <summary>
/// Logique d'interaction pour LicenceInfosDialog.xaml
/// </summary>
public partial class LicenceInfosDialog : SHDialogContentBase
{
    /// <summary>
    /// Defaults to false, so the reminder appears unless something sets it to true first.
    /// </summary>
    public static readonly DependencyProperty BackupCheckedProperty = DependencyProperty.Register(nameof(BackupChecked), typeof(bool), typeof(LicenceInfosDialog), new PropertyMetadata(false));

    public static readonly DependencyProperty LicenceInfoProperty = DependencyProperty.Register(nameof(LicenceInfo), typeof(LicenceInfo), typeof(LicenceInfosDialog));

    public LicenceInfosDialog()
    {
        InitializeComponent();
    }

    public bool BackupChecked
    {
        get => (bool)GetValue(BackupCheckedProperty);
        set => SetValue(BackupCheckedProperty, value);
    }

    public LicenceInfo LicenceInfo
    {
        get => (LicenceInfo)GetValue(LicenceInfoProperty);
        set => SetValue(LicenceInfoProperty, value);
    }

    /// <summary>
    /// The await keeps the dialog open until the reminder is dismissed, so SimulateOk always comes
    /// after it.
    /// </summary>
    private async void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
    {
        // LicenceInfo must be set before the click; its IsExpired alone decides the branch.
        if (!this.LicenceInfo.IsExpired)
        {
            if (!this.BackupChecked)
            {
                await SHMessageBox.Show(
                    SLoc.GetValue("LicenceActivation_SaveLicence", "Please make sure you’ve saved your license file somewhere safe (cloud storage, USB key, email archive…)..\r\n\r\nIt’s unique and can’t be sent again if lost."),
                    SLoc.GetValue("LicenceActivation_SaveLicenceTitle", "Just a reminder"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }

            this.Dialog.SimulateOk();
        }
        else
        {
            await SHMessageBox.Show("This licence is expired");
        }
    }

    private void CancelClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}
