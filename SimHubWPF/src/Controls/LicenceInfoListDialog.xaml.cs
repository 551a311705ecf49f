/*
 * Dialog listing installed licences: it copies GlobalLicenseManager.GetLicenceInfos into a List at
 * construction and assigns a new List on each StateChanged event, so bindings see a new value
 * rather than an in-place edit. Closed removes the event handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SimHub.Licensing;
using SimHub.Plugins.UI;

namespace SimHubWPF.Controls;

/// <summary>
/// Logique d'interaction pour LicenceInfoListDialog.xaml
/// </summary>
public partial class LicenceInfoListDialog : SHDialogContentBase
{
    public LicenceInfoListDialog()
    {
        this.InitializeComponent();
        this.Licences = GlobalLicenseManager.GetLicenceInfos().ToList();
        // The event is static, so this subscription keeps the dialog referenced until Closed
        // removes it.
        GlobalLicenseManager.StateChanged += this.GlobalLicenseManager_StateChanged;
        Title = "Installed licences";
        this.ShowOk = true;
    }

    public override void Closed()
    {
        GlobalLicenseManager.StateChanged -= this.GlobalLicenseManager_StateChanged;
    }

    private void GlobalLicenseManager_StateChanged(object sender, EventArgs e)
    {
        this.Licences = GlobalLicenseManager.GetLicenceInfos().ToList();
    }

    /// <summary>
    /// A List raises no change notifications, so updates reach bindings only by assigning a whole
    /// new list.
    /// </summary>
    public static readonly DependencyProperty LicencesProperty = DependencyProperty.Register(nameof(Licences),
               typeof(List<LicenceInfo>), typeof(LicenceInfoListDialog));

    public List<LicenceInfo> Licences
    {
        get => ( List<LicenceInfo> )GetValue(LicencesProperty);
        set => SetValue(LicencesProperty, value);
    }
}
