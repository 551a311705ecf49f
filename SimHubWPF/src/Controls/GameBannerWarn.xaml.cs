/*
 * A warning strip whose alert state and message come from the bindable ShowAlert and AlertText
 * properties. Its "more infos" click is re-raised as MoreInfosClick, which leaves the host to
 * decide what to show.
 */
using SimHub.Plugins;
using SimHub.Plugins.Styles;

using System.Windows;
using System.Windows.Controls;


namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour GameBannerWarn.xaml
    /// </summary>
    public partial class GameBannerWarn : UserControl
    {
        /// <summary>
        /// ShowAlert defaults to false and AlertText to null, so the control has no alert content
        /// until they are set.
        /// </summary>
        public static readonly DependencyProperty ShowAlertProperty = DependencyProperty.Register("ShowAlert", typeof(bool), typeof(GameBannerWarn), new PropertyMetadata(false));
        public static readonly DependencyProperty AlertTextProperty = DependencyProperty.Register("AlertText", typeof(string), typeof(GameBannerWarn), new PropertyMetadata(null));

        public bool ShowAlert
        {
            get { return (bool)GetValue(ShowAlertProperty); }
            set { SetValue(ShowAlertProperty, value); }
        }

        public string AlertText
        {
            get { return (string)GetValue(AlertTextProperty); }
            set { SetValue(AlertTextProperty, value); }
        }

        public event RoutedEventHandler MoreInfosClick;

        public GameBannerWarn()
        {
            InitializeComponent();
        }

        private void MoreInfos_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the original routed event args with this control as sender; nothing happens
            // if no one has subscribed.
            MoreInfosClick?.Invoke(this, e);
        }
    }
}
