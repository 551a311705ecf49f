/*
 * Dialog with fixed delay buttons of 5, 10, 20 and 30 seconds. Each button stores its value in
 * PickedDelay, sets the result to OK and closes the dialog. The caller reads PickedDelay only
 * after an OK result.
 */
using SimHub.Plugins.SimuLight.Models;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Forms;
using DialogResult = System.Windows.Forms.DialogResult;

namespace SimHub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for RetarderDelayDialog.xaml
    /// </summary>
    public partial class RetarderDelayDialog : SHDialogContentBase
    {
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(nameof(Settings), typeof(SimuLightSettings), typeof(RetarderDelayDialog), new PropertyMetadata(null));

        public RetarderDelayDialog()
        {
            InitializeComponent();
            Title = "Delay";
            // With no Cancel button shown, picking one of the delays is how the dialog returns OK.
            ShowCancel = false;
        }

        public SimuLightSettings Settings
        {
            get { return (SimuLightSettings)GetValue(SettingsProperty); }
            set { SetValue(SettingsProperty, value); }
        }

        public double PickedDelay { get; set; }

        private void delay5_click(object sender, RoutedEventArgs e)
        {
            validate(5);

        }

        /// <summary>
        /// PickedDelay is set before the result and the close, so the value is ready when the
        /// caller's await returns OK.
        /// </summary>
        private void validate(int v)
        {
            PickedDelay = v;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void delay10_click(object sender, RoutedEventArgs e)
        {
            validate(10);

        }

        private void delay20_click(object sender, RoutedEventArgs e)
        {
            validate(20);

        }

        private void delay30_click(object sender, RoutedEventArgs e)
        {
            validate(30);
        }
    }
}
