/*
 * Dialog for picking a target channel when transferring device settings. The caller fills Channels
 * with the choices, the view binds the user's pick to SelectedChannel, and Ok reports success only
 * when a channel has been picked.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Common;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.DataPlugins.ShakeItV3.UI.OutputSettings.Common
{
    /// <summary>
    /// Logique d'interaction pour TransferSettings.xaml
    /// </summary>
    public partial class TransferSettings : SHDialogContentBase
    {
        public TransferSettings()
        {
            this.InitializeComponent();
            this.ShowCancel = true;
            this.ShowOk = true;
        }
        /// <summary>
        /// The title is a fixed string, not looked up by key.
        /// </summary>
        public override string Title => "Transfer devices settings";
        /// <summary>
        /// Defaults to null, so the list is empty until the caller assigns it.
        /// </summary>
        public static readonly DependencyProperty ChannelsProperty =  DependencyProperty.Register("Channels", typeof(IEnumerable<ChannelSettingsBase>), typeof(TransferSettings), new PropertyMetadata(null));

        public IEnumerable<ChannelSettingsBase> Channels
        {
            get { return (IEnumerable<ChannelSettingsBase>)GetValue(ChannelsProperty); }
            set { SetValue(ChannelsProperty, value); }
        }

        /// <summary>
        /// Returns false while nothing is selected and true once any channel is selected.
        /// </summary>
        public override bool Ok()
        {
            return this.SelectedChannel != null;
        }

        /// <summary>
        /// Defaults to null, so a freshly opened dialog starts with nothing selected.
        /// </summary>
        public static readonly DependencyProperty SelectedChannelProperty =
                DependencyProperty.Register("SelectedChannel", typeof(ChannelSettingsBase), typeof(TransferSettings), new PropertyMetadata(null));
        public ChannelSettingsBase SelectedChannel
        {
            get { return (ChannelSettingsBase)GetValue(SelectedChannelProperty); }
            set { SetValue(SelectedChannelProperty, value); }
        }
    }
}
